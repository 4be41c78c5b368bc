using Elravo.ModelFramework.Search;

namespace Elravo.Api.Parsing.Functions
{
    /// <summary>
    /// A function a WHERE clause may call by name; a function with property types takes a column
    /// as its first parameter. Handlers without a name serve only as default relop handlers.
    /// </summary>
    public abstract class QueryFunction
    {
        public string FunctionName { get; protected set; }

        public PropertyDataType[] AllowedPropertyTypes { get; protected set; }

        public bool IsPropertyFuntion
        {
            get { return AllowedPropertyTypes != null; }
        }

        public abstract FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens);
    }
}
