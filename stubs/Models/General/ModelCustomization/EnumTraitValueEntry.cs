// Stand-in for the editor's customization: one choice of an enum trait.
namespace Elravo.Models.General.ModelCustomization
{
	public class EnumTraitValueEntry
	{
		public EnumTraitValueEntry(string aTechnicalName, int aValue, int aInternalIndex)
		{
			TechnicalName = aTechnicalName;
			Value = aValue;
			InternalIndex = aInternalIndex;
		}

		public string TechnicalName { get; private set; }

		/// <summary>
		/// The number scripts see.
		/// </summary>
		public int Value { get; private set; }

		/// <summary>
		/// What a trait stores: the entry's position in the definition's entries.
		/// </summary>
		public int InternalIndex { get; private set; }
	}
}
