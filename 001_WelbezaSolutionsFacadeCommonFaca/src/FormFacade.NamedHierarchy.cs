/*
 * Sets up the temporary XML files that back a named-hierarchy combo box, and writes their paths as
 * attributes into the form input XML. Each path is built from the session temp folder, then
 * UniqueID (or FormName when UniqueID is empty), then the field Name. A custom tree file is
 * written only when the field has no NAMEDHIERARCHYID and asks for static values. In CREATE mode
 * an empty ValueList file is also written. Any exception is swallowed, so the caller may get only
 * some of the attributes.
 */
using System;
using System.Data;

using System.Text;
using System.IO;
using System.Xml.XPath;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public partial class FormFacade : BaseFacade
    {
        /// <summary>
        /// This function is used to Create NH's related XML's for combo box for both create and edit scenario
        /// </summary>
        private void CreateNHRelatedXMLs(string Mode, string Name, XPathNavigator xpFieldNav, string FilterNHID, ref StringBuilder sbFormInputXML)
        {
            string sTempPath=null;
            string sSelectedValueListFilePath=null;
            string sNamedHierarchyFilePath=null;
            string sCustomTreeXMLPath=null;
            FileStream fsSelectedValue=null;
            StreamWriter swValueListFile=null;
            try
            {
                // The temp folder comes from the session ID, so files from different sessions stay
                // apart. If that folder or Name is null or empty, nothing is built and
                // sbFormInputXML is left unchanged.
                sTempPath= ALSolutionCommon.GetTempPath(base.SessionID.ToString());
                if (sTempPath != null && sTempPath != "" && Name != null && Name!="")
                {
                    ///<Note: Always use full path in XML file where we have to refer some file via XML>> ///                    
                    ///<file path will defined here, which we'll use in xml files to refer>> ///

                    if (!string.IsNullOrEmpty(UniqueID))
                        sSelectedValueListFilePath = sTempPath + UniqueID + "_" + Name + "_SelectedValueList";
                    else
                        sSelectedValueListFilePath = sTempPath + FormName + "_" + Name + "_SelectedValueList";

                    // Only the selected-value file gets the filter suffix, so each filter keeps
                    // its own selection while sharing one hierarchy file and one tree file.
                    // Example: UniqueID "U1", Name "Region", FilterNHID "7" gives tempPath +
                    // "U1_Region_SelectedValueList_7.xml".
                    if (!string.IsNullOrEmpty(FilterNHID))
                        sSelectedValueListFilePath = sSelectedValueListFilePath + "_" + FilterNHID;

                    sSelectedValueListFilePath = sSelectedValueListFilePath + ".xml";

                    if (!string.IsNullOrEmpty(UniqueID))
                        sNamedHierarchyFilePath = sTempPath + UniqueID + "_" + Name + "_NamedHierarchy.xml";
                    else
                        sNamedHierarchyFilePath = sTempPath + FormName + "_" + Name + "_NamedHierarchy.xml";
                    
                    if (!string.IsNullOrEmpty(UniqueID))
                        sCustomTreeXMLPath = sTempPath + UniqueID + "_" + Name + "_CustomTree.xml";
                    else
                        sCustomTreeXMLPath = sTempPath + FormName + "_" + Name + "_CustomTree.xml";

                    // A static tree is considered only when the field has no named hierarchy ID.
                    if (string.IsNullOrEmpty(xpFieldNav.GetAttribute("NAMEDHIERARCHYID", "")))
                    {
                        XPathNodeIterator niIteratorItemList = xpFieldNav.Select("Item");
                        StringBuilder CustomTreeXML = null;

                        // The "YES" check ignores case, and the field must have at least one Item
                        // child.
                        if (string.Compare(xpFieldNav.GetAttribute("UseStaticValuesForTree", ""), "YES", true) == 0 && niIteratorItemList.Count > 0)
                        {
                            CustomTreeXML = new StringBuilder(40);
                            CustomTreeXML.Append("<TreeNodes>");
                            // The single root node is titled with the field Label and allows
                            // multiple selection; each Item becomes a child node under it.
                            CustomTreeXML.AppendFormat("<TreeNode NodeData='' Text='{0}' Selectionmode='MultiSelect' PostbackType='None'>", xpFieldNav.GetAttribute("Label", ""));
                            while (niIteratorItemList.MoveNext())
                            {
                                // Items without a Value child add no node.
                                if (niIteratorItemList.Current.SelectSingleNode("Value") != null)
                                {
                                    CustomTreeXML.AppendFormat("<TreeNode NodeData='' Text='{0}'/>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(niIteratorItemList.Current.SelectSingleNode("Value").Value));
                                }
                            }

                            CustomTreeXML.Append("</TreeNode>");
                            CustomTreeXML.Append("</TreeNodes>");
                            // WriteAllText replaces any tree file left from an earlier call.
                            File.WriteAllText(sCustomTreeXMLPath, CustomTreeXML.ToString());
                            sbFormInputXML.Append(" CustomTreeXML=\"" + sCustomTreeXMLPath + "\" ");
                        }
                    }

                    // These two attributes are added in every mode, though this method writes the
                    // value-list file only in CREATE mode. The spaces on each side let them sit
                    // among the other attributes.
                    sbFormInputXML.Append(" SelectedValueListXML=\"" + sSelectedValueListFilePath + "\" ");
                    sbFormInputXML.Append(" NamedHierarchyXML=\"" + sNamedHierarchyFilePath + "\" ");

                    ///<file will created on blank for create mode>> ///
                    if (Mode == "CREATE")
                    {
                        // FileMode.Create truncates an existing file, so CREATE always starts from
                        // an empty ValueList. Other modes leave any existing file as it is.
                        fsSelectedValue = new FileStream(sSelectedValueListFilePath, FileMode.Create);
                        swValueListFile = new StreamWriter(fsSelectedValue);
                        swValueListFile.Write("<ValueList/>");
                        swValueListFile.Close();
                        fsSelectedValue.Close();
                    }
                }
            }
            catch (Exception)
            {
                ///<Just stop the call>>///
            }
        }
    }
}
