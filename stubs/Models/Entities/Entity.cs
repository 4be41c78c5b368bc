// Stand-in for the editor's object model: an entity (a character or thing of the story), the most detailed model class.
using System;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;
using Elravo.Models.Assets;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;

namespace Elravo.Models.Entities
{
	public enum Disposition
	{
		Neutral,
		Friendly,
		Hostile
	}

	public class Entity : BusinessModel, ICustomizableModel, IAttachmentsHolder
	{
		public Entity()
		{
			Color = new Color();
			PreviewImageAsset = new ModelReference<Asset>(Guid.Empty);
			Attachments = new CustodianObservableList<ModelDependency>();
			Companions = new CustodianObservableList<Entity>();
			Gallery = new CustodianObservableList<ModelReference<Asset>>();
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

		[ApiExposedProperty]
		public float Weight { get; set; }

		[ApiExposedProperty]
		public bool IsPlayer { get; set; }

		[ApiExposedProperty]
		public DateTime FirstAppearance { get; set; }

		[ApiExposedProperty]
		public Disposition Disposition { get; set; }

		[ApiExposedProperty]
		public ModelReference<Asset> PreviewImageAsset { get; set; }

		[ApiExposedProperty(ReadOnly = true)]
		public CustodianObservableList<ModelDependency> Attachments { get; private set; }

		/// <summary>
		/// Entities that travel with this one (a strip of models).
		/// </summary>
		[ApiExposedProperty(ReadOnly = true)]
		public CustodianObservableList<Entity> Companions { get; private set; }

		/// <summary>
		/// Pictures of the entity (a strip of references).
		/// </summary>
		[ApiExposedProperty(ReadOnly = true)]
		public CustodianObservableList<ModelReference<Asset>> Gallery { get; private set; }

		public FeatureStorage FeatureStorage { get; private set; }
	}
}
