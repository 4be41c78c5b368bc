// Stand-in for the editor's object model: an input or output pin of a connectable object.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.General
{
	public class Pin : BaseModel
	{
		/// <summary>
		/// The pin's place on its side of the owner, which need not be its place in the list.
		/// </summary>
		[ApiExposedProperty(ReadOnly = true)]
		public int PinIndex { get; set; }

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		public ConnectableModel Owner { get; set; }
	}
}
