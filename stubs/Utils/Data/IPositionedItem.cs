// Stand-in for the editor's utility library: anything with a 1-based line and column in a text.
namespace Elravo.Utils.Data
{
    public interface IPositionedItem
    {
        int LineNumber { get; }
        int ColumnNumber { get; }
    }
}
