// Stand-in for the editor's object model: a journey, a route through the story whose children are its points.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;

namespace Elravo.Models.Journeys
{
	public class Journey : BusinessModel
	{
		public Journey()
		{
			Color = new Color();
		}

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty]
		public string TechnicalName { get; set; }

		[ApiExposedProperty]
		public Color Color { get; set; }
	}
}
