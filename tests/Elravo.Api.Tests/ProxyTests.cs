/*
 * Reads and writes on sample models such as Ada, Boris, the project and the assets are checked
 * through ObjectProxy, obtained by model Id. Each test starts from the sample project, and
 * IsNotAtCheckPointOverride is reset to false. Tests treat that flag as the sign that an API call
 * marked the model changed. Writes are made through the indexer or the typed setters, then checked
 * on the model or read back through the proxy. Show turns read values into forms that InlineData
 * can hold, and Refusal reduces a failure to its error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elravo.Example;
using Elravo.ModelFramework;
using Elravo.Models.Assets;
using Elravo.Models.Entities;
using Elravo.Wpf.Framework.Commands;
using Xunit;
using MediaColor = System.Windows.Media.Color;

namespace Elravo.Api.Tests
{
    /// <summary>
    /// ObjectProxy reading and writing fixed properties, and ApiHelper.DoWrapped.
    /// </summary>
    public class ProxyTests
    {
        public ProxyTests()
        {
            Program.Start();
            // The flag is reset so that a test can see whether its own write sets it. Refusal
            // tests assert that it stays false.
            OrderManager.Instance.IsNotAtCheckPointOverride = false;
        }

        private static ObjectProxy Proxy(BaseModel aModel)
        {
            return ApiHelper.GetObjectById(aModel.Id);
        }

        /// <summary>
        /// A read value in a comparable form: dates as ISO text, colours as #AARRGGBB, objects
        /// by technical name.
        /// </summary>
        private static object Show(object aValue)
        {
            // A list of proxies joins their technical names with spaces, so an empty strip gives
            // "". Any other value is returned as it is, and null stays null.
            switch (aValue)
            {
                case DateTime lDate: return lDate.ToString("o");
                case MediaColor lColor: return lColor.ToString();
                case ObjectProxy lProxy: return lProxy.GetTechnicalName();
                case List<ObjectProxy> lList: return string.Join(" ", lList.Select(aProxy => aProxy.GetTechnicalName()));
                default: return aValue;
            }
        }

        private static ErrorCode Refusal(Action aAction)
        {
            return Assert.Throws<ElravoApiException>(aAction).ErrorCode;
        }

        [Fact]
        public void APropertyIsReadByNameAndByItsColumnIndex()
        {
            var lAda = Proxy(SampleProject.Ada);
            Assert.Equal("Ada the Brave", lAda["DisplayName"]);
            Assert.Equal(61.5f, lAda["Weight"]);
            // Outside a query, a proxy numbers names in the order it looks them up. DisplayName
            // was read first and got 0, so Weight gets 1.
            Assert.Equal(1, lAda.GetColumnIndex("Weight"));
            Assert.Equal(61.5f, lAda[1]);
            Assert.Equal(PropertyDataType.Float, lAda.GetDataType("Weight"));
        }

        [Theory]
        [InlineData("TechnicalName", "Ada")]
        [InlineData("Text", "The heroine of the story")]
        [InlineData("ExternalId", "EXT-ADA")]
        [InlineData("ShortId", 1)]
        [InlineData("IsPlayer", true)]
        [InlineData("Disposition", Disposition.Friendly)]
        [InlineData("FirstAppearance", "2020-01-15T00:00:00.0000000Z")]
        [InlineData("Color", "#FFFF0000")]
        [InlineData("PreviewImageAsset", "PortraitAda")]
        [InlineData("Companions", "Cleo")]
        [InlineData("Gallery", "PortraitAda")]
        [InlineData("Attachments", "PlotTwist")]
        public void EachFixedPropertyReadsAsItsDataTypeGivesIt(string aProperty, object aExpected)
        {
            // InlineData cannot hold a DateTime, a Color or a proxy, so the read value is passed
            // through Show and compared with its text form.
            Assert.Equal(aExpected, Show(Proxy(SampleProject.Ada)[aProperty]));
        }

        [Fact]
        public void AnEmptySlotReadsAsNullAndAnEmptyStripAsAnEmptyList()
        {
            var lBoris = Proxy(SampleProject.Boris);
            // An unset preview image reads as null through both the indexer and the getter. An
            // empty strip reads as an empty list, not as null.
            Assert.Null(lBoris["PreviewImageAsset"]);
            Assert.Null(lBoris.GetPreviewImage());
            Assert.Equal("", Show(lBoris["Companions"]));
        }

        [Fact]
        public void TheTypedGettersReadTheFixedProperties()
        {
            var lAda = Proxy(SampleProject.Ada);
            Assert.Equal("Ada the Brave", lAda.GetDisplayName());
            Assert.Equal("Ada", lAda.GetTechnicalName());
            Assert.Equal("The heroine of the story", lAda.GetText());
            Assert.Equal("EXT-ADA", lAda.GetExternalId());
            Assert.Equal(1, lAda.GetShortId());
            // FromRgb sets alpha to 255, which matches the #FFFF0000 read in the theory above.
            Assert.Equal(MediaColor.FromRgb(255, 0, 0), lAda.GetColor());
            Assert.Equal(SampleProject.Portrait.Id, lAda.GetPreviewImage().Id);
            Assert.Equal(SampleProject.MyPartition.Id, lAda.GetPartitionId());
        }

        /// <summary>
        /// Text and ExternalId read as null where the type lacks them, ShortId, Color and the
        /// preview image throw, and a model without partition reports an empty one.
        /// </summary>
        [Fact]
        public void TheTypedGettersOfATypeWithoutThePropertyGiveNullOrThrow()
        {
            var lProject = Proxy(SampleProject.Project);
            Assert.Null(lProject.GetText());
            Assert.Null(lProject.GetExternalId());
            // A model without a partition gives Guid.Empty instead of throwing, unlike the three
            // getters below.
            Assert.Equal(Guid.Empty, lProject.GetPartitionId());
            Assert.Equal(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, Refusal(() => lProject.GetShortId()));
            Assert.Equal(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, Refusal(() => lProject.GetColor()));
            Assert.Equal(ErrorCode.ObjectProxy_Model_HasNoSuchProperty, Refusal(() => lProject.GetPreviewImage()));
        }

        [Theory]
        [InlineData("Portrait", "FileSize", 70)]
        [InlineData("Portrait", "AssetCategory", FileCategory.Names.Image)]
        [InlineData("Portrait", "AssetState", AssetState.Present)]
        [InlineData("Portrait", "AssetRelativeFilePath", "Pictures/portrait.png")]
        [InlineData("Portrait", "AssetAbsoluteFilePath", "Pictures/portrait.png")]
        [InlineData("Sketch", "FileSize", 0)]
        [InlineData("Sketch", "AssetState", AssetState.Missing)]
        public void TheCalculatedAssetPropertiesAnswerFromTheFile(string aAsset, string aProperty, object aExpected)
        {
            var lAsset = Proxy(aAsset == "Portrait" ? SampleProject.Portrait : SampleProject.Sketch);
            object lValue = lAsset[aProperty];
            // The absolute path depends on AssetRoot, so the expected value is built at run time
            // from the relative one.
            if (aProperty == "AssetAbsoluteFilePath")
                aExpected = Path.Combine(SampleProject.AssetRoot, (string)aExpected);
            Assert.Equal(aExpected, lValue);
            // Every calculated asset property in these cases is also read-only.
            Assert.True(lAsset.GetPropertyInfo(aProperty).IsCalculated);
            Assert.True(lAsset.GetPropertyInfo(aProperty).ReadOnly);
        }

        [Fact]
        public void ThePropertyInfoTellsReadOnlyAndNamesTheEnumValues()
        {
            var lAda = Proxy(SampleProject.Ada);
            var lDisposition = lAda.GetPropertyInfo("Disposition");
            Assert.Equal(PropertyDataType.Enum, lDisposition.DataType);
            Assert.False(lDisposition.ReadOnly);
            Assert.False(lDisposition.IsCalculated);
            // Value 2 names Hostile. A value with no name gives null, and so does asking a
            // non-enum property such as Text.
            Assert.Equal("Hostile", lDisposition.GetNameOfEnumValue(2));
            Assert.Null(lDisposition.GetNameOfEnumValue(7));
            Assert.Null(lAda.GetPropertyInfo("Text").GetNameOfEnumValue(0));
            // Attachments is read-only as a property, so the indexer refuses to write it; the
            // strip methods are how it gets edited.
            Assert.True(lAda.GetPropertyInfo("Attachments").ReadOnly);
            Assert.False(lAda.GetPropertyInfo("DisplayName").ReadOnly);
            // DisplayName is writable on Ada but read-only on the system folder.
            Assert.True(Proxy(SampleProject.ActorsFolder).GetPropertyInfo("DisplayName").ReadOnly);
            // FileSize exists only on assets, so asking Ada for its info throws PropertyNotFound.
            Assert.Equal(ErrorCode.PropertyNotFound, Refusal(() => lAda.GetPropertyInfo("FileSize")));
        }

        [Fact]
        public void TheAvailableAndPresentPropertiesAreThoseOfTheType()
        {
            var lAda = Proxy(SampleProject.Ada);
            // Ordinal ordering keeps the comparison independent of culture.
            Assert.Equal(new[] { "Attachments", "Color", "Companions", "DisplayName", "Disposition", "ExternalId", "FirstAppearance", "Gallery",
                "IsPlayer", "PreviewImageAsset", "ShortId", "TechnicalName", "Text", "Weight" }, lAda.GetAvailableProperties(PropertyFilter.Db).OrderBy(aName => aName, StringComparer.Ordinal));
            Assert.True(lAda.HasProperty("Weight"));
            Assert.False(lAda.HasProperty("FileSize"));
            Assert.False(lAda.HasProperty("NoSuchProperty"));
        }

        /// <summary>
        /// Outside a query a proxy indexes only the names it looked up; rows of a ResultSet share
        /// the set's columns.
        /// </summary>
        [Fact]
        public void ColumnIndexesAreThoseOfTheProxyOrOfItsResultSet()
        {
            var lAda = Proxy(SampleProject.Ada);
            // A fresh proxy has looked up no names yet, so index 0 is unknown. An unknown name is
            // refused with the same code.
            Assert.Equal(ErrorCode.ObjectProxy_Common_InvalidColumnName, Refusal(() => { object lValue = lAda[0]; }));
            Assert.Equal(ErrorCode.ObjectProxy_Common_InvalidColumnName, Refusal(() => lAda.GetColumnIndex("NoSuchProperty")));

            // Rows 1 to 3 are used here, and they all share the query's two columns: ShortId at 0
            // and TechnicalName at 1.
            var lRows = new Query("SELECT * FROM $Heroes").ExecuteReader().Rows;
            // Row 1 is asked only for ShortId and row 2 only for TechnicalName, yet each gets the
            // set's index and not a per-proxy one.
            Assert.Equal(0, lRows[1].GetColumnIndex("ShortId"));
            Assert.Equal(1, lRows[2].GetColumnIndex("TechnicalName"));
            Assert.Equal(new object[] { 1, 2, 3 }, lRows.Skip(1).Select(aRow => aRow[0]));
            Assert.Equal("Cleo", lRows[3][1]);
            // The set has only two columns, so index 2 is refused.
            Assert.Equal(ErrorCode.ObjectProxy_Common_InvalidColumnName, Refusal(() => { object lValue = lRows[1][2]; }));
        }

        [Fact]
        public void AProxyOfARemovedModelIsInvalidAndRefusesAccess()
        {
            var lNote = Proxy(SampleProject.PlotNote);
            Assert.True(lNote.IsValid);
            // After the model is removed, the same proxy object becomes invalid and read-only.
            ModelRepository.Instance.Remove(SampleProject.PlotNote);
            Assert.False(lNote.IsValid);
            Assert.True(lNote.IsReadOnly);
            Assert.Equal(ErrorCode.ObjectProxy_Common_ModelIsNotAvailable, Refusal(() => lNote.GetDisplayName()));
            // Even GetText and HasProperty throw here. GetText gives null for a type without Text,
            // so availability is checked before anything else.
            Assert.Equal(ErrorCode.ObjectProxy_Common_ModelIsNotAvailable, Refusal(() => lNote.GetText()));
            Assert.Equal(ErrorCode.ObjectProxy_Common_ModelIsNotAvailable, Refusal(() => lNote.GetPartitionId()));
            Assert.Equal(ErrorCode.ObjectProxy_Common_ModelIsNotAvailable, Refusal(() => lNote.HasProperty("Text")));
        }

        [Theory]
        [InlineData("Ada", "Entity Customizeable Attachments TechnicalName PreviewImage DisplayName Children Text Color ShortId ExternalId")]
        [InlineData("Meeting", "Dialog Connectable Attachments TechnicalName DisplayName Children Text Color ShortId ExternalId")]
        [InlineData("PortraitAda", "Image TechnicalName DisplayName Children ShortId ExternalId")]
        [InlineData("Heroes", "ActorsUserFolder TechnicalName DisplayName Children Folder UserFolder")]
        [InlineData("ActorsFolder", "ActorsFolder DisplayName Children Folder SystemFolder")]
        public void TheTypeFlagsDescribeTheModelsClass(string aObject, string aFlags)
        {
            // ActorsFolder is taken directly from the model because its expected flags have no
            // TechnicalName; each other object is fetched as row 0 of a query on its $ name.
            var lProxy = aObject == "ActorsFolder" ? Proxy(SampleProject.ActorsFolder) : new Query("SELECT * FROM $" + aObject).ExecuteReader().Rows[0];
            var lFlags = new Dictionary<string, bool>
            {
                { "Customizeable", lProxy.IsCustomizeable }, { "Connectable", lProxy.IsConnectable }, { "Attachments", lProxy.CanHaveAttachments },
                { "TechnicalName", lProxy.HasTechnicalName }, { "PreviewImage", lProxy.HasPreviewImage }, { "CalculatedDisplayName", lProxy.IsDisplayNameCalculated },
                { "DisplayName", lProxy.HasDisplayName }, { "Children", lProxy.CanHaveChildren }, { "Folder", lProxy.IsFolder },
                { "UserFolder", lProxy.IsUserFolder }, { "SystemFolder", lProxy.IsSystemFolder }, { "Text", lProxy.HasText },
                { "Color", lProxy.HasColor }, { "ShortId", lProxy.HasShortId }, { "ExternalId", lProxy.HasExternalId }
            };
            // The result is the object type followed by the names of the true flags; the expected
            // strings list them in the order of the dictionary's entries.
            Assert.Equal(aFlags, string.Join(" ", new[] { lProxy.ObjectType.ToString() }.Concat(lFlags.Where(aPair => aPair.Value).Select(aPair => aPair.Key))));
        }

        [Fact]
        public void AWriteOfAClaimedObjectLandsAndMarksTheModelChanged()
        {
            var lAda = Proxy(SampleProject.Ada);
            // A write to Ada, which the current user has claimed, reaches the model at once and
            // sets the changed flag.
            lAda["Text"] = "Rewritten";
            Assert.Equal("Rewritten", SampleProject.Ada.Text);
            Assert.True(OrderManager.Instance.IsNotAtCheckPointOverride);
        }

        [Fact]
        public void TheTypedSettersWriteTheFixedProperties()
        {
            var lAda = Proxy(SampleProject.Ada);
            lAda.SetDisplayName("Ada the Bold");
            lAda.SetTechnicalName("Boris");
            // string.Join prints null and "" alike, so the two empty fields below do not show
            // which of them was stored.
            lAda.SetText(null);
            lAda.SetExternalId(null);
            lAda.SetShortId(42);
            lAda.SetColor(MediaColor.FromRgb(1, 2, 3));
            lAda.SetPreviewImage(Proxy(SampleProject.Sketch));
            var lModel = SampleProject.Ada;
            // A technical name that another object holds is made unique.
            Assert.Equal("Ada the Bold|Boris1|||42|#FF010203|Sketch", string.Join("|", lModel.DisplayName, lModel.TechnicalName, lModel.Text, lModel.ExternalId,
                lModel.ShortId, lModel.Color.NativeColor, lModel.PreviewImageAsset.Model.TechnicalName));
            // Passing null clears the reference to Guid.Empty rather than failing.
            lAda.SetPreviewImage(null);
            Assert.Equal(Guid.Empty, lModel.PreviewImageAsset.Guid);
        }

        /// <summary>
        /// SetModelValue converts the value to the property's exact type; the stored value is
        /// read back through the proxy.
        /// </summary>
        [Theory]
        [InlineData("IsPlayer", 0, false)]
        [InlineData("IsPlayer", "True", true)]
        [InlineData("ShortId", 7L, 7)]
        [InlineData("ShortId", "8", 8)]
        [InlineData("Weight", 2, 2f)]
        [InlineData("Weight", 1.25d, 1.25f)]
        [InlineData("Disposition", "Hostile", Disposition.Hostile)]
        [InlineData("Disposition", 0, Disposition.Neutral)]
        [InlineData("Color", "#102030", "#FF102030")]
        [InlineData("Color", "Orange", "#FFFFA500")]
        [InlineData("FirstAppearance", 630822816000000000L, "2000-01-01T00:00:00.0000000Z")]
        [InlineData("PreviewImageAsset", "Sketch", "Sketch")]
        [InlineData("PreviewImageAsset", "", null)]
        public void AWrittenValueIsConvertedToThePropertysType(string aProperty, object aValue, object aExpected)
        {
            var lAda = Proxy(SampleProject.Ada);
            // InlineData cannot hold a Guid, so "Sketch" becomes Sketch's Id and "" becomes
            // Guid.Empty, which clears the slot; the read-back then gives null.
            if (aProperty == "PreviewImageAsset")
                aValue = aValue.Equals("Sketch") ? SampleProject.Sketch.Id : Guid.Empty;
            lAda[aProperty] = aValue;
            Assert.Equal(aExpected, Show(lAda[aProperty]));
        }

        [Fact]
        public void ADateIsWrittenFromADateTime()
        {
            var lDate = new DateTime(2001, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            Proxy(SampleProject.Ada)["FirstAppearance"] = lDate;
            Assert.Equal(lDate, SampleProject.Ada.FirstAppearance);
        }

        /// <summary>
        /// Each refusal leaves Ada as she was and the model not marked changed.
        /// </summary>
        [Theory]
        [InlineData("FileSize", 1, ErrorCode.UnknownModelProperty)]
        [InlineData("Attachments", null, ErrorCode.ReadonlyModelProperty)]
        [InlineData("TechnicalName", "9Lives", ErrorCode.InvalidValueForTechnicalName)]
        [InlineData("TechnicalName", " ", ErrorCode.InvalidValueForTechnicalName)]
        [InlineData("DisplayName", "", ErrorCode.InvalidValueForDisplayName)]
        [InlineData("Disposition", "Angry", ErrorCode.InvalidValue)]
        [InlineData("Disposition", 7, ErrorCode.InvalidValue)]
        [InlineData("Disposition", null, ErrorCode.InvalidValue)]
        [InlineData("IsPlayer", null, ErrorCode.InvalidValue)]
        [InlineData("ShortId", null, ErrorCode.InvalidValue)]
        [InlineData("Weight", null, ErrorCode.InvalidValue)]
        [InlineData("Color", null, ErrorCode.InvalidValue)]
        [InlineData("Color", "NoColour", ErrorCode.InvalidValue)]
        [InlineData("Color", "", ErrorCode.InvalidValue)]
        [InlineData("Color", 5, ErrorCode.InvalidValue)]
        [InlineData("FirstAppearance", null, ErrorCode.InvalidValue)]
        [InlineData("FirstAppearance", "2020-01-01", ErrorCode.InvalidValue)]
        [InlineData("PreviewImageAsset", "Cleo", ErrorCode.InvalidValue)]
        // A conversion that fails outside SetModelValue's checks is wrapped.
        [InlineData("ShortId", "many", ErrorCode.AbstractPackage_Common_UnknownException)]
        public void AWrongWriteIsRefusedAndChangesNothing(string aProperty, object aValue, ErrorCode aExpected)
        {
            var lAda = Proxy(SampleProject.Ada);
            // Every PreviewImageAsset case writes Cleo's Id, and Cleo is not an image, so the
            // write is refused.
            if (aProperty == "PreviewImageAsset")
                aValue = SampleProject.Cleo.Id;
            // Ada has no FileSize, so reading it would throw; that case skips the before-and-after
            // check.
            object lBefore = aProperty == "FileSize" ? null : Show(lAda[aProperty]);

            Assert.Equal(aExpected, Refusal(() => lAda[aProperty] = aValue));

            Assert.Equal(lBefore, aProperty == "FileSize" ? null : Show(lAda[aProperty]));
            // A refused write does not set the changed flag.
            Assert.False(OrderManager.Instance.IsNotAtCheckPointOverride);
        }

        [Fact]
        public void ACalculatedOrReadOnlyPropertyOrANonImagePreviewIsRefused()
        {
            Assert.Equal(ErrorCode.ReadonlyModelProperty, Refusal(() => Proxy(SampleProject.ActorsFolder).SetDisplayName("Cast")));
            Assert.Equal(ErrorCode.CalculatedModelProperty, Refusal(() => Proxy(SampleProject.Portrait)["FileSize"] = 1));
            Assert.Equal(ErrorCode.ObjectProxy_SetPreviewImage_MustBeImage, Refusal(() => Proxy(SampleProject.Ada).SetPreviewImage(Proxy(SampleProject.Cleo))));
            // The refused SetPreviewImage left Portrait in place as Ada's preview.
            Assert.Equal(SampleProject.Portrait.Id, SampleProject.Ada.PreviewImageAsset.Guid);
        }

        [Fact]
        public void DoWrappedRunsTheActionOrPassesTheResultThroughAndMarksTheModelChanged()
        {
            int lRuns = 0;
            // The action overload runs its action once and sets the changed flag.
            ApiHelper.DoWrapped(() => { lRuns++; });
            Assert.Equal(1, lRuns);
            Assert.True(OrderManager.Instance.IsNotAtCheckPointOverride);
            // The flag is reset here, so the check below shows that the result overload sets it
            // too.
            OrderManager.Instance.IsNotAtCheckPointOverride = false;
            Assert.Equal(5, ApiHelper.DoWrapped(() => 5));
            Assert.True(OrderManager.Instance.IsNotAtCheckPointOverride);
        }

        /// <summary>
        /// Both overloads let an ElravoApiException through unchanged, turn any other exception
        /// into InternalProblem, and leave the model unmarked.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DoWrappedKeepsApiExceptionsAndWrapsOthers(bool aWithResult)
        {
            var lApiError = new ElravoApiException(ErrorCode.InvalidValue);
            var lOtherError = new InvalidOperationException("broken");
            // With an explicit <int>, the throwing lambda binds to the Func overload. Without it,
            // the lambda binds to the Action overload, so one theory covers both.
            Action<Exception> lRun = aError =>
            {
                if (aWithResult)
                    ApiHelper.DoWrapped<int>(() => throw aError);
                else
                    ApiHelper.DoWrapped(() => throw aError);
            };

            // The API exception is rethrown as the same instance, not wrapped or copied.
            Assert.Same(lApiError, Assert.Throws<ElravoApiException>(() => lRun(lApiError)));
            var lWrapped = Assert.Throws<ElravoApiException>(() => lRun(lOtherError));
            Assert.Equal(ErrorCode.InternalProblem, lWrapped.ErrorCode);
            // Any other exception becomes InternalProblem and keeps the original exception as its
            // InnerException.
            Assert.Same(lOtherError, lWrapped.InnerException);
            // When the action throws, the model is not marked changed.
            Assert.False(OrderManager.Instance.IsNotAtCheckPointOverride);
        }
    }
}
