// Stand-in for the Scripting runtime's Dictionary (scrrun.dll), which COM interop gives on Windows.
// Keeps insertion order and throws on a duplicate key, as the real one does.
using System;
using System.Collections.Generic;

namespace Scripting
{
    public interface IDictionary
    {
        void Add(ref object Key, ref object Item);
        object this[object Key] { get; }
        object Keys();
        object Items();
    }

    public class Dictionary : IDictionary
    {
        private readonly List<object> keys = new List<object>();
        private readonly List<object> items = new List<object>();

        public void Add(ref object Key, ref object Item)
        {
            if (keys.Contains(Key))
                throw new ArgumentException("This key is already associated with an element of this collection");
            keys.Add(Key);
            items.Add(Item);
        }

        public object this[object Key]
        {
            get { int i = keys.IndexOf(Key); return i < 0 ? null : items[i]; }
        }

        public object Keys() { return keys.ToArray(); }

        public object Items() { return items.ToArray(); }
    }

    public class DictionaryClass : Dictionary
    {
    }
}
