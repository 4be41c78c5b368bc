// Stand-in for the editor's object model: one point of a journey.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.Journeys
{
	public class JourneyPoint : BusinessModel
	{
		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string Text { get; set; }
	}
}
