/*
 * Holds the children of an AND condition in Terms, a list the constructor creates empty for the
 * tree builder to fill.
 */
using System.Collections.Generic;

namespace Elravo.Api.Criteria
{
    /// <summary>
    /// Terms that must all hold.
    /// </summary>
    public class AndCriteriaList : CriteriaNode
    {
        public List<CriteriaNode> Terms { get; private set; }

        public AndCriteriaList()
            : base(CriteriaType.AndNodeList)
        {
            Terms = new List<CriteriaNode>();
        }
    }
}
