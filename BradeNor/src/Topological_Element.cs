using System.Collections.Generic;
using System.Linq;

namespace BradeNor
{
    /// <summary>
    /// Comparable dictionary capable of storing multiple elements for each key
    /// </summary>
    /// <typeparam name="T1">Key Type</typeparam>
    /// <typeparam name="T2">Sub-Element Type</typeparam>
    public class Topological_Element<T1, T2> : Dictionary<T1, List<T2>>
    {
        public Topological_Element() : base()
        {
        }

        public Topological_Element(int capacity) : base(capacity)
        {

        }

        /// <summary>
        /// Add new element based on defined key. 
        /// </summary>
        /// <param name="key">Element's key</param>
        /// <param name="element">Element to store.</param>
        public void Add(T1 key, T2 element)
        {
            // A key gets its list on first use; later elements go into the same list.
            if (ContainsKey(key))
                this[key].Add(element);
            else
                Add(key, new List<T2>() { element });
        }

        /// <summary>
        /// Add new elements based on defined key.
        /// </summary>
        /// <param name="key">Elements' key</param>
        /// <param name="elements">Elements to store.</param>
        public void AddRange(T1 key, IEnumerable<T2> elements)
        {
            if (ContainsKey(key))
                this[key].AddRange(elements);
            else
                Add(key, elements.ToList());
        }

        /// <summary>
        /// Add multiple keys for a single element.
        /// </summary>
        /// <param name="keys">Keys for the element</param>
        /// <param name="element">Element to store.</param>
        public void AddRange(IEnumerable<T1> keys, T2 element)
        {
            // The same element is stored under every key; a repeated key stores it again.
            foreach (var key in keys) { Add(key, element); }
        }

        /// <summary>
        /// Gets the count of elements in a key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>The count of elements in a key. Returns 0 if the key doesnt exist.</returns>
        public int GetCount(T1 key)
        {
            return ContainsKey(key) ? this[key].Count : 0;
        }
    }
}
