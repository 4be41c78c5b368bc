/*
 * Shared token-level parsing routines for query functions: field names with optional feature
 * qualifiers, relation words, comma-separated object lists, and checks on list ends and counts.
 * The parse routines take a start index and return, or update by ref, the index of the next unread
 * token, so callers can chain them along one token list. Lists follow one pattern: items are
 * separated by a Separator operator and closed by a DelimiterToken, which these routines leave
 * unconsumed. Errors are raised as ParseException on the offending token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elravo.Utils;
using Elravo.Utils.Exceptions;
using Elravo.Api.Filters;
using Elravo.Api.Parsing.Functions;

namespace Elravo.Api.Parsing
{
    public static class ParsingHelper
    {
        #region ' Parse helper '
        public static int ParseFieldName(Tokenizer aTokenizer, int aTokenIndex, out FieldDescriptor aFieldDescriptor)
        {
            // This form allows neither the wildcard nor a leading not.
            return ParseFieldName(aTokenizer, aTokenIndex, false, false, out aFieldDescriptor);
        }

        /// <summary>
        /// Returns the index after the consumed tokens. Example with aInvertAllowed: tokens [not,
        /// Size, Qualifier, Width] set InvertGroup, FeatureName Size and FieldName Width, and the
        /// method returns aTokenIndex + 4.
        /// </summary>
        public static int ParseFieldName(Tokenizer aTokenizer, int aTokenIndex, bool aAllowWildcard, bool aInvertAllowed, out FieldDescriptor aFieldDescriptor)
        {
            Token lToken;
            IdentifierToken lIdentifierToken;

            aFieldDescriptor = new FieldDescriptor();

            lToken = aTokenizer.GetToken(aTokenIndex);
            if (aInvertAllowed && (lToken.IsReservedWord(ReservedWordToken.ReservedWords.Not)))
            {
                aFieldDescriptor.InvertGroup = true;
                aTokenIndex++;
                lToken = aTokenizer.GetToken(aTokenIndex);
            }
            
            lIdentifierToken = lToken as IdentifierToken;
            
            if (lIdentifierToken == null)
            {
                throw new ParseException(lToken, "Expecting an identifier but found '{0}'", lToken.Value);
            }

            aFieldDescriptor.FieldName = lIdentifierToken.Identifier;
            aFieldDescriptor.EntryToken = lIdentifierToken;
            aTokenIndex++;

            lToken = aTokenizer.GetToken(aTokenIndex);

            // With a wildcard, the first identifier is a feature name rather than a field, and
            // AllFields selects every field of that feature.
            if (aAllowWildcard && (lToken.IsOperatorToken(OperatorToken.OperatorKind.FeatureWildCard)))
            {
                aTokenIndex++;

                aFieldDescriptor.FeatureName = aFieldDescriptor.FieldName;
                aFieldDescriptor.FieldName = null;
                aFieldDescriptor.AllFields = true;

                return aTokenIndex;
            }

            // A qualifier makes the first identifier the feature and the following identifier the
            // field. Without a qualifier, the single identifier stays the field name.
            if (lToken.IsOperatorToken(OperatorToken.OperatorKind.Qualifier))
            {
                aTokenIndex++;

                lToken = aTokenizer.GetToken(aTokenIndex);

                lIdentifierToken = lToken as IdentifierToken;

                if (lIdentifierToken == null)
                {
                    throw new ParseException(lToken, "Expecting an identifier but found '{0}'", lToken.Value);
                }
                aTokenIndex++;
                
                aFieldDescriptor.FeatureName = aFieldDescriptor.FieldName;
                aFieldDescriptor.FieldName = lIdentifierToken.Identifier;
            }

            return aTokenIndex;
        }

        /// <summary>
        /// Accepted words for each relation, all lower case. Names starting with '!' are the
        /// negated forms, which ParseRelation also builds from a leading not.
        /// </summary>
        private static readonly Dictionary<CommonFilterRelation, string[]> sRelOpNames = new Dictionary<CommonFilterRelation, string[]>()
        {
            { CommonFilterRelation.Equal, new string[] { "eq", "equal" } },
            { CommonFilterRelation.NotEqual, new string[] { "neq", "!equal" } },
            { CommonFilterRelation.Less, new string[] { "lt", "less" } },
            { CommonFilterRelation.LessOrEqual, new string[] { "lte", "lessorequal" } },
            { CommonFilterRelation.Greater, new string[] { "gt", "greater" } },
            { CommonFilterRelation.GreaterOrEqual, new string[] { "gte", "greaterorequal" } },
            { CommonFilterRelation.BeginsWith, new string[] { "begins", "beginswith", "startswith" } },
            { CommonFilterRelation.DoesNotBeginWith, new string[] { "!begins", "!beginswith", "!startswith" } },
            { CommonFilterRelation.EndsWith, new string[] { "ends", "endswith" } },
            { CommonFilterRelation.DoesNotEndWith, new string[] { "!ends", "!endswith" } },
            { CommonFilterRelation.Contains, new string[] { "contains" } },
            { CommonFilterRelation.DoesNotContain, new string[] { "!contains" } },
            { CommonFilterRelation.MatchRegex, new string[] { "matches" } },
            { CommonFilterRelation.DoesNotMatchRegex, new string[] { "!matches" } },
            { CommonFilterRelation.ContainsAny, new string[] { "anyof" } },
            { CommonFilterRelation.ContainsNonOf, new string[] { "noneof" } },
            { CommonFilterRelation.ContainsAll, new string[] { "allof" } },
            { CommonFilterRelation.IsSet, new string[] { "isset" } },
            { CommonFilterRelation.IsNotSet, new string[] { "!isset" } },
        };

        /// <summary>
        /// Reverse index built once by the static constructor from sRelOpNames. If an alias
        /// appeared twice, the later entry would win.
        /// </summary>
        private static readonly Dictionary<string, CommonFilterRelation> sNameToRelOpMap = new Dictionary<string, CommonFilterRelation>();

        static ParsingHelper()
        {
            foreach (var lKeyValue in sRelOpNames)
            {
                foreach (var lAltName in lKeyValue.Value)
                {
                    sNameToRelOpMap[lAltName] = lKeyValue.Key;
                }
            }
        }

        /// <summary>
        /// Reads an optional not, a relation word, and then either a separator or the closing
        /// delimiter. Example: [not, contains, Separator, …] builds '!contains', maps it to
        /// DoesNotContain and returns aTokenIndex + 3. At a delimiter, the returned index stays on
        /// the delimiter.
        /// </summary>
        public static int ParseRelation(TokenList aTokenList, int aTokenIndex, CommonFilterRelation[] aAllowedRelations, out CommonFilterRelation aRelation)
        {
            Token lToken = aTokenList.GetToken(aTokenIndex);
            Token lWordToken = lToken;
            bool lIsNot = false;
            CommonFilterRelation lTestRelation;

            if (lWordToken.IsReservedWord(ReservedWordToken.ReservedWords.Not))
            {
                lIsNot = true;
                aTokenIndex++;
                lWordToken = aTokenList.GetToken(aTokenIndex);
            }

            IdentifierToken lIdentToken = lWordToken as IdentifierToken;
            if (lIdentToken == null)
            {
                throw new ParseException(lWordToken, "Expected a valid relation identifier, but found '{0}'", lWordToken.Value);
            }

            aTokenIndex++;
            // Lower-casing matches the keys of sNameToRelOpMap, so 'Contains' and 'CONTAINS' both
            // work. 'not neq' becomes '!neq', which has no entry and throws.
            string lIdent = ((lIsNot ? "!" : string.Empty) + lIdentToken.Identifier).ToLowerInvariant();

            if (!sNameToRelOpMap.TryGetValue(lIdent, out lTestRelation))
            {
                // Errors are reported at the first token, which is the not word if one is present.
                throw new ParseException(lToken, "The relation '{0}, is not recognized", lIdent);
            }

            // A relation that exists but is missing from the caller's allowed list is reported
            // separately from an unknown word.
            if (!aAllowedRelations.Contains(lTestRelation))
            {
                throw new ParseException(lToken, "The given relation '{0}' is not supported for this data-type", lIdent);
            }
            aRelation = lTestRelation;

            lWordToken = aTokenList.GetToken(aTokenIndex);
            if (lWordToken.IsOperatorToken(OperatorToken.OperatorKind.Separator))
            {
                return aTokenIndex + 1;
            }
            else if (lWordToken is DelimiterToken)
            {
                return aTokenIndex;
            }
            throw new ParseException(lWordToken, "Expected either ',' or the end of the parameters, but found '{0}'", lWordToken.Value);
        }

        /// <summary>
        /// Works like ParseRelation, but maps the word case-insensitively onto any enum type and
        /// takes no not prefix. aEndReached tells whether the delimiter follows the word.
        /// </summary>
        public static int ParseCustomRelation<TEnumType>(TokenList aTokenList, int aTokenIndex, out TEnumType aRelation, out bool aEndReached)
        {
            aRelation = default(TEnumType);

            Token lWordToken = aTokenList.GetToken(aTokenIndex);

            IdentifierToken lIdentToken = lWordToken as IdentifierToken;
            if (lIdentToken == null)
            {
                throw new ParseException(lWordToken, "Expected a valid operation identifier, but found '{0}'", lWordToken.Value);
            }

            aTokenIndex++;

            try
            {
                // Enum.Parse throws on unknown names, and the catch turns that into a
                // ParseException at the identifier.
                aRelation = (TEnumType)Enum.Parse(typeof(TEnumType), lIdentToken.Identifier, true);
            }
            catch
            {
                throw new ParseException(lIdentToken, "The identifier '{0}' is not an allowed operator", lIdentToken.Identifier);
            }


            lWordToken = aTokenList.GetToken(aTokenIndex);
            if (lWordToken.IsOperatorToken(OperatorToken.OperatorKind.Separator))
            {
                aEndReached = false;
                return aTokenIndex + 1;
            }
            else if (lWordToken is DelimiterToken)
            {
                aEndReached = true;
                return aTokenIndex;
            }
            throw new ParseException(lWordToken, "Expected either ',' or the end of the parameters, but found '{0}'", lWordToken.Value);
        }

        #endregion '  Parse help  '

        #region ' tokens parsing '

        /// <summary>
        /// Accepts any index at or beyond the last token of the list. Example: with 5 tokens, index
        /// 4 passes and index 3 throws on token 3.
        /// </summary>
        public static void EnsureEndOfList(TokenList aTokenList, int aTokenIndex)
        {
            if (aTokenIndex >= (aTokenList.Tokens.Count - 1))
            {
                return;
            }

            Token lToken = aTokenList.GetToken(aTokenIndex);
            throw new ParseException(lToken, "Expected end of list but found '{0}'", lToken.Value);
        }


        /// <summary>
        /// Reads at least one object and returns the index of the closing delimiter.
        /// </summary>
        public static int ParseObjectList(TokenList aTokens, int aTokenIndex, ICollection<Guid> aGuidList)
        {
            do
            {
                aTokenIndex = ParseAndAddObject(aTokens, aTokenIndex, aGuidList);
            }
            while (!ParseSeparatorOrEndOfList(aTokens, ref aTokenIndex));

            return aTokenIndex;
        }

        /// <summary>
        /// Returns true at a delimiter without moving past it, and false after stepping over a
        /// separator; anything else throws. Callers loop as 'do item while not end', so a list
        /// needs a separator between each pair of items.
        /// </summary>
        public static bool ParseSeparatorOrEndOfList(TokenList aTokens, ref int aTokenIndex)
        {
            Token lToken;

            lToken = aTokens.GetToken(aTokenIndex);

            if (lToken is DelimiterToken)
            {
                return true;
            }

            if (!lToken.IsOperatorToken(OperatorToken.OperatorKind.Separator))
            {
                throw new ParseException(lToken, "A separator ',' was expected but '{0}' was found", lToken.Value);
            }

            aTokenIndex++;
            return false;
        }

        /// <summary>
        /// A GUID reference is added directly, while a tech-name reference and a bare identifier
        /// are both resolved by name. Each case consumes exactly one token.
        /// </summary>
        public static int ParseAndAddObject(TokenList aTokens, int aTokenIndex, ICollection<Guid> aGuidList)
        {
            Token lToken;
            ReferenceToken lRefToken;
            IdentifierToken lIdentToken;

            lToken = aTokens.GetToken(aTokenIndex);
            lRefToken = lToken as ReferenceToken;

            if (lRefToken != null)
            {
                switch (lRefToken.Kind)
                {
                    case ReferenceKind.Guid:
                        aGuidList.Add(lRefToken.Guid);
                        break;

                    case ReferenceKind.TechName:
                        AddGuidFromTechName(aGuidList, lRefToken, lRefToken.TechName);
                        break;

                    default:
                        // Any other reference kind is rejected.
                        throw new ParseException(lToken, "References of type '{0}' are not supported.", lRefToken.Kind);
                }

                return aTokenIndex + 1;
            }
            
            lIdentToken = lToken as IdentifierToken;

            if (lIdentToken != null)
            {
                AddGuidFromTechName(aGuidList, lIdentToken, lIdentToken.Identifier);
                return aTokenIndex + 1;
            }

            throw new ParseException(lToken, "Unexpected token '{0}' found then a reference was expected", lToken.Value);
        }

        public static void AddGuidFromTechName(ICollection<Guid> aGuidList, Token aRefToken, string aTechName)
        {
            Guid lGuid;
            // lHitCount is the number of objects matching the name, and lGuid is used only when
            // that count is exactly 1.
            var lHitCount = ApiHelper.ResolveObjectTechName(aTechName, out lGuid);

            // Zero hits and ambiguous names both throw with the count, so nothing is added.
            if (lHitCount != 1)
            {
                throw new ParseException(aRefToken, "'{0}' does not refer to a single object. {1} hits where found", aTechName, lHitCount);
            }

            aGuidList.Add(lGuid);
        }


        /// <summary>
        /// Only Equal and NotEqual are limited to one element; other relations pass with any count,
        /// including zero.
        /// </summary>
        public static void EnsureSingleElementForEquality(TokenList aTokens, int aStartToken, CommonFilterRelation aRelation, int aCount)
        {
            if ((aRelation == CommonFilterRelation.Equal) || (aRelation == CommonFilterRelation.NotEqual))
            {
                if (aCount > 1)
                {
                    throw new ParseException(aTokens.GetToken(aStartToken), "Only one element is allowed for equal and not equal relations but found {0} elements", aCount);
                }
            }
        }

        #endregion
    }
}
