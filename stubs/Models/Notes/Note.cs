// Stand-in for the editor's object model: a note the writers keep beside the story.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;

namespace Elravo.Models.Notes
{
	public class Note : BusinessModel
	{
		public Note()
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
	}
}
