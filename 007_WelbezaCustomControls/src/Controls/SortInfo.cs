using System;
using System.Globalization;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The sort a list asks of SortListXML.xslt, handed to it as the extension object
    /// urn:ListControl. The XSLT reads the settings through the methods below and sorts on
    /// SortKey(value).
    /// </summary>
    public class SortInfo
    {
        /// <summary>The Name of the column to sort on.</summary>
        public string SortColumn;
        /// <summary>"ascending" or "descending".</summary>
        public string SortOrder;
        /// <summary>The column's SortDataType: String, Integer, Float, Currency or DateTime.</summary>
        public string SortDataType;
        /// <summary>"TRUE" when the sort is to be recorded in List/@SortColumn, @SortDataType and @SortOrder.</summary>
        public string CreateSortAttribute;

        /// <summary>The column to sort on.</summary>
        public string GetSortColumn() { return SortColumn ?? string.Empty; }

        /// <summary>The xsl:sort order: ascending or descending.</summary>
        public string GetSortOrder() { return string.Compare(SortOrder, "descending", true) == 0 ? "descending" : "ascending"; }

        /// <summary>The sort data type as given.</summary>
        public string GetSortDataType() { return SortDataType ?? string.Empty; }

        /// <summary>"TRUE" or "FALSE".</summary>
        public string GetCreateSortAttribute() { return string.Compare(CreateSortAttribute, "TRUE", true) == 0 ? "TRUE" : "FALSE"; }

        /// <summary>The xsl:sort data-type: number for numbers and dates, text otherwise.</summary>
        public string GetXsltDataType()
        {
            switch ((SortDataType ?? string.Empty).ToUpper())
            {
                case "INTEGER":
                case "NUMBER":
                case "FLOAT":
                case "CURRENCY":
                case "DATETIME":
                case "DATE":
                    return "number";
                default:
                    return "text";
            }
        }

        /// <summary>The key a cell value sorts by: the number, the date as yyyyMMddHHmmss, or the text itself.</summary>
        public string SortKey(string str_Value)
        {
            str_Value = (str_Value ?? string.Empty).Trim();
            switch ((SortDataType ?? string.Empty).ToUpper())
            {
                case "DATETIME":
                case "DATE":
                    DateTime dt_Value;
                    if (DateTime.TryParse(str_Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_Value))
                        return dt_Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    return "NaN";
                case "INTEGER":
                case "NUMBER":
                case "FLOAT":
                case "CURRENCY":
                    decimal dec_Value;
                    if (decimal.TryParse(str_Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dec_Value))
                        return dec_Value.ToString(CultureInfo.InvariantCulture);
                    return "NaN";
                default:
                    return str_Value;
            }
        }
    }
}
