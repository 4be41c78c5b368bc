// Stand-in for the editor's object model: a location of the story world, whose children are its zones, paths, links and spots.
using System;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;
using Elravo.Models.Assets;
using Elravo.Models.General.ModelCustomization;

namespace Elravo.Models.Worlds
{
	public class Location : BusinessModel, ICustomizableModel
	{
		public Location()
		{
			Color = new Color();
			PreviewImageAsset = new ModelReference<Asset>(Guid.Empty);
			FeatureStorage = new FeatureStorage();
		}

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty]
		public string TechnicalName { get; set; }

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string Text { get; set; }

		[ApiExposedProperty]
		public Color Color { get; set; }

		[ApiExposedProperty]
		public int ShortId { get; set; }

		[ApiExposedProperty]
		public string ExternalId { get; set; }

		/// <summary>
		/// The map of the location.
		/// </summary>
		[ApiExposedProperty]
		public ModelReference<Asset> PreviewImageAsset { get; set; }

		public FeatureStorage FeatureStorage { get; private set; }
	}
}
