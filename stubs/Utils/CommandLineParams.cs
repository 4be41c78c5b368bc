// Stand-in for the editor's utility library: switches given on the process's command line.
using System;
using System.Linq;

namespace Elravo.Utils
{
    public static class CommandLineParams
    {
        /// <summary>
        /// True when the command line holds the switch as -name, --name or /name, in any case.
        /// </summary>
        public static bool HasSwitch(string aName)
        {
            string[] lArgs = Environment.GetCommandLineArgs();

            return new[] { "-", "--", "/" }.Any(aPrefix => lArgs.Contains(aPrefix + aName, StringComparer.OrdinalIgnoreCase));
        }
    }
}
