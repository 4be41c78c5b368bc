/*
 * Base of all lexical tokens. Each token records its category, the tokenizer that produced it, and
 * a span (StartPos, Length) into that tokenizer's text, with line and column coming from
 * PositionedItem. Value is read back from the tokenizer text on every access rather than stored.
 * TokenExtensions gives the parser one-call checks that a token is a given subclass with a given
 * kind.
 */
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    public abstract class Token : PositionedItem
    {
        public enum TokenCategory
        {
            Comment,
            LanguageReservedWord,
            LiteralString,
            Reference,
            Identifier,
            Operator,
            Delimiter,
            Brace,
            IntegerNumber,
            FloatNumber,
            Color,
            BindParameter,
            Unknown
        }


        public TokenCategory Category { get; protected set; }
        /// <summary>
        /// Derived tokens may override Value; this version reads Length characters at StartPos, so
        /// both must be set before Value is used.
        /// </summary>
        public virtual string Value { get { return Tokenizer.GetText(StartPos, Length); } }
        public int StartPos { get; set; }
        public int Length { get; set; }
        public Tokenizer Tokenizer { get; protected set; }


        protected Token(Tokenizer aTokenizer, int aLineNumber, int aColumnNumber)
            : base(aLineNumber, aColumnNumber)
        {
            Tokenizer = aTokenizer;
            // StartPos is whatever TextPos the lexer holds when the token is built; callers can
            // change it later through the public setter.
            StartPos = Tokenizer.Lexer.TextPos;
        }


        protected Token(Tokenizer aTokenizer, IPositionedItem aPosition)
            : this(aTokenizer, aPosition.LineNumber, aPosition.ColumnNumber)
        {
        }


        public override string ToString()
        {
            // Carriage returns and line feeds in Value are escaped, so the value itself can't
            // break the printed layout.
            return string.Format("{0}@{1},{2} (Line: {4}, Column: {5})\r\n  Value: {3}", Category, StartPos, Length, Value.Replace("\r", "\\r").Replace("\n", "\\n"), LineNumber, ColumnNumber);
        }
    }


    public static class TokenExtensions
    {
        public static bool IsReservedWord(this Token aToken, ReservedWordToken.ReservedWords aWord)
        {
            // Each of these checks returns false for null or for a token of another class, so
            // callers need no cast or null test.
            var rwt = aToken as ReservedWordToken;

            return rwt != null && rwt.Word == aWord;
        }


        public static bool IsOperatorToken(this Token aToken, OperatorToken.OperatorKind aKind)
        {
            var ot = aToken as OperatorToken;

            return ot != null && ot.Kind == aKind;
        }


        public static bool IsEndOfStream(this Token aToken)
        {
            var dt = aToken as DelimiterToken;
            if (dt == null)
            {
                return false;
            }

            // End of stream is an empty delimiter or the lexer's end-of-text character.
            return string.IsNullOrEmpty(dt.Value) || dt.Value == SimpleLexer.cEndOfText.ToString();
        }


        public static bool IsOpenParenthesis(this Token aToken)
        {
            var bt = aToken as BraceToken;

            return bt != null && bt.Form == BraceToken.BraceForm.Open && bt.Kind == BraceToken.BraceKind.Parenthesis;
        }


        public static bool IsCloseParenthesis(this Token aToken)
        {
            var bt = aToken as BraceToken;

            return bt != null && bt.Form == BraceToken.BraceForm.Close && bt.Kind == BraceToken.BraceKind.Parenthesis;
        }
    }
}
