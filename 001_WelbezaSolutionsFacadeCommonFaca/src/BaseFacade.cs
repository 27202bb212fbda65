using System;
using System.Collections.Generic;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The base of the solution facades: the caller's session values and the conversions between the
    /// multi-select forms a value takes (a delimited form "$AL$a$AL$b$AL$" as stored, a separated form "a, b" as shown).
    /// </summary>
    public class BaseFacade
    {
        #region Constants
        private const string cStr_DefaultDelimiter = "$AL$";
        private const string cStr_DisplaySeparator = ", ";
        #endregion

        #region Properties
        /// <summary>The caller's session ID.</summary>
        public string SessionID { get; set; }
        /// <summary>The caller's user ID.</summary>
        public string UserID { get; set; }
        /// <summary>The caller's tenant.</summary>
        public string TenantName { get; set; }
        /// <summary>The caller's language.</summary>
        public string CurrentLanguage { get; set; }
        /// <summary>The solution the call comes from; empty for the tenant's own configuration.</summary>
        public string SolutionName { get; set; }
        #endregion

        #region Constructors
        public BaseFacade()
        {
        }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.CurrentLanguage = CurrentLanguage;
        }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : this(SessionID, UserID, TenantName, CurrentLanguage)
        {
            this.SolutionName = SolutionName;
        }
        #endregion

        #region Web services
        /// <summary>The address of one of the product's web services.</summary>
        public string GetWebServiceURL(string WebServiceName)
        {
            return ALCommon.GetWebServiceURL(WebServiceName);
        }
        #endregion

        #region Multi-select values
        /// <summary>
        /// Splits a delimited value (parts between "$AL$" or the given delimiter) into its parts and joins them for display
        /// with the given text (such as ", "), or with ", " where it is "$AL$". With RemoveEmptyParts the parts
        /// array keeps only the non-empty parts. A null or empty value gives an empty text and a null array.
        /// </summary>
        public void ConvertDelimiterSeparatorToSeparator(string Value, string Delimiter, out string SeparatedValue, out string[] Values, bool RemoveEmptyParts)
        {
            SeparatedValue = string.Empty;
            Values = null;
            if (string.IsNullOrEmpty(Value)) return;
            Values = Value.Split(Delimiters(Delimiter), RemoveEmptyParts ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
            List<string> lst_Parts = new List<string>();
            foreach (string str_Part in Values) if (str_Part.Length > 0) lst_Parts.Add(str_Part);
            bool bln_IsDefault = string.IsNullOrEmpty(Delimiter) || Delimiter == cStr_DefaultDelimiter;
            SeparatedValue = string.Join(bln_IsDefault ? cStr_DisplaySeparator : Delimiter, lst_Parts.ToArray());
        }

        /// <summary>
        /// Turns a separated value (parts between commas, as a control gives them) into the delimited form
        /// Delimiter+a+Delimiter+b+Delimiter. With RemoveEmptyParts the parts array keeps only the non-empty parts.
        /// A null or empty value gives an empty text and an empty array.
        /// </summary>
        public void ConvertSeparatorToDelimiterSeparator(string Value, string Delimiter, out string DelimitedValue, out string[] Values, bool RemoveEmptyParts)
        {
            if (string.IsNullOrEmpty(Delimiter)) Delimiter = cStr_DefaultDelimiter;
            DelimitedValue = string.Empty;
            Values = new string[0];
            if (string.IsNullOrEmpty(Value)) return;
            Values = Value.Split(new string[] { ",", Delimiter }, RemoveEmptyParts ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
            List<string> lst_Parts = new List<string>();
            for (int int_Index = 0; int_Index < Values.Length; int_Index++)
            {
                Values[int_Index] = Values[int_Index].Trim();
                if (Values[int_Index].Length > 0) lst_Parts.Add(Values[int_Index]);
            }
            DelimitedValue = lst_Parts.Count == 0 ? string.Empty : Delimiter + string.Join(Delimiter, lst_Parts.ToArray()) + Delimiter;
        }

        private static string[] Delimiters(string str_Delimiter)
        {
            if (string.IsNullOrEmpty(str_Delimiter) || str_Delimiter == cStr_DefaultDelimiter) return new string[] { cStr_DefaultDelimiter };
            return new string[] { cStr_DefaultDelimiter, str_Delimiter };
        }
        #endregion
    }
}
