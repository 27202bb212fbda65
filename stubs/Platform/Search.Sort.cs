// Stand-in for the platform's search (OMSearch): the SORTLIST of a SEARCH or of a RELATIONSHIP (SORTEXPRESSION FIELDNAME,
// EXPRESSION or COLUMNNAME, SORTORDER ASC|DESC) orders its rows, numbers as numbers, and its MAXRESULTSIZE caps how many are returned.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Welbeza.Framework
{
    internal static partial class OMSearch
    {
        /// <summary>The rows found, in the search's or relationship's sort order and no more than its MAXRESULTSIZE.</summary>
        private static List<XmlElement> SortAndLimit(XmlElement xe_Search, List<XmlElement> lst_Found)
        {
            IEnumerable<XmlElement> enm_Rows = lst_Found;
            IOrderedEnumerable<XmlElement> enm_Ordered = null;
            foreach (XmlElement xe_Sort in xe_Search.SelectNodes("SORTLIST/SORTEXPRESSION"))
            {
                string str_Field = (OMInterface.Text(xe_Sort, "FIELDNAME") + OMInterface.Text(xe_Sort, "EXPRESSION") + OMInterface.Text(xe_Sort, "COLUMNNAME")).ToUpper();
                bool bln_Desc = OMInterface.Text(xe_Sort, "SORTORDER").ToUpper().StartsWith("DESC");
                Func<XmlElement, string> fn_Key = delegate(XmlElement xe_Row) { return OMInterface.Text(xe_Row, str_Field); };
                if (enm_Ordered == null) enm_Ordered = bln_Desc ? enm_Rows.OrderByDescending(fn_Key, SortComparer.Instance) : enm_Rows.OrderBy(fn_Key, SortComparer.Instance);
                else enm_Ordered = bln_Desc ? enm_Ordered.ThenByDescending(fn_Key, SortComparer.Instance) : enm_Ordered.ThenBy(fn_Key, SortComparer.Instance);
            }
            if (enm_Ordered != null) enm_Rows = enm_Ordered;
            int int_Max;
            if (int.TryParse(OMInterface.Text(xe_Search, "MAXRESULTSIZE"), out int_Max) && int_Max > 0) enm_Rows = enm_Rows.Take(int_Max);
            return enm_Rows.ToList();
        }

        /// <summary>Compares two field values: as numbers where both are numbers, else as text without regard to case.</summary>
        internal class SortComparer : IComparer<string>
        {
            internal static readonly SortComparer Instance = new SortComparer();

            public int Compare(string str_A, string str_B)
            {
                decimal dec_A, dec_B;
                if (decimal.TryParse(str_A, NumberStyles.Number, CultureInfo.InvariantCulture, out dec_A)
                    && decimal.TryParse(str_B, NumberStyles.Number, CultureInfo.InvariantCulture, out dec_B)) return dec_A.CompareTo(dec_B);
                return string.Compare(str_A, str_B, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
