/*
 * Checks two claim rules: the ClaimedBy condition must pick exactly the objects of the partitions
 * it names, and every edit through an ObjectProxy must fail with License_Not_Editable unless the
 * current user holds the object's partition. Names turns a condition into a space-separated list
 * of row names, which the tests compare with the four constants. The edit tests read the model
 * through SampleProject, not through the proxy, so they see what really changed.
 */
using System;
using System.Linq;
using Elravo.Example;
using Elravo.ModelFramework.Locking;
using Elravo.Utils.Exceptions;
using Xunit;

namespace Elravo.Api.Tests
{
    /// <summary>
    /// Claims: ClaimedBy() in queries, and edits refused unless the current user holds the claim.
    /// </summary>
    public class ClaimTests
    {
        /// <summary>
        /// Expected lists in walk order: Claimed is Mine with Bobs inserted after StoryFolder, and
        /// Free is what ClaimedBy(noone) finds, the objects nobody has claimed.
        /// </summary>
        private const string Mine = "AssetsFolder Pictures PortraitAda Sketch ActorsFolder Heroes Ada Boris Cleo StoryFolder JourneysFolder WorldsFolder NotesFolder";
        private const string Claimed = "AssetsFolder Pictures PortraitAda Sketch ActorsFolder Heroes Ada Boris Cleo StoryFolder Meeting Greeting Reply Connection JourneysFolder WorldsFolder NotesFolder";
        private const string Bobs = "Meeting Greeting Reply Connection";
        private const string Free = "Ideas PlotTwist";

        /// <summary>
        /// xUnit builds a new instance for every test, so Program.Start runs ahead of each one,
        /// including after a test that claimed a partition or changed a text.
        /// </summary>
        public ClaimTests()
        {
            Program.Start();
        }

        /// <summary>
        /// The rows' technical names (the type name for objects without one), in walk order.
        /// </summary>
        private static string Names(string aCondition)
        {
            var lRows = new Query("SELECT * FROM project WHERE " + aCondition).ExecuteReader().Rows;
            // Joins with single spaces, so a condition that matches nothing gives "", which equals
            // the empty expectation of the AnyOf 'Nobody' case.
            return string.Join(" ", lRows.Select(aRow => string.IsNullOrEmpty(aRow.GetTechnicalName()) ? aRow.TypeName : aRow.GetTechnicalName()));
        }

        [Fact]
        public void ClaimedByMeReturnsTheObjectsOfTheCurrentUsersPartition()
        {
            Assert.Equal(Mine, Names("ClaimedBy(Me)"));
        }

        /// <summary>
        /// Names and operators ignore case: 'bob' and 'BOB' both find Bob's partition, and ANYOF is
        /// accepted. Worked case: NoneOf 'BOB' leaves Claimed minus Bobs, which is Mine, and Free
        /// drops out because unclaimed partitions match neither operator.
        /// </summary>
        [Theory]
        [InlineData("ClaimedBy(AnyOne)", Claimed)]
        [InlineData("ClaimedBy(noone)", Free)]
        [InlineData("ClaimedBy(AnyOf, 'bob')", Bobs)]
        [InlineData("ClaimedBy(ANYOF, 'Nobody', 'ANN', 'Bob')", Claimed)]
        [InlineData("ClaimedBy(AnyOf, 'Nobody')", "")]
        // Unclaimed partitions match neither AnyOf nor NoneOf.
        [InlineData("ClaimedBy(NoneOf, 'BOB')", Mine)]
        [InlineData("ClaimedBy(NoneOf, 'Nobody')", Claimed)]
        public void ClaimedByMatchesExactlyTheObjectsOfTheNamedClaims(string aCondition, string aExpected)
        {
            Assert.Equal(aExpected, Names(aCondition));
        }

        [Fact]
        public void ClaimedByGuidsMatchThePartitionsBesideTheNames()
        {
            // A guid in braces names a partition by id and can stand in one list with names: Bob's
            // partition by guid plus 'Ann' by name give Claimed, so Ann's claims cover exactly the
            // objects of Mine.
            Assert.Equal(Claimed, Names("ClaimedBy(AnyOf, {" + SampleProject.BobsPartition.Id + "}, 'Ann')"));
            Assert.Equal(Mine, Names("ClaimedBy(NoneOf, {" + SampleProject.BobsPartition.Id + "})"));
        }

        [Theory]
        [InlineData("ClaimedBy(AnyOf)", "Expecting user names")]
        [InlineData("ClaimedBy(Me, 'x')", "do not expect additional parameters")]
        [InlineData("ClaimedBy(Whoever)", "is not an allowed operator")]
        [InlineData("ClaimedBy('Ann')", "Expected a valid operation identifier")]
        [InlineData("ClaimedBy(AnyOf, Ann)", "Expecting either a user name or a user guid")]
        [InlineData("ClaimedBy(AnyOf, $Ada)", "Expecting a user guid")]
        [InlineData("ClaimedBy(AnyOf, 'Ann' 'Bob')", "A separator ',' was expected")]
        public void ClaimedByWithWrongArgumentsIsAParseException(string aCondition, string aReason)
        {
            // Only a fragment of each message is checked, so the wording around it can change
            // without failing these cases.
            var lError = Assert.Throws<ParseException>(() => Names(aCondition));
            Assert.Contains(aReason, lError.Message);
        }

