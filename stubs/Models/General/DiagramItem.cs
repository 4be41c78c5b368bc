// Stand-in for the editor's object model: an object drawn in a flow diagram.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;

namespace Elravo.Models.General
{
	public abstract class DiagramItem : BusinessModel
	{
		protected DiagramItem()
		{
			Color = new Color();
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
	}
}
