/*
 * Checks WHERE conditions on fixed model properties by running full SELECT queries and comparing
 * the returned rows' technical names in order. The conditions cover the comparison operators for
 * each data type, the Compare and ObjectType functions, AND/OR precedence with parentheses, and
 * ParseException reports with their positions. Because the expected names are joined in order,
 * each case checks membership and order together. One test switches the current culture and
 * restores it in finally.
 */
using System;
using System.Globalization;
using System.Linq;
using Elravo.Example;
using Elravo.Utils.Exceptions;
using Xunit;

namespace Elravo.Api.Tests
{
    /// <summary>
    /// WHERE on fixed properties: comparisons for every data type, Compare and ObjectType,
    /// AND/OR and the condition's errors. Most conditions run over the Heroes
    /// folder: the folder itself (no colour, short id, ...), then Ada, Boris and Cleo.
    /// </summary>
    public class WhereTests
    {
        /// <summary>
        /// Every condition is appended to this prefix, so the candidates are the Heroes folder and
        /// its three entities.
        /// </summary>
        private const string cHeroes = "SELECT * FROM $Heroes WHERE ";

        public WhereTests()
        {
            Program.Start();
        }

        /// <summary>
        /// The rows' technical names, joined by commas.
        /// </summary>
        private static string Names(string aQuery)
        {
            // A row without a technical name joins as an empty string, and no rows give "".
            return string.Join(",", new Query(aQuery).ExecuteReader().Rows.Select(aRow => aRow.GetTechnicalName()));
        }

        /// <summary>
        /// Text equality ignores case, so 'boris THE grim' matches Boris. The Heroes folder lacks
        /// colour, short id and similar values, so it fails = and ordering on them but passes
        /// &lt;&gt;; for example, IsPlayer = false excludes it while IsPlayer &lt;&gt; true
        /// includes it. A boolean column alone means = true, 0 reads as false, and Boris alone
        /// matching &gt;= but nothing matching &gt; '2021-06-30T12:00:00' puts his date exactly
        /// there.
        /// </summary>
        [Theory]
        [InlineData("DisplayName = 'boris THE grim'", "Boris")]
        [InlineData("DisplayName <> 'Boris the Grim'", "Heroes,Ada,Cleo")]
        [InlineData("DisplayName < 'b'", "Ada")]
        [InlineData("DisplayName >= 'Cleo the Wise'", "Heroes,Cleo")]
        [InlineData("ShortId >= 2", "Boris,Cleo")]
        [InlineData("ShortId <> 2", "Heroes,Ada,Cleo")]
        [InlineData("Weight <= 61.5", "Ada,Cleo")]
        [InlineData("IsPlayer", "Ada")]
        [InlineData("IsPlayer = false", "Boris,Cleo")]
        [InlineData("IsPlayer = 0", "Boris,Cleo")]
        [InlineData("IsPlayer <> true", "Heroes,Boris,Cleo")]
        [InlineData("Color = #FF0000", "Ada")]
        [InlineData("Color = Blue", "Cleo")]
        [InlineData("Color <> red", "Heroes,Boris,Cleo")]
        [InlineData("Disposition = Hostile", "Boris")]
        [InlineData("Disposition = 1", "Ada")]
        [InlineData("Disposition <> Neutral", "Heroes,Ada,Boris")]
        [InlineData("FirstAppearance < 637134336000000000", "Cleo")]
        [InlineData("FirstAppearance = '2020-01-15'", "Ada")]
        [InlineData("FirstAppearance >= '2021-06-30T12:00:00'", "Boris")]
        [InlineData("FirstAppearance > '2021-06-30T12:00:00'", "")]
        [InlineData("FirstAppearance <> '2020-01-15'", "Heroes,Boris,Cleo")]
        [InlineData("PreviewImageAsset = $PortraitAda", "Ada")]
        [InlineData("PreviewImageAsset = PortraitAda", "Ada")]
        [InlineData("PreviewImageAsset <> $PortraitAda", "Heroes,Boris,Cleo")]
        public void FixedPropertyComparison_ReturnsExactlyTheMatchingObjects(string aCondition, string aExpected)
        {
            Assert.Equal(aExpected, Names(cHeroes + aCondition));
        }

