/*
 * Contract for building a search filter from a field, a relational operator and remaining tokens,
 * with default data types.
 */
using Elravo.ModelFramework.Search;

namespace Elravo.Api.Parsing.Functions
{
    public interface IDefaultRelopFunction
    {
        FilterBase CreateRelopSearchFilter(FieldDescriptor aField, OperatorToken aRelOp, TokenList aTokens);
        PropertyDataType[] DefaultDataTypes { get; }
    }
}
