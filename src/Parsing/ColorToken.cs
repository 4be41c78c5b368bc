/*
 * A token that holds a color parsed from hex text. The constructors mark it as a color token, and
 * Parse accepts exactly six or eight hex digits.
 */
using System.Globalization;
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
  public class ColorToken : Token
  {
    public uint Color
    {
      get; set;
    }

    public ColorToken(Tokenizer aTokenizer, 
                     int aLineNumber, 
                     int aColumnNumber) : 
      base(aTokenizer, aLineNumber, aColumnNumber)
    {
      Category = TokenCategory.Color;
    }

    public ColorToken(Tokenizer aTokenizer, IPositionedItem aPosition) : 
      this(aTokenizer, aPosition.LineNumber, aPosition.ColumnNumber)
    {
      // empty
    }

    public bool Parse(string aText)
    {
      if (aText.Length != 6 && aText.Length != 8)
      {
        return false;
      }

      uint theValue = 0;
      bool theRetval = uint.TryParse(aText, 
                                     NumberStyles.HexNumber, 
                                     null, 
                                     out theValue);
      // Color is assigned even when parsing fails, and is then 0. For example, 'FF0000' yields
      // 0xFF0000 and true.
      Color = theValue;

      return theRetval;
    }
  }
}
