/*
 * Reads one bracket character from the lexer and records whether it is a brace, bracket or
 * parenthesis and whether it opens or closes.
 */
using System;

using Elravo.Utils;
using Elravo.Utils.Data;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing
{
    /// <summary>
    /// A single-character bracket token. MatchingBrace stays null until the tokenizer pairs the
    /// brace with its partner.
    /// </summary>
    public class BraceToken : Token
    {
        /// <summary>
        /// Characters are ordered Brace, Bracket, Parenthesis to match BraceKind, so a character's
        /// index is cast straight to the enum. Both strings must keep that order.
        /// </summary>
        private const string cOpenBraces = "{[(";
        private const string cCloseBraces = "}])";

        public enum BraceKind
        {
            Brace,
            Bracket,
            Parenthesis,
        }

        public enum BraceForm
        {
            Open,
            Close,
        }

        public BraceKind Kind
        {
            get;
            set;
        }

        public BraceForm Form
        {
            get;
            set;
        }

        public BraceToken MatchingBrace
        {
            get;
            set;
        }




        public BraceToken(Tokenizer aTokenizer, int aLineNumber, int aColumnNumber) :
            base(aTokenizer, aLineNumber, aColumnNumber)
        {
            Category = TokenCategory.Brace;
            MatchingBrace = null;
        }

        public BraceToken(Tokenizer aTokenizer, IPositionedItem aPosition) :
            this(aTokenizer, aPosition.LineNumber, aPosition.ColumnNumber)
        { }

        public void Parse()
        {
            Length = 1;
            // The start is taken before reading, so it points at the brace itself. Reading
            // consumes exactly one character, which matches Length 1.
            StartPos = Tokenizer.Lexer.TextPos;
            char lCurrChar = Tokenizer.Lexer.GetNextChar();

            int lIndex = cOpenBraces.IndexOf(lCurrChar);

            if (lIndex >= 0)
            {
                // Example: ')' has index 2 in cCloseBraces, which gives Kind Parenthesis and Form
                // Close.
                Kind = (BraceKind)lIndex;
                Form = BraceForm.Open;
                return;
            }

            lIndex = cCloseBraces.IndexOf(lCurrChar);
            if (lIndex >= 0)
            {
                Kind = (BraceKind)lIndex;
                Form = BraceForm.Close;
                return;
            }
            
            // Any other character stops parsing with a ParseException that refers to this token.
            throw new ParseException(this, "Unable to match char '{0}' as a valid brace character", lCurrChar);
        }

        public override string ToString()
        {
            // Form and Kind are printed without a space between them, e.g. "Type:
            // OpenParenthesis".
            return base.ToString() + string.Format("  Type: {0}{1}\r\n", Form, Kind);
        }

    }
}
