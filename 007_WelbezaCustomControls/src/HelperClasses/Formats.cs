/*
 * Loads a tenant's number and date display settings from an XML file into public string fields,
 * then turns raw cell values into display text with them. The constructor fills the fields; each
 * Format method hands one kind's fields to a shared helper. The helper parses the value with the
 * invariant culture and writes it with the caller's culture, overlaying whatever settings are set.
 * A value that is empty or does not parse comes back unchanged, and an empty setting keeps the
 * culture's default.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Welbeza.CustomControls.HelperClasses
{
    /// <summary>
    /// The number and date formats of a tenant, read from its Formats XML:
    /// &lt;Formats&gt;&lt;Number|Float|Currency DecimalDigits DecimalSeparator GroupSeparator/&gt;
    /// &lt;Date Format/&gt;&lt;DateTime Format/&gt;&lt;/Formats&gt;. A column may override each value.
    /// </summary>
    [Serializable]
    public class Formats
    {
        #region Settings
        /// <summary>
        /// An empty string means unset. The fields are public, so a column can overwrite any of
        /// them after construction.
        /// </summary>
        public string ColumnNumberDecimalDigits = "";
        public string ColumnNumberDecimalSeparator = "";
        public string ColumnNumberGroupSeparator = "";
        public string ColumnFloatDecimalDigits = "";
        public string ColumnFloatDecimalSeparator = "";
        public string ColumnFloatGroupSeparator = "";
        public string ColumnCurrencyDecimalDigits = "";
        public string ColumnCurrencyDecimalSeparator = "";
        public string ColumnCurrencyGroupSeparator = "";
        public string ColumnDateFieldFormat = "";
        public string ColumnDateTimeFieldFormat = "";
        #endregion

        /// <summary>Reads the formats from a Formats XML file; a missing file leaves every value empty.</summary>
        public Formats(string str_FormatXmlPath)
        {
            // A null, empty or nonexistent path leaves every field empty. An existing file that is
            // not well-formed XML makes Load throw.
            if (string.IsNullOrEmpty(str_FormatXmlPath) || !File.Exists(str_FormatXmlPath)) return;
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.Load(str_FormatXmlPath);
            // Each element missing from the file leaves its three fields empty.
            ReadNumber(obj_Doc, "Number", ref ColumnNumberDecimalDigits, ref ColumnNumberDecimalSeparator, ref ColumnNumberGroupSeparator);
            ReadNumber(obj_Doc, "Float", ref ColumnFloatDecimalDigits, ref ColumnFloatDecimalSeparator, ref ColumnFloatGroupSeparator);
            ReadNumber(obj_Doc, "Currency", ref ColumnCurrencyDecimalDigits, ref ColumnCurrencyDecimalSeparator, ref ColumnCurrencyGroupSeparator);
            XmlElement xe_Date = obj_Doc.SelectSingleNode("Formats/Date") as XmlElement;
            // GetAttribute returns "" for an absent attribute, which again means the default
            // format.
            if (xe_Date != null) ColumnDateFieldFormat = xe_Date.GetAttribute("Format");
            XmlElement xe_DateTime = obj_Doc.SelectSingleNode("Formats/DateTime") as XmlElement;
            if (xe_DateTime != null) ColumnDateTimeFieldFormat = xe_DateTime.GetAttribute("Format");
        }

        /// <summary>
        /// The ref parameters let one helper fill each of the three field triples. An absent
        /// element returns before touching them.
        /// </summary>
        private static void ReadNumber(XmlDocument obj_Doc, string str_Name, ref string str_Digits, ref string str_DecimalSeparator, ref string str_GroupSeparator)
        {
            XmlElement xe_Number = obj_Doc.SelectSingleNode("Formats/" + str_Name) as XmlElement;
            if (xe_Number == null) return;
            str_Digits = xe_Number.GetAttribute("DecimalDigits");
            str_DecimalSeparator = xe_Number.GetAttribute("DecimalSeparator");
            str_GroupSeparator = xe_Number.GetAttribute("GroupSeparator");
        }

        #region Formatting
        /// <summary>A number with the Number digits and separators.</summary>
        public string FormatNumericField(string str_Value, CultureInfo obj_Culture)
        {
            return FormatDecimal(str_Value, obj_Culture, ColumnNumberDecimalDigits, ColumnNumberDecimalSeparator, ColumnNumberGroupSeparator);
        }

        /// <summary>A number with the Float digits and separators.</summary>
        public string FormatFloatField(string str_Value, CultureInfo obj_Culture)
        {
            return FormatDecimal(str_Value, obj_Culture, ColumnFloatDecimalDigits, ColumnFloatDecimalSeparator, ColumnFloatGroupSeparator);
        }

        /// <summary>An amount with the Currency digits and separators.</summary>
        public string FormatCurrencyField(string str_Value, CultureInfo obj_Culture)
        {
            return FormatDecimal(str_Value, obj_Culture, ColumnCurrencyDecimalDigits, ColumnCurrencyDecimalSeparator, ColumnCurrencyGroupSeparator);
        }

        /// <summary>A date in ColumnDateFieldFormat (the culture's short date when unset).</summary>
        public string FormatDateField(string str_Value, CultureInfo obj_Culture)
        {
            // "d" is the culture's short date pattern.
            return FormatDate(str_Value, obj_Culture, string.IsNullOrEmpty(ColumnDateFieldFormat) ? "d" : ColumnDateFieldFormat);
        }

        /// <summary>A date and time in ColumnDateTimeFieldFormat (the culture's general format when unset).</summary>
        public string FormatDateTimeField(string str_Value, CultureInfo obj_Culture)
        {
            return FormatDate(str_Value, obj_Culture, string.IsNullOrEmpty(ColumnDateTimeFieldFormat) ? "G" : ColumnDateTimeFieldFormat);
        }

        private static string FormatDecimal(string str_Value, CultureInfo obj_Culture, string str_Digits, string str_DecimalSeparator, string str_GroupSeparator)
        {
            decimal dec_Value;
            // Input is read invariantly, so "." is its decimal point. NumberStyles.Any also
            // accepts group commas, signs and currency symbols.
            if (string.IsNullOrEmpty(str_Value) || !decimal.TryParse(str_Value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out dec_Value))
                return str_Value;
            // A clone is needed because a culture's NumberFormat can be read-only. The clone also
            // keeps the overrides out of the shared culture object.
            NumberFormatInfo obj_Format = (NumberFormatInfo)(obj_Culture ?? CultureInfo.InvariantCulture).NumberFormat.Clone();
            int int_Digits;
            // Digit text that is not an integer is ignored, and the culture's digit count stays.
            if (int.TryParse(str_Digits, out int_Digits)) obj_Format.NumberDecimalDigits = int_Digits;
            if (!string.IsNullOrEmpty(str_DecimalSeparator)) obj_Format.NumberDecimalSeparator = str_DecimalSeparator;
            if (!string.IsNullOrEmpty(str_GroupSeparator)) obj_Format.NumberGroupSeparator = str_GroupSeparator;
            // "N" rounds to NumberDecimalDigits and groups by the culture's group sizes. For
            // example, "1234.5" with digits "2", decimal "," and group "." gives "1.234,50".
            return dec_Value.ToString("N", obj_Format);
        }

        private static string FormatDate(string str_Value, CultureInfo obj_Culture, string str_Format)
        {
            DateTime dt_Value;
            // The date is parsed with the invariant culture, whatever culture is used for output.
            if (string.IsNullOrEmpty(str_Value) || !DateTime.TryParse(str_Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_Value))
                return str_Value;
            // The output culture supplies month and day names, and in custom formats the
            // characters "/" and ":" become its own date and time separators.
            return dt_Value.ToString(str_Format, obj_Culture ?? CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
