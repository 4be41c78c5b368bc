/*
 * Checks the query API against the sample project that Program.Start loads. The tests cover which
 * system folders get registered, where a SELECT or DELETE begins, how errors in the start and the
 * FROM clause report a line and column, and how ids and technical names become object proxies.
 * Each test either builds a Query from text and runs ExecuteReader or ExecuteNonQuery, or calls
 * ApiHelper directly. xUnit creates a new instance for every test, so Start runs before each one,
 * including tests that remove models, add models or clear the current project.
 */
using System;
using System.Linq;
using Elravo.Example;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;
using Elravo.Models.Entities;
using Elravo.Utils.Exceptions;
using Xunit;

namespace Elravo.Api.Tests
{
    /// <summary>
    /// The start, select from a starting point, non-query statements, lookup, and the errors of
    /// the start and the FROM clause.
    /// </summary>
    public class StartTests
    {
        public StartTests()
        {
            Program.Start();
        }

        /// <summary>
        /// The rows' technical names, or display names for objects without one.
        /// </summary>
        private static string[] Names(string aQuery)
        {
            // A row with neither a technical nor a display name becomes an empty string, which is
            // how the unnamed entry in the dialog list shows up.
            return new Query(aQuery).ExecuteReader().Rows.Select(aRow => aRow.GetTechnicalName() ?? aRow.GetDisplayName() ?? "").ToArray();
        }

        [Fact]
        public void Start_RegistersTheOpenProjectsSystemFolders()
        {
            // The lookup ignores case, as "actorsfolder" and "NotesFolder" show, and a name that
            // is not a system folder yields Guid.Empty rather than an exception.
            Assert.Equal(SampleProject.Project.Id, ModelTypeRegistry.GetSystemFolderGuid("Project"));
            Assert.Equal(SampleProject.ActorsFolder.Id, ModelTypeRegistry.GetSystemFolderGuid("actorsfolder"));
            Assert.Equal(SampleProject.NotesFolder.Id, ModelTypeRegistry.GetSystemFolderGuid("NotesFolder"));
            Assert.Equal(Guid.Empty, ModelTypeRegistry.GetSystemFolderGuid("Attic"));
        }

        [Fact]
        public void Start_RefusesAProjectWithoutAllSystemFolders()
        {
            // Removing just one system folder from the loaded project is enough to make the folder
            // check fail.
            ModelRepository.Instance.Remove(SampleProject.WorldsFolder);

            Assert.Equal(ErrorCode.SystemFoldersMissingInCurrentProject, Assert.Throws<ElravoApiException>(() => ModelTypeRegistry.UpdateSystemFolderReferences()).ErrorCode);
            // The validator reports the same state under the broader InternalProblem code.
            Assert.Equal(ErrorCode.InternalProblem, Assert.Throws<ElravoApiException>(() => ApiHelper.ImplementationValidator()).ErrorCode);

            // With no project at all, the check reports NoProjectLoaded instead, so that case is
            // told apart from missing folders.
            RootModel.Instance.CurrentProjectInterface = null;
            Assert.Equal(ErrorCode.NoProjectLoaded, Assert.Throws<ElravoApiException>(() => ModelTypeRegistry.UpdateSystemFolderReferences()).ErrorCode);
        }

        [Fact]
        public void SelectFromProject_ReturnsEveryObjectInTreeOrderWithItsTypeName()
        {
            var lRows = new Query("SELECT * FROM project").ExecuteReader().Rows;

            // The sample project holds 27 objects, and the first eight show each folder followed
            // by its contents before the next sibling. For example, AssetsFolder comes first, then
            // Pictures, then its two images, and only then ActorsFolder.
            Assert.Equal(27, lRows.Count);
            Assert.Equal(new[] { "Project", "AssetsFolder", "AssetsUserFolder", "Image", "Image", "ActorsFolder", "ActorsUserFolder", "Entity" },
                         lRows.Take(8).Select(aRow => aRow.TypeName));
            Assert.Equal(new[] { "SampleProject", "Assets", "Pictures", "PortraitAda", "Sketch", "Actors", "Heroes", "Ada" },
                         lRows.Take(8).Select(aRow => aRow.GetTechnicalName() ?? aRow.GetDisplayName()));
            // Keyword and folder name case do not matter: the lower-case keyword and upper-case
            // PROJECT give the same ids in the same order.
            Assert.Equal(lRows.Select(aRow => aRow.Id), new Query("select * from PROJECT").ExecuteReader().Rows.Select(aRow => aRow.Id));
        }

