// Stand-in for the search solution's facade (Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration) and the search
// web service's proxy (Welbeza.WebServices.ALSearchWS.Search): hand each search to the platform's search engine
// (WelbezaSearch, over the tenant's entity store) in this process. The range operators (GREATERTHANEQUALTO,
// LESSTHANEQUALTO, GREATERTHAN, LESSTHAN) are applied here to the engine's answer, compared as numbers where both
// sides are numbers.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>Runs searches for the facades; each method returns null or error XML.</summary>
    public class SearchConfiguration
    {
        private ulong ulng_UserID;
        private string str_TenantName;
        private string str_Language;

        public SearchConfiguration(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            ulong.TryParse(UserID, out ulng_UserID);
            str_TenantName = TenantName;
            str_Language = CurrentLanguage;
        }

        /// <summary>Runs one &lt;SEARCH&gt;&lt;TARGETOBJECT/&gt;&lt;TARGETENTITY&gt;...; the answer is &lt;TARGETCOLLECTION&gt;&lt;TARGET&gt;....</summary>
        public string GetHierarchialData(string SearchXml, ref string OutputXml)
        {
            try
            {
                XmlDocument xd_Search = new XmlDocument();
                xd_Search.LoadXml(SearchXml);
                List<XmlElement> lst_Ranges = new List<XmlElement>();
                foreach (XmlElement xe_Filter in xd_Search.SelectNodes("//TARGETENTITY/FILTERLIST/FILTER"))
                {
                    if (xe_Filter.SelectSingleNode("OPERATOR[contains(., 'THAN')]") == null) continue;
                    lst_Ranges.Add(xe_Filter);
                    xe_Filter.ParentNode.RemoveChild(xe_Filter);
                }
                string str_Output = null;
                string str_Error = new WelbezaSearch(ulng_UserID, str_Language, str_TenantName).GetHierarchialData(xd_Search.OuterXml, ref str_Output);
                if (!string.IsNullOrEmpty(str_Error)) return str_Error;
                XmlDocument xd_Output = new XmlDocument();
                xd_Output.LoadXml(str_Output);
                foreach (XmlElement xe_Instance in xd_Output.DocumentElement.SelectNodes("*"))
                {
                    foreach (XmlElement xe_Range in lst_Ranges)
                    {
                        if (InRange(xe_Instance, xe_Range)) continue;
                        xd_Output.DocumentElement.RemoveChild(xe_Instance);
                        break;
                    }
                }
                OutputXml = xd_Output.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }

        /// <summary>
        /// Runs the searches of an &lt;INPUTXML&gt;&lt;SEARCHCOLLECTION&gt;&lt;SEARCH&gt;... (TARGETOBJECT, FILTERLIST/FILTER{FIELDNAME,
        /// OPERATOR, FIELDVALUE, NAVIGATIONPATH}, FIELDCOLLECTION); the answer holds one &lt;TARGETCOLLECTION&gt; a search
        /// with the TARGETENTITYFIELDS asked for (all fields where none are named),
        /// with the related entities and facets of each FIELDCOLLECTION/*[@NavigationPath] nested by relationship. A navigation
        /// path names the target type and then the relationships, separated by dots (CONTENTREVISION.CONTENTREVISION_RENDITION).
        /// </summary>
        public string DoSearch(string InputXml, ref string OutputXml)
        {
            try
            {
                XmlDocument xd_Input = new XmlDocument();
                xd_Input.LoadXml(InputXml);
                StringBuilder sb_Output = new StringBuilder("<OUTPUTXML>");
                foreach (XmlElement xe_Search in xd_Input.SelectNodes("INPUTXML/SEARCHCOLLECTION/SEARCH"))
                {
                    string str_Target = OMInterface.Text(xe_Search, "TARGETOBJECT");
                    StringBuilder sb_Search = new StringBuilder("<SEARCH>");
                    sb_Search.AppendFormat("<TARGETOBJECT>{0}</TARGETOBJECT><SEARCHALLFACETS>{1}</SEARCHALLFACETS><TARGETENTITY><FILTERLIST>",
                        str_Target, OMInterface.Text(xe_Search, "SEARCHALLFACETS"));
                    List<string> lst_Paths = new List<string>();
                    foreach (XmlElement xe_Filter in xe_Search.SelectNodes("FILTERLIST/FILTER"))
                    {
                        string[] arr_Path = Path(OMInterface.Text(xe_Filter, "NAVIGATIONPATH"), str_Target);
                        string str_Filter = "<FILTER><FIELDNAME>" + OMInterface.Text(xe_Filter, "FIELDNAME") + "</FIELDNAME><OPERATOR>" + OMInterface.Text(xe_Filter, "OPERATOR")
                            + "</OPERATOR><FIELDVALUE>" + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(OMInterface.Text(xe_Filter, "FIELDVALUE").Trim('(', ')'))
                            + "</FIELDVALUE><ISCASESENSITIVE>" + OMInterface.Text(xe_Filter, "ISCASESENSITIVE") + "</ISCASESENSITIVE>";
                        if (arr_Path.Length > 0) str_Filter += "<RELATIONSHIPNAME>" + arr_Path[arr_Path.Length - 1] + "</RELATIONSHIPNAME>";
                        sb_Search.Append(str_Filter + "</FILTER>");
                    }
                    sb_Search.Append("</FILTERLIST>");
                    XmlNodeList xnl_Fields = xe_Search.SelectNodes("FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD");
                    if (xnl_Fields.Count > 0)
                    {
                        sb_Search.Append("<SELECTLIST>");
                        foreach (XmlNode xn_Field in xnl_Fields) sb_Search.Append("<EXPRESSION><FIELDNAME>" + xn_Field.InnerText.Trim() + "</FIELDNAME></EXPRESSION>");
                        sb_Search.Append("</SELECTLIST>");
                    }
                    foreach (XmlElement xe_Fields in xe_Search.SelectNodes("FIELDCOLLECTION/*[@NavigationPath]"))
                    {
                        AppendRelationships(sb_Search, Path(xe_Fields.GetAttribute("NavigationPath"), str_Target), 0);
                    }
                    sb_Search.Append("</TARGETENTITY></SEARCH>");
                    string str_Output = null;
                    string str_Error = GetHierarchialData(sb_Search.ToString(), ref str_Output);
                    if (!string.IsNullOrEmpty(str_Error)) return str_Error;
                    sb_Output.Append(str_Output);
                }
                OutputXml = sb_Output.Append("</OUTPUTXML>").ToString();
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }

        /// <summary>The relationships of a navigation path (TARGET.REL1.REL2...): the path without the target type.</summary>
        private static string[] Path(string str_Path, string str_Target)
        {
            List<string> lst_Path = new List<string>(str_Path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries));
            if (lst_Path.Count > 0 && string.Compare(lst_Path[0], str_Target, true) == 0) lst_Path.RemoveAt(0);
            return lst_Path.ToArray();
        }

        /// <summary>A path of relationships as nested RELATIONSHIP elements of the search.</summary>
        private static void AppendRelationships(StringBuilder sb_Search, string[] arr_Path, int int_Index)
        {
            if (int_Index >= arr_Path.Length) return;
            sb_Search.Append("<RELATIONSHIP NAME=\"" + arr_Path[int_Index] + "\">");
            AppendRelationships(sb_Search, arr_Path, int_Index + 1);
            sb_Search.Append("</RELATIONSHIP>");
        }

        private static bool InRange(XmlElement xe_Instance, XmlElement xe_Range)
        {
            string str_Field = OMInterface.Text(xe_Range, "EXPRESSION") + OMInterface.Text(xe_Range, "FIELDNAME");
            string str_Bound = OMInterface.Text(xe_Range, "EXPRESSIONVALUE") + OMInterface.Text(xe_Range, "FIELDVALUE");
            XmlNode xn_Value = xe_Instance.SelectSingleNode(str_Field);
            if (xn_Value == null) return false;
            int int_Compare = OMSearch.SortComparer.Instance.Compare(xn_Value.InnerText, str_Bound);
            switch (OMInterface.Text(xe_Range, "OPERATOR").ToUpper())
            {
                case "GREATERTHANEQUALTO": return int_Compare >= 0;
                case "LESSTHANEQUALTO": return int_Compare <= 0;
                case "GREATERTHAN": return int_Compare > 0;
                case "LESSTHAN": return int_Compare < 0;
                default: return false;
            }
        }

    }
}

namespace Welbeza.WebServices.ALSearchWS
{
    using Welbeza.Solutions.Facade.CommonFacade;

    /// <summary>The search web service; it runs the search as SearchConfiguration does, for the user and tenant of the search's SESSIONINFO.</summary>
    public class Search
    {
        /// <summary>
        /// Url and Timeout are set by callers but never read here, because the search runs in this
        /// process. A generated SOAP client proxy would instead send the call to Url and give up
        /// after Timeout milliseconds.
        /// </summary>
        public string Url;
        public int Timeout = 100000;

        public string DoSearch(string InputXml, ref string OutputXml)
        {
            XmlDocument xd_Input = new XmlDocument();
            xd_Input.LoadXml(InputXml);
            XmlElement xe_Session = (XmlElement)xd_Input.SelectSingleNode("//SESSIONINFO");
            if (xe_Session == null) return ALEngineError.PrepareErrorXML("The search has no SESSIONINFO.");
            return new SearchConfiguration(xe_Session.GetAttribute("SessionID"), xe_Session.GetAttribute("UserID"),
                xe_Session.GetAttribute("TenantName"), xe_Session.GetAttribute("Language")).DoSearch(InputXml, ref OutputXml);
        }
    }
}
