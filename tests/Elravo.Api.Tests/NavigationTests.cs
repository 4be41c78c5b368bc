/*
 * Each test starts from the sample project that Program.Start sets up. Objects are looked up by
 * technical name through P, and lists of proxies are flattened to comma-separated names so that
 * order and duplicates can be compared as one string. The navigation tests read children, parents,
 * pins and attachments, including where a type has no such list. The strip tests edit Ada's strips
 * through every editing method and check the result after each step. Refused calls are reduced to
 * the error code of the ElravoApiException they throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.Example;
using Xunit;

namespace Elravo.Api.Tests
{
    /// <summary>
    /// Walking the tree (children, parent, pins, attachments) and editing strips. Ada (claimed by
    /// the current user) has the strips Attachments [PlotTwist], Companions [Cleo], Gallery
    /// [PortraitAda] and the custom strip Stats.Allies [Cleo, Boris].
    /// </summary>
    public class NavigationTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so Program.Start runs once
        /// before each test.
        /// </summary>
        public NavigationTests()
        {
            Program.Start();
        }

        private static ObjectProxy P(string aTechName)
        {
            Guid lGuid;
            // The resolve call must return 1; if it returns anything else the test fails here,
            // before the lookup by Guid.
            Assert.Equal(1, ApiHelper.ResolveObjectTechName(aTechName, out lGuid));
            return ApiHelper.GetObjectById(lGuid);
        }

        private static string Names(IEnumerable<ObjectProxy> aProxies)
        {
            // A null list stays null, so tests can tell a type without the list apart from an
            // empty list, which gives "". An object without a technical name is shown by its
            // display name.
            return aProxies == null ? null : string.Join(",", aProxies.Select(aProxy => aProxy.GetTechnicalName() ?? aProxy.GetDisplayName()));
        }

        private static ErrorCode Refusal(Action aAction)
        {
            // Assert.Throws matches the exception type exactly, not a derived type, and hands back
            // the instance so only its code is compared.
            return Assert.Throws<ElravoApiException>(aAction).ErrorCode;
        }

        [Fact]
        public void Navigation_WalksChildrenParentPinsAndAttachments()
        {
            ObjectProxy lGreeting = P("Greeting");
            // Children come back in the order Ada, Boris, Cleo.
            Assert.Equal("Ada,Boris,Cleo", Names(P("Heroes").GetChildren()));
            Assert.Equal("Heroes", P("Ada").GetParent().GetTechnicalName());
            // The project root has no parent and gives null instead of throwing.
            Assert.Null(P("SampleProject").GetParent());
            Assert.Equal("In", Names(lGreeting.GetInputPins()));
            // Added as Leave (1), Answer (0).
            Assert.Equal("Answer,Leave", Names(lGreeting.GetOutputPins()));
            Assert.Equal("PlotTwist", Names(P("Ada").GetAttachments()));
            // The attachment link is readable from both ends: Ada lists PlotTwist, and Meeting
            // lists Ada.
            Assert.Equal("Ada", Names(P("Meeting").GetAttachments()));
        }

        [Fact]
        public void Navigation_WhereTheTypeHasNone()
        {
            ObjectProxy lPin = P("Greeting").GetInputPins()[0];
            // A pin has neither children nor attachments, and both read as null rather than as an
            // empty list.
            Assert.Null(lPin.GetChildren());
            Assert.Null(lPin.GetAttachments());
            Assert.Null(P("Greeting").GetAttachments());
            // Asking a model that cannot have pins for its pins throws, and it throws the
            // GetChildren error code.
            Assert.Equal(ErrorCode.ObjectProxy_GetChildren_ModelCannotHaveChildren, Refusal(() => P("Ada").GetInputPins()));
            Assert.Equal(ErrorCode.ObjectProxy_GetChildren_ModelCannotHaveChildren, Refusal(() => P("Ada").GetOutputPins()));
        }

        /// <summary>
        /// One strip of each element kind: model dependencies, models, model references and the
        /// custom strip's dependencies.
        /// </summary>
        [Theory]
        [InlineData("Attachments", "Boris", "PlotTwist")]
        [InlineData("Companions", "Boris", "Cleo")]
        [InlineData("Gallery", "Sketch", "PortraitAda")]
        [InlineData("Stats.Allies", "Boris", "Cleo")]
        public void Strip_EditsShowInTheStrip(string aStrip, string aFirst, string aSecond)
        {
            ObjectProxy lAda = P("Ada");
            ObjectProxy lFirst = P(aFirst);
            ObjectProxy lSecond = P(aSecond);
            // The strip value comes back through the indexer as an object, so it is cast before it
            // is flattened to names.
            Func<string> lRead = () => Names((IEnumerable<ObjectProxy>)lAda[aStrip]);

            // The strip is cleared first, so the trace below does not depend on its sample
            // contents.
            lAda.ClearStrip(aStrip);
            Assert.Equal("", lRead());
            lAda.AddAttachmentToStrip(aStrip, lFirst);
            // Trace: after the add [F]; inserting S at 0 gives [S,F]; F at 1 gives [S,F,F]; S at
            // 3, which equals the count, appends [S,F,F,S]. Duplicates are kept.
            lAda.InsertAttachmentIntoStrip(aStrip, lSecond, 0);
            lAda.InsertAttachmentIntoStrip(aStrip, lFirst, 1);
            lAda.InsertAttachmentIntoStrip(aStrip, lSecond, 3);
            string lS = aSecond, lF = aFirst;
            Assert.Equal(string.Join(",", lS, lF, lF, lS), lRead());
            // FindIndex reports the first occurrence, 1 rather than 2, and -1 for an object that
            // is not in the strip.
            Assert.Equal(1, lAda.FindIndex(aStrip, lFirst));
            Assert.Equal(-1, lAda.FindIndex(aStrip, P("Meeting")));

            // Removing by object drops only the first F, giving [S,F,S]. Removing Meeting, which
            // is absent, raises no error and changes nothing.
            lAda.RemoveAttachmentFromStrip(aStrip, lFirst);
            lAda.RemoveAttachmentFromStrip(aStrip, P("Meeting"));
            Assert.Equal(string.Join(",", lS, lF, lS), lRead());
            // Removing at index 2 drops the trailing S and leaves [S,F].
            lAda.RemoveAttachmentFromStripAtIndex(aStrip, 2);
            Assert.Equal(string.Join(",", lS, lF), lRead());
        }

        [Fact]
        public void Strip_RefusesBadIndexesNamesListsAndClaims()
        {
            ObjectProxy lAda = P("Ada");
            ObjectProxy lBoris = P("Boris");
            // Attachments holds only PlotTwist, so the valid insert indexes are 0 and 1. Both -1
            // and 2 are refused.
            Assert.Equal(ErrorCode.ObjectProxy_Common_InvalidColumnIndex, Refusal(() => lAda.InsertAttachmentIntoStrip("Attachments", lBoris, -1)));
            Assert.Equal(ErrorCode.ObjectProxy_Common_InvalidColumnIndex, Refusal(() => lAda.InsertAttachmentIntoStrip("Attachments", lBoris, 2)));
            // With one element, the only valid index to remove is 0.
            Assert.Equal(ErrorCode.ObjectProxy_Common_InvalidColumnIndex, Refusal(() => lAda.RemoveAttachmentFromStripAtIndex("Attachments", 1)));
            Assert.Equal(ErrorCode.ObjectProxy_Common_InvalidColumnName, Refusal(() => lAda.AddAttachmentToStrip("Nope", lBoris)));
            // Pictures has no Attachments list to add to.
            Assert.Equal(ErrorCode.ObjectProxy_CannotAdd_NoListAvailable, Refusal(() => P("Pictures").AddAttachmentToStrip("Attachments", lBoris)));
            // Meeting cannot be edited, so even clearing its strip is refused.
            Assert.Equal(ErrorCode.License_Not_Editable, Refusal(() => P("Meeting").ClearStrip("Attachments")));
            // None of the refused calls changed either strip.
            Assert.Equal("PlotTwist", Names((IEnumerable<ObjectProxy>)lAda["Attachments"]));
            Assert.Equal("Ada", Names((IEnumerable<ObjectProxy>)P("Meeting")["Attachments"]));
        }
    }
}