        [Fact]
        public void SelectFromSystemFolder_ReturnsTheFolderAndWhatIsBelowItInAnyCase()
        {
            // Only the folder and the objects below it are returned, with the folder first, and
            // the mixed-case name resolves like the registered one.
            Assert.Equal(new[] { "Actors", "Heroes", "Ada", "Boris", "Cleo" }, Names("SELECT * FROM actorsFOLDER"));
        }

        [Fact]
        public void SelectFromReference_StartsAtTheObjectOfGuidTechNameOrHashForm()
        {
            // The dialog and everything below it; the empty entry is an object with neither name.
            string[] lDialog = { "Meeting", "Greeting", "In", "Leave", "Answer", "Reply", "In", "Out", "", "In", "Out" };

            Assert.Equal(lDialog, Names("SELECT * FROM {" + SampleProject.MeetingDialog.Id + "}"));
            Assert.Equal(lDialog, Names("SELECT * FROM $Meeting"));
            // BuildTechName combines a prefix with the object's id into the hash form, which
            // resolves to the same object as its real technical name.
            Assert.Equal(lDialog, Names("SELECT * FROM $" + "Dia".BuildTechName(SampleProject.MeetingDialog.Id)));
            // Objects without a technical name are reached through the hash form too.
            Assert.Equal(new[] { "Heroes", "Ada", "Boris", "Cleo" }, Names("SELECT * FROM $" + "Act".BuildTechName(SampleProject.HeroesFolder.Id)));
            // An unknown GUID gives no rows instead of an error, unlike an unknown $ name, which
            // fails in the parse theory below.
            Assert.Empty(Names("SELECT * FROM {" + Guid.NewGuid() + "}"));
        }

        [Fact]
        public void Query_ReparsesWhenCommandTextChanges()
        {
            // ShortId 2 matches only Boris among the folder and its three entities.
            var lQuery = new Query("SELECT * FROM $Heroes WHERE ShortId = 2");
            Assert.Single(lQuery.ExecuteReader().Rows);

            // The new text is parsed on the next execution, so the filter is gone and the folder
            // plus its three entities come back.
            lQuery.CommandText = "SELECT * FROM $Heroes";
            Assert.Equal(4, lQuery.ExecuteReader().Rows.Count);
        }

        [Theory]
        [InlineData("", 1, 1, "empty")]
        [InlineData("SELECT *", 1, 9, "Expecting 'FROM' clause, but reached end")]
        [InlineData("SELECT * project", 1, 10, "Expecting 'FROM' clause, but found 'project'")]
        [InlineData("SELECT DisplayName FROM project", 1, 8, "only the column wild-card")]
        [InlineData("SELECT *\nFROM Attic", 2, 6, "Named system folder with name 'Attic' not found")]
        [InlineData("SELECT * FROM $Nobody", 1, 15, "technical name 'Nobody' not found")]
        [InlineData("SELECT * FROM 'Ada'", 1, 15, "Unexpected token")]
        [InlineData("SELECT * FROM project ORDER BY DisplayName", 1, 23, "Expecting end of query, but found 'ORDER'")]
        public void Select_ReportsAFaultyStartWithItsPosition(string aQuery, int aLine, int aColumn, string aReason)
        {
            // Faults in the start surface as ParseException when the query runs, not when it is
            // constructed.
            var lException = Assert.Throws<ParseException>(() => new Query(aQuery).ExecuteReader());

            Assert.Contains(aReason, lException.Message);
            Assert.Equal((aLine, aColumn), (lException.LineNumber, lException.ColumnNumber));
        }

        [Fact]
        public void ExecuteNonQuery_ResolvesTheStartOfADeleteAndReturnsZero()
        {
            // ExecuteNonQuery accepts DELETE with a $ name or a system folder name in any case,
            // and both calls return 0.
            Assert.Equal(0, new Query("DELETE $Ada").ExecuteNonQuery());
            Assert.Equal(0, new Query("delete ActorsFolder").ExecuteNonQuery());
            // Ada is still in the repository after the DELETE statements.
            Assert.NotNull(ModelRepository.Instance.GetModel(SampleProject.Ada.Id));

            // The target of a DELETE is resolved like a FROM target, so an unknown name fails, and
            // nothing may follow the target.
            Assert.Throws<ParseException>(() => new Query("DELETE $Nobody").ExecuteNonQuery());
            Assert.Contains("Expecting end of query", Assert.Throws<ParseException>(() => new Query("DELETE $Ada WHERE ShortId = 1").ExecuteNonQuery()).Message);
        }

