/*
 * Process-wide cache that hands out one SharedTextStore per store name, matched
 * case-insensitively, and disposes stores when they are removed or all are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.IO.MemoryMappedFiles;

namespace WpfCommonLib
{
    public static class SharedTextStoreManager
    {
        private static readonly ConcurrentDictionary<string, SharedTextStore> _stores =
           new ConcurrentDictionary<string, SharedTextStore>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// storeName당 store 1개 생성 and fixedKey는 최초 생성 시 고정
        /// </summary>
        public static SharedTextStore GetOrCreate(
            string storeName,
            string fixedKey,
            int capacityBytes = 64 * 1024,
            bool global = false)
        {
            // Later calls return the cached store and ignore their other arguments.
            // GetOrCreate("clip", "k1") followed by GetOrCreate("CLIP", "k2", 1024) yields the
            // same store, built with key k1 and capacityBytes 65536. Under concurrent first calls
            // the factory may run more than once, but only one instance is stored.
            return _stores.GetOrAdd(storeName, _ =>
                new SharedTextStore(storeName, fixedKey, capacityBytes, global)
            );
        }

        public static bool Remove(string storeName)
        {
            if (_stores.TryRemove(storeName, out var store))
            {
                // Dispose exceptions are swallowed, so true means the store left the cache even if
                // disposing it failed.
                try { store.Dispose(); } catch { }
                return true;
            }
            return false;
        }

        public static void DisposeAll()
        {
            foreach (var kv in _stores)
                try { kv.Value.Dispose(); } catch { }

            _stores.Clear();
        }
    }
}
