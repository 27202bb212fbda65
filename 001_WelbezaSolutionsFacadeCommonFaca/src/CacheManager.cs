using System;
using System.Collections.Generic;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>Objects kept for the whole application (such as the licence state of each product), by key.</summary>
    public class CacheManager
    {
        private static readonly Dictionary<string, object> dic_Items = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The object kept under a key; null where none is.</summary>
        public static object GetCacheItem(string str_Key)
        {
            lock (dic_Items)
            {
                object obj_Item;
                return dic_Items.TryGetValue(str_Key, out obj_Item) ? obj_Item : null;
            }
        }

        /// <summary>Keeps an object under a key, in place of any kept before.</summary>
        public static void AddCacheItem(string str_Key, object obj_Item)
        {
            lock (dic_Items)
            {
                dic_Items[str_Key] = obj_Item;
            }
        }
    }
}
