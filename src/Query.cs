/*
 * Parses a small SQL-like command text and turns it into a configured Searcher. ExecuteReader and
 * ExecuteNonQuery each re-tokenize CommandText through ParseQuery, which resets the parse state,
 * dispatches on the first token to ParseSelect, ParseUpdate, ParseDelete or ParseInsert, and then
 * calls BuildSearcher. The parse methods share the tokenizer and pass along a running token index,
 * each returning the index just past what it consumed. BuildSearcher resolves the FROM starting
 * point to a root id, attaches a traversal emitter and a result sink, and has FilterGraphBuilder
 * build filters from the parsed WHERE expression.
 */
using System;
using System.Collections.Generic;
using Elravo.Api.Criteria;
using Elravo.Api.Parsing;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;
using Elravo.Utils;
using Elravo.Utils.Exceptions;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api
{
    public class Query
    {
        #region Sub-Types

        /// <summary>
        /// Parser for an optional section: takes the index after the keyword and returns the index
        /// after the section.
        /// </summary>
        private delegate Int32 ParseMethod(Int32 aTokenIndex);

        /// <summary>
        /// Pairs a reserved word with the parser for the section it introduces.
        /// </summary>
        private struct ParseStruct
        {
            public ReservedWordToken.ReservedWords mWord;
            public ParseMethod mParse;
        }

        public enum QueryType
        {
            Unspecified,
            Select,
            Update,
            Delete,
            Insert
        }

        #endregion

        #region Fields

        private List<FieldDescriptor> mFieldList;

        private List<FieldDescriptor> mSortList;

        /// <summary>
        /// Set by ParseStartingPoint; mStartingPointTokenIndex keeps its token so BuildSearcher can
        /// report resolution errors at that token.
        /// </summary>
        private ObjectReference mStartingPoint;

        private Int32 mStartingPointTokenIndex;

        private FieldDescriptor mGroupByField;

        /// <summary>
        /// The parsed WHERE expression; stays null when the query has no WHERE.
        /// </summary>
        private CriteriaNode mExpression;

        private Searcher mSearcher;

        private SearchSink mResultSink;

        private Tokenizer mTokenizer;

        /// <summary>
        /// Index of the last token; the end checks treat positions at or past it as the end of the
        /// query.
        /// </summary>
        private Int32 mEosTokenIndex;

        private QueryType mQueryType;

        /// <summary>
        /// Sections that may follow the starting point, tried in array order; only WHERE is listed,
        /// so any other keyword there reaches EnsureEndOfQuery and fails.
        /// </summary>
        private readonly ParseStruct[] mOptionalSections;

        #endregion

        #region Properties

        public String CommandText { get; set; }

        #endregion

        #region Constructors

        public Query()
        {
            mOptionalSections = new[]
            {
                new ParseStruct { mWord = ReservedWordToken.ReservedWords.Where, mParse = ParseWhere }
            };
        }

        public Query(String aQueryString)
            : this()
        {
            CommandText = aQueryString;
        }

        #endregion

        #region Parsing

        private void ParseQuery(Boolean aNeedSelect)
        {
            // Null and empty text are both rejected, reported at position 1,1.
            if (String.IsNullOrEmpty(CommandText))
            {
                throw new ParseException(1, 1, "CommandText of query is empty.");
            }

            // Reset so the same Query can run again without keeping the previous parse's starting
            // point, fields or expression.
            mStartingPoint = null;
            mFieldList = new List<FieldDescriptor>();
            mSortList = new List<FieldDescriptor>();
            mGroupByField = null;
            mExpression = null;

            mTokenizer = new Tokenizer();
            mTokenizer.ParseText(CommandText);
            mEosTokenIndex = mTokenizer.Tokens.Count - 1;

            // With aNeedSelect true only SELECT is accepted; with false only UPDATE, DELETE or
            // INSERT; a first token outside that set falls through to the
            // InvalidOperationException.
            if (aNeedSelect)
            {
                if (mTokenizer.Tokens[0].IsReservedWord(ReservedWordToken.ReservedWords.Select))
                {
                    ParseSelect(0);
                    BuildSearcher();
                    return;
                }
            }
            else
            {
                if (mTokenizer.Tokens[0].IsReservedWord(ReservedWordToken.ReservedWords.Update))
                {
                    ParseUpdate(0);
                    BuildSearcher();
                    return;
                }
                if (mTokenizer.Tokens[0].IsReservedWord(ReservedWordToken.ReservedWords.Delete))
                {
                    ParseDelete(0);
                    BuildSearcher();
                    return;
                }
                if (mTokenizer.Tokens[0].IsReservedWord(ReservedWordToken.ReservedWords.Insert))
                {
                    ParseInsert(0);
                    BuildSearcher();
                    return;
                }
            }
            throw new InvalidOperationException("No valid command found");
        }

        private void ParseSelect(Int32 aTokenIndex)
        {
            mQueryType = QueryType.Select;
            // Example: for "SELECT * FROM project WHERE x", ParseFieldList reads '*' at index 1
            // and returns 2, FROM sits at 2, ParseStartingPoint reads 'project' at 3 and returns
            // 4, and WHERE at 4 hands index 5 to ParseWhere.
            aTokenIndex++;
            aTokenIndex = ParseFieldList(aTokenIndex);

            // An index at or past the last token means nothing is left where FROM should be.
            if (aTokenIndex >= mEosTokenIndex)
            {
                throw new ParseException(mTokenizer.GetToken(aTokenIndex), "Expecting 'FROM' clause, but reached end of text");
            }

            var token = mTokenizer.GetToken(aTokenIndex);
            if (!token.IsReservedWord(ReservedWordToken.ReservedWords.From))
            {
                throw new ParseException(token, "Expecting 'FROM' clause, but found '{0}'", token.Value);
            }
            aTokenIndex++;
            aTokenIndex = ParseStartingPoint(aTokenIndex);

            // Each section is checked once, in array order, at the current position; reaching end
            // of stream returns at once without the final end check.
            for (Int32 sectionIndex = 0; sectionIndex < mOptionalSections.Length; sectionIndex++)
            {
                token = mTokenizer.GetToken(aTokenIndex);
                if (token.IsEndOfStream())
                {
                    return;
                }
                if (token.IsReservedWord(mOptionalSections[sectionIndex].mWord))
                {
                    // The section parser starts after the keyword and returns where the next
                    // section may begin.
                    aTokenIndex = mOptionalSections[sectionIndex].mParse(aTokenIndex + 1);
                }
            }

            EnsureEndOfQuery(aTokenIndex);
        }

        private void ParseUpdate(Int32 aTokenIndex)
        {
            mQueryType = QueryType.Update;
            aTokenIndex++;
            // UPDATE takes a starting point and then requires the SET keyword.
            aTokenIndex = ParseStartingPoint(aTokenIndex);

            var token = mTokenizer.GetToken(aTokenIndex);
            if (!token.IsReservedWord(ReservedWordToken.ReservedWords.Set))
            {
                throw new ParseException(token, "Expecting 'FROM' clause, but found '{0}'", token.Value);
            }
            aTokenIndex++;

            // No assignment list is read after SET, so any text after it fails this check.
            EnsureEndOfQuery(aTokenIndex);
        }

        private void ParseDelete(Int32 aTokenIndex)
        {
            mQueryType = QueryType.Delete;
            aTokenIndex++;
            // DELETE takes only a starting point; any further token is rejected.
            aTokenIndex = ParseStartingPoint(aTokenIndex);
            EnsureEndOfQuery(aTokenIndex);
        }

        private void ParseInsert(Int32 aTokenIndex)
        {
            mQueryType = QueryType.Insert;
            aTokenIndex++;
            // INSERT takes only a starting point; any further token is rejected.
            aTokenIndex = ParseStartingPoint(aTokenIndex);
            EnsureEndOfQuery(aTokenIndex);
        }

        private void EnsureEndOfQuery(Int32 aTokenIndex)
        {
            // Passes when the index is at or past the last token; otherwise the token found there
            // is named in the error.
            if (aTokenIndex < mEosTokenIndex)
            {
                var token = mTokenizer.GetToken(aTokenIndex);
                throw new ParseException(token, "Expecting end of query, but found '{0}'", token.Value);
            }
        }

        private Int32 ParseFieldList(Int32 aTokenIndex)
        {
            mFieldList = new List<FieldDescriptor>();
            var token = mTokenizer.GetToken(aTokenIndex);
            // Only '*' is accepted as the field list; it leaves mFieldList empty and returns the
            // index after it, and any other token raises a ParseException.
            if (token.IsOperatorToken(OperatorToken.OperatorKind.FullWildCard))
            {
                if (mFieldList.Count == 0)
                {
                    return aTokenIndex + 1;
                }
                throw new ParseException(token, "The field wildcard '*' is only allowed when used as the only field specifier");
            }
            throw new ParseException(token, "Currently only the column wild-card '*' is supported for selects, but '{0}' was found.", token.Value);
        }

        private Int32 ParseFieldName(Int32 aTokenIndex, Boolean aAllowWildcard, Boolean aInvertAllowed, out FieldDescriptor aFieldDescriptor)
        {
            return ParsingHelper.ParseFieldName(mTokenizer, aTokenIndex, aAllowWildcard, aInvertAllowed, out aFieldDescriptor);
        }

        private Int32 ParseStartingPoint(Int32 aTokenIndex)
        {
            var token = mTokenizer.GetToken(aTokenIndex);

            // Reference tokens carry either a GUID or a technical name; any other reference kind
            // is rejected.
            var referenceToken = token as ReferenceToken;
            if (referenceToken != null)
            {
                switch (referenceToken.Kind)
                {
                    case ReferenceKind.Guid:
                        mStartingPoint = new ObjectReference(referenceToken.Guid);
                        break;
                    case ReferenceKind.TechName:
                        mStartingPoint = new ObjectReference(referenceToken.TechName, ReferenceKind.TechName);
                        break;
                    default:
                        throw new ParseException(token, "Unexpected reference type '{0}' found", referenceToken.Kind);
                }
                mStartingPointTokenIndex = aTokenIndex;
                aTokenIndex++;
                return aTokenIndex;
            }

            var identifierToken = token as IdentifierToken;
            if (identifierToken != null)
            {
                // A bare identifier becomes a reserved name, resolved later in BuildSearcher to
                // the open project or a system folder.
                mStartingPoint = new ObjectReference(identifierToken.Identifier, ReferenceKind.ReservedName);
                mStartingPointTokenIndex = aTokenIndex;
                aTokenIndex++;
                return aTokenIndex;
            }

            throw new ParseException(token, "Unexpected token found");
        }

        private Int32 ParseGroupBy(Int32 aTokenIndex)
        {
            var token = mTokenizer.GetToken(aTokenIndex);
            if (!token.IsReservedWord(ReservedWordToken.ReservedWords.By))
            {
                throw new ParseException(token, "Expected 'BY' but found '{0}'", token.Value);
            }
            aTokenIndex++;
            aTokenIndex = ParseFieldName(aTokenIndex, false, false, out mGroupByField);
            return aTokenIndex;
        }

        private Int32 ParseOrderBy(Int32 aTokenIndex)
        {
            var token = mTokenizer.GetToken(aTokenIndex);
            if (!token.IsReservedWord(ReservedWordToken.ReservedWords.By))
            {
                throw new ParseException(token, "Expected 'BY' but found '{0}'");
            }
            aTokenIndex++;

            // Reads fields joined by separators; each defaults to Ascending unless followed by ASC
            // or DESC, another reserved word there raises a ParseException, and the first token
            // that is not a separator ends the list and its index is returned.
            while (true)
            {
                FieldDescriptor sortField;
                aTokenIndex = ParseFieldName(aTokenIndex, false, false, out sortField);
                sortField.SortDirection = SortDirection.Ascending;

                token = mTokenizer.GetToken(aTokenIndex);
                var wordToken = token as ReservedWordToken;
                if (wordToken != null)
                {
                    switch (wordToken.Word)
                    {
                        case ReservedWordToken.ReservedWords.Asc:
                            sortField.SortDirection = SortDirection.Ascending;
                            break;
                        case ReservedWordToken.ReservedWords.Desc:
                            sortField.SortDirection = SortDirection.Descending;
                            break;
                        default:
                            throw new ParseException(token, "Expecting 'ASC' or 'DESC' but found '{0}'", token.Value);
                    }
                    aTokenIndex++;
                    token = mTokenizer.GetToken(aTokenIndex);
                }

                mSortList.Add(sortField);

                if (!token.IsOperatorToken(OperatorToken.OperatorKind.Separator))
                {
                    return aTokenIndex;
                }
                aTokenIndex++;
            }
        }

        private Int32 ParseWhere(Int32 aTokenIndex)
        {
            // The parser gets the end index so it stops before the end of stream; the index it
            // returns is where the optional-section loop continues.
            var parser = new WhereClauseParser(mTokenizer, aTokenIndex, mEosTokenIndex);
            aTokenIndex = parser.Parse();
            mExpression = parser.Expression;
            return aTokenIndex;
        }

        #endregion

        #region Execution

        public Int32 ExecuteNonQuery()
        {
            // INSERT also parses here and only then fails the type check; a valid UPDATE or DELETE
            // runs no search and the result is 0.
            ParseQuery(false);
            if (mQueryType != QueryType.Update && mQueryType != QueryType.Delete)
            {
                throw new InvalidOperationException("Query is expected to be a UPDATE or DELETE statement");
            }
            return 0;
        }

        public ResultSet ExecuteReader()
        {
            ParseQuery(true);
            if (mQueryType != QueryType.Select)
            {
                throw new InvalidOperationException("Query is expected to be a SELECT statement");
            }
            // The search fills the sink created in BuildSearcher, whose result set is returned.
            mSearcher.Execute(null);
            return mResultSink.ResultSet;
        }

        private void BuildSearcher()
        {
            mSearcher = new Searcher();

            // Defaults to the open project's id, which stays in use when no starting point was
            // parsed.
            Guid startId = Guid.Empty;
            if (RootModel.Instance != null && RootModel.Instance.CurrentProjectInterface != null)
            {
                startId = RootModel.Instance.CurrentProjectInterface.Id;
            }

            if (mStartingPoint != null)
            {
                switch (mStartingPoint.Kind)
                {
                    case ReferenceKind.Guid:
                        startId = mStartingPoint.Id;
                        break;
                    case ReferenceKind.TechName:
                        // Only a result of exactly 1 is accepted; any other result is reported at
                        // the starting point token.
                        Int32 resolveResult = ApiHelper.ResolveObjectTechName(mStartingPoint.Value, out startId);
                        if (resolveResult != 1)
                        {
                            throw new ParseException(mTokenizer.GetToken(mStartingPointTokenIndex), "Model with technical name '{0}' not found", mStartingPoint.Value);
                        }
                        break;
                    case ReferenceKind.ReservedName:
                        // Compared case-insensitively, so "PROJECT" and "project" both select the
                        // open project.
                        if (mStartingPoint.Value.Equals("project", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (RootModel.Instance.CurrentProjectInterface == null)
                            {
                                throw new ParseException(mTokenizer.GetToken(mStartingPointTokenIndex), "No project is open");
                            }
                            startId = RootModel.Instance.CurrentProjectInterface.Id;
                        }
                        else
                        {
                            // Any other reserved name is looked up as a system folder; Guid.Empty
                            // from the lookup means no folder by that name.
                            startId = ModelTypeRegistry.GetSystemFolderGuid(mStartingPoint.Value);
                            if (startId == Guid.Empty)
                            {
                                throw new ParseException(mTokenizer.GetToken(mStartingPointTokenIndex), "Named system folder with name '{0}' not found", mStartingPoint.Value);
                            }
                        }
                        break;
                    default:
                        throw new NotImplementedException(String.Format("Unknown reference type '{0}' for starting point", mStartingPoint.Kind));
                }
            }

            // The id stays empty only when no project is open and no starting point was parsed.
            DebugUtils.Verify(startId != Guid.Empty, "Search starting point should not be empty");

            var emitter = new SimpleOdtTraversalEmitter();
            emitter.RootId = startId;
            mSearcher.SetEmitter(emitter);

            mResultSink = new SearchSink();
            mSearcher.SetSink(mResultSink);

            var graphBuilder = new FilterGraphBuilder();
            // The filter graph is built last, from mExpression, which is null when no WHERE was
            // parsed.
            graphBuilder.BuildGraph(mSearcher, mExpression);
        }

        #endregion
    }
}
