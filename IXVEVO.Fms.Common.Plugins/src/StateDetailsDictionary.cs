using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// StateDetailsDictionary.
    /// </summary>
    public class StateDetailsDictionary : IDictionary<string, List<string>>
    {

        #region private

        /// <summary>
        /// Backing store. Lists passed in through Add(string, List&lt;string&gt;) are kept by
        /// reference, so a caller who changes its list later changes these details too.
        /// </summary>
        readonly Dictionary<string, List<string>> details = new Dictionary<string, List<string>>();

        #endregion private

        #region Enumerators

        /// <summary>
        /// GetEnumerator.
        /// </summary>
        /// <returns>GetEnumerator.</returns>
        public IEnumerator<KeyValuePair<string, List<string>>> GetEnumerator()
        {
            return this.details.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add.
        /// </summary>
        /// <param name="name">Name of property.</param>
        /// <param name="value">Value.</param>
        public void Add(string name, string value)
        {
            // The name must be non-blank and the value non-empty. The other Add overloads only
            // skip null or empty keys and do not check values.
            Guard.ArgumentNotNullOrWhiteSpace(name, "name");
            Guard.ArgumentNotNullOrEmpty(value, "value");
            if (this.details.ContainsKey(name))
            {
                // A key can hold a null list, because Add(string, List<string>) stores whatever
                // list it is given. In that case a fresh list is created before appending.
                if (this.details[name] == null)
                {
                    this.details[name] = new List<string>();
                }
                this.details[name].Add(value);
            }
            else
            {
                this.details.Add(name, new List<string> { value });
            }
        }

        /// <summary>
        /// Add.
        /// </summary>
        /// <param name="item">Key-Value item.</param>
        public void Add(KeyValuePair<string, List<string>> item)
        {
            if (string.IsNullOrEmpty(item.Key))
            {
                return;
            }
            // A pair with a null or empty key is dropped without an error.
            this.Add(item.Key, item.Value);            
        }

        /// <summary>
        /// Adds a key/value pair to the Dictionary, where value is a list of strings
        /// </summary>
        /// <param name="key">The object to use as the key</param>
        /// <param name="value">The object to use as the value</param>
        public void Add(string key, List<string> value)
        {
            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            if (this.details.ContainsKey(key))
            {
                // An existing key gets the new values appended rather than replaced. For example,
                // "a"=[x] plus "a"=[y] gives "a"=[x, y].
                this.details[key].AddRange(value);
            }
            else
            {
                // A new key stores the caller's list instance itself, not a copy.
                this.details.Add(key , value);
            }
        }
        
        /// <summary>
        /// Add.
        /// </summary>
        /// <param name="items">NameValueCollection to add.</param>
        public void Add(NameValueCollection items)
        {
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    List<string> value = new List<string>(items.GetValues(i) ?? new string[0]);
                    // A null key from the collection is skipped by the overload it calls.
                    this.Add(items.GetKey(i), value);
                }
            }
        }


        /// <summary>
        /// Add.
        /// </summary>
        /// <param name="items">StateDetailsDictionary to add.</param>
        public void Add(StateDetailsDictionary items)
        {
            if (items != null)
            {
                foreach (string key in items.Keys)
                {
                    // Each source list is merged through the appending overload. For keys not yet
                    // present, this dictionary ends up sharing the source's list instance.
                    this.Add(key, items[key]);
                }
            }
        }

        /// <summary>
        /// Clear.
        /// </summary>
        public void Clear()
        {
            this.details.Clear();
        }

        /// <summary>
        /// Contains.
        /// </summary>
        /// <param name="item">Key-value item usually in a foreach.</param>
        /// <returns>true if exists. false if doesn't exist.</returns>
        public bool Contains(KeyValuePair<string, List<string>> item)
        {
            // Only the key is compared; the pair's list is ignored.
            return this.details.ContainsKey(item.Key);
        }

        /// <summary>
        /// CopyTo.
        /// </summary>
        /// <param name="array">Array to copy.</param>
        /// <param name="arrayIndex">Index to start in array.</param>
        public void CopyTo(KeyValuePair<string, List<string>>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, List<string>>>)this.details).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Remove.
        /// </summary>
        /// <param name="item">KeyValuePair to remove.</param>
        /// <returns>true if successful, false if not.</returns>
        public bool Remove(KeyValuePair<string, List<string>> item)
        {
            // Unlike Contains, removal by pair also requires the value to equal the stored list.
            // List<string> equality is by reference, so an equal-content copy does not match.
            return ((ICollection<KeyValuePair<string, List<string>>>)this.details).Remove(item);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets Count.
        /// </summary>
        public int Count
        {
            get
            {
                return this.details.Count;
            }
        }

        /// <summary>
        /// Gets IsReadOnly.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// ContainsKey.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>true if key exists.</returns>
        public bool ContainsKey(string key)
        {
            return this.details.ContainsKey(key);
        }

        /// <summary>
        /// Remove.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>true if successful.</returns>
        public bool Remove(string key)
        {
            return this.details.Remove(key);
        }

        /// <summary>
        /// TryGetValue.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <returns>true if successful.</returns>
        public bool TryGetValue(string key, out List<string> value)
        {
            return this.details.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets or Sets string.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Value.</returns>
        public List<string> this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException.
                return this.details[key];
            }

            set
            {
                // The setter appends instead of replacing, and ignores empty keys. Assigning
                // "a"=[y] after "a"=[x] leaves [x, y].
                this.Add(key, value);
            }
        }

        /// <summary>
        /// Gets Keys.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                return this.details.Keys;
            }
        }

        /// <summary>
        /// Gets Values.
        /// </summary>
        public ICollection<List<string>> Values
        {
            get
            {
                return this.details.Values;
            }
        }

        #endregion Properties

    }
}
