/*
 * Turns query text into a list of tokens and keeps a table of line start offsets so that positions
 * can be mapped back to source lines. ParseText normalizes newlines to "\n" and builds the line
 * table. It then scans characters through a new SimpleLexer and dispatches on whitespace,
 * delimiter characters, digits and other characters to build tokens that are appended to the
 * inherited token list. After the scan, ProcessBraces links matching braces and a final
 * DelimiterToken is added. PosToLine, GetLine, GetTokensForLine and GetLinesInTokenRange all read
 * the line table and lexer, so they need ParseText to have run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elravo.Utils.Data;
using Elravo.Utils.Exceptions;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Parsing
{
	/// <summary>
	/// Holds the token list inherited from TokenList and the line table from the last ParseText
	/// call. As an IPositionedItem it reports the lexer's current line and column, so it can be
	/// passed to ParseException as the error position.
	/// </summary>
	public class Tokenizer : TokenList, IPositionedItem
	{
		#region Constants
		/// <summary>
		/// Any character listed here ends a word, identifier or number suffix in ReadUntilDelimiter
		/// and sends ParseText into its delimiter branch. Letters, digits, underscore and
		/// whitespace are not in it.
		/// </summary>
		private const string cDelimiterChars = "~!@%^&*()-+=|\\/{}[]:;\"'<>,.?^`#$";
		private const string cLineComment = "--";
		private const string cBlockComment = "/*";
		/// <summary>
		/// Only these four characters start a BraceToken. Curly braces are handled elsewhere, with
		/// '{' starting a Guid reference.
		/// </summary>
		private const string cBraceChars = "[]()";

		private const char Backtick = '`';
		private const char OpenGuid = '{';
		private const char CloseGuid = '}';
		private const char TechNamePrefix = '$';
		private const char ColorPrefix = '#';
		private const char StringDelimiter = '\'';
		private const char Colon = ':';
		private const char QuestionMark = '?';
		#endregion

		private SimpleLexer mLexer;
		/// <summary>
		/// Holds the start offset of each line in the normalized text, plus one final entry just
		/// past the last line. For "ab\nc" it is [0, 3, 5]. Entry i+1 minus entry i is the length
		/// of line i including its newline.
		/// </summary>
		private readonly List<int> mLineTable;

		public int LineNumber { get { return mLexer.LineNumber; } }
		public int ColumnNumber { get { return mLexer.ColumnNumber; } }

		public SimpleLexer Lexer { get { return mLexer; } }
		private List<int> LineTable { get { return mLineTable; } }
		/// <summary>
		/// The table holds one entry more than there are lines.
		/// </summary>
		public int Lines { get { return mLineTable.Count - 1; } }

		public Tokenizer()
		{
			mLineTable = new List<int>( );
		}

		/// <summary>
		/// Pairs each closing brace with the most recent unmatched opening brace using a stack, and
		/// links both through MatchingBrace. It throws for a closing brace with nothing open, for
		/// kinds that differ such as "( ]", and for opening braces still open at the end.
		/// </summary>
		private void ProcessBraces()
		{
			Stack<BraceToken> lBraceStack = new Stack<BraceToken>();

			foreach ( Token lToken in Tokens )
			{
				BraceToken lBT = lToken as BraceToken;
				if ( lBT != null )
				{
					switch (lBT.Form)
					{
						case BraceToken.BraceForm.Open:
							lBraceStack.Push( lBT );
							break;
						case BraceToken.BraceForm.Close:
							if ( lBraceStack.Count == 0 )
							{
								throw new ParseException(lBT, "Brace underrun while searching for open brace for: {0}", lBT);
							}

							BraceToken lPrevBT = lBraceStack.Pop( );
							if ( lPrevBT.Kind != lBT.Kind )
							{
								throw new ParseException( lBT, "Unmatching opening brace found for {0}", lPrevBT );
							}
							lPrevBT.MatchingBrace = lBT;
							lBT.MatchingBrace = lPrevBT;

							break;
					}
				}
			}

			if ( lBraceStack.Count != 0 )
			{
				throw new ParseException( this, "There are more opening than closing braces (Type: {0})", lBraceStack.Peek( ).Kind );
			}
		}

		/// <summary>
		/// Collects characters up to the next whitespace or delimiter, then pushes that stop
		/// character back so the caller's next read sees it. At the end of the text nothing is
		/// pushed back. Returns an empty string if the very next character already stops it.
		/// </summary>
		private string ReadUntilDelimiter()
		{
			StringBuilder lBuf = new StringBuilder();
			char c;

			while ( mLexer.NextChar( out c ) )
			{
				if ( Char.IsWhiteSpace( c ) || IsDelimiter(c))
				{
					break;
				}
				lBuf.Append(c);
			}

			if ( c != SimpleLexer.cEndOfText || !mLexer.EndReached( ) )
			{
				mLexer.PushBack(c);
			}

			return lBuf.ToString();
		}

		/// <summary>
		/// Reads an optional sign, integer digits, an optional fraction and, only after a fraction,
		/// an exponent, so "1e5" throws while "1.0e5" gives 100000. The caller pushes the first
		/// character back, so the bookmark taken here marks the token start.
		/// </summary>
		private Token ParseNumberToken()
		{
			var lBuf = new StringBuilder();
			var lIsFloat = false;
			var lBookmark = mLexer.GetBookmark();
			char c = mLexer.GetNextChar();
			if (c == '+' || c == '-')
			{
				lBuf.Append(c);
				c = mLexer.GetNextChar();
			}

			while (Char.IsDigit(c))
			{
				lBuf.Append(c);
				c = mLexer.GetNextChar();
			}

			if ( c == '.' )
			{
				lIsFloat = true;
				lBuf.Append(c);
				c = mLexer.GetNextChar();
				while (Char.IsDigit(c))
				{
					lBuf.Append(c);
					c = mLexer.GetNextChar();
				}
			}

			if (c == 'E' || c == 'e')
			{
				if (!lIsFloat)
				{
					throw new ParseException(this, "Illegal number type specifier for integer number");
				}
				lBuf.Append(c);
				c = mLexer.GetNextChar();
				if (c == '+' || c == '-')
				{
					lBuf.Append(c);
					c = mLexer.GetNextChar();
				}

				while (Char.IsDigit(c))
				{
					lBuf.Append(c);
					c = mLexer.GetNextChar();
				}
			}

			// The first character that is not part of the number goes back to the lexer before the
			// suffix is read.
			mLexer.PushBack(c);

			// Word characters right after the number form a type specifier: "2.5f" gives 2.5 with
			// TypeSpecifier "f". For integers the suffix is consumed and counted in Length but not
			// stored.
			string lType = ReadUntilDelimiter();

			if (lIsFloat)
			{
				var lFloatNumToken = new FloatNumberToken( this, lBookmark ) {
				                                                             	Length = mLexer.TextPos - lBookmark.TextPos,
				                                                             	StartPos = lBookmark.TextPos,
				                                                             	NumberValue = Convert.ToDouble( lBuf.ToString( ), System.Globalization.CultureInfo.InvariantCulture ),
				                                                             	TypeSpecifier = lType
				                                                             };
				return lFloatNumToken;
			}
			var lIntNumToken = new IntegerNumberToken( this, lBookmark ) {
			                                               	Length = mLexer.TextPos - lBookmark.TextPos,
			                                               	StartPos = lBookmark.TextPos,
			                                               	NumberValue = Convert.ToDecimal(lBuf.ToString())
			                                               };
			return lIntNumToken;
		}

		private Token ParseBraceToken()
		{

			var lToken = new BraceToken( this, mLexer );
			lToken.Parse();
			return lToken;
		}

		/// <summary>
		/// Returns null when the text is not a reserved word, so the caller falls back to
		/// CreateIdentifier.
		/// </summary>
		private Token CheckReservedWord(string aText, SimpleLexer.LexerBookmark aBookmark)
		{
			var lToken = new ReservedWordToken( this, aBookmark );
			if (lToken.Parse(aText))
			{
				lToken.StartPos = aBookmark.TextPos;
				lToken.Length = aText.Length;
				return lToken;
			}

			return null;
		}

		private Token CreateIdentifier(string aText, SimpleLexer.LexerBookmark aBookmark)
		{
			var lIdToken = new IdentifierToken( this, aBookmark, aText ) {
			                                                            	StartPos = aBookmark.TextPos,
			                                                            	Length = aText.Length
			                                                            };
			return lIdToken;
		}

		private Token CheckComment(string aPrefix)
		{
			CommentToken lToken = null;
			if (aPrefix == cLineComment)
			{
				lToken = new CommentToken( this, mLexer );
				lToken.ParseLineComment();
			}

			if (aPrefix == cBlockComment)
			{
				lToken = new CommentToken( this, mLexer );
				lToken.ParseBlockComment();
			}

			return lToken;
		}

		/// <summary>
		/// Returns null when the prefix starts no known operator. The token reads its own
		/// characters from the lexer, which is why ParseText pushes the first character back before
		/// calling this.
		/// </summary>
		private Token CheckOperator(string aPrefix)
		{
			var lToken = new OperatorToken( this, mLexer );
			if (!lToken.Parse(aPrefix))
			{
				return null;
			}

			return lToken;
		}

		/// <summary>
		/// Reads up to the closing delimiter; the opening one was consumed by the caller. A doubled
		/// delimiter stands for one literal character, so 'it''s' yields it's. Running out of text
		/// throws with the position recorded when reading began.
		/// </summary>
		private string ReadLiteralString( char aDelimiter )
		{
			var lBuf = new StringBuilder(40);
			char c;

			var lLineNo = LineNumber;
			var lColNo = ColumnNumber;

			while ( mLexer.NextChar( out c ) )
			{
				if ( c == aDelimiter )
				{
					if ( mLexer.PeekChar( ) == aDelimiter )
					{
						lBuf.Append( c );
						mLexer.GetNextChar( );
					}
					else
					{
						return lBuf.ToString( );
					}
				}
				else
				{
					lBuf.Append( c );
				}
			}

			throw new ParseException( lLineNo, lColNo, "Unexpected EOF while reading an literal string." );
		}

		private bool IsDelimiter(char aChar)
		{
			return cDelimiterChars.IndexOf(aChar) >= 0;
		}

		/// <summary>
		/// Returns the zero-based line containing the position. Negative positions give 0, and
		/// positions at or beyond the last offset give the last line.
		/// </summary>
		public int PosToLine(int aPosition)
		{
			if (aPosition < 0)
			{
				return 0;
			}

			// Count - 2 is the index of the last line, because the table has one entry more than
			// there are lines.
			if (aPosition >= mLineTable[mLineTable.Count-1])
			{
				return mLineTable.Count-2;
			}

			int lLine = mLineTable.BinarySearch(aPosition);
			if ( lLine >= 0 )
			{
				return lLine;
			}

			return ~lLine - 1;
		}

		public string GetText(int aStartPos, int aLength)
		{
			return mLexer.GetText(aStartPos, aLength);
		}

		/// <summary>
		/// The length runs to the next line's start, so the returned text includes the line's
		/// trailing newline. The indenting overloads trim it.
		/// </summary>
		public string GetLine(int aLineNumber)
		{
			int lLineLen = mLineTable[aLineNumber + 1] - mLineTable[aLineNumber];

			return mLexer.GetText(mLineTable[aLineNumber], lLineLen);
		}

		public string GetLine(int aLineNumber, int aIndentionDelta)
		{
			return GetLine(aLineNumber, aIndentionDelta, 4);
		}

		/// <summary>
		/// A positive delta prepends that many tabs. A negative delta strips that many indentation
		/// levels: a tab jumps to the next multiple of aSpacesPerTab, a space counts one column,
		/// and the scan stops at the first other character. With delta -1 and 4 spaces per tab, "
		/// \tx" reaches 4 at the tab and becomes "x", "\t\tx" becomes "\tx", and " x" has too
		/// little indentation and becomes "x".
		/// </summary>
		public string GetLine(int aLineNumber, int aIndentionDelta, int aSpacesPerTab)
		{
			// Trailing whitespace, including the newline GetLine keeps, is dropped first, so a
			// blank line stays empty.
			string lText = (GetLine(aLineNumber) ?? String.Empty).TrimEnd();
			if (aIndentionDelta > 0)
			{
				lText = StringUtils.FillString('\t', aIndentionDelta) + lText;
			}
			
			if ( aIndentionDelta < 0)
			{
				aIndentionDelta = -aIndentionDelta;

				int count=0;
				int spaces=0;
				while (count < lText.Length)
				{
					char c = lText[count];
					if ( c == '\t')
					{
						spaces = (spaces + aSpacesPerTab) / aSpacesPerTab * aSpacesPerTab;
						if (spaces == aIndentionDelta * aSpacesPerTab)
						{
							lText = lText.Substring(count+1);
							break;
						}
					}
					else if ( c == ' ')
					{
						spaces+=1;
						if (spaces == aIndentionDelta * aSpacesPerTab)
						{
							lText = lText.Substring(count+1);
							break;
						}
					}
					else
					{
						lText = lText.Substring(count);
						break;
					}

					count+=1;
				}
			}

			return lText;
		}

		/// <summary>
		/// A token belongs to the line when it starts in it, ends in it or spans the whole line, so
		/// a literal string running over several lines shows up in each of them. The early break
		/// assumes Tokens are ordered by position.
		/// </summary>
		public List<Token> GetTokensForLine(int aLineNumber)
		{
			List<Token> lList = new List<Token>();
			int lStartPos = LineTable[aLineNumber];
			int lEndPos = LineTable[aLineNumber + 1];

			foreach ( Token lToken in Tokens )
			{
				int lTokStart = lToken.StartPos;
				int lTokEnd = lToken.StartPos + lToken.Length;

				if ( ( lTokStart >= lStartPos && lTokStart < lEndPos ) ||
				     ( lTokEnd >= lStartPos && lTokEnd < lEndPos ) ||
				     ( lTokStart < lStartPos && lTokEnd >= lEndPos ) )
				{
					lList.Add( lToken );
				}

				if (lTokStart >= lEndPos)
				{
					break;
				}
			}

			return lList;
		}

		/// <summary>
		/// Uses the same overlap test as GetTokensForLine but returns the index of the first
		/// matching token, or -1 when no token touches the line.
		/// </summary>
		public int GetEntryTokenIndex(int aLineNumber)
		{
			int lStartPos = LineTable[aLineNumber];
			int lEndPos = LineTable[aLineNumber + 1];

			for (int i = 0; i < Tokens.Count; i++)
			{
				Token lToken = Tokens[i];

				int lTokStart = lToken.StartPos;
				int lTokEnd = lToken.StartPos + lToken.Length;

				if ((lTokStart >= lStartPos && lTokStart < lEndPos) ||
					(lTokEnd >= lStartPos && lTokEnd < lEndPos) ||
					(lTokStart < lStartPos && lTokEnd >= lEndPos))
				{
					return i;
				}

				if (lTokStart >= lEndPos)
				{
					break;
				}
			}

			return -1;
		}

		public string GetLinesInTokenRange(Token aStartToken, Token aEndToken)
		{
			return GetLinesInTokenRange(aStartToken, aEndToken, 0, 4);
		}

		public string GetLinesInTokenRange(Token aStartToken, Token aEndToken, int aIndentionDelta)
		{
			return GetLinesInTokenRange(aStartToken, aEndToken, aIndentionDelta, 4 );
		}

		/// <summary>
		/// Null bounds default to the first and last tokens, and reversed bounds are swapped. The
		/// result covers every whole line from the start token's line to the line holding the end
		/// token's end offset. Each line is re-indented by GetLine and the lines are joined with
		/// "\n".
		/// </summary>
		public string GetLinesInTokenRange(Token aStartToken, Token aEndToken, int aIndentionDelta, int aSpacesPerTab)
		{
			if ( aStartToken == null )
			{
				aStartToken = Tokens[0];
			}
			if ( aEndToken == null )
			{
				aEndToken = Tokens[ Tokens.Count - 1 ];
			}

			if ( aStartToken.StartPos > aEndToken.StartPos )
			{
				Token lTmp = aStartToken;
				aStartToken = aEndToken;
				aEndToken = lTmp;
			}
			var lLineStart = PosToLine( aStartToken.StartPos );
			var lLineEnd = PosToLine( aEndToken.StartPos + aEndToken.Length );

			// The 30 characters per line is only a capacity guess.
			var lBuf = new StringBuilder(((lLineEnd - lLineStart)+1) * 30);
			for ( int i = lLineStart; i <= lLineEnd; i++ )
			{
				lBuf.AppendLine( GetLine( i, aIndentionDelta, aSpacesPerTab ) );
			}

			return StringUtils.NormalizeNewLines(lBuf.ToString(), "\n");
		}

		/// <summary>
		/// Concatenates the ToString text of each token in order.
		/// </summary>
		public string Dump()
		{
			var lBuf = new StringBuilder();
			foreach (Token lToken in Tokens)
			{
				lBuf.Append(lToken);
			}
			
			return lBuf.ToString();
		}

		/// <summary>
		/// Each call replaces the earlier result: the line table and token list are rebuilt, and a
		/// new lexer over the normalized text becomes the source for all later position and text
		/// lookups.
		/// </summary>
		public void ParseText(string aText)
		{
			string lText = StringUtils.NormalizeNewLines(aText, "\n");
			var arrLines = lText.Split('\n');

			mLineTable.Clear();
			mLineTable.Add(0);

			// Each line adds its length plus one for the "\n" that Split removed, the last line
			// included, which produces the extra final entry.
			int lLastLinePos = 0;
			foreach ( string s in arrLines )
			{
				lLastLinePos += s.Length + 1;
				mLineTable.Add(lLastLinePos);
			}

			mLexer = new SimpleLexer(lText);
			mTokens.Clear();

			char c;
			while (mLexer.NextChar(out c))
			{
				if (Char.IsWhiteSpace(c))
				{
					continue;
				}

				if (IsDelimiter(c))
				{
					// The bookmark is taken after the delimiter was read, so its column moves back
					// one. Token starts below use TextPos - 1, and lengths add one to cover the
					// delimiter itself.
					SimpleLexer.LexerBookmark lBookmark = mLexer.GetBookmark();

					lBookmark.ColumnNumber -= 1;

					// A sign directly followed by a digit always becomes a signed number, so "x-1"
					// yields identifier x and number -1 rather than a minus operator.
					if (c == '+' || c == '-')
					{
						if (Char.IsDigit(mLexer.PeekChar()))
						{
							mLexer.PushBack(c);
							mTokens.Add( ParseNumberToken() );
							continue;
						}
					}


					// The text read up to the closing backtick becomes an identifier flagged
					// Forced.
					if (c == Backtick)
					{
						var lIdentifier = mLexer.ReadDelimitedString(Backtick);
						var lIdToken = new IdentifierToken( this, lBookmark, lIdentifier ) {
						                                                                	StartPos = lBookmark.TextPos - 1,
						                                                                	Length = mLexer.TextPos - lBookmark.TextPos + 1,
						                                                                	Forced = true
						                                                                };
						mTokens.Add(lIdToken);
						continue;
					}

					// The text up to '}' must be a value the Guid constructor accepts. Any
					// exception in this block is rethrown as a ParseException naming the text.
					if (c == OpenGuid)
					{
						var lGuidAsText = mLexer.ReadDelimitedString(CloseGuid);
						try
						{
							var lGuid = new Guid( lGuidAsText );
							var lGuidToken = new ReferenceToken( this, lBookmark, lGuid ) {
							                                                           	StartPos = lBookmark.TextPos - 1,
							                                                           	Length = mLexer.TextPos - lBookmark.TextPos + 1
							                                                           };
							mTokens.Add(lGuidToken);
						}
						catch
						{
							throw new ParseException(lBookmark, "invalid guid found: {0}", lGuidAsText);
						}
						continue;
					}

					// '$' starts a reference by name, read up to the next whitespace or delimiter.
					if (c == TechNamePrefix)
					{
						var lTechName = ReadUntilDelimiter().Trim();
						var lTechNameToken = new ReferenceToken( this, lBookmark, lTechName ) {
						                                                                   	StartPos = lBookmark.TextPos - 1,
						                                                                   	Length = mLexer.TextPos - lBookmark.TextPos + 1
						                                                                   };
						mTokens.Add(lTechNameToken);
						continue;
					}

					if (c == ColorPrefix)
					{
						var lColorText = ReadUntilDelimiter().Trim();
						var lColorToken = new ColorToken( this, lBookmark );
						if (!lColorToken.Parse(lColorText))
						{
							throw new ParseException(lBookmark, "invalid color found: {0}", lColorText);
						}
						lColorToken.StartPos = lBookmark.TextPos - 1;
						lColorToken.Length = mLexer.TextPos - lBookmark.TextPos + 1;
						mTokens.Add(lColorToken);
						continue;
					}

					// A literal may carry a language suffix made of a colon and a word of at least
					// two characters, as in 'abc':de. A shorter or empty suffix throws.
					if (c == StringDelimiter)
					{
						var lLiteral = ReadLiteralString(c);
						string lLang = null;
						if (mLexer.PeekChar() == Colon)
						{
							mLexer.GetNextChar();
							lLang = ReadUntilDelimiter();
							if (lLang == null || lLang.Length < 2)
							{
								throw new ParseException(this, "Invalid language specifier found for string");
							}
						}

						var lLitStringTok = new LiteralStringToken( this, lBookmark, lLiteral, lLang ) {
						                                                                          	StartPos = lBookmark.TextPos - 1,
						                                                                          	Length = mLexer.TextPos - lBookmark.TextPos + 1
						                                                                          };
						mTokens.Add(lLitStringTok);

						continue;
					}

					// The brace is pushed back so BraceToken reads it itself.
					if (cBraceChars.IndexOf(c) >= 0)
					{
						mLexer.PushBack(c);
						mTokens.Add(ParseBraceToken());
						continue;
					}

					char lNextChar = mLexer.PeekChar();
					string lPrefix = c.ToString();
					if (IsDelimiter(lNextChar))
					{
						lPrefix = lPrefix + lNextChar;
					}
					mLexer.PushBack(c);

					Token lToken = CheckComment(lPrefix);

					if (lToken == null)
					{
						lToken = CheckOperator(lPrefix);
					}

					// Anything that is neither a comment nor an operator becomes a plain
					// DelimiterToken.
					if (lToken == null)
					{
						lToken = new DelimiterToken( this, mLexer );
					}

					// Comment tokens consume their text but are never stored. Symbolic And, Or and
					// Not operators are replaced by reserved-word tokens, so WhereClauseParser's
					// reserved-word checks see them as reserved words.
					if ( !( lToken is CommentToken ) )
					{
						var lOperator = lToken as OperatorToken;
						if (lOperator != null)
						{
							if (lOperator.Kind == OperatorToken.OperatorKind.And)
							{
								lToken = new ReservedWordToken( this, mLexer ) {Word = ReservedWordToken.ReservedWords.And};
							}
							if (lOperator.Kind == OperatorToken.OperatorKind.Or)
							{
								lToken = new ReservedWordToken( this, mLexer ) {Word = ReservedWordToken.ReservedWords.Or};
							}
							if (lOperator.Kind == OperatorToken.OperatorKind.Not)
							{
								lToken = new ReservedWordToken( this, mLexer ) {Word = ReservedWordToken.ReservedWords.Not};
							}
						}
						mTokens.Add(lToken);
					}
				}
				else if (Char.IsDigit(c))
				{
					// Pushed back so ParseNumberToken's bookmark covers the first digit. A number
					// written as ".5" never reaches here, because '.' is a delimiter.
					mLexer.PushBack(c);
					mTokens.Add(ParseNumberToken());
				}
				else
				{
					// The character is pushed back only so the bookmark points at it, then read
					// again. The word runs to the next whitespace or delimiter and becomes a
					// reserved word, or else an identifier.
					mLexer.PushBack(c);

					var lBookmark = mLexer.GetBookmark();
					mLexer.GetNextChar();
					var lWord = c + ReadUntilDelimiter();

					Token lToken = CheckReservedWord(lWord, lBookmark);
					if (lToken == null)
					{
						lToken = CreateIdentifier(lWord, lBookmark);
					}

					mTokens.Add(lToken);
				}
			}

			// Brace pairing runs once the whole text is tokenized. A DelimiterToken created at the
			// end of the text is then appended to close the list.
			ProcessBraces();
			mTokens.Add(new DelimiterToken(this, mLexer));
		}
	}
}
