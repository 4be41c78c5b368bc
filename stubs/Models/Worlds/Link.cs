// Stand-in for the editor's object model: a link on a location's map that leads to another location.
using System;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.Worlds
{
	public class Link : BusinessModel
	{
		public Link()
		{
			Target = new ModelReference<Location>(Guid.Empty);
		}

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty]
		public ModelReference<Location> Target { get; set; }
	}
}
