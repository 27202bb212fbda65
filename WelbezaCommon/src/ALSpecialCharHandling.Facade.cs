namespace Welbeza
{
    /// <summary>The escaping helper the facades call.</summary>
    public partial class ALSpecialCharHandling
    {
        /// <summary>XML-escapes a value in place, keeping its white space.</summary>
        public static void EncodeSpecialCharacters(ref string str_Value)
        {
            str_Value = EncodeSpecialCharactersWOTrim(str_Value);
        }
    }
}
