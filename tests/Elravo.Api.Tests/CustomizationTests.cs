/*
 * Tests the custom properties that a template's features add to an entity: reading and writing
 * them as "Feature.Trait" through the proxy indexer, finding entities by them in WHERE, and
 * assigning templates. Names runs a query over the entities of ActorsFolder and lists the hits, P
 * resolves a technical name to a proxy, Show turns a value into a string the tests can compare,
 * and Refusal gives the error code that an action throws. Tests that need more templates add them
 * through AddTemplate, which clears the template cache so that lookups by name find them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elravo.Example;
using Elravo.ModelFramework;
using Elravo.Models.Entities;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Worlds;
using Elravo.Utils.Exceptions;
using Xunit;

namespace Elravo.Api.Tests
{
    /// <summary>
    /// Templates, features and traits: Feature.Trait in WHERE, Template() and Feature(), custom
    /// property reads and writes, SetTemplate and the template cache. Ada and Boris use the
    /// template "Character" (feature "Stats"); Boris leaves Nickname, Mentor and Allies unset; Cleo
    /// has no template.
    /// </summary>
    public class CustomizationTests
    {
        /// <summary>
        /// The entity filter ends in AND, so each case appends only its own condition.
        /// </summary>
        private const string Entities = "SELECT * FROM ActorsFolder WHERE ObjectType(eq, Entity) AND ";

        public CustomizationTests()
        {
            Program.Start();
        }

        private static string Names(string aQuery)
        {
            // Uses the display name only when the technical name is null, not when it is empty,
            // and joins with commas and no spaces.
            return string.Join(",", new Query(aQuery).ExecuteReader().Rows.Select(aRow => aRow.GetTechnicalName() ?? aRow.GetDisplayName()));
        }

        private static ObjectProxy P(string aTechName)
        {
            Guid lGuid;
            // ResolveObjectTechName returns how many objects carry the name; requiring 1 makes a
            // missing or doubled name fail here and not later.
            Assert.Equal(1, ApiHelper.ResolveObjectTechName(aTechName, out lGuid));
            return ApiHelper.GetObjectById(lGuid);
        }

        /// <summary>
        /// A value as the tests compare it: "$Name" for an object, "[A,B]" for a strip, else type and value.
        /// </summary>
        private static string Show(object aValue)
        {
            if (aValue == null)
                return "null";
            // A proxy is checked before a list of proxies; a string is a sequence of chars, not of
            // proxies, so it falls through to the last line and gives "String:Spark".
            if (aValue is ObjectProxy)
                return "$" + ((ObjectProxy)aValue).GetTechnicalName();
            if (aValue is IEnumerable<ObjectProxy>)
                return "[" + string.Join(",", ((IEnumerable<ObjectProxy>)aValue).Select(aProxy => aProxy.GetTechnicalName())) + "]";
            // The invariant culture keeps the dot in "Double:12.5" whatever the machine's culture.
            return aValue.GetType().Name + ":" + Convert.ToString(aValue, CultureInfo.InvariantCulture);
        }

        private static ErrorCode Refusal(Action aAction)
        {
            // Assert.Throws wants exactly this exception type, so no exception or a subclass fails
            // the test.
            return Assert.Throws<ElravoApiException>(aAction).ErrorCode;
        }

        /// <summary>
        /// A template for entities, added as the editor would; the cache learns of it when cleared.
        /// </summary>
        private static ModelTemplate AddTemplate(string aName, Type aModelType, params FeatureBlueprint[] aFeatures)
        {
            ModelTemplate lTemplate = new ModelTemplate(aName, aModelType);
            foreach (FeatureBlueprint lFeature in aFeatures)
                lTemplate.AddFeature(lFeature);
            ModelRepository.Instance.Add(lTemplate);
            // Needed because FindTemplateByTechName caches: as the last test shows, a template
            // added without this call stays unknown by name.
            ApiHelper.ClearTemplateCache();
            return lTemplate;
        }

        /// <summary>
        /// Rank takes a name or a number: Master finds Ada, whose Rank reads Int32:30, and 10 finds
        /// Boris. Nickname &lt;&gt; 'Spark' also matches Boris, whose nickname is unset, and Cleo,
        /// who has no template, while IsMagical = false matches only Boris.
        /// </summary>
        [Theory]
        [InlineData("Stats.Level > 5", "Ada")]
        [InlineData("Stats.Gold > 50", "Boris")]
        [InlineData("Stats.Nickname = 'Spark'", "Ada")]
        [InlineData("Compare(Stats.Nickname, contains, 'par')", "Ada")]
        [InlineData("Stats.Nickname <> 'Spark'", "Boris,Cleo")]
        [InlineData("Stats.IsMagical", "Ada")]
        [InlineData("Stats.IsMagical = false", "Boris")]
        [InlineData("Stats.Rank = Master", "Ada")]
        [InlineData("Stats.Rank = 10", "Boris")]
        [InlineData("Stats.Mentor = $Cleo", "Ada")]
        [InlineData("Compare(Stats.Allies, anyof, $Boris, $Ada)", "Ada")]
        public void TraitInWhere_FindsTheEntitiesWithThatValue(string aCondition, string aExpected)
        {
            Assert.Equal(aExpected, Names(Entities + aCondition));
        }

        /// <summary>
        /// The negated forms neq, not isset and noneof all return Cleo, the one entity without a
        /// template.
        /// </summary>
        [Theory]
        [InlineData("Template(eq, Character)", "Ada,Boris")]
        [InlineData("Template(neq, Character)", "Cleo")]
        [InlineData("Template(isset)", "Ada,Boris")]
        [InlineData("Template(not isset)", "Cleo")]
        [InlineData("Template(anyof, Character)", "Ada,Boris")]
        [InlineData("Template(noneof, Character)", "Cleo")]
        [InlineData("Feature(anyof, Stats)", "Ada,Boris")]
        [InlineData("Feature(noneof, Stats)", "Cleo")]
        [InlineData("Feature(allof, Stats)", "Ada,Boris")]
        public void TemplateAndFeature_MatchTheOriginTemplate(string aCondition, string aExpected)
        {
            Assert.Equal(aExpected, Names(Entities + aCondition));
        }

        /// <summary>
        /// Columns are 1-based, and "SELECT * FROM project WHERE " has 28 characters, so the
        /// condition starts at 29. A bad feature or trait is reported at the start of the whole
        /// field, "Stuff.Level" or "Stats.Health", while a bad template or feature name is reported
        /// where it stands: "Villain" at 42, "Magic" at 51.
        /// </summary>
        [Theory]
        [InlineData("Stuff.Level = 1", 29, "feature name 'Stuff' is unknown")]
        [InlineData("Stats.Health = 1", 29, "'Health' does not exist in feature 'Stats'")]
        [InlineData("Template(eq, Villain)", 42, "'Villain' is not a known template")]
        [InlineData("Feature(anyof, Stats, Magic)", 51, "'Magic' is not a known feature")]
        public void UnknownFeatureTraitOrTemplate_IsParseException(string aCondition, int aColumn, string aReason)
        {
            ParseException lError = Assert.Throws<ParseException>(() => new Query("SELECT * FROM project WHERE " + aCondition).ExecuteReader());
            Assert.Contains(aReason, lError.Message);
            Assert.Equal(1, lError.LineNumber);
            Assert.Equal(aColumn, lError.ColumnNumber);
        }

        /// <summary>
        /// A second template that shares "Stats": trait fields resolve on both, and the template
        /// and feature lists tell the two apart. Cleo's template holds "Stats" twice and no "Magic".
        /// </summary>
        [Fact]
        public void SecondTemplateSharingAFeature_IsFoundByTraitsTemplatesAndFeatures()
        {
            FeatureBlueprint lMagic = new FeatureBlueprint("Magic");
            lMagic.AddTrait("Mana", TraitManager.BasicTraitIds.sNumberBasicTraitId);
            ModelRepository.Instance.Add(lMagic);
            AddTemplate("Villain", typeof(Entity), SampleProject.StatsFeature, lMagic);
            // Boris moves from Character to Villain, which still holds Stats; Magic.Mana can be
            // written only because his template now has Magic.
            ObjectProxy lBoris = P("Boris");
            lBoris.SetTemplate("Villain");
            lBoris["Stats.Level"] = 4;
            lBoris["Magic.Mana"] = 9.5;
            AddTemplate("Twin", typeof(Entity), SampleProject.StatsFeature, SampleProject.StatsFeature);
            P("Cleo").SetTemplate("Twin");

            // Cleo's Twin holds Stats, but she has no Level value, so only Ada (7) and Boris (4)
            // pass > 3; Feature(noneof, Magic) takes Cleo because Twin lacks Magic.
            Assert.Equal("Ada,Boris", Names(Entities + "Stats.Level > 3"));
            Assert.Equal("Boris", Names(Entities + "Magic.Mana > 9"));
            Assert.Equal("Ada,Boris", Names(Entities + "Template(anyof, Character, Villain)"));
            Assert.Equal("Boris", Names(Entities + "Feature(allof, Stats, Magic)"));
            Assert.Equal("Ada,Cleo", Names(Entities + "Feature(noneof, Magic)"));
            Assert.Equal("Boris", Names(Entities + "Template(eq, Villain) AND Feature(anyof, Stats)"));
        }

        /// <summary>
        /// An unset single value reads as null, an unset list as an empty list; Cleo has no
        /// template, yet reading gives null instead of the error a write gives.
        /// </summary>
        [Theory]
        [InlineData("Ada", "Stats.Level", "Int32:7")]
        [InlineData("Ada", "Stats.Gold", "Double:12.5")]
        [InlineData("Ada", "Stats.Nickname", "String:Spark")]
        [InlineData("Ada", "Stats.IsMagical", "Boolean:True")]
        [InlineData("Ada", "Stats.Rank", "Int32:30")]
        [InlineData("Ada", "Stats.Mentor", "$Cleo")]
        [InlineData("Ada", "Stats.Allies", "[Cleo,Boris]")]
        [InlineData("Boris", "Stats.Nickname", "null")]
        [InlineData("Boris", "Stats.Allies", "[]")]
        [InlineData("Cleo", "Stats.Level", "null")]
        public void CustomProperty_Read_GivesTheTraitsValue(string aEntity, string aProperty, string aExpected)
        {
            Assert.Equal(aExpected, Show(P(aEntity)[aProperty]));
        }

        /// <summary>
        /// The stored type follows the trait, not the argument: the name "Adept" is kept as
        /// Int32:20.
        /// </summary>
        [Theory]
        [InlineData("Stats.IsMagical", false, "Boolean:False")]
        [InlineData("Stats.Nickname", "Blaze", "String:Blaze")]
        [InlineData("Stats.Level", 9, "Int32:9")]
        [InlineData("Stats.Gold", 3.25, "Double:3.25")]
        [InlineData("Stats.Rank", "Adept", "Int32:20")]
        [InlineData("Stats.Rank", 10, "Int32:10")]
        public void CustomProperty_Write_KeepsTheValue(string aProperty, object aValue, string aExpected)
        {
            P("Ada")[aProperty] = aValue;
            Assert.Equal(aExpected, Show(P("Ada")[aProperty]));
        }

        [Fact]
        public void CustomSlot_Write_TakesAProxyOrAGuid()
        {
            ObjectProxy lAda = P("Ada");
            // A slot takes a proxy or a bare guid, and a WHERE comparison finds the new value at
            // once.
            lAda["Stats.Mentor"] = P("Boris");
            Assert.Equal("$Boris", Show(lAda["Stats.Mentor"]));
            Assert.Equal("Ada", Names(Entities + "Stats.Mentor = $Boris"));
            P("Boris")["Stats.Mentor"] = SampleProject.Cleo.Id;
            Assert.Equal("$Cleo", Show(P("Boris")["Stats.Mentor"]));
        }

        /// <summary>
        /// Null drops the object's own value, so the template's value shows through.
        /// </summary>
        [Theory]
        [InlineData("Stats.Level", "Int32:1")]
        [InlineData("Stats.Nickname", "String:Kid")]
        [InlineData("Stats.IsMagical", "Boolean:False")]
        [InlineData("Stats.Rank", "Int32:20")]
        [InlineData("Stats.Mentor", "$Boris")]
        public void CustomProperty_WriteNull_FallsBackToTheTemplate(string aProperty, string aExpected)
        {
            // These calls set the template's own values on the traits of its first feature; they
            // must come before the null write so the fallback has something to show.
            TraitManager lTraits = TraitManager.Instance;
            List<TraitOverride> lTemplateTraits = SampleProject.CharacterTemplate.Features[0].Traits;
            Func<string, TraitOverride> lTrait = aName => lTemplateTraits.First(aTrait => aTrait.TechnicalName == aName);
            // Stored as a double here, yet Level reads back as Int32:1.
            lTraits.OverrideTraitDataValue<double>(lTrait("Level"), "Value", 1);
            lTraits.SetTextTraitValue(lTrait("Nickname"), "Value", "Kid");
            lTraits.OverrideTraitDataValue<bool>(lTrait("IsMagical"), "Value", false);
            lTraits.OverrideTraitDataValue<int>(lTrait("Rank"), "Value", 1);
            lTraits.GetOrOverrideReferenceSlotTraitDataValue(lTrait("Mentor")).CurrentModel = new ModelReference<BaseModel>(SampleProject.Boris.Id);

            P("Ada")[aProperty] = null;
            Assert.Equal(aExpected, Show(P("Ada")[aProperty]));
        }

        [Theory]
        [InlineData("PortraitAda", "Stats.Level", 1, ErrorCode.ModelNotCustomizable)]
        [InlineData("Cleo", "Stats.Level", 1, ErrorCode.NoTemplateAssigned)]
        [InlineData("Ada", "Stats.Allies", null, ErrorCode.ObjectListNotSupported)]
        [InlineData("Ada", "Stats.Rank", "Legend", ErrorCode.InvalidValue)]
        [InlineData("Ada", "Stats.Rank", 15, ErrorCode.InvalidValue)]
        [InlineData("Ada", "Stats.Mentor", "$PlotTwist", ErrorCode.InvalidValue)]
        public void CustomProperty_Write_RefusesWhatDoesNotFit(string aEntity, string aProperty, object aValue, ErrorCode aExpected)
        {
            // InlineData cannot hold proxies, so a "$Name" becomes one here, outside Refusal,
            // where a failed lookup fails in P instead of counting as a refusal. Rank takes only
            // listed numbers: 10 was accepted above, 15 is refused, and Allies is refused even for
            // null.
            string lName = aValue as string;
            object lValue = lName != null && lName.StartsWith("$") ? P(lName.Substring(1)) : aValue;
            Assert.Equal(aExpected, Refusal(() => P(aEntity)[aProperty] = lValue));
        }

        [Fact]
        public void CustomProperty_OfAnotherTemplate_IsNotReadOrWritten()
        {
            // Plain has no features, so Cleo has a template but no Stats: the read gives null and
            // HasProperty false, and the write fails with a code other than the NoTemplateAssigned
            // she gets with no template at all.
            AddTemplate("Plain", typeof(Entity));
            ObjectProxy lCleo = P("Cleo");
            lCleo.SetTemplate("Plain");
            Assert.Null(lCleo["Stats.Level"]);
            Assert.False(lCleo.HasProperty("Stats.Level"));
            Assert.Equal(ErrorCode.SettingPropertyForInvalidTemplate, Refusal(() => lCleo["Stats.Level"] = 1));
        }

        [Fact]
        public void GetAvailableProperties_ListsTraitsBesideFixedProperties()
        {
            string[] lTraits = { "Stats.Nickname", "Stats.Level", "Stats.Gold", "Stats.IsMagical", "Stats.Rank", "Stats.Mentor", "Stats.Allies" };
            // Order counts: the traits come in this order, and the unfiltered list holds the same
            // traits in the same order beside fixed properties such as DisplayName; Db leaves
            // traits out, and Cleo, with no template, lists none under Cmt.
            Assert.Equal(lTraits, P("Ada").GetAvailableProperties(PropertyFilter.Cmt));
            List<string> lAll = P("Ada").GetAvailableProperties();
            Assert.Contains("DisplayName", lAll);
            Assert.Equal(lTraits, lAll.Where(aName => aName.Contains(".")));
            Assert.DoesNotContain("Stats.Level", P("Ada").GetAvailableProperties(PropertyFilter.Db));
            Assert.Empty(P("Cleo").GetAvailableProperties(PropertyFilter.Cmt));
        }

        [Fact]
        public void Templates_GetAndSetByGuidNameOrEmpty()
        {
            ObjectProxy lAda = P("Ada");
            ObjectProxy lCleo = P("Cleo");
            Assert.Equal(SampleProject.CharacterTemplate.Id, lAda.GetTemplateGuid());
            Assert.Equal("Character", lAda.GetTemplateTechnicalName());
            Assert.Equal(Guid.Empty, lCleo.GetTemplateGuid());
            Assert.Null(lCleo.GetTemplateTechnicalName());

            lCleo.SetTemplate("Character");
            Assert.Equal("Character", lCleo.GetTemplateTechnicalName());
            Assert.Null(lCleo["Stats.Level"]);
            lCleo["Stats.Level"] = 5;
            Assert.Equal(5, lCleo["Stats.Level"]);

            // Removing the template drops Ada's own trait values: once Character is back,
            // Stats.Level reads null instead of 7.
            lAda.SetTemplate(Guid.Empty);
            Assert.Equal(Guid.Empty, lAda.GetTemplateGuid());
            Assert.Null(lAda["Stats.Level"]);
            lAda.SetTemplate(SampleProject.CharacterTemplate.Id);
            Assert.Equal("Character", lAda.GetTemplateTechnicalName());
            Assert.Null(lAda["Stats.Level"]);
            // An empty name clears the template as Guid.Empty does, so in the end only Ada and
            // Boris match Template(isset).
            lCleo.SetTemplate("");
            Assert.Null(lCleo.GetTemplateTechnicalName());
            Assert.Equal("Ada,Boris", Names(Entities + "Template(isset)"));
        }

        [Fact]
        public void SetTemplate_RefusesWhatDoesNotFit()
        {
            AddTemplate("Place", typeof(Location));
            ObjectProxy lAda = P("Ada");
            // An unknown name and the guid of an object that is not a template give the same code;
            // a template made for Location is refused for an entity; an asset cannot take even the
            // empty name; the proxy WrapModel builds with true is refused as not editable.
            Assert.Equal(ErrorCode.ObjectProxy_SetTemplate_NoTemplateProvided, Refusal(() => lAda.SetTemplate("Nope")));
            Assert.Equal(ErrorCode.ObjectProxy_SetTemplate_NoTemplateProvided, Refusal(() => lAda.SetTemplate(SampleProject.Boris.Id)));
            Assert.Equal(ErrorCode.ObjectProxy_SetTemplate_IllegalTemplateProvided, Refusal(() => lAda.SetTemplate("Place")));
            Assert.Equal(ErrorCode.ObjectProxy_SetTemplate_CannotBeCustomized, Refusal(() => P("PortraitAda").SetTemplate("")));
            Assert.Equal(ErrorCode.License_Not_Editable, Refusal(() => ApiHelper.WrapModel(SampleProject.Ada, true).SetTemplate("")));
            // None of the refusals changed Ada's template.
            Assert.Equal("Character", lAda.GetTemplateTechnicalName());
        }

        [Fact]
        public void FindTemplateByTechName_CachesUntilCleared()
        {
            Assert.Same(SampleProject.CharacterTemplate, ApiHelper.FindTemplateByTechName("Character"));
            Assert.Null(ApiHelper.FindTemplateByTechName("Villain"));
            ModelTemplate lVillain = new ModelTemplate("Villain", typeof(Entity));
            ModelRepository.Instance.Add(lVillain);
            // Misses are cached too: Villain is in the repository, yet the lookup gives null until
            // ClearTemplateCache, and then it gives the very instance that was added.
            Assert.Null(ApiHelper.FindTemplateByTechName("Villain"));
            ApiHelper.ClearTemplateCache();
            Assert.Same(lVillain, ApiHelper.FindTemplateByTechName("Villain"));
        }
    }
}
