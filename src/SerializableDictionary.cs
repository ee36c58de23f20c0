/*
 * Lets Unity serialize a dictionary by copying its pairs into parallel key and value lists before
 * serialization and rebuilding the dictionary from them afterwards. A key and its value share the
 * same list position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<TKey> keys = new List<TKey>();
        
        [SerializeField]
        private List<TValue> values = new List<TValue>();
        
        // save the dictionary to lists
        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                keys.Add(kvp.Key);
                values.Add(kvp.Value);
            }
        }
        
        // load the dictionary from the lists
        public void OnAfterDeserialize()
        {
            base.Clear();

            // Lists of unequal length throw here, before any pairs are added. A duplicate key in
            // the lists makes Add throw ArgumentException.
            if (keys.Count != values.Count)
                throw new System.Exception($"Could not properly deserialize dictionary because there are not enough keys for values or visa versa.\nKeys: {keys.Count}, values: {values.Count}");

            for (int i = 0; i < keys.Count; i++)
                this.Add(keys[i], values[i]);
        }
    }
}
