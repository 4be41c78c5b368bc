using Elravo.ModelFramework.Search;

namespace Elravo.Api.Criteria
{
    public class FilterCriteria : CriteriaNode
    {
        public FilterBase SearchFilter { get; set; }

        public FilterCriteria()
            : base(CriteriaType.Filter)
        {
        }
    }
}