        [Theory]
        [InlineData("INSERT $Ada", false)]
        [InlineData("SELECT * FROM project", false)]
        [InlineData("DELETE $Ada", true)]
        public void Execute_RefusesAStatementOfTheOtherKind(string aQuery, bool aReader)
        {
            // aReader chooses the method, and each statement goes to the method for the other
            // kind. So ExecuteNonQuery refuses INSERT as well as SELECT, and ExecuteReader refuses
            // DELETE.
            var lQuery = new Query(aQuery);
            Assert.Throws<InvalidOperationException>(() => { if (aReader) lQuery.ExecuteReader(); else lQuery.ExecuteNonQuery(); });
        }

        [Fact]
        public void GetObjectById_WrapsTheModelOrGivesNull()
        {
            // A lookup by id wraps the model in a writable proxy, and UnwrapModel gives back the
            // very same model instance.
            ObjectProxy lAda = ApiHelper.GetObjectById(SampleProject.Ada.Id);

            Assert.Equal("Ada the Brave", lAda.GetDisplayName());
            Assert.False(lAda.IsReadOnly);
            Assert.Same(SampleProject.Ada, ApiHelper.UnwrapModel(lAda));
            // Guid.Empty and an id with no model both give null, not an invalid proxy.
            Assert.Null(ApiHelper.GetObjectById(Guid.Empty));
            Assert.Null(ApiHelper.GetObjectById(Guid.NewGuid()));
        }

        [Fact]
        public void WrapModel_DefaultsToWritableForAModelAndReadOnlyForAnId()
        {
            // Wrapping a model defaults to writable and wrapping an id defaults to read-only; the
            // optional flag overrides either default.
            Assert.False(ApiHelper.WrapModel(SampleProject.Ada).IsReadOnly);
            Assert.True(ApiHelper.WrapModel(SampleProject.Ada, true).IsReadOnly);
            Assert.True(ApiHelper.WrapModel(SampleProject.Ada.Id).IsReadOnly);
            Assert.False(ApiHelper.WrapModel(SampleProject.Ada.Id, false).IsReadOnly);
            Assert.Same(SampleProject.Boris, ApiHelper.UnwrapModel(ApiHelper.WrapModel(SampleProject.Boris.Id)));

            // Unlike GetObjectById, wrapping an unknown id returns a proxy that reports itself
            // invalid and has the type name ModelReferenceModel; a null model also gives an
            // invalid proxy.
            ObjectProxy lMissing = ApiHelper.WrapModel(Guid.NewGuid(), false);
            Assert.False(lMissing.IsValid);
            Assert.Equal("ModelReferenceModel", lMissing.TypeName);
            Assert.False(ApiHelper.WrapModel(null).IsValid);
            // A partition is a model of no registered type.
            Assert.Equal(ErrorCode.ObjectProxyInvalid, Assert.Throws<ElravoApiException>(() => ApiHelper.WrapModel(SampleProject.MyPartition)).ErrorCode);
        }

        [Fact]
        public void ResolveObjectTechName_CountsTheHits()
        {
            Guid lGuid;
            // The return value is the number of objects carrying the name, and the out id is set
            // when there is one hit; the hash form built from Boris's id also counts one hit.
            Assert.Equal(1, ApiHelper.ResolveObjectTechName("Cleo", out lGuid));
            Assert.Equal(SampleProject.Cleo.Id, lGuid);
            Assert.Equal(1, ApiHelper.ResolveObjectTechName("Ent".BuildTechName(SampleProject.Boris.Id), out lGuid));
            Assert.Equal(SampleProject.Boris.Id, lGuid);

            // A second entity named Cleo makes the name ambiguous: the count becomes 2, the out id
            // is Guid.Empty, and a FROM on $Cleo is reported as not found.
            ModelRepository.Instance.AddChild(SampleProject.HeroesFolder, new Entity { TechnicalName = "Cleo" });
            Assert.Equal(2, ApiHelper.ResolveObjectTechName("Cleo", out lGuid));
            Assert.Equal(Guid.Empty, lGuid);
            Assert.Contains("not found", Assert.Throws<ParseException>(() => new Query("SELECT * FROM $Cleo").ExecuteReader()).Message);
        }

        [Theory]
        [InlineData("Ent_1234567")]
        [InlineData("Ent_ZZZZZZZZ")]
        [InlineData("Xyz_12345678")]
        [InlineData("Ent_12345678")]
        public void ResolveObjectTechName_FindsNothingForOtherNames(string aTechName)
        {
            // Each of these names resolves to no object, so the count is 0 and the out id is
            // Guid.Empty.
            Guid lGuid;
            Assert.Equal(0, ApiHelper.ResolveObjectTechName(aTechName, out lGuid));
            Assert.Equal(Guid.Empty, lGuid);
        }
    }
}
