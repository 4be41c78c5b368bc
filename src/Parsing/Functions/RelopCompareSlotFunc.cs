/*
 * Builds a RefSlotPropertyFilter that tests RefSlot properties for equality or inequality with
 * referenced objects, reached only as that data type's default handler. Object references are read
 * from the token list into the filter's ObjectGuids, and the tokens after them are then checked by
 * ParsingHelper.
 */
using System;
using Elravo.Api.Filters;
using Elravo.ModelFramework.Search;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    public class RelopCompareSlotFunc : QueryFunction, IDefaultRelopFunction
    {
        #region Constructors

        public RelopCompareSlotFunc()
        {
            FunctionName = null;
            AllowedPropertyTypes = null;
        }

        #endregion

        #region Overrides of QueryFunction

        public override FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
        {
            throw new NotImplementedException("This handler is not supposed to be called a query function, only for handling simple relops");
        }

        #endregion

        public FilterBase CreateRelopSearchFilter(FieldDescriptor aField, OperatorToken aRelOp, TokenList aTokens)
        {
            // Only = and != are accepted; ordering operators raise a ParseException before any
            // filter exists.
            if (aRelOp.Kind != OperatorToken.OperatorKind.Eq && aRelOp.Kind != OperatorToken.OperatorKind.Neq)
            {
                throw new ParseException(aRelOp, "The given relation '{0}' is not supported for boolean properties", aRelOp.Value);
            }

            var filter = new RefSlotPropertyFilter { Field = aField, Relation = (aRelOp.Kind == OperatorToken.OperatorKind.Eq) ? CommonFilterRelation.Equal : CommonFilterRelation.NotEqual };
            filter.Name = String.Format("CompareRefSlot({0}, {1}, {2})", aField.ToString(), filter.Relation, aTokens.GetToken(0).Value);

            // parse last token
            Int32 parseIndex = ParsingHelper.ParseAndAddObject(aTokens, 0, filter.ObjectGuids);

            // The index returned by ParseAndAddObject marks where object parsing stopped, so the
            // end check starts there.
            ParsingHelper.EnsureEndOfList(aTokens, parseIndex);

            return filter;
        }

        public PropertyDataType[] DefaultDataTypes
        {
            get { return new [] { PropertyDataType.RefSlot }; }
        }
    }
}
