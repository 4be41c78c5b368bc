/*
 * Builds a one-character delimiter token at the given position, then moves the lexer on one
 * character so that the next token starts after it.
 */
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    public class DelimiterToken : Token
    {
        public DelimiterToken(Tokenizer aTokenizer, int aLineNumber, int aColumnNumber)
            : base(aTokenizer, aLineNumber, aColumnNumber)
        {
            Category = TokenCategory.Delimiter;
            Length = 1;

            // Advance to next char for next token
            aTokenizer.Lexer.GetNextChar();
        }

        public DelimiterToken(Tokenizer aTokenizer, IPositionedItem aPosition)
            : this(aTokenizer, aPosition.LineNumber, aPosition.ColumnNumber)
        {
        }
    }
}
