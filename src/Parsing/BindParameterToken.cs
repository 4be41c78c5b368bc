/*
 * Token for a bind parameter: it keeps the identifier and sizes its span from it, taking its start
 * position from the lexer through the base constructor.
 */
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    public class BindParameterToken : Token
    {
        public string BindIdentifier { get; set; }

        public BindParameterToken(Tokenizer aTokenizer, string aIdentifier, int aLineNumber, int aColumnNumber)
            : base(aTokenizer, aLineNumber, aColumnNumber)
        {
            Category = TokenCategory.BindParameter;
            BindIdentifier = aIdentifier;
            // The span is the identifier plus two characters, so identifier "id" gives Length 4;
            // Value then reads that many characters from StartPos.
            Length = aIdentifier.Length + 2;
        }


        public BindParameterToken(Tokenizer aTokenizer, IPositionedItem aPosition, string aIdentifier)
            : this(aTokenizer, aIdentifier, aPosition.LineNumber, aPosition.ColumnNumber)
        {
        }
    }
}
