// Stand-in for the editor's customization: the kinds of data a trait layer holds.
namespace Elravo.Models.General.ModelCustomization
{
	public static class TraitOverrideMetaData
	{
		public enum MetaDataTypes
		{
			/// <summary>
			/// What defines the trait, e.g. "Precision", "Definition".
			/// </summary>
			Standard,

			/// <summary>
			/// What the user enters, e.g. "Value".
			/// </summary>
			ExpandedUserMetaData
		}
	}
}
