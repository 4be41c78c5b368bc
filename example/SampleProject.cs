// The host's part of the example (the editor's part, done here by hand): builds a small sample project and opens it.
using System;
using System.IO;
using System.Linq;
using Elravo.Api;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Locking;
using Elravo.ModelFramework.ProjPartitioning;
using Elravo.ModelFramework.Types;
using Elravo.Models.Assets;
using Elravo.Models.Assets.Tools;
using Elravo.Models.Entities;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Journeys;
using Elravo.Models.Notes;
using Elravo.Models.Story;
using Elravo.Models.Tools;
using Elravo.Models.Worlds;
using MediaColor = System.Windows.Media.Color;

namespace Elravo.Example
{
	/// <summary>
	/// Each Open builds the project anew in an emptied repository. The current user claims
	/// MyPartition (the heroes and the pictures), the other user BobsPartition (the dialog), and
	/// nobody FreePartition (the notes). Ada and Boris use the template "Character" with the
	/// feature "Stats"; Cleo has no template.
	/// </summary>
	public static class SampleProject
	{
		/// <summary>
		/// Open sets this as LockManager's current user before any partition is claimed, and
		/// MyPartition is claimed under the same name.
		/// </summary>
		public const string CurrentUser = "Ann";
		public const string OtherUser = "Bob";

		/// <summary>
		/// The key under which AddTemplate writes every trait value, and under which Strip reads
		/// the strip collection from the expanded user metadata.
		/// </summary>
		private const string ValueName = "Value";

		/// <summary>
		/// A 1x1 PNG picture.
		/// </summary>
		private const string PortraitPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

		/// <summary>
		/// Set by AddAssets to a fixed folder under the temp path and also given to
		/// AssetManager.RootFolder, so asset FileNames such as "Pictures/portrait.png" are relative
		/// to it. The same folder is reused on every run.
		/// </summary>
		public static string AssetRoot { get; private set; }

		/// <summary>
		/// Created before any folder, because each folder refers to its partition by Id through
		/// Reference.
		/// </summary>
		public static ProjPartitionModel MyPartition { get; private set; }
		public static ProjPartitionModel BobsPartition { get; private set; }
		public static ProjPartitionModel FreePartition { get; private set; }

		/// <summary>
		/// These properties and the ones below are overwritten on each Open, which first clears the
		/// repository. A value kept from an earlier Open refers to a model from that earlier build.
		/// </summary>
		public static Project Project { get; private set; }
		public static AssetsFolder AssetsFolder { get; private set; }
		public static ActorsFolder ActorsFolder { get; private set; }
		public static StoryFolder StoryFolder { get; private set; }
		public static JourneysFolder JourneysFolder { get; private set; }
		public static WorldsFolder WorldsFolder { get; private set; }
		public static NotesFolder NotesFolder { get; private set; }

		public static AssetsUserFolder PicturesFolder { get; private set; }
		/// <summary>
		/// An image whose file is there.
		/// </summary>
		public static Asset Portrait { get; private set; }
		/// <summary>
		/// An image whose file is missing.
		/// </summary>
		public static Asset Sketch { get; private set; }

		/// <summary>
		/// Ada, Boris and Cleo are children of this folder, with ShortIds 1, 2 and 3.
		/// </summary>
		public static ActorsUserFolder HeroesFolder { get; private set; }
		public static Entity Ada { get; private set; }
		public static Entity Boris { get; private set; }
		public static Entity Cleo { get; private set; }

		public static Dialog MeetingDialog { get; private set; }
		public static DialogFragment Greeting { get; private set; }
		public static DialogFragment Reply { get; private set; }
		/// <summary>
		/// Runs from the Greeting fragment's "Answer" output pin (PinIndex 0) to the "In" input pin
		/// of Reply.
		/// </summary>
		public static Connection GreetingToReply { get; private set; }

		public static NotesUserFolder IdeasFolder { get; private set; }
		public static Note PlotNote { get; private set; }

