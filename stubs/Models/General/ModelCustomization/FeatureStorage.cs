// Stand-in for the editor's customization: a model's template and its own layer of features.
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;

namespace Elravo.Models.General.ModelCustomization
{
	public class FeatureStorage
	{
		public FeatureStorage()
		{
			OriginTemplate = new ModelReference<ModelTemplate>(Guid.Empty);
			Features = new List<FeatureOverride>();
		}

		/// <summary>
		/// Never null; an empty Guid when the model has no template.
		/// </summary>
		public ModelReference<ModelTemplate> OriginTemplate { get; internal set; }

		/// <summary>
		/// The model's own overrides of its template's features, in the template's order.
		/// </summary>
		public List<FeatureOverride> Features { get; private set; }
	}
}
