using Elravo.ModelFramework.Search;

namespace Elravo.Api.Criteria
{
    /// <summary>
    /// A leaf of the condition tree: one search filter.
    /// </summary>
    public class FilterCriteria : CriteriaNode
    {
        public FilterBase SearchFilter { get; set; }

        public FilterCriteria()
            : base(CriteriaType.Filter)
        {
        }
    }
}
