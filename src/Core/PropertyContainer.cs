/*
 * A string-keyed bag of object values that keeps two dictionaries in step. propertyMap backs the
 * IDictionary members, and propertyCache holds an immutable Property wrapper per key. Every Add,
 * indexer set, Merge, Remove and Clear updates both. The params constructor feeds alternating keys
 * and values through a private Add that toggles between key and value. Enumerating the container
 * directly, or as non-generic IEnumerable, yields Property objects. Enumerating it as IEnumerable
 * of KeyValuePair yields the map's pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using gs.data;



namespace Core
{
    public class PropertyContainer : IEnumerable, IDictionary<string, object>, IEnumerable<PropertyContainer.Property>
    {
        #region Properties
        /// <summary>
        /// Key and value have private setters, so a Property is fixed once built. Merge and
        /// Add(Property) can therefore share one instance between containers.
        /// </summary>
        public class Property
        {
            #region Constructors
            public Property(string key, object value)
            {
                this.Key = key;
                this.Value = value;
            }
            #endregion

            #region Properties
            public string Key { get; private set; }

            public object Value { get; private set; }
            #endregion

            #region Object Override
            public override string ToString()
            {
                // A null value prints as "null" instead of throwing.
                return "Key:" + this.Key + " Value:" + (this.Value == null ? "null" : this.Value.ToString());
            }
            #endregion
        }
        #endregion

        public const string LOG_CATEGORY = "Property Container";

        #region Private fields
        /// <summary>
        /// Both maps must always hold the same key set. Count, Keys and Values read only
        /// propertyMap.
        /// </summary>
        Dictionary<string, object> propertyMap = new Dictionary<string, object>();   //   general dictionary object
        Dictionary<string, Property> propertyCache = new Dictionary<string, Property>();  //simpler dictionary that gives direct access to the key and the value

        /// <summary>
        /// Parser state for the params constructor: the pending key and whether the next item is a
        /// key. It stays on the instance after construction.
        /// </summary>
        private string key;
        bool isKey = true;
        #endregion


        /// <summary>
        /// The empty PropertyContainer
        /// </summary>
        public PropertyContainer()
        {

        }

        /// <summary>
        /// Initializes a new instance of the PropertyConatiner class using the property values passed as parameters.
        /// </summary>
        /// <param name="keyValuePairs">The new property values.</param>
        public PropertyContainer(params object[] keyValuePairs)
        {
            int length = keyValuePairs.Length;
            // An odd count logs an error and drops the trailing item. For example, ("a", 1, "b")
            // keeps only a = 1.
            if (length % 2 != 0)
            {
                Logger.LogError(LOG_CATEGORY, "Parameter length is invalid.");
                length--;
            }

            for (int i = 0; i < length; i++)
            {
                // Duplicate keys throw ArgumentException from Dictionary.Add partway through
                // construction.
                Add(keyValuePairs[i]);
            }
        }

        #region IEnumerable and IEnumerate implementation
        /// <summary>
        /// Non-generic enumeration yields Property objects, not KeyValuePairs.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.propertyCache.Values.GetEnumerator();
        }

        /// <summary>
        /// Only this explicit interface path yields KeyValuePair entries from propertyMap.
        /// </summary>
        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
        {
            return this.propertyMap.GetEnumerator();
        }
        #endregion

        #region Add methods
        private void Add(object src)
        {
            // A non-string where a key is expected is logged and skipped without toggling isKey,
            // so the next item is again read as a key. Tracing (5, "a", "b", 2): 5 is rejected,
            // "a" becomes the key, "b" its value, and 2 is rejected, leaving {a: "b"}.
            if (isKey && !(src is string))
            {
                Logger.LogError(LOG_CATEGORY, "Please specify a string for key in initializer list");
                return;
            }
            
            if (isKey)  //   take the key
            {
                key = src as string;
            }
            else    // take the property name
            {
                Add(key, src);
            }
            isKey = !isKey;
        }

        public void Add(Property property)
        {
            // propertyMap.Add runs first, so a duplicate or null key throws before propertyCache
            // is touched, and the two maps stay consistent.
            this.propertyMap.Add(property.Key, property.Value);  //  as per the IDictionary implementation
            this.propertyCache.Add(property.Key, property); //   making it simpler to directory acess the key and the value
        }

        /// <summary>
        /// The cache gets a new Property wrapping the same value.
        /// </summary>
        public void Add(string key, object value)
        {
            this.propertyMap.Add(key, value);   //   as per the IDictionary implementation
            this.propertyCache.Add(key, new Property(key, value));  //   making it simpler to directory acess the key and the value
        }

        #endregion


        #region Property getters 
        /// <summary>
        /// Get a Property value with the given key.
        /// </summary>
        /// <param name="key">key attribute to get the value</param>
        /// <returns>Property value with the given key, otherwise null</returns>
        public Property GetProperty(string key)
        {
            // TryGetValue leaves property null when the key is missing.
            Property property;
            this.propertyCache.TryGetValue(key, out property);
            return property;
        }

        /// <summary>
        /// Similar to GetProperty() but reports whether the key was found
        /// </summary>
        /// <param name="key">key attribute to get the value</param>
        /// <param name="property">Property value with the given key, otherwise null</param>
        /// <returns></returns>
        public bool TryGetProperty(string key,out Property property)
        {
            return this.propertyCache.TryGetValue(key, out property);
        }
                
        /// <summary>
        /// A missing key or a null value gives default(T). Otherwise it is a direct unboxing or
        /// reference cast, so a stored int read with Get&lt;long&gt; throws InvalidCastException.
        /// </summary>
        public T Get<T>(string key)
        {
            object result = this[key];
            if (result == null)
                return default(T);
            return (T)result;
        }

        // maintain incoming compatibility wih TryGetValue
        public bool TryGet<T>(string key, out T value) where T : class
        {
            // Returns false with value null when the key is missing, the stored value is null, or
            // it is not a T.
            value = null;
            object result = this[key];
            if (result == null)
                return false;
            value = result as T;
            return value != null;
        }

        #endregion
        //----------------------------------------------------------------------------
        #region Utilities
        public void LogProperties()
        {
            Logger.Log(LOG_CATEGORY, "List properties");
            foreach (Property prop in this.propertyCache.Values)
            {
                Logger.Log(LOG_CATEGORY, prop.ToString());
            }
	}
        
	public override string ToString() {
	  // Serialises only propertyMap on a single line with Formatting.None.
	  return gs.data.JSON.Stringify(this.propertyMap, Newtonsoft.Json.Formatting.None);
	}
	#endregion
	//-----------------------------------------------------------------------------
	#region IDictionary implementation
        public object this[string key]
        {
            get
            {
                // Unlike Dictionary, a missing key reads as null instead of throwing. A stored
                // null and an absent key look the same here.
                if (this.propertyMap.ContainsKey(key))
                    return this.propertyMap[key];
                
                return null;
            }
            set
            {
                // Setting adds or replaces the entry in both maps, with a fresh Property each
                // time.
                this.propertyMap[key] = value;
                this.propertyCache[key] = new Property(key, value);
            }
        }

        /// <summary>
        /// Copies every key from the source over this container, overwriting existing values, and
        /// returns this for chaining. A null source is logged and this is returned unchanged.
        /// </summary>
        public PropertyContainer Merge(PropertyContainer srcContainer)
        {
            if (srcContainer == null)
            {
                Logger.LogError(LOG_CATEGORY, "The source PropertyContainer is null! The destination container will be returned untouched.");
                return this;
            }

            foreach(string key in srcContainer.propertyMap.Keys)
            {
                if(this.propertyMap.ContainsKey(key))
                {
                    this.propertyMap[key] = srcContainer.propertyMap[key];
                    // For existing keys the source's own Property object is placed in the cache.
                    // This is safe to share because Property is immutable.
                    this.propertyCache[key] = srcContainer.GetProperty(key);
                }
                else
                {
                    this.Add(srcContainer.GetProperty(key));
                }
            }

            return this;
        }

        /// <summary>
        /// This public enumerator is what foreach over a PropertyContainer uses, yielding Property
        /// objects.
        /// </summary>
        public IEnumerator<Property> GetEnumerator()
        {
           return this.propertyCache.Values.GetEnumerator();            
        }

        public int Count
        {
            get { return this.propertyMap.Count; }
        }

        public ICollection<string> Keys
        {
            // Keys and Values are live views of propertyMap and change as the container changes.
            get { return this.propertyMap.Keys; }
        }

        public ICollection<object> Values
        {
            get { return this.propertyMap.Values; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(KeyValuePair<string, object> item)
        {
            this.Add(item.Key,item.Value);   //   as per the IDictionary implementation  
        }

        /// <summary>
        /// maintain the outgoing compatibility
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(object item)
        {
            foreach (KeyValuePair<string, object> pair in this.propertyMap)
            {
              // Both sides are typed object, so == compares references. A separately boxed 5 will
              // not match a stored 5. Only the first match in enumeration order is removed.
              if(pair.Value == item)
                {
                    this.propertyMap.Remove(pair.Key);
                    this.propertyCache.Remove(pair.Key);
                    // Returning straight after the removal keeps the foreach from continuing over
                    // a modified dictionary, which would throw.
                    return true;
                }
            }
            return false;
        }

        public bool Remove(string key)
        {
            // The non-short-circuit | makes both removals run even when the first returns false.
            return this.propertyMap.Remove(key) | this.propertyCache.Remove(key);
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            // The pair must match by key and by reference-equal value before the key is removed.
            return this.Contains(item) && this.Remove(item.Key);
        }

        public void Clear()
        {
            this.propertyMap.Clear();
            this.propertyCache.Clear();
        }

        public bool ContainsKey(string key)
        {
            return this.propertyMap.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            // Values are compared by reference, as in Remove(object).
            return this.propertyMap.ContainsKey(item.Key) && this.propertyMap[item.Key] == item.Value;
        }

        public bool TryGetValue(string key, out object value)
        {
            return this.propertyMap.TryGetValue(key,out value);   //   as per the IDictionary implementation
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            // A null array is rejected with ArgumentException.
            if (array == null)
            {
                throw new ArgumentException("array is null", "array");
            }
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "arrayIndex is less than zero");
            }
            // The room check is Count > length - arrayIndex. For example, 3 items, an array of
            // length 5 and arrayIndex 3 throw because only 2 slots remain.
            if (this.propertyMap.Count > array.Length - arrayIndex)
            {
                throw new ArgumentException("The number of elements is greater than the available space from arrayIndex to the end of the destination array");
            }
            foreach (KeyValuePair<string, object> pair in this.propertyMap)
            {
                array[arrayIndex++] = pair;
            }
        }

	#endregion
    }
}
