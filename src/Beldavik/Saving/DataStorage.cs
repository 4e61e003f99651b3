/*
 * Keeps arbitrary values under string keys in an in-memory dictionary, implementing IDataStorage
 * with set, get-with-default, has and delete operations. Set overwrites an existing key instead of
 * throwing, and both getters fall back to the supplied default when the key is absent.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Beldavik.Saving
{
    [Serializable]
    public class DataStorage : IDataStorage
    {
        protected Dictionary<string, object> m_storage;

        public DataStorage()
        {
            m_storage = new Dictionary<string, object>();
        }

        public void Set(string key, object value)
        {
            if (m_storage.ContainsKey(key))
            {
                m_storage[key] = value;
            }
            else
            {
                m_storage.Add(key, value);
            }
        }

        /// <summary>
        /// Unlike Get&lt;T&gt;, this returns whatever is stored, including null, with no type
        /// check.
        /// </summary>
        public object Get(string key, object defValue)
        {
            object val = null;
            if (m_storage.TryGetValue(key, out val))
            {
                return val;
            }
            else
            {
                return defValue;
            }
        }

        public T Get<T>(string key, T defValue = default(T))
        {
            object val = null;
            // A stored value of another type yields defValue: a key holding the int 5 read with
            // Get<string> returns defValue rather than throwing. A stored null also yields
            // defValue, since null is never T.
            if (m_storage.TryGetValue(key, out val) && val is T)
            {
                return (T)val;
            }
            else
            {
                return defValue;
            }
        }

        public bool Has(string key)
        {
            return m_storage.ContainsKey(key);
        }

        public void Delete(string key)
        {
            // Removing an absent key does nothing.
            m_storage.Remove(key);
        }

        public void DeleteAll()
        {
            m_storage.Clear();
        }
    }
}