		/// <summary>
		/// Traits: Nickname (small text), Level (number, precision 0), Gold (number, precision 2),
		/// IsMagical (boolean), Rank (enum Novice = 10, Adept = 20, Master = 30), Mentor (slot for
		/// an entity), Allies (strip).
		/// </summary>
		public static FeatureBlueprint StatsFeature { get; private set; }
		public static ModelTemplate CharacterTemplate { get; private set; }

		/// <summary>
		/// The order of steps matters. AddEntities needs Portrait's Id from AddAssets. The
		/// attachments need Ada, PlotNote and MeetingDialog. AddTemplate refers to Ada, Boris and
		/// Cleo. The project becomes current only after it is fully built.
		/// </summary>
		public static Project Open()
		{
			ModelRepository repository = ModelRepository.Instance;
			// Without this, a second Open would add its models next to those of the first.
			repository.Clear();
			// The API caches templates by name; a newly opened project has other ones.
			ApiHelper.ClearTemplateCache();
			LockManager.Instance.CurrentUser = CurrentUser;

			MyPartition = AddPartition(CurrentUser);
			BobsPartition = AddPartition(OtherUser);
			// A null owner makes AddPartition skip Claim, so this partition stays unclaimed.
			FreePartition = AddPartition(null);

			Project = new Project { DisplayName = "Sample Project", TechnicalName = "SampleProject" };
			// The project is the only model added without a parent, and everything else hangs
			// below it through AddChild.
			repository.Add(Project);
			// All six system folders are in MyPartition. A child folder sets its own partition:
			// Pictures and Heroes use MyPartition, Meeting uses BobsPartition and Ideas uses
			// FreePartition.
			AssetsFolder = repository.AddChild(Project, new AssetsFolder { ProjPartitionModel = Reference(MyPartition) });
			ActorsFolder = repository.AddChild(Project, new ActorsFolder { ProjPartitionModel = Reference(MyPartition) });
			StoryFolder = repository.AddChild(Project, new StoryFolder { ProjPartitionModel = Reference(MyPartition) });
			JourneysFolder = repository.AddChild(Project, new JourneysFolder { ProjPartitionModel = Reference(MyPartition) });
			WorldsFolder = repository.AddChild(Project, new WorldsFolder { ProjPartitionModel = Reference(MyPartition) });
			NotesFolder = repository.AddChild(Project, new NotesFolder { ProjPartitionModel = Reference(MyPartition) });

			AddAssets();
			AddEntities();
			AddDialog();

			IdeasFolder = repository.AddChild(NotesFolder, new NotesUserFolder { DisplayName = "Ideas", TechnicalName = "Ideas", ProjPartitionModel = Reference(FreePartition) });
			PlotNote = repository.AddChild(IdeasFolder, new Note { DisplayName = "Plot twist", TechnicalName = "PlotTwist", Text = "Boris is Ada's brother", Color = NewColor(255, 165, 0) });
			// CreateGenericModelDependency takes the holder first and the target second, so Ada
			// gets PlotNote as an attachment and MeetingDialog gets Ada.
			Ada.Attachments.Add(ModelDependencyHelper.CreateGenericModelDependency(Ada, PlotNote));
			MeetingDialog.Attachments.Add(ModelDependencyHelper.CreateGenericModelDependency(MeetingDialog, Ada));

			AddTemplate();

			// Program.Start calls UpdateSystemFolderReferences only after this assignment.
			RootModel.Instance.CurrentProjectInterface = Project;
			return Project;
		}

		private static void AddAssets()
		{
			AssetRoot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "elravo-sample-assets");
			string pictures = System.IO.Path.Combine(AssetRoot, "Pictures");
			// CreateDirectory does nothing if the folder already exists, and WriteAllBytes
			// overwrites the picture on every run.
			Directory.CreateDirectory(pictures);
			File.WriteAllBytes(System.IO.Path.Combine(pictures, "portrait.png"), Convert.FromBase64String(PortraitPng));
			// File.Delete does not throw for a missing file. Removing a leftover sketch.jpg from
			// an earlier run keeps Sketch's file missing.
			File.Delete(System.IO.Path.Combine(pictures, "sketch.jpg"));
			AssetManager.RootFolder = AssetRoot;

