/*
 * Parses the arguments of the Template query function into a TemplateFilter. The relation comes
 * first and must be one of AllowedRelations. IsSet and IsNotSet take nothing after it. The other
 * relations need a separator-delimited list of template technical names, and each name is resolved
 * to its Guid against the ModelTemplate models of the repository.
 */
using System;
using System.Linq;
using Elravo.Models.General.ModelCustomization;
using Elravo.Utils.Exceptions;
using Elravo.Api.Filters;
using Elravo.Api.Parsing;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;

namespace Elravo.Api.Parsing.Functions
{
  public class TemplateFunc : QueryFunction
  {
    public TemplateFunc()
    {
      FunctionName = "Template";
      AllowedPropertyTypes = null;
    }

    public override FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
    {
      CommonFilterRelation theRelation;
      // theTokenIndex now points at the first token after the relation.
      int theTokenIndex = ParsingHelper.ParseRelation(aTokens, 0, AllowedRelations, out theRelation);

      TemplateFilter theSearchFilter = new TemplateFilter() { Relation = theRelation };

      if (theRelation == CommonFilterRelation.IsSet || theRelation == CommonFilterRelation.IsNotSet)
      {
        ParsingHelper.EnsureEndOfList(aTokens, theTokenIndex);
        theSearchFilter.Name = string.Format("Template( {0} )", theSearchFilter.Relation);
        return theSearchFilter;
      }

      // Read list of template names, convert them to GUIDs
      var theTemplates = ModelRepository.Instance.GetModels<ModelTemplate>();
      do
      {
        // Each list item must be an identifier; any other kind of token fails the parse at that
        // token.
        Token theToken = aTokens.GetToken(theTokenIndex);
        IdentifierToken theIdToken = theToken as IdentifierToken;
        if (theIdToken == null)
        {
          throw new ParseException(theToken, "A type identifier was expected, but '{0}' was found.", theToken.Value);
        }
        Guid theTemplateGuid = Guid.Empty;
        // The match on TechnicalName is exact and case-sensitive, and the first template found
        // wins; Guid.Empty stays as the not-found marker.
        foreach (ModelTemplate theTemplate in theTemplates)
        {
          if (theTemplate.TechnicalName == theIdToken.Identifier)
          {
            theTemplateGuid = theTemplate.Id;
            break;
          }
        }
        if (theTemplateGuid == Guid.Empty)
        {
          throw new ParseException(theToken, "'{0}' is not a known template.", theIdToken.Identifier);
        }
        theSearchFilter.TemplateGuids.Add(theTemplateGuid);
        // Moves past the name; ParseSeparatorOrEndOfList then reports whether the list has ended,
        // and the loop goes on after a separator.
        theTokenIndex++;
      } while (!ParsingHelper.ParseSeparatorOrEndOfList(aTokens, ref theTokenIndex));

      if (theSearchFilter.TemplateGuids.Count < 1)
      {
        throw new ParseException(aTokens.GetToken(0), "At least one template name is expected");
      }
      
      // With two names resolved under Equal, the name reads 'Template( Equal, [2 names])'.
      theSearchFilter.Name = string.Format("Template( {0}, [{1} names])", theSearchFilter.Relation, theSearchFilter.TemplateGuids.Count);
      return theSearchFilter;
    }

    /// <summary>
    /// These are the relations ParseRelation is told to accept: Equal and NotEqual, IsSet and
    /// IsNotSet, and ContainsAny and ContainsNonOf.
    /// </summary>
    private static readonly CommonFilterRelation[] AllowedRelations = new[]
            {
              CommonFilterRelation.Equal,
              CommonFilterRelation.NotEqual,
              CommonFilterRelation.IsSet,
              CommonFilterRelation.IsNotSet,
              CommonFilterRelation.ContainsAny,
              CommonFilterRelation.ContainsNonOf
            };
  }
}
