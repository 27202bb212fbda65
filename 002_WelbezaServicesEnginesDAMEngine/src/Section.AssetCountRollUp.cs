// The Section members for the asset-count roll-up (Section.MoveJob/Restore/MarkDeleted.cs and DigitalAsset*.cs)
// and the maximum access right (Section.OwnerDeleteRestore.cs and Section.Configuration.cs).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section
    {
        #region Asset count roll-up
        /// <summary>
        /// Turns a list of asset-count changes, &lt;SECTIONCOLLECTION&gt;&lt;SECTION&gt;&lt;PATH/&gt;&lt;VALUE/&gt;&lt;OPERATIONTYPE&gt;INCREMENT|DECREMENT&lt;/OPERATIONTYPE&gt;[&lt;EXCLUDETILLPATH/&gt;]...,
        /// into the input of an ENTITY/BATCHUPDATE: &lt;ENTITYCOLLECTION&gt; with one SECTION entry per folder whose ASSETCOUNTINPATH
        /// changes. A change counts on the folder of PATH and on each folder above it, up to (not including) EXCLUDETILLPATH and
        /// the folders above that.
        /// </summary>
        /// <param name="RollUpXML">the changes</param>
        /// <param name="BatchUpdateInputXML">the batch-update input</param>
        /// <returns>null, or error XML</returns>
        public string PrepareXmlForAssetCountRollUp(string RollUpXML, ref string BatchUpdateInputXML)
        {
            XmlDocument xDoc_RollUp = null;
            StringBuilder sb_Batch = null;
            try
            {
                xDoc_RollUp = new XmlDocument();
                xDoc_RollUp.LoadXml(RollUpXML);
                sb_Batch = new StringBuilder();
                // The batch is built in a local StringBuilder and copied to BatchUpdateInputXML
                // only at the end, so a failure partway leaves the caller's ref value as it was
                // passed in.
                sb_Batch.Append("<ENTITYCOLLECTION>");
                foreach (XmlNode xn_Section in xDoc_RollUp.SelectNodes("SECTIONCOLLECTION/SECTION"))
                {
                    // Trailing backslashes are dropped so "Root\A\" and "Root\A" give the same
                    // levels; otherwise Split would yield an empty last part and an extra level
                    // ending in a backslash.
                    string str_Path = TextOf(xn_Section, "PATH").Trim().TrimEnd('\\');
                    string str_ExcludeTill = TextOf(xn_Section, "EXCLUDETILLPATH").Trim().TrimEnd('\\');
                    // TextOf returns an empty string for a missing VALUE, and Convert.ToInt64
                    // throws on it, so one bad entry aborts the whole roll-up into error XML
                    // instead of being skipped.
                    long lng_Value = Convert.ToInt64(TextOf(xn_Section, "VALUE").Trim());
                    // Any OPERATIONTYPE other than DECREMENT (compared case-insensitively),
                    // including a missing one, counts as an increment.
                    string str_Sign = string.Compare(TextOf(xn_Section, "OPERATIONTYPE").Trim(), "DECREMENT", true) == 0 ? "-" : "+";
                    // This check runs after the parse, so a zero value is skipped but a
                    // non-numeric one still throws.
                    if (str_Path.Length == 0 || lng_Value == 0) continue;

                    // Each prefix of the path is one folder level: "Root\A\B" gives Root, Root\A
                    // and Root\A\B, emitted shallowest first.
                    string[] arr_Levels = str_Path.Split('\\');
                    StringBuilder sb_Path = new StringBuilder();
                    for (int int_Level = 0; int_Level < arr_Levels.Length; int_Level++)
                    {
                        if (int_Level > 0) sb_Path.Append("\\");
                        sb_Path.Append(arr_Levels[int_Level]);
                        string str_Level = sb_Path.ToString();
                        // With EXCLUDETILLPATH "Root\A", level "Root" is skipped as an ancestor
                        // and "Root\A" as equal, leaving only "Root\A\B". The appended backslash
                        // keeps a sibling such as "Root\Ab" from counting as an ancestor. An
                        // exclude path that is not on this branch skips nothing.
                        if (str_ExcludeTill.Length > 0
                            && (string.Compare(str_Level, str_ExcludeTill, true) == 0
                                || str_ExcludeTill.StartsWith(str_Level + "\\", StringComparison.OrdinalIgnoreCase)))
                        {
                            continue;
                        }
                        // Each SECTION entry filters by a case-insensitive PATH match. Two changes
                        // touching the same folder produce two separate entries rather than one
                        // merged entry.
                        sb_Batch.Append("<SECTION AuthorizationRequired='FALSE'><FILTERLIST><FILTER>");
                        sb_Batch.Append("<EXPRESSION>PATH</EXPRESSION><OPERATOR>EQUALTO</OPERATOR>");
                        sb_Batch.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE><ISCASESENSITIVE>NO</ISCASESENSITIVE>", ALCommon.TrimAndReplaceSpecialChars(str_Level));
                        sb_Batch.Append("</FILTER></FILTERLIST>");
                        // The new value is written as the column name followed by the sign and
                        // amount, e.g. "ASSETCOUNTINPATH-3" for a DECREMENT of 3.
                        sb_Batch.AppendFormat("<ASSETCOUNTINPATH>ASSETCOUNTINPATH{0}{1}</ASSETCOUNTINPATH>", str_Sign, lng_Value);
                        sb_Batch.Append("</SECTION>");
                    }
                }
                sb_Batch.Append("</ENTITYCOLLECTION>");
                BatchUpdateInputXML = sb_Batch.ToString();
                return null;
            }
            catch (Exception Ex)
            {
                ALEngineError obj_Error = new ALEngineError();
                obj_Error.AppendError("DAMENGINE_SECTION_PREPAREXMLFORASSETCOUNTROLLUP_EXCEPTION", GetType().ToString(), "PrepareXmlForAssetCountRollUp", Ex);
                // The error is both logged under the tenant and returned, so callers tell success
                // from failure by a null result.
                ExceptionTracing.LogError(TenantName, obj_Error.ErrorCollectionXML);
                return obj_Error.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Returns the first matching child's text, or an empty string when the child is absent, so
        /// callers can Trim without a null check.
        /// </summary>
        private static string TextOf(XmlNode xn_Parent, string str_Child)
        {
            XmlNode xn_Child = xn_Parent.SelectSingleNode(str_Child);
            return xn_Child == null ? string.Empty : xn_Child.InnerText;
        }
        #endregion

        #region Maximum access right
        /// <summary>
        /// The strongest right of each section's security policy that the caller holds on it.
        /// AccessRightXML comes back as &lt;SECTIONCOLLECTION&gt;&lt;SECTION&gt;&lt;SECTIONID/&gt;&lt;MAXACCESSRIGHT/&gt;&lt;/SECTION&gt;...; MaxAccessRight is
        /// the strongest right held on every section listed (null where one of them grants none).
        /// </summary>
        /// <param name="SectionIDListXML">&lt;SECTIONCOLLECTION&gt;&lt;SECTION&gt;&lt;SECTIONID/&gt;...</param>
        /// <param name="MaxAccessRight">the right held on all the sections</param>
        /// <param name="AccessRightXML">the right per section</param>
        /// <returns>null, or error XML</returns>
        public string GetMaxAccessRight(string SectionIDListXML, out string MaxAccessRight, ref string AccessRightXML)
        {
            // A single error object serves the missing-ID case, the search failure and the catch
            // block.
            ALEngineError obj_Error = new ALEngineError();
            XmlDocument xDoc_Input = null;
            XmlDocument xDoc_Sections = null;
            StringBuilder sb_IDs = null;
            StringBuilder sb_Output = null;
            SearchHelper obj_Search = null;
            string str_SearchResult = null;
            string str_Error = null;
            // The loop keeps the lowest right value across sections, starting from MaxValue so the
            // first section always sets it. For rights 40 and 20 the common right is the one
            // valued 20. A section granting nothing carries -1, which makes MaxAccessRight null.
            long lng_Common = long.MaxValue;
            MaxAccessRight = null;
            try
            {
                xDoc_Input = new XmlDocument();
                xDoc_Input.LoadXml(SectionIDListXML);
                sb_IDs = new StringBuilder();
                foreach (XmlNode xn_ID in xDoc_Input.SelectNodes("//SECTIONID"))
                {
                    // Every SECTIONID anywhere in the input is parsed as an unsigned number, so a
                    // non-numeric or negative ID throws. IDs 5 and 9 become "(5,9)" for the IN
                    // filter.
                    sb_IDs.Append(sb_IDs.Length == 0 ? "(" : ",").Append(Convert.ToUInt64(xn_ID.InnerText.Trim()));
                }
                if (sb_IDs.Length == 0)
                {
                    // This error is returned without being logged, unlike the catch path.
                    obj_Error.AppendError("DAMENGINE_SECTION_SECTIONIDNOTFOUND", GetType().ToString(), "GetMaxAccessRight");
                    return obj_Error.ErrorCollectionXML;
                }
                sb_IDs.Append(")");

                obj_Search = new SearchHelper(UserID, Language, TenantName);
                obj_Search.Init("SECTION", "ENTITY");
                obj_Search.AddFilter("SECTIONID", "IN", sb_IDs.ToString(), false, "SECTION");
                obj_Search.AddFields("SECTIONID", "SECTION");
                obj_Search.AddFields("USERID", "SECTION.SECTION_OWNER");
                obj_Search.AddFields("POLICYDETAILS", "SECTION.SECTION_SECURITYPOLICY");
                // The search runs as the caller's UserID and returns owner IDs and policy details
                // through the ref string.
                str_Error = obj_Search.DoSearch(ref str_SearchResult);
                if (str_Error != null)
                {
                    obj_Error.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", GetType().ToString(), "GetMaxAccessRight", null, str_Error);
                    return obj_Error.ErrorCollectionXML;
                }
                xDoc_Sections = new XmlDocument();
                xDoc_Sections.LoadXml(str_SearchResult);

                sb_Output = new StringBuilder();
                sb_Output.Append("<SECTIONCOLLECTION>");
                // Only sections the search returns are listed; a requested ID with no result
                // neither appears in the output nor affects MaxAccessRight.
                foreach (XmlNode xn_Section in xDoc_Sections.SelectNodes("SECTIONCOLLECTION/SECTION"))
                {
                    XmlNode xn_Owner = xn_Section.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    XmlNode xn_Policy = xn_Section.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/POLICYDETAILS");
                    string str_Right = null;
                    // -1 is the "no right yet" mark, so only rights valued 0 or more can be
                    // chosen.
                    long lng_Right = -1;
                    if (xn_Policy != null)
                    {
                        // POLICYDETAILS holds a further policy document that is parsed again;
                        // malformed policy XML throws and fails the whole call.
                        string str_PolicyXml = xn_Policy.InnerXml;
                        XmlDocument xDoc_Policy = new XmlDocument();
                        xDoc_Policy.LoadXml(str_PolicyXml);
                        foreach (XmlNode xn_Right in xDoc_Policy.SelectNodes("SECURITYPOLICY/*[@BussinessAccessRightValue]"))
                        {
                            // Owner and everyone permission elements are never candidates for the
                            // maximum right.
                            if (xn_Right.Name == "OWNER_PERMISSION" || xn_Right.Name == "EVERYONE_PERMISSION") continue;
                            long lng_Value = Convert.ToInt64(xn_Right.Attributes["BussinessAccessRightValue"].Value);
                            // A value not above the best so far is skipped before IsAccessAllowed
                            // is called. For values 10, 30, 20: if 30 is granted, 20 is never
                            // checked; if 30 is denied, 20 is. Ties keep the earlier element.
                            if (lng_Value <= lng_Right) continue;
                            bool bln_ByOwner = false;
                            // A missing owner is passed as an empty string.
                            if (IsAccessAllowed(xn_Owner == null ? string.Empty : xn_Owner.InnerText, str_PolicyXml, xn_Right.Name, ref bln_ByOwner))
                            {
                                str_Right = xn_Right.Name;
                                lng_Right = lng_Value;
                            }
                        }
                    }
                    sb_Output.Append("<SECTION>");
                    // A result section without SECTIONID throws here and ends in the catch block.
                    sb_Output.AppendFormat("<SECTIONID>{0}</SECTIONID>", xn_Section.SelectSingleNode("SECTIONID").InnerText);
                    // A null right writes an empty MAXACCESSRIGHT element.
                    sb_Output.AppendFormat("<MAXACCESSRIGHT>{0}</MAXACCESSRIGHT>", str_Right);
                    sb_Output.Append("</SECTION>");
                    // Strict less-than, so when two sections tie on the lowest value, the first
                    // section's right name is kept.
                    if (lng_Right < lng_Common)
                    {
                        lng_Common = lng_Right;
                        MaxAccessRight = str_Right;
                    }
                }
                sb_Output.Append("</SECTIONCOLLECTION>");
                AccessRightXML = sb_Output.ToString();
                return null;
            }
            catch (Exception Ex)
            {
                obj_Error.AppendError("DAMENGINE_SECTION_GETMAXACCESSRIGHT_EXCEPTION", GetType().ToString(), "GetMaxAccessRight", Ex);
                ExceptionTracing.LogError(TenantName, obj_Error.ErrorCollectionXML);
                // Earlier sections may already have set MaxAccessRight before the exception, so it
                // is cleared; AccessRightXML keeps the caller's value.
                MaxAccessRight = null;
                return obj_Error.ErrorCollectionXML;
            }
        }
        #endregion
    }
}
