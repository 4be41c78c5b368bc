/*
 * Checks the Tokenizer, which turns query text into a list of tokens with one-based line and
 * column positions. ParseText fills Tokens, and the tests then use the line helpers on the same
 * tokenizer to read lines, change their indentation, map positions to lines and dump tokens.
 * Describe reduces each token subclass to a kind and a value, so a whole token list can be
 * compared with one expected array. Malformed text is reported as a ParseException whose message
 * ends with the position.
 */
using System.Globalization;
using System.Linq;
using Elravo.Api.Parsing;
using Elravo.Utils.Exceptions;
using Xunit;
using Category = Elravo.Api.Parsing.Token.TokenCategory;
using Op = Elravo.Api.Parsing.OperatorToken.OperatorKind;
using Word = Elravo.Api.Parsing.ReservedWordToken.ReservedWords;

namespace Elravo.Api.Tests
{
    public class TokenizerTests
    {
        /// <summary>
        /// A well-formed GUID in standard text form, placed between braces in the queries to
        /// produce a Guid reference token.
        /// </summary>
        private const string cGuid = "0b9c7c4e-7f3a-4c3e-9a1b-2d6f5e4c3b2a";

        /// <summary>
        /// Returns the tokenizer itself rather than its tokens, so tests can use both the token
        /// list and the line helpers.
        /// </summary>
        private static Tokenizer Parse(string aText)
        {
            var lTokenizer = new Tokenizer();
            lTokenizer.ParseText(aText);
            return lTokenizer;
        }

        /// <summary>
        /// The kind of a token (reserved word, operator, reference kind, brace or category) and the
        /// value the parser reads from it.
        /// </summary>
        private static (object, string) Describe(Token aToken)
        {
            // Subclasses are matched before the default, which falls back to category and raw
            // value. For a brace, the value is the text of its matching brace, so an opening
            // parenthesis is described with ")".
            switch (aToken)
            {
                case ReservedWordToken lWord: return (lWord.Word, null);
                case OperatorToken lOperator: return (lOperator.Kind, lOperator.Value);
                case IdentifierToken lIdentifier: return (aToken.Category, lIdentifier.Identifier + (lIdentifier.Forced ? " (forced)" : ""));
                case IntegerNumberToken lInteger: return (aToken.Category, lInteger.NumberValue.ToString(CultureInfo.InvariantCulture));
                case FloatNumberToken lFloat: return (aToken.Category, lFloat.NumberValue.ToString(CultureInfo.InvariantCulture) + lFloat.TypeSpecifier);
                case LiteralStringToken lString: return (aToken.Category, lString.LiteralText + ":" + lString.Language);
                case ReferenceToken lReference: return (lReference.Kind, lReference.Kind == ReferenceKind.Guid ? lReference.Guid.ToString() : lReference.TechName);
                case ColorToken lColor: return (aToken.Category, lColor.Color.ToString("X8"));
                case BraceToken lBrace: return (lBrace.Form.ToString() + lBrace.Kind, lBrace.MatchingBrace.Value);
                default: return (aToken.Category, aToken.Value);
            }
        }

        [Fact]
        public void ParseText_ReadsEveryTokenKind()
        {
            // The text mixes \r\n and \n line endings, a line comment and a block comment, none of
            // which leave tokens, so positions after them check the line counting.
            var lTokens = Parse("SELECT * from Entity WhErE `my col` = -12\r\n" +
                                "aNd n >= +3.5 && f <> 1.5e3f || s == 'it''s':en\n" +
                                "OR (g = {" + cGuid + "}) | t != $Hero_1 & !c < #FF00FF -- note\n" +
                                "/* a\n block */ AND x.y <= #80FF00FF OR e.* > [7], 8 - z").Tokens;

            // A "-" or "+" directly before a number becomes part of it, with the plus dropped,
            // while the "-" between 8 and z stays a Delimiter. "1.5e3f" reads as 1500 with type
            // specifier f, and the doubled quote in 'it''s' becomes one quote. ":en" sets the
            // string's language, and the final empty Delimiter is the end of stream.
            Assert.Equal(new (object, string)[]
                         {
                             (Word.Select, null), (Op.FullWildCard, "*"), (Word.From, null), (Category.Identifier, "Entity"), (Word.Where, null),
                             (Category.Identifier, "my col (forced)"), (Op.Eq, "="), (Category.IntegerNumber, "-12"),
                             (Word.And, null), (Category.Identifier, "n"), (Op.Gte, ">="), (Category.FloatNumber, "3.5"), (Word.And, null),
                             (Category.Identifier, "f"), (Op.Neq, "<>"), (Category.FloatNumber, "1500f"), (Word.Or, null),
                             (Category.Identifier, "s"), (Op.Eq, "=="), (Category.LiteralString, "it's:en"),
                             (Word.Or, null), ("OpenParenthesis", ")"), (Category.Identifier, "g"), (Op.Eq, "="), (ReferenceKind.Guid, cGuid),
                             ("CloseParenthesis", "("), (Word.Or, null), (Category.Identifier, "t"), (Op.Neq, "!="), (ReferenceKind.TechName, "Hero_1"),
                             (Word.And, null), (Word.Not, null), (Category.Identifier, "c"), (Op.Lt, "<"), (Category.Color, "00FF00FF"),
                             (Word.And, null), (Category.Identifier, "x"), (Op.Qualifier, "."), (Category.Identifier, "y"), (Op.Lte, "<="),
                             (Category.Color, "80FF00FF"), (Word.Or, null), (Category.Identifier, "e"), (Op.FeatureWildCard, ".*"), (Op.Gt, ">"),
                             ("OpenBracket", "]"), (Category.IntegerNumber, "7"), ("CloseBracket", "["), (Op.Separator, ","),
                             (Category.IntegerNumber, "8"), (Category.Delimiter, "-"), (Category.Identifier, "z"), (Category.Delimiter, ""),
                         },
                         lTokens.Select(Describe));

            // SELECT, '*', WHERE, `my col`, -12, n, +3.5, 'it''s', '(', {guid}, $Hero_1, #FF00FF, '.' after the block
            // comment, and the end of stream.
            Assert.Equal(new[] { (1, 1), (1, 8), (1, 22), (1, 28), (1, 39), (2, 5), (2, 10), (2, 38), (3, 4), (3, 9), (3, 56), (3, 71), (5, 16), (5, 51) },
                         new[] { 0, 1, 4, 5, 7, 9, 11, 19, 21, 24, 29, 34, 37, 52 }.Select(i => (lTokens[i].LineNumber, lTokens[i].ColumnNumber)));
            // The end-of-stream token is the empty Delimiter described last above.
            Assert.True(lTokens.Last().IsEndOfStream());
        }

