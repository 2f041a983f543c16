/*
 * Hides the base indexer so a read that misses calls the mapping function and stores its result
 * through the setter, which writes the underlying dictionary directly.
 */
using System.Collections.Generic;
using System;
using Diagnostics = System.Diagnostics;
using TabTale;

namespace TabTale
{
    public class CachedMapper<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// The default mapping yields default(TValue), and even that result is stored, so a miss
        /// still adds an entry for the key.
        /// </summary>
        private Func<TKey, TValue> _mapper = (TKey k) => default(TValue);

        public CachedMapper(Func<TKey, TValue> mapper = null)
        {
            if (mapper != null)
                _mapper = mapper;
        }
	
        public new TValue this[TKey key]
        {
            get
            {
                TValue storedObject;
                if (TryGetValue(key, out storedObject))
                    return storedObject;
            
                var newObj = _mapper(key);
                this[key] = newObj;
                return newObj;
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
