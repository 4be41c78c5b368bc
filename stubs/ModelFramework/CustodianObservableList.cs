// Stand-in for the editor's model lists: a typed list property of a model.
using System;
using System.Collections.Generic;

namespace Elravo.ModelFramework
{
	public class CustodianObservableList<T> : List<T>, ICustodianObservableList
	{
		/// <summary>
		/// Read by name through ExtendableObservableListBase.ElementTypeStaticProperty.
		/// </summary>
		public static TypeInfo StaticElementType
		{
			get { return new TypeInfo(typeof(T)); }
		}

		public TypeInfo ElementType
		{
			get { return StaticElementType; }
		}

		/// <summary>
		/// The stand-in's elements hold nothing to release, so removing is all there is.
		/// </summary>
		public void RemoveAtAndDispose(int aIndex)
		{
			RemoveAt(aIndex);
		}

		public void ClearAndDispose()
		{
			Clear();
		}

		public int FindIndexBase(Predicate<object> aMatch)
		{
			return FindIndex(aElement => aMatch(aElement));
		}
	}
}
