/*
 * Token for a string literal, holding its text and an optional language tag, positioned by an
 * explicit line and column or by another positioned item.
 */
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    public class LiteralStringToken : Token
    {
        public string LiteralText { get; set; }
        public string Language { get; set; }

        public LiteralStringToken(Tokenizer aTokenizer, string aLiteralText, string aLanguage, int aLineNumber, int aColumnNumber)
            : base(aTokenizer, aLineNumber, aColumnNumber)
        {
            Category = TokenCategory.LiteralString;
            LiteralText = aLiteralText;
            Language = aLanguage;
        }


        public LiteralStringToken(Tokenizer aTokenizer, IPositionedItem aPosition, string aLiteralText, string aLanguage)
            : this (aTokenizer, aLiteralText, aLanguage, aPosition.LineNumber, aPosition.ColumnNumber)
        {
        }


        public override string ToString()
        {
            // Appends the literal and its language to the base description, printing <ANY> when
            // Language is null.
            return base.ToString() + string.Format("  LiteralText: {0}\r\n  Language: {1}\r\n", LiteralText, Language ?? "<ANY>");
        }
    }
}
