using System;
using System.Text;

namespace Welbeza
{
    /// <summary>Escaping of text put into XML and JavaScript.</summary>
    public partial class ALSpecialCharHandling
    {
        /// <summary>XML-escapes &amp; &lt; &gt; &quot; and &apos; in a value, keeping its white space.</summary>
        public static string EncodeSpecialCharactersWOTrim(string str_Value)
        {
            if (string.IsNullOrEmpty(str_Value)) return str_Value;
            StringBuilder obj_Sb = new StringBuilder(str_Value.Length);
            foreach (char chr_Value in str_Value)
            {
                switch (chr_Value)
                {
                    case '&': obj_Sb.Append("&amp;"); break;
                    case '<': obj_Sb.Append("&lt;"); break;
                    case '>': obj_Sb.Append("&gt;"); break;
                    case '"': obj_Sb.Append("&quot;"); break;
                    case '\'': obj_Sb.Append("&apos;"); break;
                    default: obj_Sb.Append(chr_Value); break;
                }
            }
            return obj_Sb.ToString();
        }

        /// <summary>Trims a value and XML-escapes it.</summary>
        public static string TrimAndReplaceSpecialChars(string str_Value)
        {
            return str_Value == null ? null : EncodeSpecialCharactersWOTrim(str_Value.Trim());
        }

        /// <summary>Turns the five XML escapes back into their characters.</summary>
        public static string DecodeSpecialCharacters(string str_Value)
        {
            if (string.IsNullOrEmpty(str_Value)) return str_Value;
            return str_Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }
    }
}
