// Stand-in for the editor's object model: a folder the editor makes in every project, with a fixed name.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.General
{
	public abstract class SystemFolder : BusinessModel
	{
		protected SystemFolder(string aDisplayName)
		{
			DisplayName = aDisplayName;
		}

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }
	}
}
