// Stand-in for the editor's model attributes: marks a property that scripts may see.
using System;

namespace Elravo.ModelFramework.Attributes
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	public class ApiExposedPropertyAttribute : Attribute
	{
		/// <summary>
		/// Scripts may read but not set the property.
		/// </summary>
		public bool ReadOnly { get; set; }
	}
}
