// Stand-in for the editor's search engine: the end of a search graph, told about each match.
namespace Elravo.ModelFramework.Search
{
	public interface IResultSink
	{
		void Initialize();

		void Deinitialize();

		bool ValidateParams();

		/// <summary>
		/// Returns false to stop the search.
		/// </summary>
		bool ReportMatch(Searcher aSender, BaseModel aModel);
	}
}