        [Fact]
        public void FloatComparison_ReadsTheDecimalPointInAnyCulture()
        {
            // de-DE uses a comma as decimal separator; the query must still read 50.5 with a
            // point.
            var lCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Ada,Boris", Names(cHeroes + "Weight > 50.5"));
            }
            finally
            {
                // Restoring the culture in finally keeps later tests on the original culture even
                // when the assertion fails.
                CultureInfo.CurrentCulture = lCulture;
            }
        }

        [Fact]
        public void SlotComparison_TakesAGuid()
        {
            // A slot accepts a GUID in braces, and Compare may mix GUID and $ forms in one list;
            // the Sketch id matches no candidate, but PortraitAda matches Ada.
            Assert.Equal("Ada", Names(cHeroes + "PreviewImageAsset = {" + SampleProject.Portrait.Id + "}"));
            Assert.Equal("Ada", Names(cHeroes + "Compare(PreviewImageAsset, anyof, {" + SampleProject.Sketch.Id + "}, $PortraitAda)"));
        }

        /// <summary>
        /// Text relations ignore case unless 'case-sensitive' is passed, and "not" negates any
        /// relation. anyof, noneof and allof split the value on white space, so repeated and
        /// trailing spaces change nothing, while allof 'the grim' needs both words. isset with ''
        /// tests whether the field has a value. AnyText() searches the object's texts rather than
        /// one field: 'cleo the' also matches Ada, so one of Ada's texts contains it.
        /// </summary>
        [Theory]
        [InlineData("Compare(DisplayName, contains, 'RI')", "Boris")]
        [InlineData("Compare(DisplayName, contains, 'RI', 'case-sensitive')", "")]
        [InlineData("Compare(DisplayName, contains, 'THE', 'case-insensitive')", "Ada,Boris,Cleo")]
        [InlineData("Compare(DisplayName, not contains, 'the')", "Heroes")]
        [InlineData("Compare(DisplayName, begins, 'c')", "Cleo")]
        [InlineData("Compare(DisplayName, not begins, 'c')", "Heroes,Ada,Boris")]
        [InlineData("Compare(DisplayName, ends, 'WISE')", "Cleo")]
        [InlineData("Compare(DisplayName, not ends, 'WISE')", "Heroes,Ada,Boris")]
        [InlineData("Compare(DisplayName, matches, '^[AC].* the ')", "Ada,Cleo")]
        [InlineData("Compare(DisplayName, not matches, 'the')", "Heroes")]
        [InlineData("Compare(DisplayName, anyof, 'Grim Wise')", "Boris,Cleo")]
        [InlineData("Compare(DisplayName, anyof, 'Grim  Wise ')", "Boris,Cleo")]
        [InlineData("Compare(DisplayName, noneof, 'Grim Wise')", "Heroes,Ada")]
        [InlineData("Compare(DisplayName, allof, 'the grim')", "Boris")]
        [InlineData("Compare(DisplayName, eq, 'HEROES')", "Heroes")]
        [InlineData("Compare(DisplayName, neq, 'HEROES')", "Ada,Boris,Cleo")]
        [InlineData("Compare(DisplayName, lt, 'B')", "Ada")]
        [InlineData("Compare(ExternalId, isset, '')", "Ada,Boris")]
        [InlineData("Compare(ExternalId, not isset, '')", "Heroes,Cleo")]
        [InlineData("Compare(AnyText(), contains, 'cleo the')", "Ada,Cleo")]
        [InlineData("Compare(AnyText(), contains, 'SPARK')", "Ada")]
        [InlineData("Compare(AnyText(), not contains, 'grim')", "Heroes,Cleo")]
        [InlineData("Compare(AnyText(), noneof, 'spark wise')", "Heroes,Boris")]
        public void CompareText_AppliesTheNamedRelation(string aCondition, string aExpected)
        {
            Assert.Equal(aExpected, Names(cHeroes + aCondition));
        }

