// Stand-in members of the platform's search engine that only the DAM engine (part 002) calls: the searches whose result
// is wrapped in <SEARCHOUTPUTXML>.
using System.Text;
using System.Xml;

namespace Welbeza
{
    public partial class WelbezaSearch
    {
        /// <summary>
        /// Runs one &lt;SEARCH&gt;, or each SEARCH of a &lt;SEARCHCOLLECTION&gt; (which may carry the SESSIONINFO for all), and returns the
        /// results together as &lt;SEARCHOUTPUTXML&gt;&lt;TARGETCOLLECTION/&gt;...; null or error XML.
        /// </summary>
        public string GetHierarchialDataEx(string SearchXml, ref string OutputXml)
        {
            XmlDocument xDoc_Search = new XmlDocument();
            xDoc_Search.LoadXml(SearchXml);
            XmlNode xn_Session = xDoc_Search.DocumentElement.SelectSingleNode("SESSIONINFO");
            XmlNodeList xnl_Searches = xDoc_Search.DocumentElement.Name == "SEARCH" ? xDoc_Search.SelectNodes("SEARCH") : xDoc_Search.DocumentElement.SelectNodes("SEARCH");
            StringBuilder sb_Output = new StringBuilder("<SEARCHOUTPUTXML>");
            foreach (XmlNode xn_Search in xnl_Searches)
            {
                if (xn_Session != null && xn_Search.SelectSingleNode("SESSIONINFO") == null) xn_Search.PrependChild(xn_Session.CloneNode(true));
                string str_Result = null;
                string str_Error = obj_OM.GetHierarchialData(xn_Search.OuterXml, ref str_Result);
                if (str_Error != null) return str_Error;
                sb_Output.Append(str_Result);
            }
            OutputXml = sb_Output.Append("</SEARCHOUTPUTXML>").ToString();
            return null;
        }

        /// <summary>Runs a search as GetHierarchialDataEx does.</summary>
        public string DoSearch(string SearchXml, ref string OutputXml)
        {
            return GetHierarchialDataEx(SearchXml, ref OutputXml);
        }
    }
}
