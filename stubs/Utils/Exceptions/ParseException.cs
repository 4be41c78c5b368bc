// Stand-in for the editor's utility library: an error in a parsed text, with its line and column.
using System;
using Elravo.Utils.Data;

namespace Elravo.Utils.Exceptions
{
    public class ParseException : Exception
    {
        public int LineNumber { get; private set; }
        public int ColumnNumber { get; private set; }

        /// <summary>
        /// Without a position the line and column are 0.
        /// </summary>
        public ParseException(IPositionedItem aPosition, string aFormat, params object[] aArgs)
            : this(aPosition == null ? 0 : aPosition.LineNumber, aPosition == null ? 0 : aPosition.ColumnNumber,
                   aArgs.Length == 0 ? aFormat : string.Format(aFormat, aArgs))
        {
        }

        public ParseException(int aLineNumber, int aColumnNumber, string aMessage)
            : base(string.Format("{0} (line {1}, column {2})", aMessage, aLineNumber, aColumnNumber))
        {
            LineNumber = aLineNumber;
            ColumnNumber = aColumnNumber;
        }
    }
}
