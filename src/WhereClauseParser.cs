/*
 * Parses a where clause from a Tokenizer's tokens, starting at a given index, into a CriteriaNode
 * tree by recursive descent. BooleanExpression builds OR lists of BooleanTerm results and
 * BooleanTerm builds AND lists of BooleanFactor results, so AND binds tighter: "a = 1 or b = 2 and
 * c" becomes Or[a = 1, And[b = 2, c]]. All levels share the mCurrentIdx cursor and move it past
 * what they consume. Parse resets the cursor and nesting level and returns the index where parsing
 * stopped. Leaf conditions are built by handlers looked up in QueryFunctionRegistry.
 */
using System;
using Elravo.Api.Criteria;
using Elravo.Api.Parsing;
using Elravo.Api.Parsing.Functions;
using Elravo.Utils.Exceptions;

namespace Elravo.Api
{
	public class WhereClauseParser
	{
		private readonly Tokenizer mTokenizer;
		private readonly int mStartIndex;
		/// <summary>
		/// BooleanFactor returns null at this index instead of reading a token. An empty range
		/// therefore leaves Expression null, and an AND or OR just before it throws.
		/// </summary>
		private readonly int mEosTokenIndex;

		private int mCurrentIdx;
		/// <summary>
		/// Counts the parentheses BooleanFactor has entered; it goes back to zero after each
		/// balanced group.
		/// </summary>
		private int mNestingLevel;

		public CriteriaNode Expression { get; private set; }

		internal WhereClauseParser( Tokenizer aTokenizer, int aStartIndex, int aEosTokenIndex )
		{
			mTokenizer = aTokenizer;
			mStartIndex = aStartIndex;
			mEosTokenIndex = aEosTokenIndex;
		}

		public int Parse( )
		{
			mCurrentIdx = mStartIndex;
			mNestingLevel = 0;

			Expression = BooleanExpression( );

			return mCurrentIdx;
		}

		private bool IsOrToken( )
		{
			return mTokenizer.GetToken( mCurrentIdx ).IsReservedWord( ReservedWordToken.ReservedWords.Or );
		}

		private bool IsAndToken( )
		{
			return mTokenizer.GetToken( mCurrentIdx ).IsReservedWord( ReservedWordToken.ReservedWords.And );
		}

		/// <summary>
		/// Scans forward from the cursor, whose opening parenthesis is already consumed, counting
		/// nested parentheses, and returns the index of the last token before the matching ")". For
		/// "f ( x , g ( ) )" with the cursor on x it returns the index of g's ")". Reaching the end
		/// of the stream throws at aStartToken.
		/// </summary>
		private int FindEndToken( Token aStartToken )
		{
			int lParNest = 1;
			int i = mCurrentIdx;
			while ( true )
			{
				Token lToken = mTokenizer.GetToken( i );

				if ( lToken.IsEndOfStream( ) )
				{
					throw new ParseException( aStartToken, "Unexpected end of query while searching for the end of parameter list starting here" );
				}
				if ( lToken.IsCloseParenthesis( ) )
				{
					lParNest -= 1;
					if ( lParNest == 0 )
					{
						return i - 1;
					}
				}
				if ( lToken.IsOpenParenthesis( ) )
				{
					lParNest += 1;
				}

				i += 1;
			}
		}

		/// <summary>
		/// Finds the last token of a comparison value. It stops before the end of the stream,
		/// before any reserved word other than True and False (such as AND or OR), or before a ")"
		/// that closes a group opened outside the value. In "a = 5 and b" the value is just 5; in
		/// "(a = f(1))" the inner parentheses stay part of the value.
		/// </summary>
		private int FindRelOpEndToken( )
		{
			int lParNest = 0;
			int i = mCurrentIdx;
			while ( true )
			{
				Token lToken = mTokenizer.GetToken( i );

				if ( lToken.IsEndOfStream( ) )
				{
					return i - 1;
				}
				ReservedWordToken lWordToken = lToken as ReservedWordToken;
				if ( lWordToken != null )
				{
					if ( lWordToken.Word != ReservedWordToken.ReservedWords.True && lWordToken.Word != ReservedWordToken.ReservedWords.False )
					{
						return i - 1;
					}
				}
				if ( lToken.IsCloseParenthesis( ) )
				{
					if ( lParNest == 0 )
					{
						return i - 1;
					}

					lParNest -= 1;
				}
				if ( lToken.IsOpenParenthesis( ) )
				{
					lParNest += 1;
				}

				i += 1;
			}
		}

