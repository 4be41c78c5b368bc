/*
 * Parses Compare arguments into a filter chosen by the field's data type. Text expects a relation,
 * a literal compare string and an optional option string. Slot and Strip expect a relation
 * followed by an object list. Each branch accepts only the relations in its own allowed array and
 * gives the filter a readable Name.
 */
using System;
using Elravo.Api.Filters;
using Elravo.Api.Parsing;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing.Functions
{
    public class CompareFunc : QueryFunction
    {
        private static readonly CommonFilterRelation[] AllowedTextRelations =
        {   
            CommonFilterRelation.Equal,
            CommonFilterRelation.NotEqual,
            CommonFilterRelation.Less,
            CommonFilterRelation.LessOrEqual,
            CommonFilterRelation.Greater,
            CommonFilterRelation.GreaterOrEqual,
            CommonFilterRelation.BeginsWith,
            CommonFilterRelation.DoesNotBeginWith,
            CommonFilterRelation.EndsWith,
            CommonFilterRelation.DoesNotEndWith,
            CommonFilterRelation.Contains,
            CommonFilterRelation.DoesNotContain,
            CommonFilterRelation.ContainsAny,
            CommonFilterRelation.ContainsNonOf,
            CommonFilterRelation.ContainsAll,
            CommonFilterRelation.MatchRegex,
            CommonFilterRelation.DoesNotMatchRegex,
            CommonFilterRelation.IsSet,
            CommonFilterRelation.IsNotSet,
        };

        private static readonly CommonFilterRelation[] AllowedSlotRelations =
        {
            CommonFilterRelation.Equal,
            CommonFilterRelation.NotEqual,
            CommonFilterRelation.ContainsAny,
            CommonFilterRelation.ContainsNonOf,
        };

        private static readonly CommonFilterRelation[] AllowedStripRelations =
        {
            CommonFilterRelation.ContainsAny,
            CommonFilterRelation.ContainsNonOf,
            CommonFilterRelation.ContainsAll,
        };

        public CompareFunc()
        {
            FunctionName = "Compare";
            // Lists the same three data types that the switch in CreateSearchFilter handles.
            AllowedPropertyTypes = new[] {
                PropertyDataType.Text,
                PropertyDataType.Slot,
                PropertyDataType.Strip };
        }

        public override Elravo.ModelFramework.Search.FilterBase CreateSearchFilter(FieldDescriptor aField, TokenList aTokens)
        {
            switch (aField.DataType)
            {
                #region Datatype TEXT
                case PropertyDataType.Text:
                    // 1.) One-liner
                    //                <propertyName-identifier> :|'DisplayName', 'Methods', 'TechnicalName','Id', 'Tags'
                    //                <comparison-operator>     :=, <>, >=, <=  
                    //                <text-to-compare>         :|'hansi', 'hedi', null
                    //                <optional-case-sensitive  :'case-sensitive'
                    // Example query: Compare( 'DisplayName' := 'hansi', 'case-sensitive' )

                    if (String.IsNullOrEmpty(aField.FieldName))
                    {
                        // An empty field name becomes a null field, which the Name below reports
                        // as AnyText().
                        aField = null; //We change this to null filter
                    }

                    var textQuery = new TextPropertyFilter {
                        IsCaseSensitive = false,
                        Field = aField
                    };

                    CommonFilterRelation relation;
                    // Reads the relation at index 0, rejects any relation not in
                    // AllowedTextRelations, and returns the index of the first argument.
                    var position = ParsingHelper.ParseRelation(aTokens, 0, AllowedTextRelations, out relation);
                    // The post-increment leaves position just past the compare string.
                    var tkn = aTokens.GetToken(position++);
                    var txtTkn = tkn as LiteralStringToken;
                    if (txtTkn == null)
                    {
                        throw new ParseException(tkn, "Expecting a literal string but found '{0}'", tkn.Value);
                    }
                    textQuery.CompareText = txtTkn.LiteralText;
                    textQuery.Relation = relation;

                    // A false result means a separator followed, so a second argument exists and
                    // is read as an option.
                    if (!ParsingHelper.ParseSeparatorOrEndOfList(aTokens, ref position))
                    {
                        tkn = aTokens.GetToken(position);
                        txtTkn = tkn as LiteralStringToken;
                        if (txtTkn == null)
                        {
                            throw new ParseException(tkn, "Additional option for text compares require them to be written as literal string. but found '{0}'", tkn.Value);
                        }
                        position++;
                        // 'case-sensitive' in any case turns case sensitivity on; other text leaves it off.
                        textQuery.IsCaseSensitive = txtTkn.LiteralText.Equals("case-sensitive", StringComparison.InvariantCultureIgnoreCase);
                    }

                    // Any token after the option raises a parse error; for example, a third string
                    // argument fails here.
                    ParsingHelper.EnsureEndOfList(aTokens, position);
                    textQuery.Name = string.Format("Compare<Text>( {0}, {1}, '{2}')", aField == null ? "AnyText()" : aField.ToString(), textQuery.Relation, textQuery.CompareText);
                    return textQuery;
                #endregion

                #region Datatype SLOT
                case PropertyDataType.Slot:
                    // 1.) Analyze syntax
                    // Example query: compare('Race.Rule', Equal, 'Race.Human', 'Race.Half-Orque', ...)
                    int firstParameter = ParsingHelper.ParseRelation(aTokens, 0, AllowedSlotRelations, out relation);
                    var filter = new RefSlotPropertyFilter {Field = aField, Relation = relation};
                    // Fills ObjectGuids. The count is then passed on, so the next check can weigh
                    // the number of references against the relation.
                    ParsingHelper.ParseObjectList(aTokens, firstParameter, filter.ObjectGuids);
                    ParsingHelper.EnsureSingleElementForEquality(aTokens, firstParameter, relation, filter.ObjectGuids.Count);
                    filter.Name = string.Format("Compare<Slot>({0}, {1}, {2} references)", aField, filter.Relation, filter.ObjectGuids.Count);
                    return filter;
                #endregion

                #region Datatype STRIP

                case PropertyDataType.Strip:
                    // 1.) Analyze syntax
                    // Example query: compare('Fabula', Contains, true)
                    int nextPos = ParsingHelper.ParseRelation(aTokens, 0, AllowedStripRelations, out relation);

                    var stripFilter = new RefStripPropertyFilter { Field = aField, Relation = relation };
                    // Keeps the returned position, so EnsureEndOfList can reject anything that
                    // follows the object list.
                    nextPos = ParsingHelper.ParseObjectList(aTokens, nextPos, stripFilter.ObjectGuids);

                    ParsingHelper.EnsureEndOfList(aTokens, nextPos);
                    stripFilter.Name = string.Format("Compare<Strip>({0}, {1}, {2} references)", aField, stripFilter.Relation, stripFilter.ObjectGuids.Count);
                    return stripFilter;

                #endregion

                default:
                    // Any other data type fails with a ParseException positioned at the first
                    // token.
                    throw new ParseException (aTokens.GetToken(0), "Invalid data-type '{0}' found in 'Compare'", aField.DataType);
            }
        }
    }
}
