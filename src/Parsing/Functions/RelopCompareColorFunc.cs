/*
 * Turns an equal or not-equal comparison on a color property into a ColorPropertyFilter. The
 * operand may be a color literal token or a color name. A name is converted through WPF's
 * ColorConverter and then to the model's unsigned-integer form.
 */
using System;

using Elravo.Api.Filters;
using Elravo.ModelFramework.Search;
using Elravo.Utils.Exceptions;
using Elravo.Api.Parsing;

namespace Elravo.Api.Parsing.Functions
{
    public class RelopCompareColorFunc : QueryFunction, IDefaultRelopFunction
    {
        public RelopCompareColorFunc()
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
            // Only Equal and Neq are accepted; any other operator throws.
            if ((aRelOp.Kind != OperatorToken.OperatorKind.Equal) && (aRelOp.Kind != OperatorToken.OperatorKind.Neq))
            {
                throw new ParseException(aRelOp, "The given relation '{0}' is not supported for boolean properties", aRelOp.Value);
            }

            var lFilter = new Filters.ColorPropertyFilter()
            {
                Relation = (aRelOp.Kind == OperatorToken.OperatorKind.Equal ? CommonFilterRelation.Equal : CommonFilterRelation.NotEqual),
            };

            // The name uses the raw text of the first operand, taken before that token has been
            // checked.
            lFilter.Name = string.Format("CompareColor({0}, {1}, {2})", aField.ToString(), lFilter.Relation, aTokens.GetToken(0).Value);
            lFilter.Field = aField;

            Token lToken = aTokens.GetToken(0);

            ColorToken lColToken = lToken as ColorToken;
            IdentifierToken lIdenToken;
            System.Windows.Media.Color lColor;

            if (lColToken != null)
            {
                // A color literal token already holds the value, so it is assigned without
                // conversion.
                lFilter.Color = lColToken.Color;
            }
            else
            {
                lIdenToken = lToken as IdentifierToken;
                if (lIdenToken != null)
                {
                    // Any failure from the converter, including an unknown name, is turned into a
                    // ParseException on the identifier.
                    try
                    {
                        // ConvertFromString accepts named colors such as Red as well as hex forms
                        // like #FF0000. The result is then packed by ColorTools.ToUInt.
                        lColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(lIdenToken.Identifier);
                        lFilter.Color = ModelFramework.Types.ColorTools.ToUInt(lColor);
                    }
                    catch
                    {
                        throw new ParseException(lIdenToken, "{0} is not a known color", lIdenToken.Identifier);
                    }
                }
                else
                {
                    // Any other token type, such as a number, is rejected.
                    throw new ParseException(lToken, "Expected color value or known color name, but found; '{0}'", lToken.Value);
                }
            }

            return lFilter;
        }

        public PropertyDataType[] DefaultDataTypes
        {
            get
            {
                // Marks Color as the property type handled by default.
                return new PropertyDataType[] { PropertyDataType.Color };
            }
        }
    }
}