        /// <summary>
        /// Positions point at the fault, for example at the opening brace of a bad GUID, or at the
        /// first character after the brace when '}' is missing. An unterminated string is reported
        /// at its first character after the quote, an unclosed parenthesis on the line after the
        /// text, and an extra ')' at its own column.
        /// </summary>
        [Theory]
        [InlineData("SELECT *\nWHERE a = 'abc", 2, 12, "Unexpected EOF while reading an literal string.")]
        [InlineData("a = {not-a-guid}", 1, 5, "invalid guid found: not-a-guid")]
        [InlineData("a = {" + cGuid, 1, 6, "Missing closing '}'")]
        [InlineData("a = #12345", 1, 5, "invalid color found: 12345")]
        [InlineData("a = 'b':e", 1, 10, "Invalid language specifier found for string")]
        [InlineData("a = 1e5", 1, 7, "Illegal number type specifier for integer number")]
        [InlineData("a /* b", 1, 3, "Unclosed block comment")]
        [InlineData("(a = 1\n", 2, 1, "There are more opening than closing braces (Type: Parenthesis)")]
        [InlineData("a = 1)", 1, 6, "Brace underrun while searching for open brace for: Brace@5,1")]
        [InlineData("(a]", 1, 3, "Unmatching opening brace found for Brace@0,1")]
        public void ParseText_RejectsMalformedText(string aText, int aLine, int aColumn, string aReason)
        {
            // Tokenizing alone throws; no Query is involved.
            var lException = Assert.Throws<ParseException>(() => Parse(aText));

            Assert.Equal((aLine, aColumn), (lException.LineNumber, lException.ColumnNumber));
            Assert.StartsWith(aReason, lException.Message);
            // The message repeats the position as text, so it is readable without the exception's
            // fields.
            Assert.EndsWith(string.Format("(line {0}, column {1})", aLine, aColumn), lException.Message);
        }

        [Fact]
        public void LineHelpers_ReturnTheLinesOfAMultiLineQuery()
        {
            var lTokenizer = Parse("SELECT *\r\n\tFROM x\r-- note\n    WHERE a = 1");
            var lTokens = lTokenizer.Tokens;

            Assert.Equal(4, lTokenizer.Lines);
            // GetLine returns the line with its break normalized to \n.
            Assert.Equal("\tFROM x\n", lTokenizer.GetLine(1));
            // The extra arguments change indentation and drop the line break, as the expected
            // strings show. Passing 2 prepends two tabs and -1 strips the leading tab. On the
            // four-space line, -1 with 2 strips two spaces, while -2 strips all four.
            Assert.Equal(new[] { "\t\t\tFROM x", "FROM x", "  WHERE a = 1", "WHERE a = 1" },
                         new[] { lTokenizer.GetLine(1, 2), lTokenizer.GetLine(1, -1), lTokenizer.GetLine(3, -1, 2), lTokenizer.GetLine(3, -2) });

            Assert.Equal(new[] { "FROM", "x" }, lTokenizer.GetTokensForLine(1).Select(t => t.Value));
            Assert.Equal(new[] { 2, -1, 4 }, new[] { 1, 2, 3 }.Select(lTokenizer.GetEntryTokenIndex));
            Assert.Equal(new[] { 0, 0, 2, 3, 3, 3 }, new[] { -5, 8, 17, 25, 40, 99 }.Select(lTokenizer.PosToLine));

            // With null bounds the whole text comes back, comment line included, every line ending
            // in \n.
            Assert.Equal("SELECT *\n\tFROM x\n-- note\n    WHERE a = 1\n", lTokenizer.GetLinesInTokenRange(null, null));
            Assert.Equal("FROM x\n-- note\nWHERE a = 1\n", lTokenizer.GetLinesInTokenRange(lTokens[4], lTokens[2], -1));

            // Dump lists each token with its category, position and value, adds the type for a
            // brace, and ends with the end-of-stream delimiter.
            Assert.Equal("Identifier@0,1 (Line: 1, Column: 1)\r\n  Value: x\r\n" +
                         "Brace@2,1 (Line: 2, Column: 1)\r\n  Value: (  Type: OpenParenthesis\r\n" +
                         "IntegerNumber@3,1 (Line: 2, Column: 2)\r\n  Value: 1" +
                         "Brace@4,1 (Line: 2, Column: 3)\r\n  Value: )  Type: CloseParenthesis\r\n" +
                         "Delimiter@5,1 (Line: 2, Column: 4)\r\n  Value: ",
                         Parse("x\n(1)").Dump());
        }
    }
}
