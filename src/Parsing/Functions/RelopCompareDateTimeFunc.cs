/*
 * Builds a DateTimePropertyFilter for a plain comparison such as field >= value on a datetime
 * property. It has no function name, so QueryFunctionRegistry registers it only as the default
 * handler for the DateTime data type, and CreateSearchFilter is never the entry point. The value
 * token is either an integer tick count, taken as UTC, or a quoted string in one of the listed
 * formats; any other token raises a ParseException.
 */
using System;
using System.Globalization;
using Elravo.Api.Filters;
using Elravo.ModelFramework.Search;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    public class RelopCompareDateTimeFunc : QueryFunction, IDefaultRelopFunction
    {
        #region Constructors

        public RelopCompareDateTimeFunc()
        {
            FunctionName = null;
            AllowedPropertyTypes = null;
        }

        #endregion

        private static readonly CommonFilterRelation[] AllowedRelations = { CommonFilterRelation.Equal, CommonFilterRelation.NotEqual, CommonFilterRelation.Less, CommonFilterRelation.LessOrEqual, CommonFilterRelation.Greater, CommonFilterRelation.GreaterOrEqual };

        /// <summary>
        /// A literal must match one of these patterns exactly, apart from white space allowed by
        /// AllowWhiteSpaces; the last two need exactly four digits of fractional seconds.
        /// </summary>
        private static readonly String[] sDateFormats = { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.ffff" , "HH:mm:ss.ffff"};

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
                throw new ParseException(aRelOp, "The given relation '{0}' is not supported for datetime properties", aRelOp.Value);
            }

            var filter = new DateTimePropertyFilter { Field = aField, Relation = relation };

            // token may be an integer tick count or a literal string in ISO format
            var token = aTokens.GetToken(0);
            var intToken = token as IntegerNumberToken;
            if (intToken != null)
            {
                // The integer counts 100-nanosecond ticks from DateTime.MinValue, so 864000000000
                // gives one day after it; values outside DateTime's tick range make the
                // constructor throw ArgumentOutOfRangeException.
                filter.DateTime = new DateTime(Convert.ToInt64(intToken.NumberValue), DateTimeKind.Utc);
                // The name shows the value in the sortable "s" form, which drops fractional
                // seconds.
                filter.Name = String.Format("CompareDateTime({0}, {1}, {2})", aField.ToString(), filter.Relation, filter.DateTime.ToString("s"));
                return filter;
            }
            var stringToken = token as LiteralStringToken;
            if (stringToken != null)
            {
                DateTime parsedTime;
                // AssumeUniversal reads strings without an offset as UTC, AdjustToUniversal keeps the
                // result in UTC, and NoCurrentDateDefault keeps the time-only format from taking
                // today's date.
                if (DateTime.TryParseExact(stringToken.LiteralText, sDateFormats, new CultureInfo("en-US"), DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out parsedTime))
                {
                    filter.DateTime = parsedTime;
                    filter.Name = String.Format("CompareDateTime({0}, {1}, {2})", aField.ToString(), filter.Relation, filter.DateTime.ToString("s"));
                    return filter;
                }
                // Reached when the literal matches none of the formats.
                throw new ParseException(token, "Expected a number but found '{0}'", token.Value);
            }
            throw new ParseException(token, "Expected a tick count or a literal string that could be parsed as ISO date but found '{0}'", token.Value);
        }

        public PropertyDataType[] DefaultDataTypes
        {
            // A new array per call, so callers cannot alter the registered types through it.
            get { return new [] { PropertyDataType.DateTime }; }
        }
    }
}
