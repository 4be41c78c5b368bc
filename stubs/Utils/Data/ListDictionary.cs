// Stand-in for the editor's utility library: a dictionary that also keeps its keys in a list, so
// values can be read by key or by position in KeyList.
using System.Collections.Generic;

namespace Elravo.Utils.Data
{
    public class ListDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> mDictionary = new Dictionary<TKey, TValue>();
        private readonly List<TKey> mKeyList = new List<TKey>();

        public List<TKey> KeyList { get { return mKeyList; } }
        public int Count { get { return mDictionary.Count; } }

        /// <summary>
        /// The value of the key at this position in KeyList.
        /// </summary>
        public TValue this[int aIndex] { get { return mDictionary[mKeyList[aIndex]]; } }
        public TValue this[TKey aKey] { get { return mDictionary[aKey]; } }

        public void Add(TKey aKey, TValue aValue)
        {
            mDictionary.Add(aKey, aValue);
            mKeyList.Add(aKey);
        }

        public bool TryGetValue(TKey aKey, out TValue aValue)
        {
            return mDictionary.TryGetValue(aKey, out aValue);
        }

        public bool ContainsKey(TKey aKey)
        {
            return mDictionary.ContainsKey(aKey);
        }

        public void Clear()
        {
            mDictionary.Clear();
            mKeyList.Clear();
        }

        public void Sort()
        {
            mKeyList.Sort();
        }
    }
}
