// Stand-in for the editor's search engine: a filter node of the search graph.
namespace Elravo.ModelFramework.Search
{
	public abstract class FilterBase : ISearcherNode
	{
		protected EvaluationCostClass mCostClass;
		protected ReductionLikelihood mReductionLikelihood;

		public string Name { get; set; }

		public virtual EvaluationCostClass CostClass
		{
			get { return mCostClass; }
		}

		/// <summary>
		/// Called before a search, after ValidateParams.
		/// </summary>
		public virtual void Initialize()
		{
		}

		/// <summary>
		/// Called after a search, also when it failed.
		/// </summary>
		public virtual void Deinitialize()
		{
		}

		public virtual bool ValidateParams()
		{
			return true;
		}

		public abstract bool IsMatch(BaseModel aCandidate);
	}
}