        /// <summary>
        /// Meeting has no stage directions, so it matches only the negated relations (not isset,
        /// not contains and noneof) and never contains. Reply has directions without "wave", so it
        /// passes both negations too.
        /// </summary>
        [Theory]
        [InlineData("Compare(StageDirections, not isset, '')", "Meeting")]
        [InlineData("Compare(StageDirections, isset, '')", "Greeting,Reply")]
        [InlineData("Compare(StageDirections, not contains, 'wave')", "Meeting,Reply")]
        [InlineData("Compare(StageDirections, noneof, 'waves')", "Meeting,Reply")]
        [InlineData("Compare(StageDirections, contains, 'wave')", "Greeting")]
        public void CompareText_TreatsAnUnsetFieldAsMatchingOnlyTheNegatedRelations(string aCondition, string aExpected)
        {
            // The ObjectType filter drops pins and connections, so only the dialog and its
            // fragments are compared.
            Assert.Equal(aExpected, Names("SELECT * FROM $Meeting WHERE ObjectType(noneof, Pin, Connection) AND " + aCondition));
        }

        /// <summary>
        /// For references, anyof needs one listed target and allof needs all of them. Ada's
        /// companions include Cleo but not Boris, so allof $Cleo matches her, while allof $Cleo,
        /// $Boris matches nothing. neq $Sketch keeps every candidate, since none has Sketch as its
        /// preview image.
        /// </summary>
        [Theory]
        [InlineData("Compare(PreviewImageAsset, anyof, $PortraitAda, $Sketch)", "Ada")]
        [InlineData("Compare(PreviewImageAsset, noneof, $PortraitAda)", "Heroes,Boris,Cleo")]
        [InlineData("Compare(PreviewImageAsset, eq, PortraitAda)", "Ada")]
        [InlineData("Compare(PreviewImageAsset, neq, $Sketch)", "Heroes,Ada,Boris,Cleo")]
        [InlineData("Compare(Companions, anyof, $Boris, $Cleo)", "Ada")]
        [InlineData("Compare(Companions, allof, $Cleo)", "Ada")]
        [InlineData("Compare(Companions, allof, $Cleo, $Boris)", "")]
        [InlineData("Compare(Companions, noneof, $Cleo)", "Heroes,Boris,Cleo")]
        [InlineData("Compare(Attachments, anyof, $PlotTwist)", "Ada")]
        [InlineData("Compare(Gallery, anyof, $PortraitAda)", "Ada")]
        public void CompareReferences_MatchesSlotsAndStrips(string aCondition, string aExpected)
        {
            Assert.Equal(aExpected, Names(cHeroes + aCondition));
        }

        /// <summary>
        /// ObjectType compares the candidate's own type name; anyof and noneof take a list, while
        /// eq and neq take one type, as the errors below require.
        /// </summary>
        [Theory]
        [InlineData("SELECT * FROM $Heroes WHERE ObjectType(eq, Entity)", "Ada,Boris,Cleo")]
        [InlineData("SELECT * FROM $Heroes WHERE ObjectType(neq, Entity)", "Heroes")]
        [InlineData("SELECT * FROM project WHERE ObjectType(anyof, Dialog, DialogFragment)", "Meeting,Greeting,Reply")]
        [InlineData("SELECT * FROM $Meeting WHERE ObjectType(noneof, Pin, Connection)", "Meeting,Greeting,Reply")]
        [InlineData("SELECT * FROM project WHERE ObjectType(eq, Image)", "PortraitAda,Sketch")]
        public void ObjectType_MatchesTheCandidatesType(string aQuery, string aExpected)
        {
            Assert.Equal(aExpected, Names(aQuery));
        }

        /// <summary>
        /// AND binds tighter than OR. "IsPlayer OR ShortId = 2 AND ShortId = 3" is IsPlayer OR (no
        /// object), giving only Ada, where left-to-right grouping would give nothing. Parentheses
        /// override this, and &amp;&amp; and || act as AND and OR.
        /// </summary>
        [Theory]
        [InlineData("ShortId = 1 OR ShortId = 3", "Ada,Cleo")]
        [InlineData("ShortId >= 2 && IsPlayer = false", "Boris,Cleo")]
        [InlineData("ShortId = 1 || Color = Blue", "Ada,Cleo")]
        [InlineData("ShortId = 1 OR IsPlayer", "Ada")]
        [InlineData("IsPlayer OR ShortId = 2 AND ShortId = 3", "Ada")]
        [InlineData("ObjectType(eq, Entity) AND (Color = Red OR Color = Green) AND ShortId > 1", "Boris")]
        [InlineData("(ShortId = 1 OR ShortId = 2) AND (IsPlayer = false OR Disposition = Friendly)", "Ada,Boris")]
        [InlineData("ShortId = 3 OR (ShortId < 3 AND (IsPlayer OR Disposition = Hostile))", "Ada,Boris,Cleo")]
        [InlineData("(ShortId > 0 AND ShortId < 3) AND IsPlayer = false", "Boris")]
        [InlineData("(ShortId = 1 OR ShortId = 2) OR ShortId = 3", "Ada,Boris,Cleo")]
        public void Combining_FollowsAndBeforeOrAndParentheses(string aCondition, string aExpected)
        {
            Assert.Equal(aExpected, Names(cHeroes + aCondition));
        }

