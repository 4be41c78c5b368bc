/*
 * Turns a relational comparison on a text field into a case-insensitive TextPropertyFilter.
 * CreateRelopSearchFilter maps the operator to a filter relation, takes the first token as a
 * literal string and names the filter from the field, relation and text. CreateSearchFilter, the
 * plain query-function entry point, throws instead. DefaultDataTypes lists Text as the one type
 * this handler serves.
 */
using System;
using Elravo.Api.Filters;
using Elravo.ModelFramework.Search;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    /// <summary>
    /// Default handler for Text comparisons such as "DisplayName = 'x'"; compares case-insensitively.
    /// </summary>
    public class RelopCompareTextFunc : QueryFunction, IDefaultRelopFunction
    {
        public RelopCompareTextFunc()
        {
            FunctionName = null;
            AllowedPropertyTypes = null;
        }

        public override FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
        {
            throw new NotImplementedException("This handler is not supposed to be called a query function, only for handling simple relops");
        }

        public FilterBase CreateRelopSearchFilter(FieldDescriptor aField, OperatorToken aRelOp, TokenList aTokens)
        {
            var relation = ApiHelper.MapOperatorToFilterRelation(aRelOp);
            // Operators with no filter relation are rejected here, before the operand is read.
            if (relation == CommonFilterRelation.Undefined)
            {
                throw new ParseException(aRelOp, "The given relation '{0}' is not supported for text properties", aRelOp.Value);
            }

            // An empty list yields the end-of-stream terminator, which fails the cast below and
            // ends in the ParseException.
            var token = aTokens.GetToken(0);
            var textToken = token as LiteralStringToken;
            if (textToken == null)
            {
                throw new ParseException(token, "Expecting a literal string but found '{0}'", token.Value);
            }

            var filter = new TextPropertyFilter { Field = aField, Relation = relation, CompareText = textToken.LiteralText, IsCaseSensitive = false };
            // The name has the form "CompareText(field, relation, 'text')", built from the
            // filter's own values.
            filter.Name = String.Format("CompareText({0}, {1}, '{2}')", aField.ToString(), filter.Relation, filter.CompareText);
            return filter;
        }

        public PropertyDataType[] DefaultDataTypes
        {
            // A new array on each call, so no caller can change what another receives.
            get { return new[] { PropertyDataType.Text }; }
        }
    }
}
