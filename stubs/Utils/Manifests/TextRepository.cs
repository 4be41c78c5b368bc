// Stand-in for the editor's utility library: the application's text settings.
using System.Globalization;

namespace Elravo.Utils.Manifests
{
    public class TextRepository
    {
        public CultureInfo CurrentCulture { get { return CultureInfo.CurrentCulture; } }
    }
}
