// Stand-in for the editor's model lists: a list property of a model (a strip, the children, the pins).
using System;
using System.Collections;

namespace Elravo.ModelFramework
{
	public interface ICustodianObservableList : IList
	{
		TypeInfo ElementType { get; }

		void RemoveAtAndDispose(int aIndex);

		void ClearAndDispose();

		/// <summary>
		/// The index of the first element that aMatch accepts; -1 when there is none.
		/// </summary>
		int FindIndexBase(Predicate<object> aMatch);
	}
}
