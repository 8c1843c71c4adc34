// Stand-in for the host program's property objects (ProgID FODM.foProperties) and its keyed lists,
// written from their callers in src/. Plain storage: it keeps what it is given and hands it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TorraNor.COM.FODM
{
    // Keyed list: Add returns the item, or null when the key is already there; a string key that is not there
    // gives null; a number is a 1-based position; enumeration walks in the order added. Keys ignore case.
    public class foList<T> : IfoList<T> where T : class
    {
        readonly List<T> _items = new List<T>();
        readonly Dictionary<string, T> _keys = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        public int Count { get { return _items.Count; } }

        public T this[object vKey]
        {
            get
            {
                if (vKey == null) return null;
                if (vKey is string)
                {
                    T item;
                    return _keys.TryGetValue((string)vKey, out item) ? item : null;
                }
                int i = Convert.ToInt32(vKey);
                return i >= 1 && i <= _items.Count ? _items[i - 1] : null;
            }
        }

        public T Add(string key, T item)
        {
            key = key ?? "";
            if (_keys.ContainsKey(key)) return null;
            _keys[key] = item;
            _items.Add(item);
            return item;
        }

        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }

    [ComVisible(true)]
    public class foProperty : IfoProperty
    {
        public foProperty(string key, string name, string value) { Key = key; Name = name; Value = value; Values = new List<string>(); }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string Value { get; set; }
        public List<string> Values { get; private set; }
    }

    [ComVisible(true)]
    [ProgId("FODM.foProperties")]
    public class foProperties : IfoProperties
    {
        readonly foList<IfoProperty> _list = new foList<IfoProperty>();
        public IfoProperty this[object vKey] { get { return _list[vKey]; } }
        public int Count { get { return _list.Count; } }
        public IfoProperty Create(string key, string name, string value) { return _list.Add(key, new foProperty(key, name, value)); }
        public IfoProperty Add(IfoProperty property) { return _list.Add(property.Key, property); }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }
}
