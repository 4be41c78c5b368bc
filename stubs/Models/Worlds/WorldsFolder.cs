// Stand-in for the editor's object model: the system folder of the worlds.
using System;
using Elravo.Models.General;

namespace Elravo.Models.Worlds
{
	public class WorldsFolder : SystemFolder
	{
		public static readonly Guid sId = new Guid("b1e0f0a1-0005-4c2d-8e3f-5a6b7c8d9e05");

		public WorldsFolder() : base("Worlds")
		{
		}
	}
}
