using System;
using Elravo.Api;
using Elravo.Utils.Exceptions;

namespace Elravo.Example
{
	/// <summary>
	/// Does what the editor does for a plug-in (starts the registry, opens a project), then runs
	/// the query given as the first argument and prints one line per row.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The host's part: registry, sample project, system folders.
		/// </summary>
		public static void Start()
		{
			ModelTypeRegistry.Initialize();
			SampleProject.Open();
			ModelTypeRegistry.UpdateSystemFolderReferences();
			ApiHelper.ImplementationValidator();
		}

		public static int Main(string[] aArgs)
		{
			Start();
			try
			{
				ResultSet result = new Query(aArgs.Length > 0 ? aArgs[0] : "SELECT * FROM project").ExecuteReader();
				foreach (ObjectProxy row in result.Rows)
				{
					Console.WriteLine("{0}\t{1}\t{2}", row.TypeName, row.GetTechnicalName(), row.GetDisplayName());
				}
				return 0;
			}
			catch (ParseException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
