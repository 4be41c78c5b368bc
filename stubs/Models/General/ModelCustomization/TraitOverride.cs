// Stand-in for the editor's customization: one layer of a trait, holding its own data over the trait below it.
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;

namespace Elravo.Models.General.ModelCustomization
{
	public class TraitOverride : BaseModel
	{
		public enum TraitLayers
		{
			BasicTrait,
			FeatureTrait,
			TemplateTrait,
			ObjectTrait
		}

		private readonly Dictionary<Tuple<string, TraitOverrideMetaData.MetaDataTypes>, object> mMetaData = new Dictionary<Tuple<string, TraitOverrideMetaData.MetaDataTypes>, object>();
		private readonly string mTechnicalName;

		/// <summary>
		/// The layer is the one above aOverriddenTrait's; a null aTechnicalName takes the name of
		/// the trait below.
		/// </summary>
		public TraitOverride(TraitOverride aOverriddenTrait, string aTechnicalName)
		{
			OverriddenTrait = aOverriddenTrait;
			Layer = aOverriddenTrait == null ? TraitLayers.BasicTrait : aOverriddenTrait.Layer + 1;
			mTechnicalName = aTechnicalName;
		}

		public TraitOverride OverriddenTrait { get; private set; }

		public TraitLayers Layer { get; private set; }

		public string TechnicalName
		{
			get { return mTechnicalName ?? (OverriddenTrait == null ? null : OverriddenTrait.TechnicalName); }
		}

		/// <summary>
		/// This layer's own data, without looking at the layers below.
		/// </summary>
		public bool TryGetMetaData(string aName, TraitOverrideMetaData.MetaDataTypes aType, out object aValue)
		{
			return mMetaData.TryGetValue(Tuple.Create(aName, aType), out aValue);
		}

		public void SetMetaData(string aName, TraitOverrideMetaData.MetaDataTypes aType, object aValue)
		{
			mMetaData[Tuple.Create(aName, aType)] = aValue;
		}

		internal void RemoveMetaData(string aName, TraitOverrideMetaData.MetaDataTypes aType)
		{
			mMetaData.Remove(Tuple.Create(aName, aType));
		}
	}
}
