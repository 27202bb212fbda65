using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Welbeza;
using Welbeza.CustomControls;
using Welbeza.Solutions;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /**************************************************************
    * PROGRAM FLOW
    * Left Pane Helper class collects data from URL(s) specified into various sections.
    * While submitting any screen, the sections of the Left Pane needs to be picked up from the XML and functionality of rerendering should be provides to the left panel.
    * ************************************************************/
    /// <summary>
	/// THIS CLASS IS THE HELPER CLASS FOR THE SLUTIONS USED EXCLUSIVELY FOR THE LEFT BAR OF THE SOLUTION
    /// IT PROVIDES FUNCTIONALITY OF BUILDING A TASK PANE XML AND FURTHER GENERATION THE URL TO BE RENDERED IN THE TASK PANE CONTROL
    /// AND FINALLY RERENDERING THE LEFT BAR OF THE SOLUTION WITH THE SPECIFIED SECTION AS IN THE REQUEST PARAMETER
	/// </summary>
	public class LeftPaneFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
	{
        TaskPane TaskPaneObj = null;
        Search SearchObj = null;
        XmlDocument PaneXMLDoc = null;
        XPathDocument xp_TaskPaneDoc = null;
        private StringBuilder Solution_PageAccessXMLPath = new StringBuilder();
        string InstallationDir;

        string ALTempPath;

        private string str_TaskPaneConfigName;
        private List<string> m_HiddenSectionName;

        /// <summary>
        /// constructor for creating whole xml.
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        public LeftPaneFacade(string SessionID, string UserID, string TenantName,string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {

        }

        /// <summary>
        /// constructor for selective xml.
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        /// <param name="SolnName"></param>
        public LeftPaneFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolnName)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            StringBuilder sb_TaskPaneConfigPath = null;

            // Assign the solution name
            base.SolutionName = SolnName;

            // Build the left Bar config path here
            sb_TaskPaneConfigPath = new StringBuilder();
            // With no solution name, the config is looked up at tenant level as
            // "<TenantName>_TaskPane". Otherwise it is looked up as "<SolutionName>_TaskPane". The
            // file is parsed once here and reused by SelectTaskPanesToShow(string).
            if (base.SolutionName == null || base.SolutionName == "")
            {
                this.str_TaskPaneConfigName = TenantName + "_TaskPane";
                sb_TaskPaneConfigPath.Append(ALSolutionCommon.GetConfigurationXMLPath(TenantName, "", "", str_TaskPaneConfigName));
            }
            else
            {
                this.str_TaskPaneConfigName = base.SolutionName + "_TaskPane";
                sb_TaskPaneConfigPath.Append(ALSolutionCommon.GetConfigurationXMLPath(TenantName, base.SolutionName, "", str_TaskPaneConfigName));
            }
            // A missing or malformed config file makes the constructor throw.
            xp_TaskPaneDoc = new XPathDocument(sb_TaskPaneConfigPath.ToString());
            PaneXMLDoc = new XmlDocument();
        }

        /// <summary>
        /// It stores the section to hide
        /// </summary>
        public List<string> HiddenSectionName
        {
            get
            {
                return (List<string>)this.m_HiddenSectionName;
            }
            set
            {
                this.m_HiddenSectionName = value;
            }

        }
       
        /// <summary>
        /// This method generates the XML ( the left bar to be displayed) from the passed parameters. It also specifies which section is selected
        /// </summary>
        /// <param name="TaskPane_Sec_HT">Input Hashtable having the Key as TaskPane Name while the Value as a semi colon separated list of Sections</param>
        /// <param name="URLParams"> URL Params Should contain a list of key value pairs which are the parameters to be passed to the URL implicitly</param>
        /// <returns>The Result as a XML should be returned as a string</returns>
        public string GenerateLeftbarXML (Hashtable TaskPane_Sec_HT, Hashtable URLParams)
        {
            string TaskPaneXML = null;

            // The order of these steps matters. Visibility is decided on the chosen panes, and
            // URLs are built last so that they cover every section, hidden ones included.
            TaskPaneXML = SelectTaskPanesToShow(TaskPane_Sec_HT);
            TaskPaneXML = SelectSectionsToDisplay(TaskPaneXML, TaskPane_Sec_HT); 
            TaskPaneXML = GenerateURLForSection(TaskPaneXML, URLParams);
            return TaskPaneXML;

        }

        /// <summary>
        /// Selects all the the Task panes as according to whichever available in the Hashtable
        /// </summary>
        /// <param name="TaskPane_Sec_HT">Hash Table as a input having taskpane nmes as keys and section names (comma or semi colon separated) as associated values</param>
        /// <returns> The generated XML as a output</returns>
        private string SelectTaskPanesToShow(Hashtable TaskPane_Sec_HT)
        {
            string PaneXMLPath = null;
            string key = null;
            string innerXML = null;
            XPathDocument xd = null;
            XPathNavigator xn = null;
            XPathNavigator xn_selected = null;
            XmlDocument xDoc = null;
            XmlNodeList nodeList = null;

            PaneXMLPath = this.GetPaneXMLPath();

            innerXML = "<TaskPanes PaneWidth=\"100%\">";
            xd = new XPathDocument(PaneXMLPath);
            xn = xd.CreateNavigator();
           
            if (TaskPane_Sec_HT.Count > 0)
            {
                IDictionaryEnumerator ienum = TaskPane_Sec_HT.GetEnumerator();
                while (ienum.MoveNext())
                {
                    key = ienum.Key.ToString();
                    // One TaskPane element is copied from the config for each key in the
                    // hashtable. A key that is not in the config makes xn_selected null, and the
                    // next line throws. The order of panes follows the hashtable's enumeration
                    // order.
                    xn_selected = xn.SelectSingleNode("TaskPanes/TaskPane[@TaskPaneName='" + key + "']");
                    innerXML += xn_selected.OuterXml;
                }
            }
            innerXML += "</TaskPanes>";
            xDoc = new XmlDocument();
            xDoc.LoadXml(innerXML);
            // Set the Visible attribute as True
            nodeList = xDoc.SelectNodes("TaskPanes/TaskPane");
            if (nodeList.Count > 0)
            {
                foreach (XmlElement xe in nodeList)
                {
                    // Every chosen pane is forced visible here, whatever its value in the config.
                    // Hiding is then left to the section checks that follow.
                    xe.SetAttribute("Visible", "True");
                }
            }
            return xDoc.OuterXml;

        }

        /// <summary>
        /// This methods deals with the checking of the access on the page as given.
        /// </summary>
        /// <param name="TaskPaneXML">Input XML containing the taskpanes to be display</param>
        /// <param name="TaskPane_HT"> Hashtable containing the name of the task pane as the key and the value is a CSV for the section to actually show as a value</param>
        /// <returns><TaskPanesToShow> The output XML to be displayed after checking for the Page access</returns>
        private string SelectSectionsToDisplay(string TaskPaneXML, Hashtable TaskPane_HT)
        {
            XmlDocument doc = null;
            XmlNode node = null;
            string str_SectionName = null;
            XmlNodeList sectionNodes = null;
            bool ShowSection = true;
            string VisibleFor = null;
            string str_LicenseType = null;

            LicenseInformation MOMFDNObj = (LicenseInformation)CacheManager.GetCacheItem("MOMFDN");
            LicenseInformation MOMSDMObj = (LicenseInformation)CacheManager.GetCacheItem("MOMSDM");

            ALCommon objALCommon = new ALCommon();

            doc = new XmlDocument();
            // Load the XML
            doc.LoadXml(TaskPaneXML);
            // If the licence cache item "MOMFDN" is absent, this line throws. "MOM_STD" takes
            // priority when both licences report "true".
            if (MOMFDNObj.IsLicensed == "true")
            {
                str_LicenseType = "MOM_STD";
            }
            else if (MOMSDMObj.IsLicensed == "true")
            {
                str_LicenseType = "MOM_SDM";
            }

            if (TaskPane_HT.Count > 0)
            {
                IDictionaryEnumerator ienum = TaskPane_HT.GetEnumerator();
                
                while (ienum.MoveNext())
                {
                    // Select those sections which have the CheckForPageAccess attribute set to true
                    sectionNodes = doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section [(translate(@CheckForPageAccess,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE')]");

                    foreach (XmlNode secNode in sectionNodes)
                    {

                        // Visible For is mandatory for those TaskPanes which have the page access checking
                        if (!String.IsNullOrEmpty(((XmlElement)secNode).GetAttribute("VisibleFor")))
                        {
                            VisibleFor = ((XmlElement)secNode).GetAttribute("VisibleFor");
                            if (VisibleFor.Contains("$" + str_LicenseType + "$"))
                            {
                                ShowSection = true;
                            }
                            else
                            {
                                ShowSection = false;
                            }
                        }
                        else
                        {
                            ShowSection = true;
                        }
                        if (ShowSection)
                        {                           
                            if ((((XmlElement)secNode).GetAttribute("Visible") == "True" || string.IsNullOrEmpty(((XmlElement)secNode).GetAttribute("Visible"))) && !String.IsNullOrEmpty(((XmlElement)secNode).GetAttribute("PageID")))
                            {
                                if (CheckForPageAccess(((XmlElement)secNode).GetAttribute("PageID")))
                                {
                                    ((XmlElement)secNode).SetAttribute("Visible", "True");
                                }
                                else
                                {
                                    ((XmlElement)secNode).SetAttribute("Visible", "False");
                                }
                            }
                        }
                        else
                        {
                            ((XmlElement)secNode).SetAttribute("Visible", "False");
                        }
                    }

                    // Set the section to be shown as selected to true
                    str_SectionName = ienum.Value.ToString();
                    // Each value in the hashtable names a single section to mark as selected. Only
                    // the first section with that name anywhere in the document is marked.
                    node = doc.SelectSingleNode("TaskPanes/TaskPane/TaskPaneDetails/Section[@SectionName='" + str_SectionName + "']");
                    if (node != null)
                    {
                        ((XmlElement)node).SetAttribute("Selected", "True");
                    }
                }
               
            }

            return doc.OuterXml;
        }

        /// <summary>
        /// This method generates the URL by substituing all the URL Parameter values in the input XML
        /// </summary>
        /// <param name="TaskPaneXML">Input XML containing the taskpanes </param>
        /// <param name="URLParams">Hashtable containing the key value pair mapping each key corresponds to the parameter name whereas the value is the parameter value</param>
        /// <returns>Returns the XML after generating the URL string</returns>
        private string GenerateURLForSection(string TaskPaneXML, Hashtable URLParams)
        {
            string ApplicationType = null;
            string ParamAutoFill = null;
            string PName = null;
            string PValue = null;
            string PageURL = null;
            string AppendStdParameters = null;
            StringBuilder newPath = null;
            string str_Key = null;
            string str_Value = null;
            string str_SolutionName = null;
            XmlNodeList sectionNodes = null;
            XmlNodeList paramNodes = null;
            XmlDocument doc = null;
            ALSolutionCommon solCommon = null;

            solCommon = new ALSolutionCommon();
            doc = new XmlDocument();
            // Load the XML
            doc.LoadXml(TaskPaneXML);

            // Get the XML where missing values to be substituted
            sectionNodes = doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section");
            if (sectionNodes.Count > 0)
            {

                foreach (XmlElement xe in sectionNodes)
                {
                    newPath = new StringBuilder();

                    AppendStdParameters = xe.GetAttribute("AppendStdParameters");
                    PageURL = xe.GetAttribute("URL");
                    // Default should be yes
                    if (AppendStdParameters == null || AppendStdParameters == "")
                    {
                        AppendStdParameters = "YES";
                    }

                    if (AppendStdParameters.ToUpper() == "YES")
                    {
                        // With the standard parameters, the URL begins with the SessionID query
                        // string. The other parameters after it start with "&".
                        newPath.AppendFormat("{0}?SessionID={1}", PageURL, this.SessionID.ToString());

                        if (String.IsNullOrEmpty(this.SolutionName))
                        {
                            newPath.AppendFormat("&TenantName={0}&UserID={1}&Language={2}", this.TenantName, this.UserID.ToString(), this.CurrentLanguage);
                        }
                        else
                        {
                            XmlElement xeSolName = null;

                            // If the section itself supplies a SolutionName param with a value,
                            // the current solution name is not appended. This keeps the URL from
                            // carrying SolutionName twice.
                            xeSolName = (XmlElement)xe.SelectSingleNode("URLParamList/Param[@Name='SolutionName']");
                            if (xeSolName != null)
                            {
                                str_SolutionName = xeSolName.GetAttribute("Value");
                                if (str_SolutionName == "" || str_SolutionName == null)
                                {
                                    newPath.AppendFormat("&TenantName={0}&UserID={1}&Language={2}&SolutionName={3}", this.TenantName, this.UserID.ToString(), this.CurrentLanguage, this.SolutionName);
                                }
                                else
                                {
                                    newPath.AppendFormat("&TenantName={0}&UserID={1}&Language={2}", this.TenantName, this.UserID.ToString(), this.CurrentLanguage);
                                }
                            }
                            else
                            {
                                newPath.AppendFormat("&TenantName={0}&UserID={1}&Language={2}&SolutionName={3}", this.TenantName, this.UserID.ToString(), this.CurrentLanguage, this.SolutionName);
                            }
                        }
                    }
                    else
                    {
                        newPath.AppendFormat("{0}", PageURL);
                    }

                    paramNodes = xe.SelectNodes("URLParamList/Param");
                    if (paramNodes.Count > 0)
                    {
                        foreach (XmlElement eleParam in paramNodes)
                        {
                            ParamAutoFill = null;
                            PName = null;
                            ParamAutoFill = eleParam.GetAttribute("AutoFill");
                            PName = eleParam.GetAttribute("Name");
                            PValue = eleParam.GetAttribute("Value");

                            // Autofill is NO means the parameter value needs to be used while generating the URL from the config xml
                            if (ParamAutoFill != null && ParamAutoFill.ToUpper() == "NO")
                            {
                                newPath.AppendFormat("&{0}={1}", PName, PValue);
                            }
                            // A missing AutoFill attribute gives an empty string, so neither
                            // branch runs and the param is skipped.
                            if (ParamAutoFill.ToUpper() == "YES" && URLParams.Count > 0)
                            {
                                IDictionaryEnumerator ienum = URLParams.GetEnumerator();
                                while (ienum.MoveNext())
                                {
                                    str_Key = ienum.Key.ToString();
                                    str_Value = ienum.Value.ToString();
                                    if (PName == str_Key)
                                    {
                                        if (AppendStdParameters.ToUpper() == "YES")
                                        {
                                            // When the standard parameters are already appended, a
                                            // caller-supplied session, user or tenant value is
                                            // dropped so that it cannot repeat or override them.
                                            if (
                                                str_Key.CompareTo("SessionID") != 0
                                                    &&
                                                str_Key.CompareTo("UserID") != 0
                                                    &&
                                                str_Key.CompareTo("TenantID") != 0
                                                    &&
                                                str_Key.CompareTo("TenantName") != 0
                                                )
                                            {
                                                newPath.AppendFormat("&{0}={1}", str_Key, str_Value);
                                            }
                                        }
                                        else
                                        {
                                            newPath.AppendFormat("&{0}={1}", str_Key, str_Value);
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Encoding reads the current HTTP request, so this must run inside a web
                    // request.
                    solCommon.httpContext = System.Web.HttpContext.Current;
                    ApplicationType = xe.GetAttribute("ApplicationType");
                    // External application URLs are left unencoded. All other URLs go through
                    // EncodeURLForResponseRedirects.
                    if (ApplicationType != null && ApplicationType.ToUpper() == "EXTERNALAPPLICATION"
                    )
                    {
                        PageURL = newPath.ToString();

                    }
                    else
                    {
                        // Encode the URL path so as to prevent the URL from be detected as malicious
                        PageURL = solCommon.EncodeURLForResponseRedirects(newPath.ToString());
                    }

                    // Set the Navigate URL attribute of the TaskPane Node
                    xe.SetAttribute("URL", PageURL);
                }
            }
            return doc.OuterXml;
        }


        /// <summary>
        /// Method to get the file path of the configured TaskPane XML file
        /// </summary>
        /// <returns>File Path of the TaskPane XML configured</returns>
        private string GetPaneXMLPath()
        {
            string PaneConfigName = null;

            // As in the constructor, with no solution name the tenant's "<TenantName>_TaskPane" is used.
            PaneConfigName = (String.IsNullOrEmpty(this.SolutionName) ? this.TenantName : this.SolutionName) + "_TaskPane";
            return ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", PaneConfigName);
        }

        /// <summary>
        /// This method adds(if not present) and retrieves the taskpane and search control from the page.
        /// </summary>
        /// <param name="PageObj">Page Object</param>
        /// <param name="URLParams">URLParams Hash table</param>
        public void GetTaskPaneNode(Page PageObj, Hashtable URLParams)
        {
            int ctlCount = 0;
            string ctlTypeName;
            String TaskPaneName = null;
            String SearchPaneName = null;
            string SelectedSection = null;
            string taskPaneXML = null;
            bool ShowTaskPane=true;
            // Get the reference of the left bar content place holder on the page
            ContentPlaceHolder ct_ContentPlaceHolder_Left = null;

            // The master page must contain this placeholder, or the next line throws.
            ct_ContentPlaceHolder_Left = (ContentPlaceHolder)PageObj.Master.FindControl 
                                            ("Welbeza_LeftBarContentPlaceHolder");

            // Check which one is the alstaskpane object
            ctlCount = ct_ContentPlaceHolder_Left.Controls.Count;
            for (int i = 0; i < ctlCount; i++)
            {
                ctlTypeName = ct_ContentPlaceHolder_Left.Controls[i].GetType().ToString();
                // Types are compared by their full name string, so a derived control type will not
                // match.
                if (ctlTypeName == "Welbeza.CustomControls.TaskPane")
                {
                    this.TaskPaneObj = (TaskPane)ct_ContentPlaceHolder_Left.Controls[i];

                    // Get the TaskPane XML that needs to be shown
                    TaskPaneName = this.TaskPaneObj.TaskPaneName;
                    SelectedSection = this.TaskPaneObj.SelectedSectionName;
                    taskPaneXML = SelectTaskPanesToShow(TaskPaneName);
                    taskPaneXML = SelectSectionsToDisplay(taskPaneXML, SelectedSection,out ShowTaskPane);
                    taskPaneXML = GenerateURLForSection(taskPaneXML, URLParams);

                    // Call the Ajax control to set the input xml to be shown
                    this.TaskPaneObj.TenantName = this.TenantName;
                    this.TaskPaneObj.InputXMLType = "InnerXML";
                    this.TaskPaneObj.InputXML = taskPaneXML;
                    // The pane is only ever hidden here, never made visible again. Its existing
                    // Visible state stands when sections remain.
                    if (!ShowTaskPane)
                    {
                        this.TaskPaneObj.Visible = false;
                    }

                }
                if (ctlTypeName == "Welbeza.CustomControls.Search")
                {
                    this.SearchObj = (Search)ct_ContentPlaceHolder_Left.Controls[i];

                    // Get the TaskPane XML that needs to be shown
                    SearchPaneName = this.SearchObj.SearchPaneName;
                    SelectedSection = this.SearchObj.SelectedSectionName;
                    taskPaneXML = SelectTaskPanesToShow(SearchPaneName);
                    // For the Search control, ShowTaskPane is computed but not applied.
                    taskPaneXML = SelectSectionsToDisplay(taskPaneXML,SelectedSection,out ShowTaskPane);
                    taskPaneXML = GenerateURLForSection(taskPaneXML, URLParams);

                    // Call the Ajax control to set the input xml to be shown
                    this.SearchObj.TenantName = this.TenantName;
                    this.SearchObj.InputXMLType = "InnerXML";
                    this.SearchObj.InputXML = taskPaneXML;
                }
            }
        }

        /// <summary>
        /// Selects all the the Task panes as according to the TaskPane Name
        /// </summary>
        /// <param name="TaskPaneName"></param>
        /// <returns></returns>
        private string SelectTaskPanesToShow(string TaskPaneName)
        {
            string innerXML = null;
            XPathNavigator xn = null;
            XPathNavigator xn_selected = null;
            XmlNodeList nodeList = null;

            innerXML = "<TaskPanes PaneWidth=\"100%\">";
            
            xn = this.xp_TaskPaneDoc.CreateNavigator();
            // Only one named pane is shown. If the name is not in the config, xn_selected is null
            // and the next line throws.
            xn_selected = xn.SelectSingleNode("TaskPanes/TaskPane[@TaskPaneName='" + TaskPaneName + "']");
            innerXML += xn_selected.OuterXml;
            innerXML += "</TaskPanes>";
            // PaneXMLDoc is reused across calls, so each load replaces the previous pane.
            this.PaneXMLDoc.LoadXml(innerXML);

            nodeList = this.PaneXMLDoc.SelectNodes("TaskPanes/TaskPane");
            if (nodeList.Count > 0)
            {
                foreach (XmlElement xe in nodeList)
                {
                    xe.SetAttribute("Visible", "True");
                }
            }
            return this.PaneXMLDoc.OuterXml;
        }

        /// <summary>
        /// This methods deals with the checking of the access on the page as given.
        /// </summary>
        /// <param name="TaskPaneXML">Input XML containing the taskpanes to be display</param>
        /// <param name="SectionName">name of the section to shown as the selected section(string value)</param>
        /// <returns><TaskPanesToShow> The output XML to be displayed after checking for the Page access</returns>
        /// 
        private string SelectSectionsToDisplay(string TaskPaneXML, string SectionName, out bool ShowTaskPane)
        {
            XmlDocument doc = null;
            XmlNode node = null;
            XmlNode node_Hidden = null;
            XmlNodeList sectionNodes = null;
            XmlNodeList sectionNodes_Hidden = null;
            StringBuilder sb = null;
            bool ShowSection = true;
            string VisibleFor = null;
            string str_LicenseType = null;
            string str_PaneName = null;

            ALCommon objALCommon = new ALCommon();

            LicenseInformation MOMFDNObj = (LicenseInformation)CacheManager.GetCacheItem("MOMFDN");
            LicenseInformation MOMSDMObj = (LicenseInformation)CacheManager.GetCacheItem("MOMSDM");

            ShowTaskPane = true;

            doc = new XmlDocument();
            // Load the XML
            doc.LoadXml(TaskPaneXML);
            InstallationDir = ALCommon.GetInstallationDir();

            // ALTempPath must be set before the cache paths are built below and in
            // CheckForPageAccess.
            this.ALTempPath = ALSolutionCommon.GetTempPath(this.SessionID);

            if (MOMFDNObj.IsLicensed == "true")
            {
                str_LicenseType = "MOM_STD";
            }
            else if (MOMSDMObj.IsLicensed == "true")
            {
                str_LicenseType = "MOM_SDM";
            }

            // Select those sections which have the CheckForPageAccess attribute set to true
            sectionNodes = doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section [(translate(@CheckForPageAccess,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE')]");
            //Check if Solution Name is not specified
            if (String.IsNullOrEmpty(this.SolutionName))
            {
                sb = new StringBuilder();
                XPathDocument xd_SolnXML = null;
                XPathNavigator xn_SolnXML;
                XPathNavigator xn_PageNode;
                //Remove the Solution_PageAccessXMLPath and then again append it .
                Solution_PageAccessXMLPath.Remove(0, Solution_PageAccessXMLPath.Length);
                // The cache file is keyed by tenant and the name of the pane in TaskPaneXML (the
                // TaskPane or the Search control's), so each pane gets its own list of pages the
                // user may open. It is used only when no solution name is set.
                str_PaneName = ((XmlElement)doc.SelectSingleNode("TaskPanes/TaskPane")).GetAttribute("TaskPaneName");
                Solution_PageAccessXMLPath.AppendFormat("{0}\\{1}_{2}_PageAccess.xml", this.ALTempPath, this.TenantName,
                                                   str_PaneName);
                bool blnFileExists = File.Exists(Solution_PageAccessXMLPath.ToString());

                // If the cache file exists, it is used in place of a fresh query. Its contents
                // stay the same for as long as the session's temp folder keeps it.
                if (blnFileExists)
                {
                    //To provide per user access on pages we have generated xml which will 
                    //contain the pages user has access 
                    xd_SolnXML = new XPathDocument(Solution_PageAccessXMLPath.ToString());
                    xn_SolnXML = xd_SolnXML.CreateNavigator();
                    foreach (XmlNode secNode in sectionNodes)
                    {
                        // Visible For is mandatory for those TaskPanes which have the page access checking
                        if (!String.IsNullOrEmpty(((XmlElement) secNode).GetAttribute("VisibleFor")))
                        {
                            VisibleFor = ((XmlElement) secNode).GetAttribute("VisibleFor");
                            if (VisibleFor.Contains("$" + str_LicenseType + "$"))
                            {
                                ShowSection = true;
                            }
                            else
                            {
                                ShowSection = false;
                            }
                        }
                        else
                        {
                            ShowSection = true;
                        }
                        if (ShowSection)
                        {
                            // A section is checked against page access only if its Visible value
                            // is "True" or empty and it has a PageID. A section set to another
                            // Visible value in the config keeps that value.
                            if ((((XmlElement) secNode).GetAttribute("Visible") == "True" ||
                                 string.IsNullOrEmpty(((XmlElement) secNode).GetAttribute("Visible"))) &&
                                !String.IsNullOrEmpty(((XmlElement) secNode).GetAttribute("PageID")))
                            {
                                //Check for the page is present in the list of user access
                                xn_PageNode =
                                    xn_SolnXML.SelectSingleNode("/SOLUTION/PAGE[@PAGEID='" +
                                                                ((XmlElement) secNode).GetAttribute("PageID") + "']");
                                if (xn_PageNode == null)
                                {
                                    ((XmlElement) secNode).SetAttribute("Visible", "False");
                                }
                                else
                                {
                                    ((XmlElement) secNode).SetAttribute("Visible", "True");
                                }
                            }
                        }
                        else
                        {
                            ((XmlElement) secNode).SetAttribute("Visible", "False");
                        }
                    }
                }
                else
                {
                    //get the Page IDs from the xml for application level check as a CSV
                    foreach (XmlNode secNode in sectionNodes)
                    {
                        if (!String.IsNullOrEmpty(((XmlElement) secNode).GetAttribute("PageID")))
                        {
                            sb.AppendFormat("{0},", ((XmlElement) secNode).GetAttribute("PageID"));
                        }
                    }

                    // If no section has a PageID, no query is made and no cache file is written.
                    // The sections with CheckForPageAccess then keep their Visible value from the
                    // config.
                    if (sb.Length > 0)
                    {
                        //generate xml for application level check performed from server
                        sb.Remove(sb.Length - 1, 1);
                        CheckForDefaultPageAccess(sb.ToString(), str_PaneName);
                        // Load the XML
                        xd_SolnXML = new XPathDocument(Solution_PageAccessXMLPath.ToString());
                        xn_SolnXML = xd_SolnXML.CreateNavigator();

                        //get the page from application xml and apply mask check for each page
                        foreach (XmlNode secNode in sectionNodes)
                        {
                            // Visible For is mandatory for those TaskPanes which have the page access checking
                            if (!String.IsNullOrEmpty(((XmlElement) secNode).GetAttribute("VisibleFor")))
                            {
                                VisibleFor = ((XmlElement) secNode).GetAttribute("VisibleFor");
                                if (VisibleFor.Contains("$" + str_LicenseType + "$"))
                                {
                                    ShowSection = true;
                                }
                                else
                                {
                                    ShowSection = false;
                                }
                            }
                            else
                            {
                                ShowSection = true;
                            }
                            if (ShowSection)
                            {
                                if (!String.IsNullOrEmpty(((XmlElement) secNode).GetAttribute("PageID")) &&
                                    (((XmlElement) secNode).GetAttribute("Visible") == "True" ||
                                     string.IsNullOrEmpty(((XmlElement) secNode).GetAttribute("Visible"))))
                                {
                                    //Check for the page is present in the list of user access
                                    xn_PageNode =
                                        xn_SolnXML.SelectSingleNode("/SOLUTION/PAGE[@PAGEID='" +
                                                                    ((XmlElement) secNode).GetAttribute("PageID") +
                                                                    "']");
                                    if (xn_PageNode == null)
                                    {
                                        ((XmlElement) secNode).SetAttribute("Visible", "False");
                                    }
                                    else
                                    {
                                        ((XmlElement) secNode).SetAttribute("Visible", "True");
                                    }
                                }
                            }
                            else
                            {
                                ((XmlElement) secNode).SetAttribute("Visible", "False");
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (XmlNode secNode in sectionNodes)
                {

                    // Visible For is mandatory for those TaskPanes which have the page access checking
                    if (!String.IsNullOrEmpty(((XmlElement)secNode).GetAttribute("VisibleFor")))
                    {
                        VisibleFor = ((XmlElement)secNode).GetAttribute("VisibleFor");
                        if (VisibleFor.Contains("$" + str_LicenseType + "$"))
                        {
                            ShowSection = true;
                        }
                        else
                        {
                            ShowSection = false;
                        }
                    }
                    else
                    {
                        ShowSection = true;
                    }
                    if (ShowSection)
                    {
                        if (!String.IsNullOrEmpty(((XmlElement)secNode).GetAttribute("PageID")) &&
                            (((XmlElement)secNode).GetAttribute("Visible") == "True" || string.IsNullOrEmpty(((XmlElement)secNode).GetAttribute("Visible"))))
                        {
                            if (CheckForPageAccess(((XmlElement)secNode).GetAttribute("PageID")))
                            {
                                ((XmlElement)secNode).SetAttribute("Visible", "True");
                            }
                            else
                            {
                                ((XmlElement)secNode).SetAttribute("Visible", "False");
                            }
                        }
                    }
                    else
                    {
                        ((XmlElement)secNode).SetAttribute("Visible", "False");
                    }
                }
            }

            // This second pass covers every section, not only the ones that check page access. Any
            // section whose VisibleFor does not list the current licence is hidden.
            sectionNodes = doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section");

            foreach (XmlNode secNode in sectionNodes)
            {

                // Visible For is mandatory for those TaskPanes which have the page access checking
                if (!String.IsNullOrEmpty(((XmlElement)secNode).GetAttribute("VisibleFor")))
                {
                    VisibleFor = ((XmlElement)secNode).GetAttribute("VisibleFor");
                    // When neither licence object reports "true", str_LicenseType stays null. The
                    // search string then becomes "$$", so only a VisibleFor value containing "$$"
                    // still shows.
                    if (VisibleFor.Contains("$" + str_LicenseType + "$"))
                    {
                        ShowSection = true;
                    }
                    else
                    {
                        ShowSection = false;
                    }
                }
                else
                {
                    ShowSection = true;
                }
                if (!ShowSection)
                {
                    ((XmlElement)secNode).SetAttribute("Visible", "False");
                }
            }

            // Check if all the taskpanes are hidden then task pane should not show
            sectionNodes_Hidden = doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section[@Visible ='False']");
            if (sectionNodes_Hidden.Count >0)
            {
                sectionNodes = doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section");
                if (sectionNodes.Count == sectionNodes_Hidden.Count)
                {
                    ShowTaskPane = false;
                }

            }


                // Set the section to be shown as selected to true
                node = doc.SelectSingleNode("TaskPanes/TaskPane/TaskPaneDetails/Section[@SectionName='" + SectionName + "']");
                if (node != null)
                {
                    ((XmlElement)node).SetAttribute("Selected", "True");

                }
                // Set the section which needs to be hidden to false
                if (m_HiddenSectionName != null)
                {
                    for (int i = 0; i < (m_HiddenSectionName.Count); i++)
                    {
                        node_Hidden = doc.SelectSingleNode("TaskPanes/TaskPane/TaskPaneDetails/Section[@SectionName='" + m_HiddenSectionName[i] + "']");
                        if (node_Hidden != null)
                        {
                            // Only sections whose Visible value is "True" or empty are hidden
                            // here. Any other explicit Visible value is left as it is.
                            if (((XmlElement)node_Hidden).GetAttribute("Visible") == "True" || string.IsNullOrEmpty(((XmlElement)node_Hidden).GetAttribute("Visible")))
                            {
                                ((XmlElement)node_Hidden).SetAttribute("Visible", "False");
                            }
                        }

                    }
                }
            return doc.OuterXml;
        }
        /// <summary>
        /// This method check for page access
        /// </summary>
        /// <param name="PageID">PageID</param>
        /// <returns></returns>
        /// 

        public bool CheckForPageAccess(string PageID)
        {
            try
            {
                if (String.IsNullOrEmpty(this.ALTempPath))
                {
                    this.ALTempPath = ALSolutionCommon.GetTempPath(this.SessionID);
                }
                Solution_PageAccessXMLPath.Remove(0, Solution_PageAccessXMLPath.Length);

                // When a solution is set, the cache file is keyed by solution name alone, one file
                // per solution in the session's temp folder. Example: a temp path of T and
                // solution S give "T\S_PageAccess.xml". Every later call for the same solution
                // reads this file instead of querying again.
                Solution_PageAccessXMLPath.AppendFormat("{0}\\{1}_PageAccess.xml", this.ALTempPath, this.SolutionName);

                bool blnFileExists;
                blnFileExists = File.Exists(Solution_PageAccessXMLPath.ToString());
                if (blnFileExists)
                {

                    #region Solution XML is present

                    //To provide per user access on pages we have generated xml which will 
                    //contain the pages user has access 
                    XPathDocument xd_SolnXML = null;
                    XPathNavigator xn_SolnXML;
                    XPathNavigator xn_PageNode;
                    xd_SolnXML = new XPathDocument(Solution_PageAccessXMLPath.ToString());


                    xn_SolnXML = xd_SolnXML.CreateNavigator();
                    xn_PageNode = xn_SolnXML.SelectSingleNode("/SOLUTION/PAGE[@PAGEID='" + PageID + "']");
                    if (xn_PageNode == null)
                        return false;
                    else
                        return true;

                    #endregion
                }
                else
                {
                    //if Solution Name is specified but in application.xml page has range than its page validation is done in application.xml
                    StringBuilder sb_SolutionRange = null;

                    string str_SolutionStartPage = null;
                    string str_SolnEndPage = null;


                    #region Check if Solution Name is specified but in application.xml page has range than its page validation is done in application.xml

                    sb_SolutionRange = new StringBuilder();
                    sb_SolutionRange.Remove(0, sb_SolutionRange.Length);
                    sb_SolutionRange.Append(ALSolutionCommon.GetConfigurationXMLPath(TenantName, "", "",
                                                                                  "PageRange"));
                    bool blnxmlExists = false;
                    blnxmlExists = File.Exists(sb_SolutionRange.ToString());

                    #region When SolutionName is specified and PageRange.xml is present

                    if (blnxmlExists)
                    {
                        XPathDocument xPathDoc_Ranges = null;
                        XPathNavigator xPathNav_Ranges;
                        XPathNavigator xPathNav_Range;
                        //Load the Page Ranges.xml
                        xPathDoc_Ranges = new XPathDocument(sb_SolutionRange.ToString());
                        xPathNav_Ranges = xPathDoc_Ranges.CreateNavigator();

                        xPathNav_Range = xPathNav_Ranges.SelectSingleNode
                            (
                                "/ROOT/SOLUTION[(translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" +
                                SolutionName.ToUpper() + "')]");

                        if (xPathNav_Range != null)
                        {
                            str_SolutionStartPage = xPathNav_Range.GetAttribute("STARTPAGE", "");
                            str_SolnEndPage = xPathNav_Range.GetAttribute("ENDPAGE", "");

                            // GetAttribute returns an empty string, not null, when an attribute is
                            // missing, so this test is always true whenever the SOLUTION node is
                            // found. Empty bounds are then passed on to the range search as they
                            // are.
                            if (str_SolutionStartPage != null && str_SolnEndPage != null)
                            {
                                return GetPageAccessForRange(PageID, str_SolutionStartPage, str_SolnEndPage);
                            }
                            else // No start page and end page mentioned, simple query goes to table
                            {
                                return CheckForPageAccessEx(PageID);
                            }
                        }
                        else // Solution is not listed in the page range XML
                        {

                            return CheckForPageAccessEx(PageID);
                        }
                    }

                    #endregion

                    #endregion

                    //When SolutionName is specified and PageRange.xml is not present
                    return CheckForPageAccessEx(PageID);
                }
            }
            catch (Exception)
            {
                // Any exception while reading files or searching is treated as no access, so the
                // section is hidden rather than left open to the user.
                return false;
            }
        }
        #region Helper Functions

        /// <summary>
        /// This function checks the page access as with page range
        /// </summary>
        /// <param name="PageID">Page ID to be checked</param>
        /// <param name="StartPage">Range Start</param> 
        /// <param name="EndPage">Range End</param>
        /// <returns></returns>
        private bool GetPageAccessForRange(string PageID, string StartPage, string EndPage)
        {

            string strInputXML = null;
            string strOutputXML = null;
            StringBuilder sbSearch = new StringBuilder();
            StringBuilder sb_SolutionXML = new StringBuilder();
            XPathDocument xpOutPut = null;
            XPathNavigator xpNav = null;
            XPathNodeIterator nodeIter = null;
            bool blnPageIDpresent = false;

            sbSearch.Remove(0, sbSearch.Length);
            sbSearch.Append("<SEARCH><TARGETOBJECT>PAGE</TARGETOBJECT>");
            sbSearch.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            sbSearch.Append("<AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>");
            sbSearch.Append("<TARGETENTITY><PRIVILEGENAME>READ</PRIVILEGENAME><SELECTLIST><EXPRESSION><FIELDNAME>PAGEID</FIELDNAME><ALIAS>PAGEID</ALIAS></EXPRESSION></SELECTLIST>");
            sbSearch.Append("<FILTERLIST>");
            sbSearch.Append("<FILTERCOMBINATION>((1) AND (2))</FILTERCOMBINATION>");

            sbSearch.Append("<FILTER>");
            sbSearch.Append("<EXPRESSION>PAGEID</EXPRESSION>");
            sbSearch.Append("<OPERATOR>GREATERTHANEQUALTO</OPERATOR>");
            sbSearch.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", StartPage);
            sbSearch.Append("<FILTERID>1</FILTERID>");
            sbSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearch.Append("</FILTER>");
            sbSearch.Append("<FILTER>");
            sbSearch.Append("<EXPRESSION>PAGEID</EXPRESSION>");
            sbSearch.Append("<OPERATOR>LESSTHANEQUALTO</OPERATOR>");
            sbSearch.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", EndPage);
            sbSearch.Append("<FILTERID>2</FILTERID>");
            sbSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearch.Append("</FILTER>");

            sbSearch.Append("</FILTERLIST>");
            sbSearch.Append("</TARGETENTITY>");
            sbSearch.AppendFormat("<SESSIONINFO SessionID=\"{0}\" UserID=\"{1}\" TenantName=\"{2}\" Language=\"{3}\" />",
                                     base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
            sbSearch.Append("</SEARCH>");

            strInputXML = sbSearch.ToString();

            SearchConfiguration objSearchConfig = new SearchConfiguration(base.SessionID, base.UserID,
                                                            base.TenantName, base.CurrentLanguage);

            string strReturn = objSearchConfig.GetHierarchialData(strInputXML, ref strOutputXML);
            // A non-null return string means the search failed, so access is denied. The method
            // then returns before the cache file is written, and the next call runs the search
            // again.
            if (strReturn != null || strOutputXML == null)
            {
                return false;
            }

            //Load the values in the XPATH Doc
            xpOutPut = new XPathDocument(new StringReader(strOutputXML));
            xpNav = xpOutPut.CreateNavigator();

            nodeIter = xpNav.Select("/PAGECOLLECTION/PAGE");
            sb_SolutionXML.Append("<SOLUTION>");

            while (nodeIter.MoveNext())
            {
                // Each returned PAGE row needs a PAGEID child, or reading .Value throws.
                string str_PageID = nodeIter.Current.SelectSingleNode("PAGEID").Value;
                sb_SolutionXML.AppendFormat("<PAGE PAGEID='{0}'/>", str_PageID);


                // Check whether the page id is present
                if (PageID == str_PageID)
                {
                    blnPageIDpresent = true;
                }
            }
            sb_SolutionXML.AppendFormat("</SOLUTION>");
            // Create the Solution_PageAccess.XML under temp directory
            File.WriteAllText(Solution_PageAccessXMLPath.ToString(), sb_SolutionXML.ToString());

            if (blnPageIDpresent)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// It hits the database to search if the page is present for the given user
        /// </summary>
        /// <param name="PageID"></param>
        /// <returns></returns>
        private bool CheckForPageAccessEx(string PageID)
        {
            StringBuilder sbInputXML = new StringBuilder();
            string strInputXML = null;
            string strOutputXML = null;
            SearchConfiguration objSearchConfig = new SearchConfiguration(base.SessionID, base.UserID,
                                                            base.TenantName, base.CurrentLanguage);
            sbInputXML.Remove(0, sbInputXML.Length);
            sbInputXML.Append("<INPUTXML>");
            sbInputXML.AppendFormat("<SESSIONINFO SessionID=\"{0}\" UserID=\"{1}\" TenantName=\"{2}\" Language=\"{3}\" />",
                              base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
            sbInputXML.Append("<SEARCHCOLLECTION>");
            sbInputXML.Append("<SEARCH><TARGETOBJECT>PAGE</TARGETOBJECT>");
            sbInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            sbInputXML.Append("<SORTCOLUMN>PAGEID</SORTCOLUMN>");
            sbInputXML.Append("<SORTORDER>ASC</SORTORDER><ISCASESENSITIVE>FALSE</ISCASESENSITIVE><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>");

            sbInputXML.Append("<AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>");

            sbInputXML.Append("<FILTERLIST>");
            sbInputXML.Append("<FILTER><FIELDNAME>PAGEID</FIELDNAME>");
            sbInputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            // The PageID goes straight into the search XML, so it is expected to hold no markup
            // characters.
            sbInputXML.AppendFormat("<FIELDVALUE>{0}</FIELDVALUE>", PageID);
            sbInputXML.Append("<ISCASESENSITIVE>FALSE</ISCASESENSITIVE>");
            sbInputXML.Append("<NAVIGATIONPATH>PAGE</NAVIGATIONPATH>");
            sbInputXML.Append("</FILTER>");
            sbInputXML.Append("</FILTERLIST>");
            sbInputXML.Append("<FIELDCOLLECTION><TARGETENTITYFIELDS>");
            sbInputXML.Append("<FIELD>PAGEID</FIELD>");
            sbInputXML.Append("<FIELD>PAGENAME</FIELD>");
            sbInputXML.Append("</TARGETENTITYFIELDS>");
            sbInputXML.Append("</FIELDCOLLECTION>");
            sbInputXML.Append("</SEARCH></SEARCHCOLLECTION></INPUTXML>");

            strInputXML = sbInputXML.ToString();


            string strReturn = objSearchConfig.DoSearch(strInputXML, ref strOutputXML);
            // A non-null return string, or no output at all, counts as no access.
            if (strReturn != null || strOutputXML == null)
            {
                return false;
            }

            // Access is granted only if the search result has a non-empty PAGEID.
            if (String.IsNullOrEmpty(ALCommon.GetInnerValue(ref strOutputXML, "<PAGEID>", "</PAGEID>")))
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// This method Checks for default Page Access.
        /// </summary>
        /// <param name="PageIDList"></param>
        private void CheckForDefaultPageAccess(string PageIDList, string TaskPaneName)
        {

            string strInputXML = null;
            string strOutputXML = null;
            XPathDocument xdOutPut = null;
            XPathNavigator xnav2 = null;
            XPathNodeIterator xNodeIter2 = null;

            StringBuilder sbPageAccess = new StringBuilder();
            StringBuilder sbInputXML = new StringBuilder();
            SearchConfiguration objSearchConfig = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
            sbInputXML.Append("<INPUTXML>");
            sbInputXML.AppendFormat("<SESSIONINFO SessionID=\"{0}\" UserID=\"{1}\" TenantName=\"{2}\" Language=\"{3}\" />",
                                             base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
            sbInputXML.Append("<SEARCHCOLLECTION>");
            sbInputXML.Append("<SEARCH><TARGETOBJECT>PAGE</TARGETOBJECT>");
            sbInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            sbInputXML.Append("<SORTCOLUMN>PAGEID</SORTCOLUMN>");
            sbInputXML.Append("<SORTORDER>ASC</SORTORDER><ISCASESENSITIVE>FALSE</ISCASESENSITIVE><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>");
            sbInputXML.Append("<AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>");

            sbInputXML.Append("<FILTERLIST>");
            sbInputXML.Append("<FILTER><FIELDNAME>PAGEID</FIELDNAME>");
            sbInputXML.Append("<OPERATOR>IN</OPERATOR>");
            sbInputXML.AppendFormat("<FIELDVALUE>({0})</FIELDVALUE>", PageIDList);
            sbInputXML.Append("<ISCASESENSITIVE>FALSE</ISCASESENSITIVE>");
            sbInputXML.Append("<NAVIGATIONPATH>PAGE</NAVIGATIONPATH>");
            sbInputXML.Append("</FILTER>");
            sbInputXML.Append("</FILTERLIST>");
            sbInputXML.Append("<FIELDCOLLECTION><TARGETENTITYFIELDS>");
            sbInputXML.Append("<FIELD>PAGEID</FIELD>");
            sbInputXML.Append("<FIELD>PAGENAME</FIELD>");
            sbInputXML.Append("</TARGETENTITYFIELDS>");
            sbInputXML.Append("</FIELDCOLLECTION></SEARCH>");
            sbInputXML.Append("</SEARCHCOLLECTION></INPUTXML>");
            strInputXML = sbInputXML.ToString();
            #region Query Designer change

            #region Setting the new Solution
            
            this.Solution_PageAccessXMLPath.Remove(0, this.Solution_PageAccessXMLPath.Length);
            // The path is rebuilt here with the same tenant and pane format that
            // SelectSectionsToDisplay reads straight after this call returns. The two formats must
            // stay the same, or the load that follows will not find the file.
            this.Solution_PageAccessXMLPath.AppendFormat("{0}\\{1}_{2}_PageAccess.xml", this.ALTempPath, this.TenantName, TaskPaneName);
            #endregion
            string strReturn = objSearchConfig.DoSearch(strInputXML, ref strOutputXML);

            // strReturn is not checked at this point. If the search fails and leaves strOutputXML
            // null, building the StringReader throws, and nothing in this method catches it.
            xdOutPut = new XPathDocument(new StringReader(strOutputXML));
            xnav2 = xdOutPut.CreateNavigator();
            xNodeIter2 = xnav2.Select("//PAGECOLLECTION/PAGE");
            sbPageAccess.Append("<SOLUTION>");
            while (xNodeIter2.MoveNext())
            {
                string str_PageID = xNodeIter2.Current.SelectSingleNode("PAGEID").Value;
                sbPageAccess.AppendFormat("<PAGE PAGEID='{0}'/>", str_PageID);
            }

            sbPageAccess.AppendFormat("</SOLUTION>");
            // Create the Solution_PageAccess.XML under temp directory
            File.WriteAllText(Solution_PageAccessXMLPath.ToString(), sbPageAccess.ToString());
            #endregion
        }


    }
}
