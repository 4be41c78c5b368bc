// Stand-in for the editor's model attributes: marks a property whose value is computed, not stored.
using System;

namespace Elravo.ModelFramework.Attributes
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class CalculatedModelPropertyAttribute : Attribute
	{
	}
}
