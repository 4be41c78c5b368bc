// Stand-in for the editor's customization: reads and writes trait data through the layers of features and traits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Localization;
using Elravo.ModelFramework.Utils;

namespace Elravo.Models.General.ModelCustomization.Tools
{
	/// <summary>
	/// A trait's data is looked up in its own layer first (the model's), then in the layers below:
	/// the template's, the feature blueprint's and the basic trait's.
	/// </summary>
	public class TraitManager
	{
		public static class BasicTraitIds
		{
			public static readonly Guid sSmallTextBasicTraitId = new Guid("6a0d1c11-0001-4a6e-9d0b-3f1e5c7a0001");
			public static readonly Guid sMediumTextBasicTraitId = new Guid("6a0d1c11-0002-4a6e-9d0b-3f1e5c7a0002");
			public static readonly Guid sLargeTextBasicTraitId = new Guid("6a0d1c11-0003-4a6e-9d0b-3f1e5c7a0003");
			public static readonly Guid sBooleanBasicTraitId = new Guid("6a0d1c11-0004-4a6e-9d0b-3f1e5c7a0004");
			public static readonly Guid sNumberBasicTraitId = new Guid("6a0d1c11-0005-4a6e-9d0b-3f1e5c7a0005");
			public static readonly Guid sReferenceSlotBasicTraitId = new Guid("6a0d1c11-0006-4a6e-9d0b-3f1e5c7a0006");
			public static readonly Guid sReferenceStripBasicTraitId = new Guid("6a0d1c11-0007-4a6e-9d0b-3f1e5c7a0007");
			public static readonly Guid sEnumBasicTraitId = new Guid("6a0d1c11-0008-4a6e-9d0b-3f1e5c7a0008");
		}

		private const string ValueName = "Value";
		private const TraitOverrideMetaData.MetaDataTypes UserData = TraitOverrideMetaData.MetaDataTypes.ExpandedUserMetaData;

		private static readonly TraitManager sInstance = new TraitManager();

		private readonly Dictionary<Guid, TraitOverride> mBasicTraits = new Dictionary<Guid, TraitOverride>();

		private TraitManager()
		{
			AddBasicTrait(BasicTraitIds.sSmallTextBasicTraitId, "SmallText");
			AddBasicTrait(BasicTraitIds.sMediumTextBasicTraitId, "MediumText");
			AddBasicTrait(BasicTraitIds.sLargeTextBasicTraitId, "LargeText");
			AddBasicTrait(BasicTraitIds.sBooleanBasicTraitId, "Boolean");
			AddBasicTrait(BasicTraitIds.sNumberBasicTraitId, "Number");
			AddBasicTrait(BasicTraitIds.sReferenceSlotBasicTraitId, "ReferenceSlot");
			AddBasicTrait(BasicTraitIds.sReferenceStripBasicTraitId, "ReferenceStrip");
			AddBasicTrait(BasicTraitIds.sEnumBasicTraitId, "Enum");
		}

		public static TraitManager Instance
		{
			get { return sInstance; }
		}

		/// <summary>
		/// The basic trait with that id (one of BasicTraitIds).
		/// </summary>
		public TraitOverride GetBasicTrait(Guid aId)
		{
			return mBasicTraits[aId];
		}

		/// <summary>
		/// The blueprint at the bottom of aFeature's layers.
		/// </summary>
		public FeatureBlueprint GetHomeFeature(FeatureOverride aFeature)
		{
			while (!(aFeature is FeatureBlueprint))
				aFeature = aFeature.OverriddenFeature;
			return (FeatureBlueprint)aFeature;
		}

		/// <summary>
		/// The layer aLayer below (or of) aTrait; null when it has none.
		/// </summary>
		public TraitOverride GetTraitPerLayer(TraitOverride aTrait, TraitOverride.TraitLayers aLayer)
		{
			while (aTrait != null && aTrait.Layer != aLayer)
				aTrait = aTrait.OverriddenTrait;
			return aTrait;
		}

