// Stand-in for the editor's object model: the system folder of the assets.
using System;
using Elravo.Models.General;

namespace Elravo.Models.Assets
{
	public class AssetsFolder : SystemFolder
	{
		public static readonly Guid sId = new Guid("b1e0f0a1-0001-4c2d-8e3f-5a6b7c8d9e01");

		public AssetsFolder() : base("Assets")
		{
		}
	}
}
