// Stand-in for the editor's object model: a marked spot on a location's map.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.Worlds
{
	public class Spot : BusinessModel
	{
		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty]
		public string TechnicalName { get; set; }

		[ApiExposedProperty]
		public int ShortId { get; set; }
	}
}
