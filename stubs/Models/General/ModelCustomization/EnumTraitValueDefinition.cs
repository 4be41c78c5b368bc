// Stand-in for the editor's customization: the choices of an enum trait.
using System.Collections.Generic;

namespace Elravo.Models.General.ModelCustomization
{
	public class EnumTraitValueDefinition
	{
		public EnumTraitValueDefinition()
		{
			Entries = new List<EnumTraitValueEntry>();
		}

		public List<EnumTraitValueEntry> Entries { get; private set; }

		/// <summary>
		/// The entry's internal index is its position in Entries.
		/// </summary>
		public EnumTraitValueEntry AddEntry(string aTechnicalName, int aValue)
		{
			EnumTraitValueEntry entry = new EnumTraitValueEntry(aTechnicalName, aValue, Entries.Count);
			Entries.Add(entry);
			return entry;
		}
	}
}
