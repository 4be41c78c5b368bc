// Stand-in for the editor's search engine: marks the nodes of a search graph.
namespace Elravo.ModelFramework.Search
{
	public interface ISearcherNode
	{
	}
}
