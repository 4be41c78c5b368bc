/*
 * Collects search results: Initialize clears the ResultSet, and each model a Searcher reports
 * through ReportMatch is wrapped in an ObjectProxy and added as a row.
 */
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;

namespace Elravo.Api
{
	public class SearchSink : IResultSink, ISearcherNode
	{
		#region ISearcherNode Members

		public ResultSet ResultSet { get; private set; }

		#endregion

		public SearchSink()
		{
			ResultSet = new ResultSet();
		}

		#region IResultSink Members

		public void Initialize( )
		{
			ResultSet.Clear( );
		}

		public void Deinitialize( )
		{
		}

		public bool ValidateParams( )
		{
			return true;
		}

		public bool ReportMatch( Searcher aSender, BaseModel aModel )
		{
			ObjectProxy lProxy = new ObjectProxy( aModel );

			ResultSet.AddRow( lProxy );

			return true;
		}

		#endregion
	}
}
