namespace Welbeza
{
    /// <summary>XPath helpers of the facades.</summary>
    public class ALXmlUtil
    {
        /// <summary>
        /// A value as an XPath string literal, quotes included: 'v', or "v" where v holds an apostrophe, or a concat()
        /// of both kinds where it holds both.
        /// </summary>
        public static string GetXpathValueString(string str_Value)
        {
            if (str_Value == null) str_Value = string.Empty;
            if (!str_Value.Contains("'")) return "'" + str_Value + "'";
            if (!str_Value.Contains("\"")) return "\"" + str_Value + "\"";
            return "concat('" + str_Value.Replace("'", "', \"'\", '") + "')";
        }
    }
}
