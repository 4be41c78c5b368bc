/*
 * Kinds of criteria node: an OR list, an AND list, or a single filter.
 */
namespace Elravo.Api.Criteria
{
    public enum CriteriaType
    {
        Unknown = 0,
        OrNodeList = 1,
        AndNodeList = 2,
        Filter = 3
    }
}