		private CriteriaNode BooleanExpression( )
		{
			OrCriteriaList lTermList = new OrCriteriaList();

			lTermList.Terms.Add( BooleanTerm( ) );
			while ( IsOrToken( ) )
			{
				mCurrentIdx += 1;
				// A null term here means the end index was reached right after OR, and the error
				// is reported at the OR token.
				lTermList.Terms.Add( BooleanTerm( ) ?? throw new ParseException( mTokenizer.GetToken( mCurrentIdx - 1 ), "Expected a condition after OR" ) );
			}

			// A single term is returned as is rather than wrapped in a one-element list.
			if ( lTermList.Terms.Count == 1 )
			{
				return lTermList.Terms[ 0 ];
			}
			return lTermList;
		}

		private CriteriaNode BooleanTerm( )
		{
			AndCriteriaList lFactorList = new AndCriteriaList();

			lFactorList.Terms.Add( BooleanFactor( ) );
			while ( IsAndToken( ) )
			{
				mCurrentIdx += 1;
				lFactorList.Terms.Add( BooleanFactor( ) ?? throw new ParseException( mTokenizer.GetToken( mCurrentIdx - 1 ), "Expected a condition after AND" ) );
			}

			if ( lFactorList.Terms.Count == 1 )
			{
				return lFactorList.Terms[ 0 ];
			}
			return lFactorList;
		}

