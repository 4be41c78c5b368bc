// Stand-in for the editor's utility library: the logger interface the API writes its debug output to.
namespace Elravo.Utils
{
    public interface ILogger
    {
        void Debug(string aFormat, params object[] aArgs);
    }
}
