// Stand-in for the editor's utility library: string helpers.
using System;

namespace Elravo.Utils.StaticUtils
{
    public static class StringUtils
    {
        public static string FillString(char aChar, int aCount)
        {
            return new string(aChar, aCount);
        }

        /// <summary>
        /// Turns "\r\n", "\r" and "\n" into aNewLine.
        /// </summary>
        public static string NormalizeNewLines(string aText, string aNewLine)
        {
            return aText.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", aNewLine);
        }
    }
}