		/// <summary>
		/// Reads one condition and moves the cursor past it. The condition is a parenthesized
		/// expression, a function call, a bare boolean column, or a column with a comparison
		/// operator and value. Anything not starting with "(" or an identifier throws.
		/// </summary>
		private CriteriaNode BooleanFactor( )
		{
			if ( mCurrentIdx == mEosTokenIndex )
			{
				return null;
			}

			Token lToken = mTokenizer.GetToken( mCurrentIdx++ );

			if ( lToken.IsOpenParenthesis( ) )
			{
				CriteriaNode lExpression;

				mNestingLevel += 1;
				lExpression = BooleanExpression( );

				lToken = mTokenizer.GetToken( mCurrentIdx++ );
				if ( !lToken.IsCloseParenthesis( ) )
				{
					throw new ParseException( lToken, "Expected ')' but found '{0}'", lToken.Value );
				}
				mNestingLevel -= 1;
				if ( mNestingLevel < 0 )
				{
					throw new ParseException( lToken, "Parenthesis underrun." );
				}

				return lExpression ;
			}
			else
			{
				FieldDescriptor lFieldDescriptor = new FieldDescriptor();

				IdentifierToken lIdTok = lToken as IdentifierToken;
				if ( lIdTok != null )
				{
					lFieldDescriptor.EntryToken = lIdTok;

					// Peeks without consuming: an opening parenthesis makes the identifier a
					// function name, anything else makes it a column.
					lToken = mTokenizer.GetToken( mCurrentIdx );
					if ( lToken.IsOpenParenthesis( ) )
					{
						// check function name
						QueryFunction lHandler = QueryFunctionRegistry.GetFunctionHandler( lIdTok.Identifier);
						if (lHandler == null)
						{
							throw new ParseException(lIdTok, "Expected a valid function name but found '{0}'", lIdTok.Identifier );
						}

						mCurrentIdx += 1;

						FilterCriteria lFilterCrit = new FilterCriteria();
						FieldDescriptor lFuncParamFieldDescriptor = null;

						// if the function to handle is of kind Property, the first parameter should be a column name
						if (lHandler.IsPropertyFuntion)
						{
							lFuncParamFieldDescriptor = new FieldDescriptor();

							if ( lIdTok.Identifier.Equals("Compare", StringComparison.InvariantCultureIgnoreCase))
							{
								// check for Compare(AnyText())
								Token lTok = mTokenizer.GetToken(mCurrentIdx);
								if (lTok is IdentifierToken && (lTok as IdentifierToken).Identifier.Equals("AnyText", StringComparison.InvariantCultureIgnoreCase) && mTokenizer.GetToken(mCurrentIdx + 1).IsOpenParenthesis() && mTokenizer.GetToken(mCurrentIdx + 2).IsCloseParenthesis())
								{
									// Compare(AnyText())
									mCurrentIdx += 3;
									lFuncParamFieldDescriptor.DataType = PropertyDataType.kText;
								}
								else
								{
									// Compare(someField)
									mCurrentIdx = ParsingHelper.ParseFieldName(mTokenizer, mCurrentIdx, out lFuncParamFieldDescriptor);
								}
							}
							else
							{
								// some other property function, get the column name
								mCurrentIdx = ParsingHelper.ParseFieldName(mTokenizer, mCurrentIdx, out lFuncParamFieldDescriptor);
							}

							Token lSepToken = mTokenizer.GetToken( mCurrentIdx );
							// set mCurrendIdx to start of expression / value
							if ( lSepToken.IsOperatorToken( OperatorToken.OperatorKind.Separator ) )
							{
								mCurrentIdx += 1;
							}
							else if ( !lSepToken.IsCloseParenthesis( ) )
							{
								throw new ParseException( lSepToken, "Expecting ',' or ')' but found '{0}'", lSepToken.Value );
							}
						}

						// lToken is still the function's "(" and serves as the error position. The
						// parameter list is empty when the returned end index is one below the
						// cursor.
						int lFuncParamsEndIndex = FindEndToken( lToken );
						TokenList lParamTokenList = new TokenList( mTokenizer, mCurrentIdx, lFuncParamsEndIndex );

						// Columns not already typed by Compare(AnyText()) are looked up before the
						// handler builds the filter.
						if (lFuncParamFieldDescriptor != null && lFuncParamFieldDescriptor.DataType == PropertyDataType.kUndefined)
						{
							ModelTypeRegistry.SetupColumnType(lFuncParamFieldDescriptor);
						}

						lFilterCrit.SearchFilter = lHandler.CreateSearchFilter(lFuncParamFieldDescriptor, lParamTokenList);

						// The end index plus one is the closing ")", so plus two is the token
						// after it. For f ( x ) at indexes 0 to 3, the end index is 2 and the
						// cursor becomes 4.
						mCurrentIdx = lFuncParamsEndIndex + 2;

						return lFilterCrit;
					}
					else
					{
						lFieldDescriptor.FieldName = lIdTok.Identifier;

						// With a qualifier operator between two identifiers, the first becomes
						// FeatureName and the second FieldName.
						if ( lToken.IsOperatorToken( OperatorToken.OperatorKind.Qualifier ) )
						{
							mCurrentIdx += 1;
							lToken = mTokenizer.GetToken( mCurrentIdx );
							IdentifierToken lIdTok2 = lToken as IdentifierToken;
							if ( lIdTok2 == null )
							{
								throw new ParseException( lToken, "Expecting an identifier but found '{0}'", lToken.Value );
							}
							mCurrentIdx += 1;
							lFieldDescriptor.FeatureName = lFieldDescriptor.FieldName;
							lFieldDescriptor.FieldName = lIdTok2.Identifier;
						}

						// do we have a relop here?
						lToken = mTokenizer.GetToken( mCurrentIdx );
						OperatorToken lOpTok = lToken as OperatorToken;

						// No operator follows, for example because AND or ")" comes next. The
						// column must then be boolean and is tested by the default boolean handler
						// with no operator or value.
						if ( lOpTok == null ) // plain boolean
						{
							PropertyDataType lDataType = ModelTypeRegistry.SetupColumnType( lFieldDescriptor );
							if ( lDataType != PropertyDataType.kBoolean )
							{
								throw new ParseException( lIdTok, "Boolean column expected, but column of type '{0}' found", lDataType );
							}

							IDefaultRelopFunction lHandler = QueryFunctionRegistry.GetDefaultHandlerForDataType( PropertyDataType.kBoolean );
							if (lHandler == null)
							{
								throw new ParseException( lIdTok, "No default handler for data-type '{0}' found", PropertyDataType.kBoolean );
							}

							lFieldDescriptor.DataType = PropertyDataType.kBoolean;
							var lFilter = lHandler.CreateRelopSearchFilter( lFieldDescriptor, null, null );
							var lCrit = new FilterCriteria {SearchFilter = lFilter};

							return lCrit;
						}
						else
						{
							// Relies on the declared order of OperatorKind: only kinds up to NotEq
							// count as comparison operators.
							if ( lOpTok.Kind > OperatorToken.OperatorKind.NotEq )
							{
								throw new ParseException( lOpTok, "Invalid operator '{0}' found", lOpTok.Value );
							}

							mCurrentIdx += 1;

							PropertyDataType lDataType = ModelTypeRegistry.SetupColumnType( lFieldDescriptor );
							IDefaultRelopFunction lHandler = QueryFunctionRegistry.GetDefaultHandlerForDataType( lDataType );
							if ( lHandler == null )
							{
								throw new ParseException( lIdTok, "No default handler for data-type '{0}' found", lDataType );
							}
							// The value tokens run from just after the operator up to this index,
							// and the cursor then moves just past them.
							int lRelOpEnd = FindRelOpEndToken();

							lFieldDescriptor.DataType = lDataType;
							var lFilter = lHandler.CreateRelopSearchFilter(lFieldDescriptor, lOpTok,
															 new TokenList( mTokenizer, mCurrentIdx, lRelOpEnd ) );
							var lCrit = new FilterCriteria {SearchFilter = lFilter};

							mCurrentIdx = lRelOpEnd + 1;

							return lCrit;
						}
					}
				}
				else
				{
					throw new ParseException( lToken, "Expected identifier but found '{0}'", lToken.Value );
				}
			}
		}
	}
}
