using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Welbeza
{
    /// <summary>The members of ALCommon that the custom controls use.</summary>
    public partial class ALCommon
    {
        #region Culture and numbers
        /// <summary>The name of the request thread's culture; "en-US" when it is the invariant culture.</summary>
        public static string GetCurrentCulture()
        {
            string str_Name = Thread.CurrentThread.CurrentCulture.Name;
            return string.IsNullOrEmpty(str_Name) ? "en-US" : str_Name;
        }

        /// <summary>True when a text is a number written with the invariant culture.</summary>
        public static bool IsValidNumber(string str_Value)
        {
            decimal dec_Value;
            return decimal.TryParse(str_Value, NumberStyles.Number, CultureInfo.InvariantCulture, out dec_Value);
        }
        #endregion

        #region Paths
        /// <summary>The tenant's Formats XML: &lt;install&gt;&lt;tenant&gt;\Configuration\XML\Formats.xml.</summary>
        public static string GetFormatXMLPath(string str_TenantName)
        {
            return GetTenantConfigurationPath(str_TenantName) + "\\Formats.xml";
        }
        #endregion

        #region Named hierarchies
        /// <summary>
        /// A named-hierarchy path ("A/B/C") with each level replaced by its localized value from the
        /// map, where the map has one.
        /// </summary>
        public static string GetLocalizedNHValueByPath(string str_TenantName, string str_Path, Dictionary<string, string> dic_KeyValue)
        {
            if (string.IsNullOrEmpty(str_Path) || dic_KeyValue == null || dic_KeyValue.Count == 0) return str_Path;
            string[] arr_Levels = str_Path.Split('/');
            for (int int_Index = 0; int_Index < arr_Levels.Length; int_Index++)
            {
                string str_Value;
                if (dic_KeyValue.TryGetValue(arr_Levels[int_Index], out str_Value)) arr_Levels[int_Index] = str_Value;
            }
            return string.Join("/", arr_Levels);
        }
        #endregion

        #region Unique IDs
        private static readonly object obj_UniqueIDLock = new object();
        private static ulong ulng_LastUniqueID;

        /// <summary>
        /// A new ID, unique within the machine's run: the current UTC time in 100 ns ticks, raised
        /// above the last ID handed out when two calls fall in the same tick.
        /// </summary>
        public static void GenerateUniqueID(ref ulong ulng_UniqueID)
        {
            lock (obj_UniqueIDLock)
            {
                ulong ulng_Now = (ulong)DateTime.UtcNow.Ticks;
                ulng_LastUniqueID = ulng_Now > ulng_LastUniqueID ? ulng_Now : ulng_LastUniqueID + 1;
                ulng_UniqueID = ulng_LastUniqueID;
            }
        }
        #endregion
    }
}
