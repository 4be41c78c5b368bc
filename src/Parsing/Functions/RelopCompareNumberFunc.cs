/*
 * Builds a NumberPropertyFilter for plain comparisons on Number and WideText properties. It has no
 * function name, so it is reached only as the default handler for those data types. Integer and
 * float tokens are both stored as a double, and any other first token raises a ParseException.
 */
using System;
using Elravo.Api.Filters;
using Elravo.ModelFramework.Search;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    public class RelopCompareNumberFunc : QueryFunction, IDefaultRelopFunction
    {
        #region Constructors

        public RelopCompareNumberFunc()
        {
            FunctionName = null;
            AllowedPropertyTypes = null;
        }

        #endregion

        private readonly CommonFilterRelation[] AllowedRelations = { CommonFilterRelation.Equal, CommonFilterRelation.NotEqual, CommonFilterRelation.Less, CommonFilterRelation.LessOrEqual, CommonFilterRelation.Greater, CommonFilterRelation.GreaterOrEqual };

        #region Overrides of QueryFunction

        public override FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
        {
            throw new NotImplementedException("This handler is not supposed to be called a query function, only for handling simple relops");
        }

        #endregion

        public FilterBase CreateRelopSearchFilter(FieldDescriptor aField, OperatorToken aRelOp, TokenList aTokens)
        {
            // Operators that map to Undefined are rejected before any filter is built.
            var relation = ApiHelper.MapOperatorToFilterRelation(aRelOp);
            if (relation == CommonFilterRelation.Undefined)
            {
                throw new ParseException(aRelOp, "The given relation '{0}' is not supported for number properties", aRelOp.Value);
            }

            var filter = new NumberPropertyFilter { Field = aField, Relation = relation };
            // The name is formed from the raw token text before its type is checked, so it shows
            // the value as written.
            filter.Name = String.Format("CompareNumber({0}, {1}, {2})", aField.ToString(), filter.Relation, aTokens.GetToken(0).Value);

            var token = aTokens.GetToken(0);
            var intToken = token as IntegerNumberToken;
            if (intToken != null)
            {
                // Integers are converted to double so one filter compares both kinds of literal.
                filter.Number = Convert.ToDouble(intToken.NumberValue);
                return filter;
            }
            var floatToken = token as FloatNumberToken;
            if (floatToken != null)
            {
                filter.Number = floatToken.NumberValue;
                return filter;
            }
            throw new ParseException(token, "Expected a number but found '{0}'", token.Value);
        }

        public PropertyDataType[] DefaultDataTypes
        {
            // A new array per call; both data types map to this handler in the registry.
            get { return new [] {PropertyDataType.Number, PropertyDataType.WideText}; }
        }
    }
}
