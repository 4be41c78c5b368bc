// Stand-in for the editor's object model: a folder a user makes inside a system folder.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.General
{
	public abstract class UserFolder : BusinessModel
	{
		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty]
		public string TechnicalName { get; set; }
	}
}
