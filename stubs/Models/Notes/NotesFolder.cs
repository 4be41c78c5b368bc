// Stand-in for the editor's object model: the system folder of the notes.
using System;
using Elravo.Models.General;

namespace Elravo.Models.Notes
{
	public class NotesFolder : SystemFolder
	{
		public static readonly Guid sId = new Guid("b1e0f0a1-0006-4c2d-8e3f-5a6b7c8d9e06");

		public NotesFolder() : base("Notes")
		{
		}
	}
}
