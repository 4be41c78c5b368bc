// Stand-in for the editor's customization: a feature as defined, the bottom layer of every override of it.
using System;
using Elravo.Models.General.ModelCustomization.Tools;

namespace Elravo.Models.General.ModelCustomization
{
	public class FeatureBlueprint : FeatureOverride
	{
		public FeatureBlueprint(string aTechnicalName) : base(null)
		{
			TechnicalName = aTechnicalName;
		}

		public string TechnicalName { get; set; }

		/// <summary>
		/// Adds a trait of the kind aBasicTraitId names (one of TraitManager.BasicTraitIds).
		/// </summary>
		public TraitOverride AddTrait(string aTechnicalName, Guid aBasicTraitId)
		{
			TraitOverride trait = new TraitOverride(TraitManager.Instance.GetBasicTrait(aBasicTraitId), aTechnicalName);
			Traits.Add(trait);
			return trait;
		}
	}
}
