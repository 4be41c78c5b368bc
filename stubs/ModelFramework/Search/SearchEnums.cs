// Stand-in for the editor's search engine: how costly a filter is, how much it narrows, and sort orders.
namespace Elravo.ModelFramework.Search
{
	public enum EvaluationCostClass
	{
		Constant,
		Trivial,
		TrivialExpression,
		Low,
		Like,
		Indirect,
		ExpensiveScan
	}

	public enum ReductionLikelihood
	{
		Unlikely,
		High,
		Strongest,
		NotIntended
	}

	public enum SortDirection
	{
		None,
		Ascending,
		Descending
	}
}
