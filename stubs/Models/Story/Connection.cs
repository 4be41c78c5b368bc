// Stand-in for the editor's object model: a connection from an output pin to an input pin.
using System;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.ModelFramework.Types;
using Elravo.Models.General;

namespace Elravo.Models.Story
{
	public class Connection : BusinessModel
	{
		public Connection()
		{
			Color = new Color();
			SourcePin = new ModelReference<Pin>(Guid.Empty);
			TargetPin = new ModelReference<Pin>(Guid.Empty);
		}

		[ApiExposedProperty]
		public Color Color { get; set; }

		[ApiExposedProperty(ReadOnly = true)]
		public ModelReference<Pin> SourcePin { get; set; }

		[ApiExposedProperty(ReadOnly = true)]
		public ModelReference<Pin> TargetPin { get; set; }
	}
}
