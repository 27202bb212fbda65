using System.Text;

namespace Welbeza
{
    /// <summary>The escaping helpers the custom controls use.</summary>
    public partial class ALSpecialCharHandling
    {
        /// <summary>Escapes a value for a single- or double-quoted JavaScript string.</summary>
        public static string EncodeSpecialCharactersForJS(string str_Value)
        {
            if (string.IsNullOrEmpty(str_Value)) return str_Value;
            StringBuilder obj_Sb = new StringBuilder(str_Value.Length);
            foreach (char chr_Value in str_Value)
            {
                switch (chr_Value)
                {
                    case '\\': obj_Sb.Append("\\\\"); break;
                    case '\'': obj_Sb.Append("\\'"); break;
                    case '"': obj_Sb.Append("\\\""); break;
                    case '\r': obj_Sb.Append("\\r"); break;
                    case '\n': obj_Sb.Append("\\n"); break;
                    default: obj_Sb.Append(chr_Value); break;
                }
            }
            return obj_Sb.ToString();
        }

        /// <summary>Turns the XML escapes written by EncodeSpecialCharactersWOTrim back into characters.</summary>
        public static void DecodeSpecialCharacters(ref string str_Value)
        {
            str_Value = DecodeSpecialCharacters(str_Value);
        }
    }
}
