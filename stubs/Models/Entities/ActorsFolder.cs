// Stand-in for the editor's object model: the system folder of the actors.
using System;
using Elravo.Models.General;

namespace Elravo.Models.Entities
{
	public class ActorsFolder : SystemFolder
	{
		public static readonly Guid sId = new Guid("b1e0f0a1-0002-4c2d-8e3f-5a6b7c8d9e02");

		public ActorsFolder() : base("Actors")
		{
		}
	}
}
