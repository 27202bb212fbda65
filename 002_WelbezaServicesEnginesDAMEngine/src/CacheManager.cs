// The in-process cache that CommonFunctions.cs uses.
using System;
using System.Collections.Generic;
using System.IO;

namespace Welbeza
{
    /// <summary>Objects kept by key for the process; an item added with a file dependency is dropped once that file changes.</summary>
    public class CacheManager
    {
        private class Item
        {
            internal object Value;
            internal string File;
            internal DateTime Stamp;
        }

        private static readonly Dictionary<string, Item> dic_Items = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Whether an item is kept under the key (and its file, if any, has not changed since).</summary>
        public static bool IsCached(string str_Key)
        {
            lock (dic_Items)
            {
                Item obj_Item;
                if (!dic_Items.TryGetValue(str_Key, out obj_Item)) return false;
                if (obj_Item.File != null && Stamp(obj_Item.File) != obj_Item.Stamp)
                {
                    dic_Items.Remove(str_Key);
                    return false;
                }
                return true;
            }
        }

        /// <summary>The item kept under the key; null where none is.</summary>
        public static object GetCacheItem(string str_Key)
        {
            lock (dic_Items)
            {
                return IsCached(str_Key) ? dic_Items[str_Key].Value : null;
            }
        }

        /// <summary>Keeps an item under the key.</summary>
        public static void AddCacheItem(string str_Key, object obj_Value)
        {
            AddCacheItem(str_Key, obj_Value, null);
        }

        /// <summary>Keeps an item under the key until the file changes.</summary>
        public static void AddCacheItem(string str_Key, object obj_Value, string str_FileDependency)
        {
            lock (dic_Items)
            {
                Item obj_Item = new Item();
                obj_Item.Value = obj_Value;
                obj_Item.File = str_FileDependency;
                obj_Item.Stamp = str_FileDependency == null ? DateTime.MinValue : Stamp(str_FileDependency);
                dic_Items[str_Key] = obj_Item;
            }
        }

        private static DateTime Stamp(string str_File)
        {
            return File.Exists(str_File) ? File.GetLastWriteTimeUtc(str_File) : DateTime.MinValue;
        }
    }
}
