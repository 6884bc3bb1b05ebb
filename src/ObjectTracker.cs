/*
 * Provides a component holding a name prefix, a generic dictionary that Unity can serialize, and a
 * comparer that lets int arrays act as dictionary keys by their contents. Before serialization the
 * dictionary is flattened into parallel key and value arrays. After deserialization those arrays
 * are rebuilt into a dictionary and then released. New<T> builds a subclass instance with an empty
 * dictionary; a plain constructor leaves the dictionary null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectsParent : MonoBehaviour
{
    public string gameObjectPrefix;
}

public abstract class SerializableDictionary<K, V>: ISerializationCallbackReceiver
{
    // save the dictionary to lists
    [SerializeField]
    K[] keys;
    [SerializeField]
    V[] values;
    
    public Dictionary<K,V> dictionary;

    /// <summary>
    /// Creating instances through New guarantees a non-null dictionary, which OnBeforeSerialize
    /// needs because it reads dictionary.Count.
    /// </summary>
    public static T New<T>() where T : SerializableDictionary<K,V>, new()
    {
        var item = new T();
        item.dictionary = new Dictionary<K,V>();
        return item;
    }
    
    // load dictionary from lists
    public void OnAfterDeserialize() {
        // Empty arrays return early and leave an existing dictionary as it was. Otherwise, duplicate keys keep
        // the last value.
        var count = keys.Length;
        if (count == 0) {
            if (dictionary == null) {
                dictionary = new Dictionary<K,V>();
            }
            return;
        }

        dictionary = new Dictionary<K,V>(count);
        for (int i = 0; i < count; ++i) {
            // Keys and values are paired by index, so both arrays must have been written together
            // by OnBeforeSerialize.
            dictionary[keys[i]] = values[i];
        }
        
        keys = null;
        values = null;
    }

    // save dictionary to lists
    public void OnBeforeSerialize() {
        var count = dictionary.Count;
        keys = new K[count];
        values = new V[count];
        int i = 0;
        // Both arrays are filled at the same index on each pass, so pairs stay aligned in the
        // dictionary's enumeration order.
        foreach (var kvp in dictionary) {
            keys[i] = kvp.Key;
            values[i] = kvp.Value;
            ++i;
        }
    }
}

public class IntArrayComparer : IEqualityComparer<int[]>
{
    /// <summary>
    /// Element order matters, so {1,2} and {2,1} are not equal.
    /// </summary>
    public bool Equals(int[] x, int[] y)
    {
        if (x.Length != y.Length)
            return false;
        
        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] != y[i])
                return false;
        }
        
        return true;
    }

    public int GetHashCode(int[] obj)
    {
        // Example: for {1,2}, hash = 17*23+1 = 392, then 392*23+2 = 9018. Large arrays wrap around
        // silently in the default unchecked context.
        int hash = 17;

        for (int i = 0; i < obj.Length; i++)
            hash = hash * 23 + obj[i];
        
        return hash;
    }
}
