// Stand-in for the editor's object model: a path drawn on a location's map.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;

namespace Elravo.Models.Worlds
{
	public class Path : BusinessModel
	{
		public Path()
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
