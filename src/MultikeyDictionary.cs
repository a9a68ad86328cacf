/*
 * Reads by the outer key through the indexer, which adds an empty inner dictionary on first use,
 * while the two-key check only looks.
 */
using UnityEngine;
using System.Collections.Generic;

// Two-key dictionary.
public class MultiKeyDictionary<T1, T2, T3> : Dictionary < T1, Dictionary < T2, T3> > {

	public MultiKeyDictionary () : base() { }
	
 
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!this.ContainsKey(key))
            {
               this.Add(key, new Dictionary<T2, T3>());
            }
            
            Dictionary<T2, T3> value;
            this.TryGetValue(key, out value);
            return value;
        }
    }
    public bool ContainsKey(T1 key1, T2 key2)
    {
            Dictionary<T2, T3> value;
            this.TryGetValue(key1, out value);
            // A missing outer key leaves value null, so this returns false without adding an inner
            // dictionary.
            if(value == null)
                return false;
            return value.ContainsKey(key2);
            
    }
	
}
