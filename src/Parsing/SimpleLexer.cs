using System;
using System.Linq;
using Elravo.Utils.Data;
using Elravo.Utils.Exceptions;

namespace Elravo.Api.Parsing
{
    /// <summary>
    /// Reads a text one character at a time. TextPos, LineNumber and ColumnNumber (1-based) are
    /// those of the next character to read; at the end the reads give '\u001A'.
    /// </summary>
    public class SimpleLexer : IPositionedItem
    {
        internal const char cEndOfText = '\u001A';

        private readonly string mText;
        private int mPos;

        public int TextPos { get { return mPos; } }
        public int LineNumber { get { return 1 + mText.Take(mPos).Count(aChar => aChar == '\n'); } }
        public int ColumnNumber { get { return mPos == 0 ? 1 : mPos - mText.LastIndexOf('\n', mPos - 1); } }

        public SimpleLexer(string aText)
        {
            mText = aText;
        }

        public bool EndReached()
        {
            return mPos >= mText.Length;
        }

        public bool NextChar(out char aChar)
        {
            if (EndReached())
            {
                aChar = cEndOfText;
                return false;
            }

            aChar = mText[mPos++];
            return true;
        }

        public char GetNextChar()
        {
            char lChar;
            NextChar(out lChar);
            return lChar;
        }

        public char PeekChar()
        {
            return EndReached() ? cEndOfText : mText[mPos];
        }

        /// <summary>
        /// Steps back over the character just read. The end-of-text marker was not taken from the
        /// text, so pushing it back at the end does nothing.
        /// </summary>
        public void PushBack(char aChar)
        {
            if (aChar != cEndOfText || !EndReached())
            {
                mPos--;
            }
        }

        /// <summary>
        /// The part of the text in the range, cut to the text's end.
        /// </summary>
        public string GetText(int aStart, int aLength)
        {
            aStart = Math.Min(aStart, mText.Length);
            return mText.Substring(aStart, Math.Min(aLength, mText.Length - aStart));
        }

        /// <summary>
        /// Reads up to the closing character, consumes it and returns the text before it.
        /// </summary>
        public string ReadDelimitedString(char aClosing)
        {
            int lStart = mPos;
            int lEnd = mText.IndexOf(aClosing, mPos);
            if (lEnd < 0)
            {
                throw new ParseException(this, "Missing closing '{0}'", aClosing);
            }

            mPos = lEnd + 1;
            return mText.Substring(lStart, lEnd - lStart);
        }

        public LexerBookmark GetBookmark()
        {
            return new LexerBookmark { TextPos = mPos, LineNumber = LineNumber, ColumnNumber = ColumnNumber };
        }

        public class LexerBookmark : IPositionedItem
        {
            public int TextPos { get; set; }
            public int LineNumber { get; set; }
            public int ColumnNumber { get; set; }
        }
    }
}