		/// <summary>
		/// The data of the topmost layer that holds it; false, leaving aValue alone, when no layer
		/// does or the data is no T.
		/// </summary>
		public bool TryToGetResolvedUserMetaData<T>(TraitOverride aTrait, string aName, TraitOverrideMetaData.MetaDataTypes aType, ref T aValue)
		{
			for (TraitOverride layer = aTrait; layer != null; layer = layer.OverriddenTrait)
			{
				object value;
				if (!layer.TryGetMetaData(aName, aType, out value))
					continue;
				if (!(value is T))
					return false;
				aValue = (T)value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Whether aTrait's own layer holds the data.
		/// </summary>
		public bool ContainsOverride(TraitOverride aTrait, string aName, TraitOverrideMetaData.MetaDataTypes aType)
		{
			object value;
			return aTrait.TryGetMetaData(aName, aType, out value);
		}

		/// <summary>
		/// Drops aTrait's own data, so the layers below show through.
		/// </summary>
		public void ClearPropertyMetaData(TraitOverride aTrait, string aName, TraitOverrideMetaData.MetaDataTypes aType)
		{
			aTrait.RemoveMetaData(aName, aType);
		}

		public void OverrideTraitDataValue<T>(TraitOverride aTrait, string aName, T aValue)
		{
			aTrait.SetMetaData(aName, UserData, aValue);
		}

		/// <summary>
		/// Keeps aText as the unlocalized text of aTrait's own localizable text.
		/// </summary>
		public void SetTextTraitValue(TraitOverride aTrait, string aName, string aText)
		{
			object value;
			ElravoMultiLanguageText text = aTrait.TryGetMetaData(aName, UserData, out value) ? value as ElravoMultiLanguageText : null;
			if (text == null)
			{
				text = new ElravoMultiLanguageText();
				aTrait.SetMetaData(aName, UserData, text);
			}
			text.SetString(CommonConsts.sUnlocalizedStringLanguageId, aText);
		}

		/// <summary>
		/// aTrait's own slot dependency; made on first use, pointing where the layers below point
		/// and allowing the type the "AllowedType" Standard data names.
		/// </summary>
		public ModelDependency GetOrOverrideReferenceSlotTraitDataValue(TraitOverride aTrait)
		{
			object value;
			if (aTrait.TryGetMetaData(ValueName, UserData, out value) && value is ModelDependency)
				return (ModelDependency)value;

			ModelDependency dependency = new ModelDependency(aTrait, ValueName);
			ModelDependency inherited = null;
			if (TryToGetResolvedUserMetaData(aTrait, ValueName, UserData, ref inherited))
				dependency.CurrentModel = inherited.CurrentModel;
			Type allowedType = null;
			TryToGetResolvedUserMetaData(aTrait, "AllowedType", TraitOverrideMetaData.MetaDataTypes.Standard, ref allowedType);
			dependency.AllowedType = allowedType;

			aTrait.SetMetaData(ValueName, UserData, dependency);
			return dependency;
		}

		/// <summary>
		/// The trait's value as text: an enum's entry name, a reference's display name(s), a number
		/// in the invariant culture; null when unset.
		/// </summary>
		public string GetUserTraitValueAsString(TraitOverride aTrait)
		{
			object value = null;
			if (!TryToGetResolvedUserMetaData(aTrait, ValueName, UserData, ref value) || value == null)
				return null;

			ElravoMultiLanguageText text = value as ElravoMultiLanguageText;
			if (text != null)
				return LocalizationHelper.Instance.GetText(text);

			ModelDependency dependency = value as ModelDependency;
			if (dependency != null)
				return GetDisplayName(dependency);

			ReferenceStripTraitValueModelDependencyCollection strip = value as ReferenceStripTraitValueModelDependencyCollection;
			if (strip != null)
				return string.Join(", ", strip.ModelDependencies.Select(GetDisplayName));

			EnumTraitValueDefinition definition = null;
			if (GetTraitPerLayer(aTrait, TraitOverride.TraitLayers.BasicTrait).Id == BasicTraitIds.sEnumBasicTraitId
				&& TryToGetResolvedUserMetaData(aTrait, "Definition", TraitOverrideMetaData.MetaDataTypes.Standard, ref definition))
				return definition.Entries[(int)value].TechnicalName;

			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Layers aModel's own features over aTemplate's (none for null) and makes aTemplate its
		/// origin; the data the model held before is dropped. Strip traits get an empty list of
		/// their own.
		/// </summary>
		public void SwitchModelTemplate(ModelTemplate aTemplate, ICustomizableModel aModel)
		{
			FeatureStorage storage = aModel.FeatureStorage;
			storage.Features.Clear();
			storage.OriginTemplate = new ModelReference<ModelTemplate>(aTemplate == null ? Guid.Empty : aTemplate.Id);
			if (aTemplate == null)
				return;

			foreach (FeatureOverride templateFeature in aTemplate.Features)
			{
				FeatureOverride feature = new FeatureOverride(templateFeature);
				foreach (TraitOverride trait in feature.Traits)
				{
					if (GetTraitPerLayer(trait, TraitOverride.TraitLayers.BasicTrait).Id == BasicTraitIds.sReferenceStripBasicTraitId)
						trait.SetMetaData(ValueName, UserData, new ReferenceStripTraitValueModelDependencyCollection());
				}
				storage.Features.Add(feature);
			}
		}

		private void AddBasicTrait(Guid aId, string aTechnicalName)
		{
			TraitOverride trait = new TraitOverride(null, aTechnicalName);
			trait.Id = aId;
			mBasicTraits.Add(aId, trait);
		}

		private static string GetDisplayName(ModelDependency aDependency)
		{
			BaseModel model = aDependency.CurrentModel.BaseModel;
			return model == null ? null : model.GetLocalizedDisplayname();
		}
	}
}
