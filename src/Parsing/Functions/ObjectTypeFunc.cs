/*
 * Builds an ObjectTypeFilter from the arguments of the ObjectType query function. The arguments
 * are a relation followed by a comma-separated list of model type names, and each name is resolved
 * to an internal Type.
 */
using System;
using System.Linq;

using Elravo.Api.Filters;
using Elravo.Api.Parsing;
using Elravo.ModelFramework.Search;
using System.Diagnostics.Contracts;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    public class ObjectTypeFunc : QueryFunction
    {
        /// <summary>
        /// Only equality and set relations are accepted; ParseRelation rejects any other relation
        /// with a ParseException.
        /// </summary>
        private static readonly CommonFilterRelation[] AllowedRelations = new CommonFilterRelation[]
        {
            CommonFilterRelation.Equal,
            CommonFilterRelation.NotEqual,
            CommonFilterRelation.ContainsAny,
            CommonFilterRelation.ContainsNonOf,
        };

        public ObjectTypeFunc()
        {
            FunctionName = "ObjectType";
            AllowedPropertyTypes = null;
        }

        public override FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
        {
            CommonFilterRelation lRelation;
            int lIndex;
            
            // The relation is read from token 0, and lIndex then points at the first type name.
            lIndex = ParsingHelper.ParseRelation(aTokens, 0, AllowedRelations, out lRelation);

            // Kept so that an equality error can point at the first type name.
            int lOldIndex = lIndex;
            var lFilter = new ObjectTypeFilter() { Relation = lRelation };

            Token lToken;
            IdentifierToken lIdentToken;
            Type lType;

            // Reads names until the closing delimiter. A missing comma between two names throws
            // inside ParseSeparatorOrEndOfList.
            do
            {
                lToken = aTokens.GetToken(lIndex);

                lIdentToken = lToken as IdentifierToken;
                if (lIdentToken == null)
                {
                    throw new ParseException(lToken, "A type identifier was expected, but '{0}' was found.", lToken.Value);
                }

                // Unknown identifiers throw, so every entry in Types is a resolved type.
                lType = ModelTypeRegistry.GetInternalType(lIdentToken.Identifier);

                if (lType == null)
                {
                    throw new ParseException(lToken, "The identifier '{0}' is no known model type", lIdentToken.Identifier);
                }

                lFilter.Types.Add(lType);
                lIndex++;
            }
            while (!ParsingHelper.ParseSeparatorOrEndOfList(aTokens, ref lIndex));

            if (lFilter.Types.Count < 1)
            {
                throw new ParseException(aTokens.GetToken(0), "At least one type name is expected");
            }

            // eq and neq allow only one type, while anyof and noneof take any number.
            ParsingHelper.EnsureSingleElementForEquality(aTokens, lOldIndex, lRelation, lFilter.Types.Count);

            // Example: 'anyof, Foo, Bar' gives the name "ModelType( ContainsAny, [2 type names])".
            lFilter.Name = string.Format("ModelType( {0}, [{1} type names])", lFilter.Relation, lFilter.Types.Count);
            return lFilter;
        }
    }
}
