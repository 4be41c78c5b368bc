// Stand-in for the editor's customization: one layer of a feature (a template's or a model's), over the feature below it.
using System.Collections.Generic;
using Elravo.ModelFramework;

namespace Elravo.Models.General.ModelCustomization
{
	public class FeatureOverride : BaseModel
	{
		/// <summary>
		/// Overrides each trait of aOverriddenFeature; null only for a blueprint.
		/// </summary>
		public FeatureOverride(FeatureOverride aOverriddenFeature)
		{
			OverriddenFeature = aOverriddenFeature;
			Traits = new List<TraitOverride>();
			if (aOverriddenFeature != null)
			{
				foreach (TraitOverride trait in aOverriddenFeature.Traits)
					Traits.Add(new TraitOverride(trait, null));
			}
		}

		public FeatureOverride OverriddenFeature { get; private set; }

		public List<TraitOverride> Traits { get; private set; }
	}
}
