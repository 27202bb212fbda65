using System.Collections.Specialized;
using System.Globalization;
using System.Threading;

namespace Welbeza
{
    /// <summary>The members of Localization that the infrastructure engine uses.</summary>
    public partial class Localization
    {
        /// <summary>The text of a resource key of the tenant's resource set; the key itself where it is absent.</summary>
        public static string GetStringByPath(string ResourceName, string TenantName, string Language, string ResourceKey)
        {
            return GetString(ResourceName, TenantName, ResourceKey);
        }

        /// <summary>The text of a resource key with each $NAME$ placeholder filled.</summary>
        public static string GetStringByPath(string ResourceName, string TenantName, string Language, string ResourceKey, StringDictionary PlaceHolders)
        {
            return GetString(ResourceName, TenantName, ResourceKey, PlaceHolders);
        }

        /// <summary>Sets the current thread's UI culture to the culture of a language (GetCultureName).</summary>
        public static void SetCultureForPage(string Language, string TenantName)
        {
            if (string.IsNullOrEmpty(Language)) return;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(GetCultureName(Language, TenantName));
        }
    }
}
