/*
 * Builds a FeatureFilter from a relation followed by feature identifiers. Each identifier is
 * resolved to a FeatureBlueprint id by matching TechnicalName. A non-identifier token or an
 * unknown name throws ParseException, and the filter's Name records the relation and the count of
 * ids.
 */
using System;
using Elravo.Api.Filters;
using Elravo.Models.General.ModelCustomization;
using Elravo.ModelFramework;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    public class FeatureFunc : QueryFunction
    {
        #region static Fields and Constants

        private static readonly CommonFilterRelation[] AllowedRelations = new[] { CommonFilterRelation.ContainsAny, CommonFilterRelation.ContainsNonOf, CommonFilterRelation.ContainsAll };

        #endregion

        public FeatureFunc()
        {
            FunctionName = "Feature";
            AllowedPropertyTypes = null;
        }

        public override Elravo.ModelFramework.Search.FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
        {
            // 1.) One-liner
            //                <names>    :|'Race.Class', 'Profession.Fighter'
            //                <relation> :Contains, Contains None of , Contains all.
            // Example query: Featuers(ContainsAny, 'Race.Class', 'Profession.Fighter')
            CommonFilterRelation relation;
            // Only ContainsAny, ContainsNonOf and ContainsAll are accepted; pos then points at the
            // first feature name.
            var pos = ParsingHelper.ParseRelation(aTokens, 0, AllowedRelations, out relation);

            var filter = new FeatureFilter { Relation = relation };

            // 2.) Collect it all
            var allFeatures = ModelRepository.Instance.GetModels<FeatureBlueprint>();
            // Each name triggers a linear scan over all FeatureBlueprint models, and the first
            // blueprint with a matching TechnicalName wins.
            do
            {
                var tkn = aTokens.GetToken(pos);
                var idToken = tkn as IdentifierToken;

                if (idToken == null)
                {
                    throw new ParseException (tkn, "A type identifier was expected, but '{0}' was found.", tkn.Value);
                }

                Guid guid = Guid.Empty;
                foreach (var feature in allFeatures)
                {
                    if(feature.TechnicalName == idToken.Identifier)
                    {
                        guid = feature.Id;
                        break;
                    }
                }

                // Guid.Empty serves as the "not found" marker from the scan above.
                if(guid == Guid.Empty)
                {
                    throw new ParseException(tkn, "'{0}' is not a known feature.", idToken.Identifier);
                }

                filter.FeatureGuids.Add(guid);
                pos++;
            } while (!ParsingHelper.ParseSeparatorOrEndOfList(aTokens, ref pos));

            if (filter.FeatureGuids.Count < 1)
            {
                throw new ParseException (aTokens.GetToken(0), "At least one feature name is expected");
            }
            filter.Name = string.Format("Feature( {0}, [{1} names])", filter.Relation, filter.FeatureGuids.Count);
            return filter;
        }
    }
}
