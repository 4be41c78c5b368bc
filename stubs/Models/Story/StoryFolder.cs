// Stand-in for the editor's object model: the system folder of the story.
using System;
using Elravo.Models.General;

namespace Elravo.Models.Story
{
	public class StoryFolder : SystemFolder
	{
		public static readonly Guid sId = new Guid("b1e0f0a1-0003-4c2d-8e3f-5a6b7c8d9e03");

		public StoryFolder() : base("Story")
		{
		}
	}
}
