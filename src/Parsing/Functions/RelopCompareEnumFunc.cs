/*
 * Builds an EnumPropertyFilter for a simple = or != comparison on an enum field. FunctionName is
 * null and CreateSearchFilter throws, so filters come only from CreateRelopSearchFilter. That
 * method maps the operator to Equal or NotEqual and turns the first token into the enum value,
 * either a number used as it is or a name resolved through ModelTypeRegistry.
 */
using System;
using Elravo.Api.Filters;
using Elravo.ModelFramework.Search;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
  public class RelopCompareEnumFunc : QueryFunction, IDefaultRelopFunction
  {
    public RelopCompareEnumFunc()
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
      // Ordering operators such as < are rejected with a ParseException at the operator token.
      if (aRelOp.Kind != OperatorToken.OperatorKind.Equal && aRelOp.Kind != OperatorToken.OperatorKind.Neq)
      {
        throw new ParseException(aRelOp, "The given relation '{0}' is not supported for boolean properties", aRelOp.Value);
      }

      // create EnumFilter instead
      var theFilter = new EnumPropertyFilter() {Relation = (aRelOp.Kind == OperatorToken.OperatorKind.Equal) ? 
                                                              CommonFilterRelation.Equal : CommonFilterRelation.NotEqual};
      theFilter.Name = string.Format("CompareEnum({0}, {1}, {2})", aField.ToString(), theFilter.Relation, aTokens.GetToken(0).Value);
      theFilter.Field = aField;
      Token theToken = aTokens.GetToken(0);
      var theIntToken = theToken as IntegerNumberToken;
      // An integer token is used directly, with no check here against the enum's named values, so
      // 7 becomes EnumValue 7.
      if (theIntToken != null)
      {
        theFilter.EnumValue = Convert.ToInt32(theIntToken.NumberValue);
      }
      else
      {
        IdentifierToken theIdToken = theToken as IdentifierToken;
        if (theIdToken != null)
        {
          // retrieve enum value for name
          int theVal;
          // A name unknown for this field's enum fails the parse at the identifier token.
          if (!ModelTypeRegistry.GetEnumValueForName(aField, theIdToken.Identifier, out theVal))
          {
            throw new ParseException(theIdToken, "The values for the given enum type do not contain the name '{0}'",
              theIdToken.Identifier);
          }
          theFilter.EnumValue = theVal;
        }
        else
        {
          throw new ParseException(theToken, "Expected numeric value or technical name for enum but found: '{0}'",
                                  theToken.Value);
        }
      }

      return theFilter;
    }

    public PropertyDataType[] DefaultDataTypes
    {
      get 
      { 
        // Returns a new one-element array on each read.
        return new []
               {
                 PropertyDataType.Enum
               }; 
      }
    }
  }
}
