// Stand-in for the editor's object model: the system folder of the journeys.
using System;
using Elravo.Models.General;

namespace Elravo.Models.Journeys
{
	public class JourneysFolder : SystemFolder
	{
		public static readonly Guid sId = new Guid("b1e0f0a1-0004-4c2d-8e3f-5a6b7c8d9e04");

		public JourneysFolder() : base("Journeys")
		{
		}
	}
}