        /// <summary>
        /// Columns count from the start of the condition's own line. In "Color &gt; #FF0000",
        /// column 7 is the '&gt;', and in "PreviewImageAsset = $Nobody", column 21 is the reference
        /// that got 0 hits. A missing operand is reported at the AND or OR itself.
        /// </summary>
        [Theory]
        [InlineData("Nope = 1", 1, "Unknown/unsupported model property 'Nope'")]
        [InlineData("DisplayName", 1, "Boolean column expected, but column of type 'Text'")]
        [InlineData("Color > #FF0000", 7, "'>' is not supported")]
        [InlineData("Disposition < 1", 13, "'<' is not supported")]
        [InlineData("IsPlayer >= true", 10, "'>=' is not supported")]
        [InlineData("ShortId * 1", 9, "Invalid operator '*'")]
        [InlineData("= 1", 1, "Expected identifier but found '='")]
        [InlineData("DisplayName = 5", 15, "Expecting a literal string")]
        [InlineData("ShortId = 'x'", 11, "Expected a number")]
        [InlineData("IsPlayer = 'x'", 12, "Expected boolean literal")]
        [InlineData("Color = Reddish", 9, "Reddish is not a known color")]
        [InlineData("Color = 'Red'", 9, "Expected color value")]
        [InlineData("Disposition = Angry", 15, "do not contain the name 'Angry'")]
        [InlineData("FirstAppearance = '31.01.2020'", 19, "'31.01.2020'")]
        [InlineData("FirstAppearance = Ada", 19, "Expected a tick count")]
        [InlineData("PreviewImageAsset = $Nobody", 21, "0 hits")]
        [InlineData("PreviewImageAsset = $PortraitAda, $Sketch", 33, "Expected end of list")]
        [InlineData("Foo(1)", 1, "Expected a valid function name but found 'Foo'")]
        [InlineData("Compare(DisplayName, likes, 'x')", 22, "'likes, is not recognized")]
        [InlineData("Compare(DisplayName, eq, 5)", 26, "Expecting a literal string")]
        [InlineData("Compare(DisplayName, eq, 'x', 5)", 31, "Additional option")]
        [InlineData("Compare(DisplayName, eq, 'x', 's', 'y')", 34, "Expected end of list")]
        [InlineData("Compare(ShortId, eq, 'x')", 18, "Invalid data-type 'Int'")]
        [InlineData("Compare(Companions, eq, $Cleo)", 21, "'eq' is not supported for this data-type")]
        [InlineData("Compare(PreviewImageAsset, eq, $Ada, $Cleo)", 32, "Only one element")]
        [InlineData("ObjectType(eq, Unicorn)", 16, "'Unicorn' is no known model type")]
        [InlineData("ObjectType(eq, Entity, Pin)", 16, "Only one element")]
        [InlineData("(ShortId = 1", 13, "more opening than closing")]
        [InlineData("IsPlayer AND", 10, "Expected a condition after AND")]
        [InlineData("IsPlayer OR", 10, "Expected a condition after OR")]
        public void Condition_ReportsTheReasonAndPosition(string aCondition, int aColumn, string aReason)
        {
            var lException = Assert.Throws<ParseException>(() => new Query(cHeroes + "\n" + aCondition).ExecuteReader());

            Assert.Contains(aReason, lException.Message);
            Assert.Equal((2, aColumn), (lException.LineNumber, lException.ColumnNumber));
        }

        [Fact]
        public void CompareText_StopsTheSearchOnAnInvalidPattern()
        {
            // '[' passes the parser as a literal string; the invalid pattern fails with
            // InvalidOperationException only when the rows are searched.
            Assert.Throws<InvalidOperationException>(() => new Query(cHeroes + "Compare(DisplayName, matches, '[')").ExecuteReader());
        }
    }
}
