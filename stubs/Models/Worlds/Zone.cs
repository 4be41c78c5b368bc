// Stand-in for the editor's object model: an area drawn on a location's map.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;

namespace Elravo.Models.Worlds
{
	public class Zone : BusinessModel
	{
		public Zone()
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
