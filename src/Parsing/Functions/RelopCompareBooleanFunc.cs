/*
 * Turns a comparison on a boolean property into a BooleanPropertyFilter. It serves only as the
 * default handler for plain relational operators on Bool properties, so the query-function entry
 * point throws.
 */
using System;

using Elravo.Api.Filters;
using Elravo.ModelFramework.Search;
using Elravo.Utils.Exceptions;
using Elravo.Api.Parsing;

namespace Elravo.Api.Parsing.Functions
{
    public class RelopCompareBooleanFunc : QueryFunction, IDefaultRelopFunction
    {
        public RelopCompareBooleanFunc()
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
            // With neither operator nor operand, the bare field is treated as 'field = true'.
            if (aTokens == null && aRelOp == null)
            {
                return new BooleanPropertyFilter()
                {
                    Field = aField,
                    Relation = CommonFilterRelation.Equal,
                    Value = true,
                };
            }

            // Only Equal and Neq are valid; ordering operators throw.
            if ((aRelOp.Kind != OperatorToken.OperatorKind.Equal) && (aRelOp.Kind != OperatorToken.OperatorKind.Neq))
            {
                throw new ParseException(aRelOp, "The given relation '{0}' is not supported for boolean properties", aRelOp.Value);
            }

            var lFilter = new BooleanPropertyFilter()
            {
                Field = aField,
                Relation = (aRelOp.Kind == OperatorToken.OperatorKind.Equal ? CommonFilterRelation.Equal : CommonFilterRelation.NotEqual),
            };

            // Only the first operand token is read.
            Token lToken = aTokens.GetToken(0);

            if (lToken.IsReservedWord(ReservedWordToken.ReservedWords.True))
            {
                lFilter.Value = true;
                return lFilter;
            }
            else if (lToken.IsReservedWord(ReservedWordToken.ReservedWords.False))
            {
                lFilter.Value = false;
                return lFilter;
            }
            else
            {
                // Integers are accepted too, with zero meaning false and any other value true. So
                // Equal with 0 gives Value false, and Neq with 5 gives NotEqual with Value true.
                IntegerNumberToken lNumber = lToken as IntegerNumberToken;
                if (lNumber != null)
                {
                    lFilter.Value = (lNumber.NumberValue != 0);
                    return lFilter;
                }
                throw new ParseException(lToken, "Expected boolean literal (true, false) or an integer value, but found: '{0}'", lToken.Value);
            }
        }

        public PropertyDataType[] DefaultDataTypes
        {
            get
            {
                // Returns a new single-entry array on each call, listing Bool as the type this
                // handler serves by default.
                return new PropertyDataType[] { PropertyDataType.Bool };
            }
        }
    }
}
