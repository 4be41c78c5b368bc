using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    /// <summary>
    /// A number with a decimal point; TypeSpecifier holds the letters written right after it.
    /// </summary>
    public class FloatNumberToken : Token
    {
        public double NumberValue { get; set; }
        public string TypeSpecifier { get; set; }

        public FloatNumberToken(Tokenizer aTokenizer, IPositionedItem aPosition)
            : base(aTokenizer, aPosition)
        {
            Category = TokenCategory.FloatNumber;
        }
    }
}
