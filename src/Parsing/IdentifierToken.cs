/*
 * A token holding an identifier string, which its Value returns. The second constructor takes its
 * line and column from a positioned item, and ToString appends a line break.
 */
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    public class IdentifierToken : Token
    {
        public string Identifier { get; set; }
        public bool Forced { get; set; }

        public override string Value
        {
            get { return Identifier; }
        }

        public IdentifierToken(Tokenizer aTokenizer, string aIdentifier, int aLineNumber, int aColumnNumber)
            : base(aTokenizer, aLineNumber, aColumnNumber)
        {
            Category = TokenCategory.Identifier;
            Identifier = aIdentifier;
        }

        public IdentifierToken(Tokenizer aTokenizer, IPositionedItem aPosition, string aIdentifier)
            : this(aTokenizer, aIdentifier, aPosition.LineNumber, aPosition.ColumnNumber)
        {
        }

        public override string ToString()
        {
            return base.ToString() + "\r\n";
        }
    }
}
