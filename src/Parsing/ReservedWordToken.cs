/*
 * Recognises the query language's reserved words case-insensitively. A static table maps each enum
 * name, lower-cased, to its value and is sorted once, so Parse can find a word with a binary
 * search.
 */
using System;

using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    public class ReservedWordToken : Token
    {
        /// <summary>
        /// _Unknown is 0 and the other words number upward from 1 in declaration order, so Not is
        /// 9. The table in the static constructor also includes _Unknown, as '_unknown'.
        /// </summary>
        public enum ReservedWords
        {
            _Unknown = 0,
            Select,
            Update,
            From,
            By,
            Sort,
            Asc,
            Desc,
            And,
            Not,
            Null,
            Or,
            Group,
            Any,
            Set,
            Where,
            Order,
            Delete,
            Insert,
            Into,
            Values,
            True,
            False,
        }

        private static readonly ListDictionary<string, ReservedWords> sReservedWords;

        public ReservedWords Word
        {
            get;
            set;
        }

        static ReservedWordToken()
        {
            sReservedWords = new ListDictionary<string, ReservedWords>();

            string[] lNames = Enum.GetNames(typeof(ReservedWords));
            Array lValues = Enum.GetValues(typeof(ReservedWords));

            // GetNames and GetValues are used in the same position order, so lNames[i] pairs with
            // the value at position i.
            for (int i = 0; i < lNames.Length; ++i)
            {
                sReservedWords.Add(lNames[i].ToLowerInvariant(), (ReservedWords)lValues.GetValue(i));
            }
            // Sorting must happen before any BinarySearch in Parse. Keys are stored lower case to
            // match the lower-cased lookup.
            sReservedWords.Sort();
        }

        public ReservedWordToken(Tokenizer aTokenizer, int aLineNumber, int aColumnNumber) :
            base(aTokenizer, aLineNumber, aColumnNumber)
        {
            Category = TokenCategory.LanguageReservedWord;
        }

        public ReservedWordToken(Tokenizer aTokenizer, IPositionedItem aPosition) :
            this(aTokenizer, aPosition.LineNumber, aPosition.ColumnNumber)
        { }

        public bool Parse(string aText)
        {
            int lIndex = sReservedWords.KeyList.BinarySearch(aText.ToLowerInvariant());

            // Only a positive index counts as a hit. A negative result (not found) and index 0
            // both return false and leave Word unchanged.
            if (lIndex > 0)
            {
                // The index comes from KeyList, so the value is read from the same position.
                Word = sReservedWords[lIndex];
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            // Prints the word's name and its number, e.g. "Token: Not (9)".
            return base.ToString() + String.Format("  Token: {0} ({0:D})\r\n", Word);
        }

    }
}
