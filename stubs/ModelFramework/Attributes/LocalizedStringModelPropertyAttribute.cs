// Stand-in for the editor's model attributes: marks a text property that is translated.
using System;

namespace Elravo.ModelFramework.Attributes
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class LocalizedStringModelPropertyAttribute : Attribute
	{
	}
}
