/*
 * Recognizes a one- or two-character operator at the lexer's current position and advances the
 * lexer past it. Parse tries the whole two-character prefix against the table first, then only its
 * first character, so the longer operator wins. On a match it sets Kind, StartPos and Length. The
 * prefix must start at the lexer's current position, because StartPos is read from the lexer and
 * that many characters are consumed.
 */
using System.Collections.Generic;
using Elravo.Utils.Data;

namespace Elravo.Api.Parsing
{
    /// <summary>
    /// A one- or two-character operator. The relational kinds come first, up to NotEq.
    /// </summary>
    public class OperatorToken : Token
    {
        /// <summary>
        /// Equal and NotEq have the same values as Eq and Neq, so a switch may name only one of
        /// each pair.
        /// </summary>
        public enum OperatorKind
        {
            Eq,
            Equal = Eq,
            Lt,
            Lte,
            Gt,
            Gte,
            Neq,
            NotEq = Neq,
            Separator,
            Qualifier,
            FullWildCard,
            FeatureWildCard,
            And,
            Or,
            Not,
        }

        /// <summary>
        /// No key is longer than two characters, so Parse never needs to try more than two lengths.
        /// </summary>
        private static readonly Dictionary<string, OperatorKind> sOperators = new Dictionary<string, OperatorKind>()
        {
            { "=", OperatorKind.Eq }, { "==", OperatorKind.Eq },
            { "<>", OperatorKind.Neq }, { "!=", OperatorKind.Neq },
            { "<", OperatorKind.Lt }, { "<=", OperatorKind.Lte },
            { ">", OperatorKind.Gt }, { ">=", OperatorKind.Gte },
            { ",", OperatorKind.Separator },
            { ".", OperatorKind.Qualifier },
            { "*", OperatorKind.FullWildCard },
            { ".*", OperatorKind.FeatureWildCard },
            { "&&", OperatorKind.And }, { "&", OperatorKind.And },
            { "||", OperatorKind.Or }, { "|", OperatorKind.Or },
            { "!", OperatorKind.Not },
        };

        public OperatorKind Kind { get; set; }

        public OperatorToken(Tokenizer aTokenizer, IPositionedItem aPosition)
            : base(aTokenizer, aPosition)
        {
            Category = TokenCategory.Operator;
        }

        /// <summary>
        /// Matches the two-character prefix before its first character, and consumes from the
        /// lexer the characters matched. Consumes nothing and returns false when neither matches.
        /// </summary>
        public bool Parse(string aPrefix)
        {
            OperatorKind lKind;
            string lText = aPrefix;
            if (!sOperators.TryGetValue(lText, out lKind))
            {
                // The prefix must not be empty, or Substring throws. For example, "<a" misses the
                // table, but "<" gives Lt with length 1, while ".*" gives FeatureWildCard rather
                // than Qualifier.
                lText = aPrefix.Substring(0, 1);
                if (!sOperators.TryGetValue(lText, out lKind))
                {
                    return false;
                }
            }

            Kind = lKind;
            // StartPos is read before any character is consumed, so it marks the operator's first
            // character.
            StartPos = Tokenizer.Lexer.TextPos;
            Length = lText.Length;
            for (int i = 0; i < Length; i++)
            {
                Tokenizer.Lexer.GetNextChar();
            }
            return true;
        }
    }
}