        /// <summary>
        /// A query's rows are writable where the claim is held; a non-business model and an
        /// object of another's or nobody's partition are not.
        /// </summary>
        [Fact]
        public void IsReadOnlyFollowsTheModelKindAndTheClaim()
        {
            var lRows = new Query("SELECT * FROM project").ExecuteReader().Rows;
            // Single throws when no row or more than one row carries the name, so every name asked
            // for here must be unique among the project's technical names.
            Func<string, bool> lReadOnly = aName => lRows.Single(aRow => aRow.GetTechnicalName() == aName).IsReadOnly;
            // Ada is in the current user's partition, the project is not a business model, Meeting
            // is Bob's and PlotTwist is unclaimed.
            Assert.False(lReadOnly("Ada"));
            Assert.True(lReadOnly("SampleProject"));
            Assert.True(lReadOnly("Meeting"));
            Assert.True(lReadOnly("PlotTwist"));
        }

        /// <summary>
        /// Each guard of an edit (the indexer that the typed setters use, the template, the strip
        /// edits) on a read-only proxy of Ada throws License_Not_Editable and leaves her as she was.
        /// </summary>
        [Theory]
        [InlineData("Indexer")]
        [InlineData("SetTemplateByGuid")]
        [InlineData("AddAttachmentToStrip")]
        [InlineData("InsertAttachmentIntoStrip")]
        [InlineData("RemoveAttachmentFromStrip")]
        [InlineData("RemoveAttachmentFromStripAtIndex")]
        [InlineData("ClearStrip")]
        public void EveryEditOfAReadOnlyProxyIsRefused(string aEdit)
        {
            // Ada is in the current user's partition, and her query row is writable, so the
            // refusal comes from this proxy; Boris is only the object handed to the strip edits.
            var lAda = ApiHelper.WrapModel(SampleProject.Ada.Id);
            var lBoris = ApiHelper.GetObjectById(SampleProject.Boris.Id);
            // The snapshot reads the model directly, so comparing it after the throw shows that no
            // part of the edit reached Ada.
            string lBefore = Snapshot();

            var lError = Assert.Throws<ElravoApiException>(() => Edit(lAda, lBoris, aEdit));

            Assert.Equal(ErrorCode.License_Not_Editable, lError.ErrorCode);
            Assert.Equal(lBefore, Snapshot());
        }

        /// <summary>
        /// The same edit is refused while another user or nobody holds the partition, and lands
        /// once the current user claimed it.
        /// </summary>
        [Fact]
        public void AnEditLandsOnlyWhereTheCurrentUserHoldsTheClaim()
        {
            var lMeeting = ApiHelper.GetObjectById(SampleProject.MeetingDialog.Id);
            var lNote = ApiHelper.GetObjectById(SampleProject.PlotNote.Id);
            Assert.Equal(ErrorCode.License_Not_Editable, Assert.Throws<ElravoApiException>(() => lMeeting.SetText("Changed")).ErrorCode);
            Assert.Equal(ErrorCode.License_Not_Editable, Assert.Throws<ElravoApiException>(() => lNote.SetText("Changed")).ErrorCode);
            Assert.Equal("Boris is Ada's brother", SampleProject.PlotNote.Text);

            // Claiming a partition that another user holds returns false; the free one is taken
            // and returns true.
            Assert.False(LockManager.Instance.Claim(SampleProject.BobsPartition, SampleProject.CurrentUser));
            Assert.True(LockManager.Instance.Claim(SampleProject.FreePartition, SampleProject.CurrentUser));

            Assert.True(lMeeting.IsReadOnly);
            // lNote was fetched before the claim, yet this edit now lands, so the claim is checked
            // when the edit is made, not when the proxy is made.
            lNote.SetText("Changed");
            Assert.Equal("Changed", SampleProject.PlotNote.Text);
        }

        private static string Snapshot()
        {
            var lAda = SampleProject.Ada;
            // Covers every field the edits can touch, including the template guid and the first
            // attachment's target; Attachments[0] throws if Ada has no attachment, so the sample
            // must give her one.
            return string.Join("|", lAda.DisplayName, lAda.TechnicalName, lAda.Text, lAda.ExternalId, lAda.ShortId, lAda.Color.NativeColor,
                lAda.PreviewImageAsset.Guid, lAda.FeatureStorage.OriginTemplate.Guid, lAda.Attachments.Count, lAda.Attachments[0].CurrentModel.Guid);
        }

        private static void Edit(ObjectProxy aProxy, ObjectProxy aOther, string aEdit)
        {
            // An edit name that is not listed does nothing, so the caller's Assert.Throws fails
            // for want of an exception instead of passing.
            switch (aEdit)
            {
                case "Indexer": aProxy["Text"] = "Changed"; break;
                case "SetTemplateByGuid": aProxy.SetTemplate(Guid.Empty); break;
                case "AddAttachmentToStrip": aProxy.AddAttachmentToStrip("Attachments", aOther); break;
                case "InsertAttachmentIntoStrip": aProxy.InsertAttachmentIntoStrip("Attachments", aOther, 0); break;
                case "RemoveAttachmentFromStrip": aProxy.RemoveAttachmentFromStrip("Attachments", ApiHelper.WrapModel(SampleProject.PlotNote)); break;
                case "RemoveAttachmentFromStripAtIndex": aProxy.RemoveAttachmentFromStripAtIndex("Attachments", 0); break;
                case "ClearStrip": aProxy.ClearStrip("Attachments"); break;
            }
        }
    }
}
