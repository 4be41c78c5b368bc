namespace Elravo.Api.Criteria
{
    /// <summary>
    /// A node of a parsed WHERE condition: a single filter or an AND/OR list of nodes.
    /// </summary>
    public abstract class CriteriaNode
    {
        public CriteriaType Type { get; private set; }

        protected CriteriaNode(CriteriaType aType)
        {
            Type = aType;
        }
    }
}