			PicturesFolder = ModelRepository.Instance.AddChild(AssetsFolder, new AssetsUserFolder { DisplayName = "Pictures", TechnicalName = "Pictures", ProjPartitionModel = Reference(MyPartition) });
			Portrait = ModelRepository.Instance.AddChild(PicturesFolder, new Asset { DisplayName = "Portrait of Ada", TechnicalName = "PortraitAda", ShortId = 11, FileName = "Pictures/portrait.png" });
			Sketch = ModelRepository.Instance.AddChild(PicturesFolder, new Asset { DisplayName = "Sketch", TechnicalName = "Sketch", ShortId = 12, FileName = "Pictures/sketch.jpg" });
		}

		private static void AddEntities()
		{
			HeroesFolder = ModelRepository.Instance.AddChild(ActorsFolder, new ActorsUserFolder { DisplayName = "Heroes", TechnicalName = "Heroes", ProjPartitionModel = Reference(MyPartition) });
			// Ada is the only entity with IsPlayer set and a PreviewImageAsset, which points to
			// Portrait by Id.
			Ada = ModelRepository.Instance.AddChild(HeroesFolder, new Entity
			{
				DisplayName = "Ada the Brave", TechnicalName = "Ada", Text = "The heroine of the story", Color = NewColor(255, 0, 0),
				ShortId = 1, ExternalId = "EXT-ADA", Weight = 61.5f, IsPlayer = true,
				FirstAppearance = new DateTime(2020, 1, 15, 0, 0, 0, DateTimeKind.Utc), Disposition = Disposition.Friendly,
				PreviewImageAsset = new ModelReference<Asset>(Portrait.Id)
			});
			Boris = ModelRepository.Instance.AddChild(HeroesFolder, new Entity
			{
				DisplayName = "Boris the Grim", TechnicalName = "Boris", Text = "A smith who trusts nobody", Color = NewColor(0, 128, 0),
				ShortId = 2, ExternalId = "EXT-BORIS", Weight = 88.25f, IsPlayer = false,
				FirstAppearance = new DateTime(2021, 6, 30, 12, 0, 0, DateTimeKind.Utc), Disposition = Disposition.Hostile
			});
			// Cleo's ExternalId is an empty string rather than null, and AddTemplate never
			// switches Cleo to a template.
			Cleo = ModelRepository.Instance.AddChild(HeroesFolder, new Entity
			{
				DisplayName = "Cleo the Wise", TechnicalName = "Cleo", Text = "An old scholar", Color = NewColor(0, 0, 255),
				ShortId = 3, ExternalId = string.Empty, Weight = 45f, IsPlayer = false,
				FirstAppearance = new DateTime(2019, 3, 3, 0, 0, 0, DateTimeKind.Utc), Disposition = Disposition.Neutral
			});
			// Ada also gets Cleo as a companion and a second reference to Portrait in Gallery.
			Ada.Companions.Add(Cleo);
			Ada.Gallery.Add(new ModelReference<Asset>(Portrait.Id));
		}

