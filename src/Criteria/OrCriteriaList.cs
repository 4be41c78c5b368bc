using System.Collections.Generic;

namespace Elravo.Api.Criteria
{
    /// <summary>
    /// Terms of which at least one must hold.
    /// </summary>
    public class OrCriteriaList : CriteriaNode
    {
        public List<CriteriaNode> Terms { get; private set; }

        public OrCriteriaList()
            : base(CriteriaType.OrNodeList)
        {
            Terms = new List<CriteriaNode>();
        }
    }
}
