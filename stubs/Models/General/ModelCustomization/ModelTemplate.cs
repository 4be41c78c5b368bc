// Stand-in for the editor's customization: a template that gives models of one class a set of features.
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;

namespace Elravo.Models.General.ModelCustomization
{
	public class ModelTemplate : BaseModel
	{
		public ModelTemplate(string aTechnicalName, Type aModelType)
		{
			TechnicalName = aTechnicalName;
			ModelType = new TypeInfo(aModelType);
			Features = new List<FeatureOverride>();
		}

		public string TechnicalName { get; set; }

		/// <summary>
		/// The class of the models that may use the template.
		/// </summary>
		public TypeInfo ModelType { get; private set; }

		/// <summary>
		/// The template's overrides of its features' blueprints.
		/// </summary>
		public List<FeatureOverride> Features { get; private set; }

		/// <summary>
		/// Gives the template aFeature; models switched to the template afterwards get it too.
		/// </summary>
		public FeatureOverride AddFeature(FeatureBlueprint aFeature)
		{
			FeatureOverride feature = new FeatureOverride(aFeature);
			Features.Add(feature);
			return feature;
		}
	}
}
