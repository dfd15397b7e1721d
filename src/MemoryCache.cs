using System.Collections.Generic;
using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// Textures kept in memory by key, with a reference count per key; Clear (on low memory) drops
    /// only what no one references.
    /// </summary>
    public class MemoryCache : Singleton<MemoryCache>, ICache
    {
        private readonly Dictionary<string, Object> theObjects = new Dictionary<string, Object>();
        private readonly Dictionary<string, int> theRefCounts = new Dictionary<string, int>();

        public void Set(string key, Object obj)
        {
            theObjects[key] = obj;
        }

        public Object Get(string key)
        {
            return theObjects.TryGetValue(key, out var obj) ? obj : null;
        }

        public void Delete(string key)
        {
            theObjects.Remove(key);
        }

        public void Clear()
        {
            foreach (var key in new List<string>(theObjects.Keys))
            {
                if (!theRefCounts.TryGetValue(key, out var count) || count <= 0)
                {
                    theObjects.Remove(key);
                }
            }
        }

        public void Ref(string key)
        {
            theRefCounts.TryGetValue(key, out var count);
            theRefCounts[key] = count + 1;
        }

        /// <summary>
        /// Never counts below zero, so an extra Unref cannot protect a later reference.
        /// </summary>
        public void Unref(string key)
        {
            if (theRefCounts.TryGetValue(key, out var count) && count > 0)
            {
                theRefCounts[key] = count - 1;
            }
        }
    }
}