		private static void AddDialog()
		{
			ModelRepository repository = ModelRepository.Instance;
			// The dialog and its pins, fragments and connection are in BobsPartition, which
			// OtherUser has claimed.
			MeetingDialog = repository.AddChild(StoryFolder, new Dialog { DisplayName = "Meeting", TechnicalName = "Meeting", Text = "Ada meets Boris", ShortId = 20, ProjPartitionModel = Reference(BobsPartition) });
			AddPin(MeetingDialog, false, 0, "In");
			AddPin(MeetingDialog, true, 0, "Out");

			Greeting = repository.AddChild(MeetingDialog, new DialogFragment { DisplayName = "Greeting", TechnicalName = "Greeting", Text = "Hello there, stranger. Welcome to the valley.", StageDirections = "waves", ShortId = 21 });
			AddPin(Greeting, false, 0, "In");
			// Added out of PinIndex order on purpose.
			AddPin(Greeting, true, 1, "Leave");
			// Leave (PinIndex 1) was added before Answer (PinIndex 0), so in OutputPins the list
			// order runs against the PinIndex order.
			Pin answer = AddPin(Greeting, true, 0, "Answer");

			Reply = repository.AddChild(MeetingDialog, new DialogFragment { DisplayName = "Reply", TechnicalName = "Reply", Text = "Who goes there?", StageDirections = "frowns", ShortId = 22 });
			Pin replyIn = AddPin(Reply, false, 0, "In");
			AddPin(Reply, true, 0, "Out");

			GreetingToReply = repository.AddChild(MeetingDialog, new Connection { SourcePin = new ModelReference<Pin>(answer.Id), TargetPin = new ModelReference<Pin>(replyIn.Id) });
		}

		private static void AddTemplate()
		{
			StatsFeature = new FeatureBlueprint("Stats");
			StatsFeature.AddTrait("Nickname", TraitManager.BasicTraitIds.sSmallTextBasicTraitId);
			// Precision is 0 for Level and 2 for Gold, which fits the stored values 7 and 12.5.
			StatsFeature.AddTrait("Level", TraitManager.BasicTraitIds.sNumberBasicTraitId).SetMetaData("Precision", TraitOverrideMetaData.MetaDataTypes.Standard, 0);
			StatsFeature.AddTrait("Gold", TraitManager.BasicTraitIds.sNumberBasicTraitId).SetMetaData("Precision", TraitOverrideMetaData.MetaDataTypes.Standard, 2);
			StatsFeature.AddTrait("IsMagical", TraitManager.BasicTraitIds.sBooleanBasicTraitId);
			EnumTraitValueDefinition ranks = new EnumTraitValueDefinition();
			ranks.AddEntry("Novice", 10);
			ranks.AddEntry("Adept", 20);
			ranks.AddEntry("Master", 30);
			// The enum definition, with entries 10, 20 and 30, is attached as the trait's
			// "Definition" metadata.
			StatsFeature.AddTrait("Rank", TraitManager.BasicTraitIds.sEnumBasicTraitId).SetMetaData("Definition", TraitOverrideMetaData.MetaDataTypes.Standard, ranks);
			StatsFeature.AddTrait("Mentor", TraitManager.BasicTraitIds.sReferenceSlotBasicTraitId).SetMetaData("AllowedType", TraitOverrideMetaData.MetaDataTypes.Standard, typeof(Entity));
			StatsFeature.AddTrait("Allies", TraitManager.BasicTraitIds.sReferenceStripBasicTraitId);
			// The feature is in the repository before the template that contains it.
			ModelRepository.Instance.Add(StatsFeature);

			CharacterTemplate = new ModelTemplate("Character", typeof(Entity));
			CharacterTemplate.AddFeature(StatsFeature);
			ModelRepository.Instance.Add(CharacterTemplate);

			TraitManager traits = TraitManager.Instance;
			// Trait searches the entity's feature storage, so each entity is switched to the
			// template before any Trait call for it.
			traits.SwitchModelTemplate(CharacterTemplate, Ada);
			traits.SetTextTraitValue(Trait(Ada, "Nickname"), ValueName, "Spark");
			traits.OverrideTraitDataValue<double>(Trait(Ada, "Level"), ValueName, 7);
			traits.OverrideTraitDataValue<double>(Trait(Ada, "Gold"), ValueName, 12.5);
			traits.OverrideTraitDataValue<bool>(Trait(Ada, "IsMagical"), ValueName, true);
			// The stored value is the InternalIndex of Entries[2], not the entry's number.
			traits.OverrideTraitDataValue<int>(Trait(Ada, "Rank"), ValueName, ranks.Entries[2].InternalIndex);
			// Mentor is a reference slot set to Cleo by Id.
			traits.GetOrOverrideReferenceSlotTraitDataValue(Trait(Ada, "Mentor")).CurrentModel = new ModelReference<BaseModel>(Cleo.Id);
			// Allies holds two dependencies from Ada, to Cleo and then to Boris, in that order.
			ReferenceStripTraitValueModelDependencyCollection allies = Strip(Trait(Ada, "Allies"));
			allies.ModelDependencies.Add(ModelDependencyHelper.CreateGenericModelDependency(Ada, Cleo));
			allies.ModelDependencies.Add(ModelDependencyHelper.CreateGenericModelDependency(Ada, Boris));

			// Boris leaves Nickname and Mentor unset and has no allies.
			traits.SwitchModelTemplate(CharacterTemplate, Boris);
			traits.OverrideTraitDataValue<double>(Trait(Boris, "Level"), ValueName, 3);
			traits.OverrideTraitDataValue<double>(Trait(Boris, "Gold"), ValueName, 99.95);
			traits.OverrideTraitDataValue<bool>(Trait(Boris, "IsMagical"), ValueName, false);
			// Boris gets the InternalIndex of Entries[0].
			traits.OverrideTraitDataValue<int>(Trait(Boris, "Rank"), ValueName, ranks.Entries[0].InternalIndex);
		}

