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

        /// <summary>
        /// Splits at the separator after trimming one separator from the end of the text. The
        /// parts keep their full length, since callers compute text offsets from them.
        /// </summary>
        public static string[] SplitAndTrim(string aText, string aSeparator)
        {
            if (aText.EndsWith(aSeparator, StringComparison.Ordinal))
            {
                aText = aText.Substring(0, aText.Length - aSeparator.Length);
            }

            return aText.Split(new[] { aSeparator }, StringSplitOptions.None);
        }
    }
}
