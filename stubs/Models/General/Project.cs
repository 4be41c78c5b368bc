// Stand-in for the editor's object model: the project, whose children are the system folders.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.General
{
	public class Project : HierarchicalModel
	{
		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty]
		public string TechnicalName { get; set; }
	}
}
