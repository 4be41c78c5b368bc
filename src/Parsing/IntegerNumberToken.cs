/*
 * A token of category IntegerNumber holding its numeric value as a decimal, positioned by line and
 * column given directly or taken from an IPositionedItem.
 */
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
	public class IntegerNumberToken : Token
	{
		public decimal NumberValue { get; set; }

		public IntegerNumberToken(Tokenizer aTokenizer, int aLineNumber, int aColumnNumber)
			: base(aTokenizer, aLineNumber, aColumnNumber)
		{
			Category = TokenCategory.IntegerNumber;
		}

		public IntegerNumberToken(Tokenizer aTokenizer, IPositionedItem aPosition)
			: this(aTokenizer, aPosition.LineNumber, aPosition.ColumnNumber)
		{
		}
	}
}