		/// <summary>
		/// Adds the partition to the repository first, then claims it for aOwner only when aOwner
		/// is not null.
		/// </summary>
		private static ProjPartitionModel AddPartition(string aOwner)
		{
			ProjPartitionModel partition = new ProjPartitionModel();
			ModelRepository.Instance.Add(partition);
			if (aOwner != null)
				LockManager.Instance.Claim(partition, aOwner);
			return partition;
		}

		/// <summary>
		/// Sets the pin's owner and PinIndex, puts it in OutputPins or InputPins depending on
		/// aOutput, and adds it to the repository. The order of a pin list is the order of the
		/// calls, whatever the PinIndex values are.
		/// </summary>
		private static Pin AddPin(ConnectableModel aOwner, bool aOutput, int aPinIndex, string aDisplayName)
		{
			Pin pin = new Pin { Owner = aOwner, PinIndex = aPinIndex, DisplayName = aDisplayName };
			(aOutput ? aOwner.OutputPins : aOwner.InputPins).Add(pin);
			ModelRepository.Instance.Add(pin);
			return pin;
		}

		/// <summary>
		/// Flattens the traits of all the entity's features and returns the first one whose
		/// TechnicalName matches. First throws InvalidOperationException when no trait has that
		/// name.
		/// </summary>
		private static TraitOverride Trait(Entity aEntity, string aTraitName)
		{
			return aEntity.FeatureStorage.Features.SelectMany(aFeature => aFeature.Traits).First(aTrait => aTrait.TechnicalName == aTraitName);
		}

		/// <summary>
		/// Reads the ValueName entry of the trait's expanded user metadata and casts it. The cast
		/// throws InvalidCastException if the entry holds another type.
		/// </summary>
		private static ReferenceStripTraitValueModelDependencyCollection Strip(TraitOverride aTrait)
		{
			object value;
			aTrait.TryGetMetaData(ValueName, TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData, out value);
			return (ReferenceStripTraitValueModelDependencyCollection)value;
		}

		/// <summary>
		/// Builds a new reference from the partition's Id on each call.
		/// </summary>
		private static ModelReference<ProjPartitionModel> Reference(ProjPartitionModel aPartition)
		{
			return new ModelReference<ProjPartitionModel>(aPartition.Id);
		}

		/// <summary>
		/// FromRgb gives full alpha, so NewColor(255, 165, 0) becomes an opaque color, which is
		/// then wrapped in the model's Color type.
		/// </summary>
		private static Color NewColor(byte aRed, byte aGreen, byte aBlue)
		{
			return new Color(MediaColor.FromRgb(aRed, aGreen, aBlue));
		}
	}
}
