using Elravo.Utils.Data;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing
{
    /// <summary>
    /// A "--" comment up to the end of its line, or a "/* ... */" comment.
    /// </summary>
    public class CommentToken : Token
    {
        public CommentToken(Tokenizer aTokenizer, IPositionedItem aPosition)
            : base(aTokenizer, aPosition)
        {
            Category = TokenCategory.Comment;
        }

        /// <summary>
        /// Consumes the comment and leaves the line break to be read next.
        /// </summary>
        public void ParseLineComment()
        {
            SimpleLexer lLexer = Tokenizer.Lexer;
            while (!lLexer.EndReached() && lLexer.PeekChar() != '\n')
            {
                lLexer.GetNextChar();
            }
            Length = lLexer.TextPos - StartPos;
        }

        public void ParseBlockComment()
        {
            SimpleLexer lLexer = Tokenizer.Lexer;
            lLexer.GetNextChar();
            lLexer.GetNextChar();

            char lPrevChar = ' ';
            char c;
            while (lLexer.NextChar(out c))
            {
                if (lPrevChar == '*' && c == '/')
                {
                    Length = lLexer.TextPos - StartPos;
                    return;
                }
                lPrevChar = c;
            }

            throw new ParseException(this, "Unclosed block comment");
        }
    }
}
