#region "System added"
using System;
using System.Xml;
using System.IO;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
#endregion

#region "Namespace Imports"
using Welbeza;
using Welbeza.Common;
using Welbeza.Solutions;
using System.Web.UI;
#endregion

namespace Welbeza.CustomControls
{
    /// <summary>
    /// This class implements the ListControl Custom Control
    /// </summary>
    public partial class ListControl : SquareBlankSection
    {
        #region Private Methods

        /// <summary>
        /// Handles the Click event of the HiddenAddRecordDone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void HiddenAddRecordDone_Click(object sender, EventArgs e)
        {
            string folderPath = ALCommon.Decrypt(this.Page.Request.Params.Get("__EVENTARGUMENT"));
            if (!string.IsNullOrEmpty(folderPath))
            {
                if (AddRowsClickHandlers != null)
                {
                    XmlDocument XMLUpdateOperationDoc = null;
                    XMLUpdateOperationDoc = new XmlDocument();
                    XMLUpdateOperationDoc.Load(folderPath);

                    AddRowsClickHandlers(this, XMLUpdateOperationDoc);

                    if (this.GetType().GetMethod("GetUpdatedOperationXmlPath") != null) //Raise a custom method to get the updated search result xml
                    {
                        this.GetType().InvokeMember("GetUpdatedOperationXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the HiddenImportRecordBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void HiddenImportRecordBtn_Click(object sender, EventArgs e)
        {
            string[] splittedEventArg = null;
            if (ImportFromXlsDoneHandlers != null)
            {
                string EVENTARGUMENT = this.Page.Request.Params.Get("__EVENTARGUMENT");
                splittedEventArg = EVENTARGUMENT.Split(',');
                if (splittedEventArg.Length == 2)
                {
                    if (this.GetType().GetProperty("OperationXmlDocPath") != null)
                    {
                        string OperationXmlDocPath = (string)this.GetType().GetProperty("OperationXmlDocPath").GetValue(this, null);
                        string XmlPath = ALCommon.Decrypt(splittedEventArg[1]);
                        File.Copy(XmlPath, OperationXmlDocPath, true);
                        ImportFromXlsDoneHandlers(this, ALCommon.Decrypt(splittedEventArg[0]), OperationXmlDocPath);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the ActionBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ActionBar_Click(object sender, EventArgs e)
        {
            string opsxmldocpath = null;

            string SelectedRow = this.Page.Request.Params.Get("__EVENTARGUMENT");
            string SelectedRowXML = null;

            if (AcrossPageSelection)
            {
                SelectedRecordIDs = SelectedRow;
            }
            SelectedRowXML = SelectedRecordIDs;

            if (sender.ToString().Contains("DeleteSeriesRecord") && InBuiltActions == InBuiltActionMode.Editable)
            {
                if (!string.IsNullOrEmpty(SelectedRowXML))
                {
                    if (DeleteRowsClickHandlers != null)
                    {
                        SelectedRecordIDs = null;
                        Source = Source; // the rows, built before this event with the posted selection, are built again without it
                        DeleteRowsClickHandlers(this, SelectedRowXML);

                        if (this.GetType().GetMethod("GetUpdatedOperationXmlPath") != null) //Raise a custom method to get the updated search result xml
                        {
                            this.GetType().InvokeMember("GetUpdatedOperationXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);
                        }
                    }
                }
            }
            else if (sender.ToString().Contains("CopySeriesRecord") && InBuiltActions == InBuiltActionMode.Editable)
            {
                if (!string.IsNullOrEmpty(SelectedRowXML))
                {
                    if (CopyRowsClickHandlers != null)
                    {
                        SelectedRecordIDs = null;
                        CopyRowsClickHandlers(this, SelectedRowXML);

                        if (this.GetType().GetMethod("GetUpdatedOperationXmlPath") != null) //Raise a custom method to get the updated search result xml
                        {
                            this.GetType().InvokeMember("GetUpdatedOperationXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);
                        }
                    }
                }
            }
            else if (sender.ToString().Contains("ExportSeriesRecord"))
            {
                //Format the Url for the Export page and show the popup window.
                if (this.GetType().GetMethod("GetUpdateSearchResultXmlPath") != null) //Raise a custom method to get the updated search result xml
                {
                    opsxmldocpath = (string)this.GetType().InvokeMember("GetUpdateSearchResultXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);

                    ExportRecordUrl = ExportRecordUrl + "&SearchResultXmlDocPath=" + opsxmldocpath;
                }
                InBuiltExportPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(ExportRecordUrl);
                InBuiltExportPopupWindow.PopupWidth = 500;
                InBuiltExportPopupWindow.PopupHeight = 150;
                ExportJSUrl = InBuiltExportPopupWindow.ShowPopupWindowJavascript;

                //set a flag in the xml to indicate that export was clicked without selecting any records
                string XMLSource = (string)ViewState["Source"];
                XmlDocument SourceDoc = new XmlDocument();
                if (InputType == SourceType.XMLPath)
                {
                    SourceDoc.Load(XMLSource.Replace("\\$ALTENANTNAME$\\", "\\" + base.TenantName + "\\"));
                }
                else
                {
                    SourceDoc.LoadXml(XMLSource);
                }
                XmlNode ListNode = SourceDoc.SelectSingleNode("List");
                if (!string.IsNullOrEmpty(SelectedRowXML))
                {
                    ((XmlElement)ListNode).SetAttribute("SelectedRowsForExport", SelectedRowXML);
                }
                else
                {
                    ((XmlElement)ListNode).SetAttribute("SelectedRowsForExport", "");
                }
                if (InputType == SourceType.XMLPath)
                {
                    SourceDoc.Save(((string)ViewState["Source"]).Replace("\\$ALTENANTNAME$\\", "\\" + base.TenantName + "\\"));
                }
                else
                {
                    ViewState["Source"] = SourceDoc.InnerXml;
                    ViewState["OldSource"] = SourceDoc.InnerXml;
                }
                ViewState["SourceChange"] = true;

                SelectedRecordIDs = null;
            }
            else if (sender.ToString().Contains("BatchDownloadDigitalAssets"))
            {
                if(string.IsNullOrEmpty(SelectedRecordIDs))
                {
                    SelectedRecordIDs = (string)this.GetType().InvokeMember("GetAllTargetObjectPrimaryKey", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);
                }
                
            }
            else if (sender.ToString().Contains("EditSeriesRecord"))
            {
                string OperationXMLPath = null;
                string TempOperationXMLPath;

                EditRecordsJSUrl = EditRecordUrl + "&SectionIDForAsset=" + SectionIDForAsset;
                if (this.GetType().GetMethod("GetUpdateSearchResultXmlPath") != null) //Raise a custom method to get the updated search result xml
                {
                    opsxmldocpath = (string)this.GetType().InvokeMember("GetUpdateSearchResultXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);

                    ulong TempNum = 0;
                    ALCommon.GenerateUniqueID(ref TempNum);
                    string TempPath = ALSolutionCommon.GetTempPath(SessionID) + TempNum + "_ALCMP_ListInputXML.xml";
                    File.Copy(opsxmldocpath, TempPath, true);
                    EditRecordsJSUrl = EditRecordsJSUrl + "&ComponentXMLPath=" + TempPath;
                }

                if (this.GetType().GetMethod("GetUpdatedOperationXmlPath") != null) //Raise a custom method to get the updated search result xml
                {
                    OperationXMLPath = (string)this.GetType().InvokeMember("GetUpdatedOperationXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);

                    TempOperationXMLPath = TempOperationXMLPath = TempFilesPath + this.ID + "_TempFacetSeriesOperationXML.xml";
                    File.Copy(OperationXMLPath, TempOperationXMLPath, true);
                    EditRecordsJSUrl = EditRecordsJSUrl + "&OperationXMLPath=" + TempOperationXMLPath;
                }
            }
            else if (sender.ToString().Contains("ImportSeriesRecord"))
            {
                if (this.GetType().GetMethod("GetUpdatedOperationXmlPath") != null) //Raise a custom method to get the updated search result xml
                {
                    opsxmldocpath = (string)this.GetType().InvokeMember("GetUpdatedOperationXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);

                    string TempOperationXMLPath =  TempOperationXMLPath = TempFilesPath + this.ID + "_TempFacetSeriesOperationXML.xml";
                    File.Copy(opsxmldocpath, TempOperationXMLPath, true);
                    ImportRecordUrl = ImportRecordUrl + "&OperationXmlDocPath=" + TempOperationXMLPath;
                }
                if (this.GetType().GetMethod("GetUpdateSearchResultXmlPath") != null) //Raise a custom method to get the updated search result xml
                {
                    opsxmldocpath = (string)this.GetType().InvokeMember("GetUpdateSearchResultXmlPath", System.Reflection.BindingFlags.InvokeMethod, null, (Object)this, null);
                }

                InBuiltImportPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(ImportRecordUrl);
                InBuiltImportPopupWindow.PopupWidth = 700;
                InBuiltImportPopupWindow.PopupHeight = 250;
                InBuiltImportPopupWindow.ShowCloseIcon = false;
                ImportJSUrl = InBuiltImportPopupWindow.ShowPopupWindowJavascript;
            }
            EventHandler handler = (EventHandler)Events[EventActionBarClick];
            if (handler != null)  
            {
                handler(sender, e);
            }
        }
	#endregion

        #region Overridden Methods

        /// <summary>
        /// When overridden in a derived class, gets an <see cref="T:System.Web.UI.HtmlTextWriterTag"/> value that represents the outer tag of the control to render on the browser client.
        /// </summary>
        /// <value></value>
        /// <returns>One of the <see cref="T:System.Web.UI.HtmlTextWriterTag"/> enumeration values.</returns>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Adds the styles to the render.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
        {
            if (EnableScrollBar)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "height: 100%; width: " + ScrollWidth + ";");
            }
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "height: 100%; width: " + SectionWidth + ";");
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "Div_" + this.ClientID);
        }

        /// <summary>
        /// Raises the <see cref="E:Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            IsSourceUpdated = false;

            base.OnInit(e);
        }

        /// <summary>
        /// Raises the <see cref="E:Load"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            if (String.IsNullOrEmpty(this.SessionID) || String.IsNullOrEmpty(this.TenantName))
            {
                PopulateSessionVariables();
            }
            if ((this.Page != null) && !(this.Page.ClientScript.IsClientScriptBlockRegistered("AL_CustomControls_Common")) &&
                (!String.IsNullOrEmpty(TenantName)))
            {
                this.Page.ClientScript.RegisterClientScriptInclude("AL_CustomControls_Common", ALSolutionCommon.AppendLastModifiedOn(@"/" + TenantName + @"/Common/JS/CustomControls_Common.js"));
            }
            base.OnLoad(e);

        }

        /// <summary>
        /// Populates the session variables.
        /// </summary>
        private void PopulateSessionVariables()
        {
            ALSolutionCommon ALSolutionCommon1 = null;
            ALParam ALParam1 = null;
            ALSolutionCommon1 = new Welbeza.Solutions.ALSolutionCommon();
            ALParam1 = new ALParam();

            ALSolutionCommon1.httpContext = System.Web.HttpContext.Current;
            ALSolutionCommon1.InitALParam(ref ALParam1);

            this.SessionID = ALParam1.SessionID;
            this.UserID = ALParam1.UserID;
            this.TenantName = ALParam1.TenantName;
            this.Language = ALParam1.Language;
        }
        #endregion

    }


}
