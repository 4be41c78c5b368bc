// Stand-in for the editor's utility library: a fixed line and column, the base of parsed items.
namespace Elravo.Utils.Data
{
    public class PositionedItem : IPositionedItem
    {
        public int LineNumber { get; private set; }
        public int ColumnNumber { get; private set; }

        public PositionedItem(int aLineNumber, int aColumnNumber)
        {
            LineNumber = aLineNumber;
            ColumnNumber = aColumnNumber;
        }
    }
}
