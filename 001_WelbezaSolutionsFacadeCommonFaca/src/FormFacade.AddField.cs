/*
 * Writes one <Field> element of a form's input XML into the caller's StringBuilder, from the
 * current configuration field node, the form mode, the UI type and any target object data. It
 * writes the open start tag and type-specific attributes such as service URLs, temp-file paths or
 * a computed default date range, then closes the tag and adds data, defaults and list items before
 * </Field>. AssignDataToField supplies the data, the AddItems helpers build item lists, and a
 * SUBFORM field is rendered by a memberwise clone of this facade calling GetFormInputXML.
 * LISTCONTROL fields in create or configuration mode also overwrite two per-session files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml.XPath;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public partial class FormFacade : BaseFacade
    {
        /// <summary>
        /// This method adds the <Field> element.
        /// This method gets called by the GetInputXML() method.
        /// <para />
        /// These 2 methods are called in a loop once for every field.
        /// <para />
        /// <para />
        /// If changes are made in one of the following methods of FormFacade.cs, then we may need to make similar changes in the methods of
        /// solution specific extension of FormFacade.cs created as part of executing ALCC_Installer_(SolutionName).zip.
        /// If customer has any additional code in solution specific extension of FormFacade.cs, then show it to the customer.
        /// FormFacade.cs resides in \webform\Solutions\SolutionCommon\FacadeExtensions, whereas the solution specific extension of 
        /// FormFacade.cs resides in \webform\Solutions\....Common\FacadeExtensions.
        /// <para />
        /// Following are the methods:
        ///     1. DEFAULT FORM
        ///         a. GetInputXML() method
        ///            i. GetFormInputXML() method
        ///               This method adds all the static XML elements from the XML file (such as <Cards> element is replaced by
        ///               <FormLayout> element, <Tab> element is replaced by <Card> element, etc.)
        ///                  A. AddField() method
        ///                     This method adds the <Field> element. (This is the method described here.)
        ///     2. BUILD SERIES FORM
        ///        Same as for DEFAULT FORM.
        /// <para />
        /// <para />
        /// This method also calls the AssignDataToField() method.
        /// <para />
        /// <para />
        /// If any changes are made in one of the following methods of FormFacade.cs, then we may need to make similar changes
        /// in the methods of FormFacade.cs stored in \webform\Solutions\SolutionCommon\FacadeExtensions.
        /// <para />
        /// Following are the methods:
        ///     1. a method in welbeza/Solutions/ALCommon/WSClient/WSObjectLayoutCall.cs
        ///     2. a method in source code of Solution_CommonFacade.sln (which creates FormFacade.cs in this same directory and is part of
        ///        ALCC_Installer_SolutionCommmon.zip):
        ///        FormFacade.cs is copied to \webform\Solutions\SolutionCommon\FacadeExtensions.
        /// These methods are
        ///     1. GetObjectSchemaWithConfigurationData() method
        ///     2. InplaceSearchGetStaticList() method
        ///     3. InplaceSearchAnyRequest() method
        /// </summary>
        /// <param name="TargetObjectType">The value of the TARGETOBJECTTYPE attribute in the
        ///                                 <OBJECTCOLLECTION> element
        ///                                 (which is sent by AL Logic in the TargetObjectDetailsOutput argument of the
        ///                                 GetDataForObject web method).</param>
        /// <param name="TargetObjectName">The value of the TARGETOBJECTNAME attribute in the 
        ///                                 <OBJECTCOLLECTION> element
        ///                                 (which is sent by AL Logic in the TargetObjectDetailsOutput argument of the
        ///                                 GetDataForObject web method).</param>
        /// <param name="FieldName">The value of the CONFIGUREDSTRUCTELEMENT attribute from the
        ///                                 <Structure> element.
        ///                                 In case of StructuredEntity (C_PROPAGATED_STRUCELE),
        ///                                 this would have the value "Address".
        ///                                 <para />
        ///                                 This should be "" (empty string) if RelationShipName is present.</param>
        /// <param name="UIType">The value of the UITYPE attribute from the
        ///                                 <Field> element.
        ///                                 In case of StructuredEntity (C_PROPAGATED_STRUCELE),
        ///                                 the UIType attribute doesn't exist in the
        ///                                 <Structure> element, so this will have the value "" (empty string).</param>
        /// <param name="Name">The value of the NAME attribute of the 
        ///                     <CARD> element.
        ///                     <para />
        ///                     In case of the configured fields, this will have the same value as that of the 
        ///                     FieldName argument.</param>
        /// <param name="FieldName">The value of the FIELDNAME attribute of the 
        ///                         <CARD> element.
        ///                         <para />
        ///                         In case of the configured fields, this will have the same value as that of the 
        ///                         Name argument.</param>
        /// <param name="ObjectType">The value of the OBJECTTYPE attribute of the 
        ///                          <CARD> element. 
        ///                          <para />
        ///                          This will be "" (empty string) in case of the StructuredEntity (C_PROPAGATED_STRUCELE).
        ///                          </param>
        /// <param name="ObjectTypeName">The value of the SCHEMANAME attribute from the
        ///                              <SCHEMA> element.
        ///                              <para />
        ///                              In case of StructuredEntity (C_PROPAGATED_STRUCELE),
        ///                              this would have the value as the Name/FIELDNAME attribute values, i.e. "Address".
        ///                              </param>
        /// <param name="RelationShipName">The value of the RELATIONSHIPNAME attribute from the
        ///                                <Field> element.
        ///                                 <para />
        ///                                 If present, FieldName will be "" (empty string).</param>
        /// <param name="FieldVisible">The value of the VISIBLE attribute from the
        ///                             <Field> element.</param>
        /// <param name="FieldInnerXML">The value of the InnerXml property of the 
        ///                             <Field> element.
        ///                             <para />
        ///                             In case of StructuredEntity (C_PROPAGATED_STRUCELE),
        ///                             this value is a combination of the InnerXml property of the 
        ///                             <Fields> element (under the <Field> element) +
        ///                             InnerXml property of the 
        ///                             <Structure> element.</param>
        /// <param name="Seperator"></param>
        /// <param name="sbFormInputXML">This has a reference to a StringBuilder object that holds the output xml.
        ///                              Passing StringBuilder object by reference means that the value is passed to the same StringBuilder
        ///                              object which called this method, so we don't have to worry about returning the StringBuilder object 
        ///                              to the calling method.</param>
        /// <param name="xpFieldsIter">It has a reference to the XPathNodeIterator which is tracking (in a loop) the items found when 
        ///                              "Config/FormLayout/Cards/Card/Fields" path is executed.
        ///                              Note that this has child <Field> element(s).</param>
        /// <param name="xpTOCollection">This gets the <OBJECTCOLLECTION> element which AL Logic sends in the TargetObjectDetailsOutput argument of 
        ///                              the GetDataForObject web method.
        ///                              Using this XPathNavigator object, we can get the DetailStructure details, as well as
        ///                              all the relationship and data extensions details.
        ///                              Example: The path is like this:
        ///                                 OBJECTCOLLECTION > ADDRESSCOLLECTION > ADDRESS > DetailStructure.
        ///                              In other cases:
        ///                                 Top > ODETAIL > DOCHEADER > DetailStructure
        ///                                 GC > ODETAIL > DOCHEADER > v_Company > DetailStructure
        ///                                 EV > EVENTS > EVENT > GE_O_EVNTEXT > BD_CLAIM > DetailStructure
        ///                                  where "EVENTS > EVENT > GE_O_EVNTEXT" path is fixed, but "BD_CLAIM" will change
        ///                                  depending upon the event type chosen.</param>
        /// <param name="PrimaryKeyField"></param>
        /// <param name="Default_value">This holds the value present in the DefaultValue attribute in the <Field> element.
        ///                              Currently it is only used in case of CREATE mode forms, it will get the new id when these forms are
        ///                              created.
        ///                              Example: <input type="text" name="address2" id="address2" class="textfield" value="" />
        ///                              where the value attribute will have the Default_value value, if the form mode is Create.</param>
        /// <param name="xpRelEntities"></param>
        /// <param name="xpRelFacets"></param>
        /// <param name="FilterNHID"></param>
        /// <param name="FilterValue"></param>
        private void AddField(string Mode, string Name, string FieldName, string UIType, string TargetObjectType,
            string TargetObjectName, string ObjectType, string ObjectTypeName, string RelationShipName, string FieldVisible,
            string FieldInnerXML, string[] Seperator, ref StringBuilder sbFormInputXML, ref XPathNodeIterator xpFieldsIter,
            ref XPathNavigator xpTOCollection, string PrimaryKeyField, string Default_value, XPathNavigator xpRelEntities,
            XPathNavigator xpRelFacets, string FilterNHID, string FilterValue)
        {
            #region C# coding standards

            // Holds the NAMEDHIERARCHYID attribute, upper-cased; the list-building switch near the
            // end reads it for DROPDOWNLIST, CURRENCY, CHECKBOX, RADIOBUTTON and SELECTEDITOPTION
            // fields to decide whether their items come from a named hierarchy.
            string Namedhierarchychildid = null;
            // For binder fields these three are read from the configuration node (the FileCount
            // attribute and the inner XML of TargetPathList and FileLabelList) and then handed to
            // AssignDataToField; for every other UI type they stay null when passed on.
            string sFileCount = null;
            string sTargetPathList = null;
            string sFileLabelList = null;

            XPathNavigator xpTargetPathList = null;
            XPathNavigator xpFileLabelList = null;
            // xpValListNav is the ValueList that check box and radio button items are marked
            // against; xpDisplayLayout is the DISPLAYLAYOUT child handed to AssignDataToField and
            // may be null.
            XPathNavigator xpValListNav = null;
            XPathNavigator xpDateMacroValue = null;
            XPathNavigator xpDisplayLayout = null;
            // objReader, xpDoc and xpNav are used only to reparse the text returned by
            // AssignDataToField for check box and radio button fields, so that a ValueList inside
            // it can be read as XML.
            StringReader objReader = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            StringBuilder sbAssignDataToField = null;

            // Start (1) and end (2) parts of a RANGECALENDAR default range: day number and year as
            // text, month as its English name; sDRFromDate and sDRToDate join them as day, month
            // name and year separated by single spaces.
            string sDay1 = null;
            string sDay2 = null;
            string sMonth1 = null;
            string sMonth2 = null;
            string sYear1 = null;
            string sYear2 = null;
            string sDRFromDate = null;
            string sDRToDate = null;

            // sDaysInWeek and sDayRange hold the DaysInWeek and DayRange attributes that size the
            // week and custom ranges; sDateMacroValue is the text of the DateMacroValue child that
            // picks which range is computed.
            string sDaysInWeek = null;
            string sDateMacroValue = null;
            string sDayRange = null;
            string sUseNamedHierarchy = null;
            string sSchemaID = null;

            // Captured once in server local time; every date macro starts from this instant, and
            // several cases move it with AddDays or AddMonths, so each case must read the parts it
            // needs before shifting it.
            DateTime dtToday = System.DateTime.Now;
            DayOfWeek dow;

            // Reused scratch integer: a day offset in the week cases, the current month in the
            // quarter cases and the previous year number in the last-year cases. Its starting
            // value 4 is overwritten by every case before that case reads it.
            int iDaysToAdd = 4;

            // Numeric months (1 to 12) of the two range ends; these, not the month names, are what
            // the FromMonth and ToMonth attributes carry, while the names appear only inside the
            // FromDate and ToDate text.
            int iMonth1 = 0;
            int iMonth2 = 0;

            // English month names indexed by month minus one, so month 3 maps to index 2, "March";
            // the names are fixed and do not follow CurrentLanguage.
            string[] strMonthsNameArray =
   {
      "January","February","March","April","May","June",
      "July","August","September","October","November","December"
   };

            #endregion

            // sbDownloadURL is built only for FILEBROWSER fields; sbUploadURL is reused for both
            // the upload and the download address of binder fields.
            StringBuilder sbDownloadURL = null;
            StringBuilder sbUploadURL = null;
            string sAutoGenerate = null;
            string sObjectSeriesID = null;
            string sNextSeriesValue = null;
            Solutions.Facade.InfrastructureFacade.InfrastructureFacadeClass objInfraFacadeClass = null;
            string sAutoGeneratedValue = null;
            string sDefaultValue = null;
            XPathNavigator xpValueNav = null;
            // Tells AddItemsWithSelectedValues and AddStaticCBItems whether xpValListNav came from
            // the field's data (true) or from the configuration's own ValueList (false).
            bool bCheckBoxSelected = false;
            // The sub-form variables are used only when UIType is SUBFORM, to render a nested form
            // inside this field.
            FormFacade subFormFacade = null;
            string sSubFormInputXML = null;
            List<ObjectInfo> subIndexFieldArr = null;
            string sTempSubFormInputXML = null;

            try
            {
                // Opens the start tag without closing it; until ' >' is appended further down,
                // everything written must be attribute text. Name, FieldName and the other
                // argument values are written as passed, while the Label goes through
                // TrimAndReplaceSpecialChars first.
                sbFormInputXML.Append("<Field Name=\"" + Name + "\" ");
                sbFormInputXML.Append(" Label=\"" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpFieldsIter.Current.GetAttribute("Label", "")) + "\" ");
                sbFormInputXML.Append(" FIELDNAME=\"" + FieldName + "\" ");
                // These attributes are copied from the configuration node;
                // XPathNavigator.GetAttribute returns an empty string for an absent attribute, so
                // each renders as an empty attribute rather than being left out.
                sbFormInputXML.Append(" OBJECTTYPEID=\"" + xpFieldsIter.Current.GetAttribute("OBJECTTYPEID", "") + "\" ");
                sbFormInputXML.Append(" OBJECTTYPE=\"" + ObjectType + "\" ");
                sbFormInputXML.Append(" OBJECTTYPENAME=\"" + ObjectTypeName + "\" ");
                sbFormInputXML.Append(" RELATIONSHIPTYPEID=\"" + xpFieldsIter.Current.GetAttribute("RELATIONSHIPTYPEID", "") + "\"");
                sbFormInputXML.Append(" RELATIONSHIPTYPE=\"" + xpFieldsIter.Current.GetAttribute("RELATIONSHIPTYPE", "") + "\" ");
                sbFormInputXML.Append(" RELATIONSHIPNAME=\"" + RelationShipName + "\" ");
                sbFormInputXML.Append(" FieldVisible=\"" + FieldVisible + "\" ");
                sbFormInputXML.Append(" COMPULSORY=\"" + xpFieldsIter.Current.GetAttribute("COMPULSORY", "") + "\"");
                sbFormInputXML.Append(" UIType=\"" + xpFieldsIter.Current.GetAttribute("UIType", "") + "\"");

                // Filter-based forms carry the filter value, escaped the same way as the label,
                // and its named hierarchy id on every field they write.
                if (IsFilterBasedForm)
                    sbFormInputXML.AppendFormat(" FilterValue=\"{0}\" FilterNHID=\"{1}\" ",
                        ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue), FilterNHID);


                sbUploadURL = null;
                // At most one of the following UI type branches adds type-specific attributes;
                // MULTISELECT, FILEBROWSER and the suggestion boxes are matched case-sensitively,
                // LISTCONTROL ignores case, and the binder test is left to
                // IsUiTypeBinderOrFileBinder.
                if (UIType == "MULTISELECT")
                {
                    string sNamedHierarchyURL = null;
                    sNamedHierarchyURL = xpFieldsIter.Current.GetAttribute("NAMEDHIERARCHYURL", "");

                    // When the configuration gives no NAMEDHIERARCHYURL, the tenant's own
                    // Tree.aspx is used. The query string is appended directly after this value,
                    // so a configured URL must already end with the separator the first parameter
                    // needs, as the default's '?' does; for tenant T and user 5 the default gives
                    // '/T/Common/Aspx/Tree.aspx?UserID=5&amp;SessionID=...'.
                    if (sNamedHierarchyURL == "" || sNamedHierarchyURL == null)
                    {
                        sNamedHierarchyURL = "/" + TenantName + "/Common/Aspx/Tree.aspx?";
                    }
                    // "&amp;" is used because the URL sits inside an XML attribute.
                    sbFormInputXML.Append(" NamedHierarchyURL=\"" + sNamedHierarchyURL + "UserID=" + UserID.ToString() + "&amp;SessionID=" + SessionID.ToString() + "&amp;Language=" + CurrentLanguage + "\" ");

                    // The remaining MULTISELECT attributes pass the tree control's settings
                    // through from the configuration node; only the three heading texts are
                    // escaped with TrimAndReplaceSpecialChars.
                    sbFormInputXML.Append(" SELECTIONMODE=\"" + xpFieldsIter.Current.GetAttribute("SELECTIONMODE", "") + "\" ");
                    sbFormInputXML.Append(" NAMEDHIERARCHYID=\"" + xpFieldsIter.Current.GetAttribute("NAMEDHIERARCHYID", "") + "\" ");
                    sbFormInputXML.Append(" ObjectType=\"" + xpFieldsIter.Current.GetAttribute("OBJECTTYPE", "") + "\" ");
                    sbFormInputXML.Append(" ObjectName=\"" + xpFieldsIter.Current.GetAttribute("OBJECTTYPENAME", "") + "\" ");
                    sbFormInputXML.Append(" FieldName=\"" + xpFieldsIter.Current.GetAttribute("FIELDNAME", "") + "\" ");
                    sbFormInputXML.Append(" SelectedValueDisplayLayout=\"" + xpFieldsIter.Current.GetAttribute("DISPLAYLAYOUT", "") + "\" ");
                    sbFormInputXML.Append(" ShowDataonDemand=\"" + xpFieldsIter.Current.GetAttribute("SHOWDATAONDEMAND", "") + "\" ");
                    sbFormInputXML.Append(" ShowSelectedValuePath=\"" + xpFieldsIter.Current.GetAttribute("SHOWSELECTEDVALUEPATH", "") + "\" ");
                    sbFormInputXML.Append(" MainTitle=\"" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpFieldsIter.Current.GetAttribute("MAINHEADING", "")) + "\" ");
                    sbFormInputXML.Append(" SelectedHeading=\"" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpFieldsIter.Current.GetAttribute("SELECTEDVALUEHEADING", "")) + "\" ");
                    sbFormInputXML.Append(" SelectHeading=\"" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpFieldsIter.Current.GetAttribute("SELECTVALUEHEADING", "")) + "\" ");
                    sbFormInputXML.Append(" ApplySort=\"" + xpFieldsIter.Current.GetAttribute("APPLYSORT", "") + "\" ");
                    // Per-session file path for this field's parameter XML: the session temp
                    // folder, the form name, '_ParamXml_' and the field Name, so form F and field
                    // Region give a path ending in 'F_ParamXml_Region.xml'. Two fields with the
                    // same Name on one form share that file.
                    sbFormInputXML.Append(" ParamXmlPath=\"" + ALSolutionCommon.GetTempPath(SessionID) + FormName + "_ParamXml_" + Name + ".xml\" ");
                    sbFormInputXML.Append(" PrimaryKeyField=\"" + xpFieldsIter.Current.GetAttribute("PrimaryKeyField", "") + "\" ");
                    sbFormInputXML.Append(" SortOrder=\"" + xpFieldsIter.Current.GetAttribute("SORTORDER", "") + "\" ");

                    // Runs while the start tag is still open and writes into the same builder, so
                    // whatever it appends lands inside this field's start tag, after the
                    // MULTISELECT attributes.
                    CreateNHRelatedXMLs(Mode, Name, xpFieldsIter.Current, FilterNHID, ref sbFormInputXML);
                }
                else if (IsUiTypeBinderOrFileBinder(UIType))
                {
                    // Also runs with the start tag still open and on the same builder, before the
                    // upload and download attributes are written.
                    CreateFSRelatedXMLs(Mode, Name, xpFieldsIter.Current, ref sbFormInputXML);

                    sbUploadURL = null;
                    // A configured UploadUrl may contain the $ALTENANTNAME$ placeholder, which is
                    // replaced with TenantName; an empty one falls back to the tenant's
                    // UploadFiles.aspx.
                    sbUploadURL = new StringBuilder(xpFieldsIter.Current.GetAttribute("UploadUrl", "").Trim());

                    // Pick up the URL from the form configuration XML:
                    if (sbUploadURL.Length == 0)
                        sbUploadURL.AppendFormat("/{0}/Common/ASPX/UploadFiles.aspx", TenantName);
                    else
                        sbUploadURL = sbUploadURL.Replace("$ALTENANTNAME$", TenantName);

                    // '?UserID=' is appended to whichever URL was chosen, so a configured
                    // UploadUrl is expected to carry no query string of its own; the separators
                    // are '&amp;' because the URL sits in an XML attribute.
                    sbFormInputXML.Append(" UploadURL=\"" + sbUploadURL.ToString() + "?UserID=" + UserID.ToString() + "&amp;SessionID=" + SessionID.ToString() + "&amp;Language=" + CurrentLanguage + "\" ");

                    sbFormInputXML.Append(" ShowDescription=\"" + xpFieldsIter.Current.GetAttribute("ShowDescription", "") + "\"");
                    sbFormInputXML.Append(" BinderMode=\"" + xpFieldsIter.Current.GetAttribute("BinderMode", "") + "\"");
                    sbFormInputXML.Append(" BinderConfigName=\"" + xpFieldsIter.Current.GetAttribute("BinderConfigName", "") + "\"");

                    // The same builder is emptied and refilled for the download address, which
                    // follows the same empty-or-placeholder rule but gets no user, session or
                    // language parameters.
                    sbUploadURL.Remove(0, sbUploadURL.Length);
                    sbUploadURL.Append(xpFieldsIter.Current.GetAttribute("DownLoadURL", "").Trim());

                    // Pick up the URL from the form configuration XML:
                    if (sbUploadURL.Length == 0)
                        sbUploadURL.AppendFormat("/{0}/Common/ASPX/FileDownload.aspx", TenantName);
                    else
                        sbUploadURL = sbUploadURL.Replace("$ALTENANTNAME$", TenantName);

                    sbFormInputXML.Append(" DownLoadURL=\"" + sbUploadURL.ToString() + "\"");
                    sbFormInputXML.Append(" Layout=\"" + xpFieldsIter.Current.GetAttribute("Layout", "") + "\"");
                    sbFormInputXML.Append(" ListConfigName=\"" + xpFieldsIter.Current.GetAttribute("ListConfigName", "") + "\"");

                    // These three values only feed AssignDataToField further down; InnerXml keeps
                    // the child markup of TargetPathList and FileLabelList as text, and an absent
                    // child leaves its value null.
                    sFileCount = xpFieldsIter.Current.GetAttribute("FileCount", "");

                    xpTargetPathList = xpFieldsIter.Current.SelectSingleNode("TargetPathList");
                    if (xpTargetPathList != null)
                    {
                        sTargetPathList = xpTargetPathList.InnerXml;
                    }

                    xpFileLabelList = xpFieldsIter.Current.SelectSingleNode("FileLabelList");
                    if (xpFileLabelList != null)
                    {
                        sFileLabelList = xpFileLabelList.InnerXml;
                    }
                }
                else if (string.Compare(UIType, "LISTCONTROL", true) == 0)
                {
                    // The query string uses '&amp;' because it is written into an XML attribute,
                    // and 20 is only the builder's starting capacity. The same tenant, user,
                    // session, language and solution values are also written as separate
                    // attributes.
                    StringBuilder sbQS = new StringBuilder(20);
                    sbQS.AppendFormat("TenantName={0}&amp;UserID={1}&amp;SessionID={2}&amp;Language={3}&amp;SolutionName={4}",
                        TenantName, UserID, SessionID, CurrentLanguage, SolutionName);

                    sbFormInputXML.AppendFormat(" QueryStringParams=\"{0}\" TenantName=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\" Language=\"{4}\" SolutionName=\"{5}\" ",
                        sbQS, TenantName, UserID, SessionID, CurrentLanguage, SolutionName);

                    // Get the session id directory path
                    string strSessionDirPath = null;
                    // Both series files live in the session's temp folder; they are only named,
                    // and only written, when that folder path and the field Name are both
                    // non-empty, otherwise the field gets no Source or OperationXMLPath attribute.
                    strSessionDirPath = ALSolutionCommon.GetTempPath(SessionID.ToString());

                    string strSourceFile = null;
                    string strOperationXMLFile = null;

                    if (strSessionDirPath != null && strSessionDirPath != ""
                        && Name != null && Name != "")
                    {
                        // UniqueID, when set, replaces FormName as the file-name prefix; for
                        // prefix P and field Lines the files are 'P_Lines_Series.xml' and
                        // 'P_Lines_SeriesOperationXML.xml'.
                        if (!string.IsNullOrEmpty(UniqueID))
                        {
                            strSourceFile = strSessionDirPath + UniqueID + "_" + Name + "_Series.xml";
                            strOperationXMLFile = strSessionDirPath + UniqueID + "_" + Name + "_SeriesOperationXML.xml";
                        }
                        else
                        {
                            strSourceFile = strSessionDirPath + FormName + "_" + Name + "_Series.xml";
                            strOperationXMLFile = strSessionDirPath + FormName + "_" + Name + "_SeriesOperationXML.xml";
                        }
                        sbFormInputXML.AppendFormat(" Source=\"{0}\" OperationXMLPath=\"{1}\"", strSourceFile, strOperationXMLFile);

                        // if its a create form then need to reset the source file to empty at the source location
                        // similarly reset operational xml file for series create form with new XML fragment which will have
                        // <OPERATION></OPERATION>
                        // Also if its a configuration form then reset the above mentioned files
                        if (string.Compare(Mode, "CREATE", true) == 0 || ConfigurationMode)
                        {
                            // Generate the XML in runtime like this:
                            //<SEARCHOUTPUTXML><CUSTOMERCOLLECTION></CUSTOMERCOLLECTION></SEARCHOUTPUTXML>

                            FileStream fs = null;
                            StreamWriter sw = null;
                            string write = null;
                            FileStream fsOperationXML = null;
                            StreamWriter swOperationXML = null;
                            string writeOperationXML = null;

                            // FileMode.Create creates the file or truncates an existing one, so
                            // rows left from an earlier visit in this session are discarded before
                            // the empty skeleton is written.
                            fs = new FileStream(strSourceFile, FileMode.Create);
                            sw = new StreamWriter(fs);

                            fsOperationXML = new FileStream(strOperationXMLFile, FileMode.Create);
                            swOperationXML = new StreamWriter(fsOperationXML);

                            string strConfiguration = null;
                            if (xpFieldsIter.Current.SelectSingleNode("Configuration") != null)
                            {
                                strConfiguration = xpFieldsIter.Current.SelectSingleNode("Configuration").OuterXml;
                            }

                            // The collection element is named ObjectTypeName followed by
                            // COLLECTION, so ObjectTypeName must be a valid XML name for the
                            // written source file to parse.
                            write = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION/></SEARCHOUTPUTXML>";
                            writeOperationXML = "<OPERATION></OPERATION>";
                            

                            // Closing each writer flushes its buffered text to the file, and each
                            // writer is closed before the stream under it.
                            sw.Write(write);
                            sw.Close();
                            fs.Close();

                            swOperationXML.Write(writeOperationXML);
                            swOperationXML.Close();
                            fsOperationXML.Close();
                        }
                    }
                }
                else if (UIType == "USERNAMESUGGESTIONBOX")
                {
                    // The format uses {0} twice, once as the path segment and once as the
                    // TenantName parameter. The separators here are plain '&', and the whole URL
                    // goes through EncodeURLForResponseRedirects before it is placed in the
                    // attribute.
                    StringBuilder sbHandlerURL = new StringBuilder();
                    ALSolutionCommon objCmn = new ALSolutionCommon();

                    sbHandlerURL.AppendFormat("/{0}/Common/Aspx/GetUsetList.ashx?&TenantName={0}&UserID={1}&SessionID={2}&Language={3}", 
                        TenantName, UserID, SessionID, CurrentLanguage);

                    sbFormInputXML.Append(" HandlerURL=\"" + objCmn.EncodeURLForResponseRedirects(sbHandlerURL.ToString()) + "\" ");
                }
                else if (UIType == "MULTIENTITYSUGGESTIONBOX")
                {
                    StringBuilder sbHandlerURL = new StringBuilder();
                    ALSolutionCommon objCmn = new ALSolutionCommon();

                    // The handler address comes from the HandlerURL attribute with $ALTENANTNAME$
                    // replaced by TenantName, and the tenant, user, session and language
                    // parameters follow after '?&'.
                    sbHandlerURL.AppendFormat("{0}?&TenantName={1}&UserID={2}&SessionID={3}&Language={4}",
                        xpFieldsIter.Current.GetAttribute("HandlerURL", "").Replace("$ALTENANTNAME$", TenantName), TenantName, 
                        UserID, SessionID, CurrentLanguage);

                    sbFormInputXML.Append(" HandlerURL=\"" + objCmn.EncodeURLForResponseRedirects(sbHandlerURL.ToString()) + "\" ");

                    // ControlWidth and ValidateInput are written only when configured, so an
                    // absent value leaves the attribute out instead of writing it empty.
                    if (!string.IsNullOrEmpty(xpFieldsIter.Current.GetAttribute("ControlWidth", ""))) {
                        sbFormInputXML.AppendFormat(" ControlWidth=\"{0}\"", xpFieldsIter.Current.GetAttribute("ControlWidth", ""));
                    }

                    if (!string.IsNullOrEmpty(xpFieldsIter.Current.GetAttribute("ValidateInput", "")))
                    {
                        sbFormInputXML.AppendFormat(" ValidateInput=\"{0}\"", xpFieldsIter.Current.GetAttribute("ValidateInput", ""));
                    }

                }
                else if (UIType == "FILEBROWSER" && xpTOCollection != null)
                {
                    // This branch runs only when target object data was supplied; without it a
                    // FILEBROWSER field gets no DownloadURL attribute.
                    string strFileName = "";
                    string sSchemaName = null;
                    string sHTTPPath = "";
                    string sFileDisplayName = "";

                    XPathNavigator objFLField = null;

                    sbDownloadURL = new StringBuilder();
                    ALSolutionCommon objCmnFBSol = new ALSolutionCommon();

                    // Without a relationship the file record is looked up directly under the
                    // object; with one, the path goes through the target object and the
                    // relationship first. For ObjectTypeName ADDRESS and FieldName Photo the first
                    // form is "ADDRESS/FILESYSTEM/FILE [FIELDNAME/text()='Photo']".
                    if (string.IsNullOrEmpty(RelationShipName))
                    {
                        objFLField = xpTOCollection.SelectSingleNode(ObjectTypeName
                                                   + "/FILESYSTEM/FILE [FIELDNAME/text()='" + FieldName + "']");
                    }
                    else
                    {
                        objFLField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName
                                                     + "/FILESYSTEM/FILE [FIELDNAME/text()='" + FieldName + "']");
                    }

                    if (objFLField != null)
                    {
                        // A FILEID child marks a stored file, downloaded by object id, file name
                        // and schema id; without it the record is treated as a link and the
                        // download goes through its HTTPPATH. OBJECTID feeds the ObjectID
                        // parameter and SCHEMAID the SchemaID parameter.
                        if (objFLField.SelectSingleNode("FILEID") != null)
                        {
                            if (objFLField.SelectSingleNode("OBJECTID") != null)
                            {
                                sSchemaID = objFLField.SelectSingleNode("OBJECTID").InnerXml.ToString();
                            }
                            if (objFLField.SelectSingleNode("NAME") != null)
                            {
                                strFileName = objFLField.SelectSingleNode("NAME").Value.ToString();
                            }
                            if (objFLField.SelectSingleNode("SCHEMAID") != null)
                            {
                                sSchemaName = objFLField.SelectSingleNode("SCHEMAID").InnerXml.ToString();
                            }
                            if (objFLField.SelectSingleNode("DISPLAYNAME") != null)
                            {
                                sFileDisplayName = objFLField.SelectSingleNode("DISPLAYNAME").Value.ToString();
                            }
                            // The download name falls back to the stored file name only in this
                            // branch; in the HTTPPATH branch an absent DISPLAYNAME leaves it
                            // empty.
                            if (string.IsNullOrEmpty(sFileDisplayName))
                            {
                                sFileDisplayName = strFileName;
                            }

                            sbDownloadURL.AppendFormat("/{0}/Common/ASPX/FileDownload.aspx?TenantName={0}&SessionID={1}&UserID={2}&Language={3}",
                                    TenantName, SessionID, UserID, CurrentLanguage);

                            // UrlEncode turns spaces into '+', and the Replace turns them back
                            // into spaces: 'my file.pdf' becomes 'my+file.pdf' and then 'my
                            // file.pdf', while other reserved characters stay percent-encoded.
                            sbDownloadURL.AppendFormat("&FieldName={0}&ObjectID={1}&FileName={2}&SchemaID={3}&DownloadFileName={4}",
                                    FieldName, sSchemaID, HttpUtility.UrlEncode(strFileName).Replace("+", " "), sSchemaName,
                                    HttpUtility.UrlEncode(sFileDisplayName).Replace("+", " "));
                        }
                        else
                        {
                            if (objFLField.SelectSingleNode("NAME") != null)
                            {
                                strFileName = objFLField.SelectSingleNode("NAME").Value.ToString();
                            }
                            if (objFLField.SelectSingleNode("DISPLAYNAME") != null)
                            {
                                sFileDisplayName = objFLField.SelectSingleNode("DISPLAYNAME").Value.ToString();
                            }
                            if (objFLField.SelectSingleNode("HTTPPATH") != null)
                            {
                                sHTTPPath = objFLField.SelectSingleNode("HTTPPATH").InnerXml.ToString();
                            }

                            // FilePresent=YES is sent only on this link path; the HTTP path and
                            // the display name get the same encode-then-restore-spaces treatment
                            // as above.
                            sbDownloadURL.AppendFormat("/{0}/Common/ASPX/FileDownload.aspx?&SessionID={1}&UserID={2}&TenantName={0}&Language={3}&HTTPPath={4}&FilePresent=YES&DownloadFileName={5}",
                                TenantName, SessionID, UserID, CurrentLanguage, HttpUtility.UrlEncode(sHTTPPath).Replace("+", " "), 
                                HttpUtility.UrlEncode(sFileDisplayName).Replace("+", " "));
                        }
                        // The finished URL goes through EncodeURLForResponseRedirects before
                        // landing in the still-open start tag; when no FILE record matched, no
                        // DownloadURL attribute is written.
                        sbFormInputXML.AppendFormat(" DownloadURL=\"{0}\"", objCmnFBSol.EncodeURLForResponseRedirects(sbDownloadURL.ToString()));
                    }
                }

                // Time picker UI Type 
                if (UIType == "TIMEPICKER" && xpFieldsIter.Current.GetAttribute("ShowRefreshIcon", "") != "")
                {
                    // This test stands apart from the branch chain above, so it applies to any
                    // TIMEPICKER; the attribute is written only when ShowRefreshIcon is
                    // configured.
                    sbFormInputXML.AppendFormat(" ShowRefreshIcon=\"{0}\"", xpFieldsIter.Current.GetAttribute("ShowRefreshIcon", ""));
                }

                // The mode test is exact, so only upper-case EDIT and READONLY take this branch;
                // every other mode, including CREATE, goes to the else branch below, which also
                // calls AssignDataToField when target data exists.
                if (Mode == "EDIT" || Mode == "READONLY")
                { //Continue with assigning data
                    // Currency UItype has shwo currency attribute
                    if (UIType == "CURRENCY")
                    {
                        // Only an explicit ShowCurrency of FALSE, in any letter case, turns the
                        // currency display off; a missing or any other value writes TRUE.
                        if (xpFieldsIter.Current.GetAttribute("ShowCurrency", "").ToUpper() == "FALSE")
                        {
                            sbFormInputXML.Append(" ShowCurrency=\"FALSE\" ");
                        }
                        else
                        {
                            sbFormInputXML.Append(" ShowCurrency=\"TRUE\" ");
                        }
                    }

                    // Closes the start tag for every type except CALENDAR and RANGECALENDAR, which
                    // stay open so later steps can still add attributes, such as the RANGECALENDAR
                    // From and To parts, before closing it themselves.
                    if (UIType != "CALENDAR" && UIType != "RANGECALENDAR")
                    {
                        sbFormInputXML.Append(" >");
                    }

                    // Reset so the CHECKBOX and RADIOBUTTON handling below can tell whether
                    // AssignDataToField ran on this call; it stays null unless a data-assigning
                    // branch is taken.
                    sbAssignDataToField = null;

                    // A read-only view in configuration mode assigns no data and no default
                    // values; it only closes the calendar start tags that are still open.
                    if (ConfigurationMode && Mode == "READONLY")
                    {
                        if (string.Compare(UIType, "RANGECALENDAR", true) == 0 || string.Compare(UIType, "CALENDAR", true) == 0)
                        {
                            //For RANGECALENDAR and CALENDAR uitype, if mode is readonly and configuration mode is true then
                            //do not append the value of the AssignDataToField function. As this will discard the readonly look.
                            sbFormInputXML.Append(" >");
                        }
                    }
                    else
                    {
                        // SUBFORM fields get no data here; their content is produced by the nested
                        // form near the end of the method.
                        if (UIType != "SUBFORM")
                        {
                            if (xpTOCollection != null)
                            {
                                xpDisplayLayout = xpFieldsIter.Current.SelectSingleNode("DISPLAYLAYOUT");
                                // A fresh builder collects AssignDataToField's output, which
                                // receives the binder values gathered above and the DISPLAYLAYOUT
                                // child, so an empty result can be told apart from data before
                                // anything is added to the field.
                                sbAssignDataToField = new StringBuilder();

                                AssignDataToField(Mode, ref xpTOCollection, UIType, TargetObjectType, TargetObjectName,
                                    FieldName, Name, ObjectType, ObjectTypeName, RelationShipName, ref sbAssignDataToField, Seperator, sFileCount,
                                    sTargetPathList, sFileLabelList, xpFieldsIter, xpDisplayLayout, PrimaryKeyField, xpRelEntities, xpRelFacets, FilterNHID);

                                // Non-empty output becomes the field's content; after an empty
                                // result only TEXTAREA and EDITBOX fall back to a configured
                                // DEFAULTVALUE, written as a <Value> element without escaping.
                                if (!string.IsNullOrEmpty(sbAssignDataToField.ToString()))
                                {
                                    sbFormInputXML.Append(sbAssignDataToField.ToString());
                                }
                                else
                                {
                                    sDefaultValue = xpFieldsIter.Current.GetAttribute("DEFAULTVALUE", "");
                                    if (!(string.IsNullOrEmpty(sDefaultValue)))
                                    {
                                        switch (UIType)
                                        {
                                            case "TEXTAREA":
                                            case "EDITBOX":
                                                sbFormInputXML.Append("<Value>");
                                                sbFormInputXML.Append(sDefaultValue);
                                                sbFormInputXML.Append("</Value>");
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Adding the default value for RANGECALENDAR if the XML data is not present
                                if (UIType == "RANGECALENDAR")
                                {
                                    // With no target data, a RANGECALENDAR gets a default range
                                    // from the DateMacroValue child, matched case-insensitively;
                                    // DaysInWeek is read here because both week macros use it.
                                    xpDateMacroValue = xpFieldsIter.Current.SelectSingleNode("DateMacroValue");
                                    if (xpDateMacroValue != null)
                                    {
                                        sDateMacroValue = xpDateMacroValue.Value;
                                    }
                                    sDaysInWeek = xpFieldsIter.Current.GetAttribute("DaysInWeek", "");
                                    if (sDateMacroValue != null && sDateMacroValue != "")
                                    {
                                        // Each case fills the start and end day, month name, year
                                        // and month number, then joins day, month name and year
                                        // with spaces into the two date texts written further
                                        // down.
                                        switch (sDateMacroValue.ToUpper())
                                        {
                                            case "TODAY":
                                                //dd mmm yyyy
                                                //30 mar 2007
                                                sDay2 = sDay1 = dtToday.Day.ToString();
                                                // TODAY gives a one-day range whose start and end
                                                // parts are identical, with today's month number in
                                                // both FromMonth and ToMonth.
                                                sMonth1 = sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth1 = iMonth2 = dtToday.Month;
                                                sDRFromDate = sDRToDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                break;
                                            case "YESTERDAY":
                                                // Moving back one day before reading the parts lets
                                                // month and year follow the step, so on the first of
                                                // a month the range falls in the previous month.
                                                dtToday = dtToday.AddDays(-1);
                                                //dd mmm yyyy
                                                //30 mar 2007
                                                sDay2 = sDay1 = dtToday.Day.ToString();
                                                sMonth1 = sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth1 = iMonth2 = dtToday.Month;
                                                sDRFromDate = sDRToDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                break;
                                            case "THIS_WEEK":
                                                dow = dtToday.DayOfWeek;
                                                // DayOfWeek counts Sunday as 0 and Monday as 1, so
                                                // (dow + 6) % 7 days back is Monday, and a Sunday goes
                                                // back 6. Example: Wednesday (3) gives -2, e.g. 14
                                                // March becomes 12 March.
                                                iDaysToAdd = -(((int)dow + 6) % 7);
                                                // dtToday now holds this week's Monday, which
                                                // becomes the start of the range.
                                                dtToday = dtToday.AddDays(iDaysToAdd);

                                                // The end is the start plus DaysInWeek minus one:
                                                // DaysInWeek 5 gives Monday plus 4, a Friday. A
                                                // value Convert.ToInt16 cannot parse, or one outside
                                                // its range, gives 6 and so the Sunday.
                                                if (sDaysInWeek != null && sDaysInWeek.Length > 0)
                                                {
                                                    try
                                                    {
                                                        iDaysToAdd = Convert.ToInt16(sDaysInWeek) - 1;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        iDaysToAdd = 6;
                                                    }
                                                }

                                                sDay1 = dtToday.Day.ToString();
                                                sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear1 = dtToday.Year.ToString();
                                                iMonth1 = dtToday.Month;

                                                // The start parts are read before this second shift,
                                                // because the end date reuses the same variable.
                                                dtToday = dtToday.AddDays(iDaysToAdd);

                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                iMonth2 = dtToday.Month;

                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;

                                                break;
                                            case "THIS_MONTH":
                                                sDay1 = "1";
                                                // DaysInMonth gives the real last day, for example
                                                // 29 for the second month of a leap year and 30 for
                                                // the fourth month.
                                                sDay2 = DateTime.DaysInMonth(dtToday.Year, dtToday.Month).ToString();
                                                sMonth2 = sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth2 = iMonth1 = dtToday.Month;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "THIS_QUARTER":
                                                sDay1 = "1";
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                // iDaysToAdd holds the current month here; months
                                                // 1-3, 4-6, 7-9 and 10-12 map to the four calendar
                                                // quarters, whose fixed last days are 31, 30, 30 and
                                                // 31. In month 5 the range is 1 April to 30 June of
                                                // this year.
                                                iDaysToAdd = dtToday.Month;
                                                if (iDaysToAdd <= 3)
                                                {
                                                    sDay2 = "31";
                                                    sMonth1 = strMonthsNameArray[0];
                                                    sMonth2 = strMonthsNameArray[2];
                                                    iMonth1 = 1;
                                                    iMonth2 = 3;
                                                }
                                                else if (iDaysToAdd <= 6)
                                                {
                                                    sDay2 = "30";
                                                    sMonth1 = strMonthsNameArray[3];
                                                    sMonth2 = strMonthsNameArray[5];
                                                    iMonth1 = 4;
                                                    iMonth2 = 6;
                                                }
                                                else if (iDaysToAdd <= 9)
                                                {
                                                    sDay2 = "30";
                                                    sMonth1 = strMonthsNameArray[6];
                                                    sMonth2 = strMonthsNameArray[8];
                                                    iMonth1 = 7;
                                                    iMonth2 = 9;
                                                }
                                                else
                                                {
                                                    sDay2 = "31";
                                                    sMonth1 = strMonthsNameArray[9];
                                                    sMonth2 = strMonthsNameArray[11];
                                                    iMonth1 = 10;
                                                    iMonth2 = 12;
                                                }

                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "THIS_YEAR":
                                                // The whole current calendar year, from the first of
                                                // January to the thirty-first of December.
                                                sDay1 = "1";
                                                sDay2 = "31";
                                                sMonth1 = strMonthsNameArray[0];
                                                sMonth2 = strMonthsNameArray[11];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth1 = 1;
                                                iMonth2 = 12;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "THIS_WEEK_TO_DATE":
                                                // The end is read from today before dtToday is moved
                                                // back to Monday; on a Monday the offset is zero and
                                                // the range is that single day.
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                iMonth2 = dtToday.Month;

                                                dow = dtToday.DayOfWeek;
                                                iDaysToAdd = -(((int)dow + 6) % 7);
                                                dtToday = dtToday.AddDays(iDaysToAdd);

                                                sDay1 = dtToday.Day.ToString();
                                                sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear1 = dtToday.Year.ToString();
                                                iMonth1 = dtToday.Month;

                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;

                                                break;
                                            case "THIS_MONTH_TO_DATE":
                                                // From the first of the current month up to today.
                                                sDay1 = "1";
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth1 = sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth2 = iMonth1 = dtToday.Month;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "THIS_QUARTER_TO_DATE":
                                                // Starts on day 1 of the current quarter's first
                                                // month and ends today; in month 8 the start month
                                                // is 7, July.
                                                sDay1 = "1";
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth2 = dtToday.Month;
                                                iDaysToAdd = dtToday.Month;
                                                switch (iDaysToAdd)
                                                {
                                                    case 1:
                                                    case 2:
                                                    case 3:
                                                        sMonth1 = strMonthsNameArray[0];
                                                        iMonth1 = 1;
                                                        break;
                                                    case 4:
                                                    case 5:
                                                    case 6:
                                                        sMonth1 = strMonthsNameArray[3];
                                                        iMonth1 = 4;

                                                        break;
                                                    case 7:
                                                    case 8:
                                                    case 9:
                                                        sMonth1 = strMonthsNameArray[6];
                                                        iMonth1 = 7;
                                                        break;
                                                    default:
                                                        sMonth1 = strMonthsNameArray[9];
                                                        iMonth1 = 10;
                                                        break;
                                                }
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "THIS_YEAR_TO_DATE":
                                                sDay1 = "1";
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth1 = strMonthsNameArray[0];
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth1 = 1;
                                                iMonth2 = dtToday.Month;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "LAST_WEEK":
                                                dow = dtToday.DayOfWeek;

                                                // Seven days further back than this week's Monday,
                                                // so from a Wednesday (offset 2) it goes back 9 days
                                                // to the previous Monday; the end is then sized by
                                                // DaysInWeek as in THIS_WEEK.
                                                iDaysToAdd = -(((int)dow + 6) % 7) - 7;

                                                dtToday = dtToday.AddDays(iDaysToAdd);

                                                if (sDaysInWeek != null && sDaysInWeek.Length > 0)
                                                {
                                                    try
                                                    {
                                                        iDaysToAdd = Convert.ToInt16(sDaysInWeek) - 1;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        iDaysToAdd = 6;
                                                    }
                                                }

                                                sDay1 = dtToday.Day.ToString();
                                                sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear1 = dtToday.Year.ToString();
                                                iMonth1 = dtToday.Month;

                                                dtToday = dtToday.AddDays(iDaysToAdd);

                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                iMonth2 = dtToday.Month;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "LAST_MONTH":
                                                //day2 = last day of the last month in number
                                                //Month2 = last month from the current date
                                                dtToday = dtToday.AddMonths(-1);

                                                // After AddMonths(-1) the month and year roll back
                                                // together, so in January this covers all of
                                                // December of the previous year.
                                                sDay1 = "1";
                                                sDay2 = DateTime.DaysInMonth(dtToday.Year, dtToday.Month).ToString();
                                                sMonth2 = sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = sYear1 = dtToday.Year.ToString();
                                                iMonth2 = iMonth1 = dtToday.Month;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "LAST_QUARTER":
                                                // Stepping back three months before picking the
                                                // quarter also moves into the previous year when
                                                // needed: in month 2 the date falls in month 11 of
                                                // last year, giving 1 October to 31 December of that
                                                // year.
                                                dtToday = dtToday.AddMonths(-3);

                                                sDay1 = "1";
                                                sYear2 = sYear1 = dtToday.Year.ToString();

                                                iDaysToAdd = dtToday.Month;
                                                if (iDaysToAdd <= 3)
                                                {
                                                    sDay2 = "31";
                                                    sMonth1 = strMonthsNameArray[0];
                                                    sMonth2 = strMonthsNameArray[2];
                                                    iMonth1 = 1;
                                                    iMonth2 = 3;
                                                }
                                                else if (iDaysToAdd <= 6)
                                                {
                                                    sDay2 = "30";
                                                    sMonth1 = strMonthsNameArray[3];
                                                    sMonth2 = strMonthsNameArray[5];
                                                    iMonth1 = 4;
                                                    iMonth2 = 6;
                                                }
                                                else if (iDaysToAdd <= 9)
                                                {
                                                    sDay2 = "30";
                                                    sMonth1 = strMonthsNameArray[6];
                                                    sMonth2 = strMonthsNameArray[8];
                                                    iMonth1 = 7;
                                                    iMonth2 = 9;
                                                }
                                                else
                                                {
                                                    sDay2 = "31";
                                                    sMonth1 = strMonthsNameArray[9];
                                                    sMonth2 = strMonthsNameArray[11];
                                                    iMonth1 = 10;
                                                    iMonth2 = 12;
                                                }
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "LAST_YEAR":
                                                // iDaysToAdd holds the previous year number here,
                                                // and the range covers all of that year.
                                                iDaysToAdd = dtToday.Year - 1;
                                                sDay1 = "1";
                                                sDay2 = "31";
                                                sMonth1 = strMonthsNameArray[0];
                                                sMonth2 = strMonthsNameArray[11];
                                                sYear2 = sYear1 = iDaysToAdd.ToString();
                                                iMonth1 = 1;
                                                iMonth2 = 12;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "LAST_WEEK_TO_DATE":
                                                // From the previous week's Monday up to today, whose
                                                // parts are read first; on a Wednesday the start is
                                                // 9 days back.
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                iMonth2 = dtToday.Month;

                                                dow = dtToday.DayOfWeek;

                                                iDaysToAdd = -(((int)dow + 6) % 7) - 7;
                                                dtToday = dtToday.AddDays(iDaysToAdd);

                                                sDay1 = dtToday.Day.ToString();
                                                sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear1 = dtToday.Year.ToString();
                                                iMonth1 = dtToday.Month;


                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "LAST_MONTH_TO_DATE":
                                                // Ends today and starts on the first of the previous
                                                // month; in January the start is 1 December of the
                                                // previous year, because the year is read after
                                                // AddMonths.
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                iMonth2 = dtToday.Month;


                                                sDay1 = "1";
                                                dtToday = dtToday.AddMonths(-1);

                                                sYear1 = dtToday.Year.ToString();
                                                sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                iMonth1 = dtToday.Month;

                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;

                                                break;
                                            case "LAST_QUARTER_TO_DATE":
                                                // Ends today and starts on day 1 of the quarter
                                                // containing the date three months back; in month 5
                                                // that date is in month 2, so the range starts on 1
                                                // January.
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                iMonth2 = dtToday.Month;

                                                dtToday = dtToday.AddMonths(-3);

                                                sDay1 = "1";
                                                sYear1 = dtToday.Year.ToString();
                                                iDaysToAdd = dtToday.Month;
                                                switch (iDaysToAdd)
                                                {
                                                    case 1:
                                                    case 2:
                                                    case 3:
                                                        sMonth1 = strMonthsNameArray[0];
                                                        iMonth1 = 1;
                                                        break;
                                                    case 4:
                                                    case 5:
                                                    case 6:
                                                        sMonth1 = strMonthsNameArray[3];
                                                        iMonth1 = 4;
                                                        break;
                                                    case 7:
                                                    case 8:
                                                    case 9:
                                                        sMonth1 = strMonthsNameArray[6];
                                                        iMonth1 = 7;
                                                        break;
                                                    default:
                                                        sMonth1 = strMonthsNameArray[9];
                                                        iMonth1 = 10;
                                                        break;
                                                }

                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "LAST_YEAR_TO_DATE":
                                                // From the first of January of the previous year up
                                                // to today.
                                                iDaysToAdd = dtToday.Year - 1;
                                                sDay1 = "1";
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth1 = strMonthsNameArray[0];
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                sYear1 = iDaysToAdd.ToString();
                                                iMonth1 = 1;
                                                iMonth2 = dtToday.Month;
                                                sDRFromDate = sDay1 + " " + sMonth1 + " " + sYear1;
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                break;
                                            case "CUSTOM_RANGE":
                                                // current day
                                                sDay2 = dtToday.Day.ToString();
                                                sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear2 = dtToday.Year.ToString();
                                                sDRToDate = sDay2 + " " + sMonth2 + " " + sYear2;
                                                iMonth2 = dtToday.Month;

                                                // Based upon the configured number of days, we'll subract that
                                                // many days from the current date.
                                                sDayRange = xpFieldsIter.Current.GetAttribute("DayRange", "");

                                                // A DayRange of 30 moves the start 30 days back; a
                                                // value that cannot be parsed resets the start to
                                                // the current moment, giving a one-day range, and a
                                                // missing DayRange means 7 days back.
                                                if (sDayRange != null && sDayRange.Length > 0)
                                                {
                                                    try
                                                    {
                                                        iDaysToAdd = -Convert.ToInt16(sDayRange);
                                                        dtToday = dtToday.AddDays(iDaysToAdd);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        iDaysToAdd = 0;
                                                        dtToday = System.DateTime.Now;
                                                    }
                                                }
                                                else
                                                {
                                                    dtToday = dtToday.AddDays(-7);
                                                }

                                                sDay1 = dtToday.Day.ToString();
                                                sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                sYear1 = dtToday.Year.ToString();
                                                iMonth1 = dtToday.Month;

                                                // Built from dtToday directly, giving the same day,
                                                // month name and year text as the other cases.
                                                sDRFromDate = string.Concat(new object[] { dtToday.Day, " ", strMonthsNameArray[dtToday.Month - 1], " ", dtToday.Year });

                                                break;
                                            case "CUSTOM_DATE_RANGE":
                                                // Both attributes must be present and parse with
                                                // Convert.ToDateTime under the current culture. The
                                                // FromDate and ToDate texts keep the attribute
                                                // strings as configured, while the day, month and
                                                // year attributes come from the parsed values.
                                                sDRFromDate = xpFieldsIter.Current.GetAttribute("FromDate", "");
                                                sDRToDate = xpFieldsIter.Current.GetAttribute("ToDate", "");
                                                if ((sDRFromDate != null && sDRFromDate != "") && (sDRToDate != null && sDRToDate != ""))
                                                {
                                                    try
                                                    {
                                                        dtToday = Convert.ToDateTime(sDRFromDate);
                                                        sDay1 = dtToday.Day.ToString();
                                                        sMonth1 = strMonthsNameArray[dtToday.Month - 1];
                                                        sYear1 = dtToday.Year.ToString();
                                                        iMonth1 = dtToday.Month;

                                                        dtToday = Convert.ToDateTime(sDRToDate);
                                                        sDay2 = dtToday.Day.ToString();
                                                        sMonth2 = strMonthsNameArray[dtToday.Month - 1];
                                                        sYear2 = dtToday.Year.ToString();
                                                        iMonth2 = dtToday.Month;
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        // A FromDate or ToDate that Convert.ToDateTime
                                                        // cannot read blanks the whole range rather than
                                                        // writing half of it.
                                                        sDRFromDate = sDRToDate = "";
                                                        sDay1 = sMonth1 = sYear1 = sDay2 = sMonth2 = sYear2 = "";
                                                    }
                                                }
                                                else
                                                {
                                                    sDRFromDate = sDRToDate = "";
                                                    sDay1 = sMonth1 = sYear1 = sDay2 = sMonth2 = sYear2 = "";
                                                }
                                                break;
                                            default:
                                                // An unrecognised macro name blanks every part, so
                                                // the field gets only the closing ' >' and no value.
                                                sDRFromDate = sDRToDate = "";
                                                sDay1 = sMonth1 = sYear1 = sDay2 = sMonth2 = sYear2 = "";
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // No macro configured: blanking both dates makes the check
                                        // below write only the closing ' >'.
                                        sDRFromDate = sDRToDate = "";
                                        sDay1 = sMonth1 = sYear1 = sDay2 = sMonth2 = sYear2 = "";
                                    }

                                    // Only a complete range is emitted: the From and To attributes
                                    // go into the still-open start tag, which is then closed,
                                    // followed by a <Value> holding both date texts. For
                                    // THIS_QUARTER in month 5 this writes FromDay 1, FromMonth 4,
                                    // ToDay 30 and ToMonth 6, with the current year twice.
                                    if (sDRFromDate != "" && sDRToDate != "")
                                    {
                                        sbFormInputXML.Append(" FromDay=\"" + sDay1 + "\" ");
                                        sbFormInputXML.Append(" FromMonth=\"" + iMonth1.ToString() + "\" ");
                                        sbFormInputXML.Append(" FromYear=\"" + sYear1 + "\" ");
                                        sbFormInputXML.Append(" ToDay=\"" + sDay2 + "\" ");
                                        sbFormInputXML.Append(" ToMonth=\"" + iMonth2.ToString() + "\" ");
                                        sbFormInputXML.Append(" ToYear=\"" + sYear2 + "\" ");
                                        sbFormInputXML.Append(" >");
                                        sbFormInputXML.Append(" <Value> <FromDate>" + sDRFromDate + "</FromDate>");
                                        sbFormInputXML.Append(" <ToDate>" + sDRToDate + "</ToDate> </Value>");
                                    }
                                    else
                                    {
                                        sbFormInputXML.Append(" >");
                                    }
                                }
                                else if (UIType == "CALENDAR")
                                {
                                    // A CALENDAR without target data has no default to compute, so
                                    // its start tag is just closed.
                                    sbFormInputXML.Append(" >");
                                }
                            }

                            // This DEFAULTVALUE fallback applies only when no target data was
                            // supplied; with data, the fallback after an empty AssignDataToField
                            // result above already handled it.
                            sDefaultValue = xpFieldsIter.Current.GetAttribute("DEFAULTVALUE", "");
                            if (!(string.IsNullOrEmpty(sDefaultValue)) && xpTOCollection == null)
                            {
                                switch (UIType)
                                {
                                    case "TEXTAREA":
                                    case "EDITBOX":
                                        sbFormInputXML.Append("<Value>");
                                        sbFormInputXML.Append(sDefaultValue);
                                        sbFormInputXML.Append("</Value>");
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Currency UItype has shwo currency attribute
                    if (UIType == "CURRENCY")
                    {
                        if (xpFieldsIter.Current.GetAttribute("ShowCurrency", "").ToUpper() == "FALSE")
                        {
                            sbFormInputXML.Append(" ShowCurrency=\"FALSE\" ");
                        }
                        else
                        {
                            sbFormInputXML.Append(" ShowCurrency=\"TRUE\" ");
                        }
                    }

                    // Same closing rule as in the EDIT branch: calendars stay open and are closed
                    // below once it is known whether any data was found.
                    if (UIType != "CALENDAR" && UIType != "RANGECALENDAR")
                    {
                        sbFormInputXML.Append(" >");
                    }

                    // Cleared so a default value is only used when it was read for this field in
                    // the branches below.
                    sDefaultValue = null;

                    if (UIType != "SUBFORM")
                    {
                        if (xpTOCollection != null)
                        {
                            // Target data, when supplied, is assigned here exactly as in the EDIT
                            // branch, with the same arguments and a fresh output builder.
                            xpDisplayLayout = xpFieldsIter.Current.SelectSingleNode("DISPLAYLAYOUT");
                            sbAssignDataToField = new StringBuilder();

                            AssignDataToField(Mode, ref xpTOCollection, UIType, TargetObjectType, TargetObjectName,
                                FieldName, Name, ObjectType, ObjectTypeName, RelationShipName, ref sbAssignDataToField, Seperator, sFileCount,
                                sTargetPathList, sFileLabelList, xpFieldsIter, xpDisplayLayout, PrimaryKeyField, xpRelEntities, xpRelFacets, FilterNHID);

                            if (!string.IsNullOrEmpty(sbAssignDataToField.ToString()))
                            {
                                sbFormInputXML.Append(sbAssignDataToField.ToString());
                            }
                            else
                            {//No data in XML
                                // With no data the calendar start tags are closed here, before any
                                // default value is added as content.
                                if (UIType == "CALENDAR" || UIType == "RANGECALENDAR")
                                {
                                    sbFormInputXML.Append(" >");
                                }

                                sDefaultValue = xpFieldsIter.Current.GetAttribute("DEFAULTVALUE", "");
                                if (!(string.IsNullOrEmpty(sDefaultValue)))
                                {
                                    switch (UIType)
                                    {
                                        case "TEXTAREA":
                                        case "EDITBOX":
                                            sbFormInputXML.Append("<Value>");
                                            sbFormInputXML.Append(sDefaultValue);
                                            sbFormInputXML.Append("</Value>");
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //No XML Data
                            if (IsUiTypeBinderOrFileBinder(UIType))
                            {
                                // Binder fields with no data get an empty binder skeleton naming
                                // the field; FieldName Docs gives
                                // <Value><FILESYSTEM><BINDER><FIELDNAME>Docs</FIELDNAME></BINDER></FILESYSTEM></Value>.
                                sbFormInputXML.AppendFormat("<Value><FILESYSTEM><BINDER><FIELDNAME>{0}</FIELDNAME></BINDER></FILESYSTEM></Value>", FieldName);
                            }

                            if (UIType == "CALENDAR" || UIType == "RANGECALENDAR")
                            {
                                sbFormInputXML.Append(" >");
                            }

                            // Without target data, TEXTAREA and EDITBOX still show a configured
                            // DEFAULTVALUE, written unescaped as a <Value> element.
                            sDefaultValue = xpFieldsIter.Current.GetAttribute("DEFAULTVALUE", "");
                            if (!(string.IsNullOrEmpty(sDefaultValue)))
                            {
                                switch (UIType)
                                {
                                    case "TEXTAREA":
                                    case "EDITBOX":
                                        sbFormInputXML.Append("<Value>");
                                        sbFormInputXML.Append(sDefaultValue);
                                        sbFormInputXML.Append("</Value>");
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                switch (UIType)
                {
                    case "DROPDOWNLIST":
                    case "CURRENCY":
                        // A field without NAMEDHIERARCHYID gets no items from this case.
                        Namedhierarchychildid = xpFieldsIter.Current.GetAttribute("NAMEDHIERARCHYID", "").ToUpper();
                        if (Namedhierarchychildid != null && Namedhierarchychildid != "")
                        {
                            // SelectedNHValue is set from the configuration's Value child, or
                            // reset to null, on every such call, so a selection left by a previous
                            // field never carries over before AddItems runs.
                            xpValueNav = xpFieldsIter.Current.SelectSingleNode("Value");
                            if (xpValueNav != null)
                            {
                                SelectedNHValue = xpValueNav.Value;
                            }
                            else
                            {
                                SelectedNHValue = null;
                            }
                            AddItems(Namedhierarchychildid, ref sbFormInputXML);
                        }
                        break;

                    case "EDITBOX":
                        // Only in create mode, and only when AutoGenerate is YES in any letter
                        // case and an ObjectSeriesID is set, is the next id in that series fetched
                        // through a new infrastructure facade bound to this session, user, tenant
                        // and language.
                        if (Mode.ToUpper() == "CREATE")
                        {
                            sAutoGenerate = null;
                            sObjectSeriesID = null;
                            sNextSeriesValue = null;
                            objInfraFacadeClass = null;
                            sAutoGenerate = xpFieldsIter.Current.GetAttribute("AutoGenerate", "").ToUpper();
                            sObjectSeriesID = xpFieldsIter.Current.GetAttribute("ObjectSeriesID", "").ToUpper();
                            if (sAutoGenerate == "YES" && (!string.IsNullOrEmpty(sObjectSeriesID)))
                            {
                                objInfraFacadeClass = new Solutions.Facade.InfrastructureFacade.InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                                sNextSeriesValue = objInfraFacadeClass.GetNextIDInSeriesByID(sObjectSeriesID, ref sAutoGeneratedValue);
                                // The generated id comes back through the ref argument; it is
                                // written as the field's <Value> only when the returned string is
                                // empty, so a non-empty return leaves the field without a
                                // generated value.
                                if (string.IsNullOrEmpty(sNextSeriesValue))
                                {
                                    sbFormInputXML.AppendFormat("<Value>{0}</Value>", sAutoGeneratedValue);
                                }
                            }
                        }
                        break;

                    case "CHECKBOX":
                    case "RADIOBUTTON":
                        // Works out where the selected values come from: xpValListNav ends up as
                        // the ValueList of the parsed AssignDataToField text (bCheckBoxSelected
                        // true), the configuration's own ValueList (false) or null.
                        bCheckBoxSelected = false;

                        Namedhierarchychildid = xpFieldsIter.Current.GetAttribute("NAMEDHIERARCHYID", "").ToUpper();

                        //Determining if check box is selected or not
                        if (sbAssignDataToField != null && !string.IsNullOrEmpty(sbAssignDataToField.ToString()) && !string.IsNullOrEmpty(Namedhierarchychildid))
                        {
                            // In create mode, data text without a <Value> is not taken as a
                            // selection, so the configured ValueList is used unselected.
                            if (Mode.ToUpper() == "CREATE" && !sbAssignDataToField.ToString().Contains("<Value>"))
                            {
                                xpValListNav = xpFieldsIter.Current.SelectSingleNode("ValueList");
                                bCheckBoxSelected = false;
                            }
                            else
                            {
                                // The text is parsed as its own XML document and ValueList is
                                // looked up at its top level, so the text must be well-formed with
                                // a single root, and only a root named ValueList yields a
                                // navigator; otherwise xpValListNav stays null.
                                objReader = new StringReader(sbAssignDataToField.ToString());
                                xpDoc = new XPathDocument(objReader);
                                xpNav = xpDoc.CreateNavigator();
                                xpValListNav = xpNav.SelectSingleNode("ValueList");
                                bCheckBoxSelected = true;
                            }
                        }
                        //On Create back there is no XML data present this was because the
                        //PressBack method was set to false and AllowCache="no" which is being implemented
                        else if (Mode.ToUpper() == "CREATE")
                        {
                            // Reached in create mode when there is no data text or no named
                            // hierarchy id; a <Value> in the text still counts as a selection.
                            if (sbAssignDataToField != null && sbAssignDataToField.ToString().Contains("<Value>"))
                            {
                                objReader = new StringReader(sbAssignDataToField.ToString());
                                xpDoc = new XPathDocument(objReader);
                                xpNav = xpDoc.CreateNavigator();
                                xpValListNav = xpNav.SelectSingleNode("ValueList");
                                bCheckBoxSelected = true;
                            }
                            else
                            {
                                xpValListNav = xpFieldsIter.Current.SelectSingleNode("ValueList");
                                bCheckBoxSelected = false;
                            }
                        }
                        else if (sbAssignDataToField != null && !string.IsNullOrEmpty(sbAssignDataToField.ToString()))
                        {
                            // Outside create mode, any data text for a field without a named
                            // hierarchy id is parsed for its ValueList.
                            objReader = new StringReader(sbAssignDataToField.ToString());
                            xpDoc = new XPathDocument(objReader);
                            xpNav = xpDoc.CreateNavigator();
                            xpValListNav = xpNav.SelectSingleNode("ValueList");
                            bCheckBoxSelected = true;
                        }

                        // Items come from the named hierarchy only when UseNamedHierarchy is YES
                        // and an id is set; with a ValueList they are marked against it, otherwise
                        // listed plain. With YES but no id, nothing is added.
                        sUseNamedHierarchy = xpFieldsIter.Current.GetAttribute("UseNamedHierarchy", "").ToUpper();
                        if (sUseNamedHierarchy != null && sUseNamedHierarchy != "" && sUseNamedHierarchy.ToUpper() == "YES")
                        {
                            if (Namedhierarchychildid != null && Namedhierarchychildid != "")
                            {
                                if (xpValListNav != null)
                                {
                                    AddItemsWithSelectedValues(Namedhierarchychildid, xpValListNav, bCheckBoxSelected, ref sbFormInputXML);
                                }
                                else
                                {
                                    AddItems(Namedhierarchychildid, ref sbFormInputXML);
                                }
                            }
                        }
                        else
                        {
                            // Without a named hierarchy, the configuration's static Item children
                            // are marked against the ValueList when one exists and at least one
                            // Item is present; a ValueList with no Item adds nothing.
                            if (xpValListNav != null)
                            {
                                if (xpFieldsIter.Current.Select("Item").Count > 0)
                                {
                                    AddStaticCBItems(xpFieldsIter, xpValListNav, bCheckBoxSelected, ref sbFormInputXML);
                                }
                            }
                            else
                            {
                                sbFormInputXML.Append(xpFieldsIter.Current.InnerXml);//hack to include item nodes in output if NH not avaialble
                            }
                        }
                        break;

                    case "SELECTEDITOPTION":
                        Namedhierarchychildid = "";
                        Namedhierarchychildid = xpFieldsIter.Current.GetAttribute("NAMEDHIERARCHYID", "").ToUpper();
                        // Items come from the named hierarchy only when ISNAMEDHIERARCHY is TRUE
                        // in any letter case. The closing </Input></Value> are appended
                        // regardless, so output written earlier for this field must have opened
                        // those elements for the result to be well-formed.
                        if (!string.IsNullOrEmpty(Namedhierarchychildid) && xpFieldsIter.Current.GetAttribute("ISNAMEDHIERARCHY", "").ToUpper() == "TRUE")
                        {
                            AddItems(Namedhierarchychildid, ref sbFormInputXML);
                        }
                        sbFormInputXML.Append("</Input>");
                        sbFormInputXML.Append("</Value>");
                        break;

                    default:
                        break;
                }

                // The configuration field's inner XML follows the generated content unchanged.
                sbFormInputXML.Append(FieldInnerXML);

                // In create mode a non-empty Default_value is added as a further <Value>, escaped
                // with TrimAndReplaceSpecialChars, after anything written above, so a field can
                // end up with more than one <Value>.
                if (string.Equals(Mode.ToUpper(), "CREATE") && !string.IsNullOrEmpty(Default_value))
                {
                    sbFormInputXML.AppendFormat("<Value>{0}</Value>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(Default_value));
                }

                // A RemoveFromNH child of the configuration node is copied whole into the field.
                if (xpFieldsIter.Current.SelectSingleNode("RemoveFromNH")!= null)
                {
                    sbFormInputXML.Append(xpFieldsIter.Current.SelectSingleNode("RemoveFromNH").OuterXml);
                }
                if (UIType == "SUBFORM")
                {
                    //Logic for handling the fka_<entityname> and C_PROPAGATED_STRUCELE

                    //For FKA_<entityname> the data is sent as part of the xpTOCollection outer xml thus it needs 
                    //to be fetched out and sent out as argument of GetFormInputXML method which internally is able to parse these datas independent
                    //of the configured relationship and the SubEntityname
                    subFormFacade = null;
                    // Reset on each call so nothing from an earlier sub-form carries over into
                    // this one.
                    sSubFormInputXML = null;
                    subIndexFieldArr = null;
                    sTempSubFormInputXML = null;

                    // Make a copy of the object since we don't want this to update the definition of this object.
                    subFormFacade = (FormFacade)this.MemberwiseClone();

                    // MemberwiseClone is a shallow copy: assigning ConfigurationXML,
                    // ConfigurationXMLType and FormName on the clone leaves this facade's fields
                    // untouched, while objects those fields refer to are shared. ConfigurationXML
                    // is cleared so the clone never reuses the parent's configuration.
                    subFormFacade.ConfigurationXML = null;

                    // When this form's configuration is inline, a nested Form element under the
                    // field supplies the sub-form's configuration as its outer XML, and
                    // SubFormName becomes the clone's FormName.
                    if (ConfigurationXMLType.ToUpper() == "INNERXML" && xpFieldsIter.Current.SelectSingleNode("Form") != null)
                    {
                        subFormFacade.ConfigurationXML = xpFieldsIter.Current.SelectSingleNode("Form").OuterXml;

                        subFormFacade.ConfigurationXMLType = "INNERXML";
                        subFormFacade.FormName = xpFieldsIter.Current.GetAttribute("SubFormName", "");
                    }

                    // Otherwise the sub-form is loaded by XMLPATH using SubFormName, with its
                    // ConfigurationXML left empty.
                    if (string.IsNullOrEmpty(subFormFacade.ConfigurationXML))
                    {
                        subFormFacade.ConfigurationXMLType = "XMLPATH";
                        subFormFacade.FormName = xpFieldsIter.Current.GetAttribute("SubFormName", "");
                    }

                    // The parent's target data is handed to the sub-form as XML text only when
                    // IsOrignalDataXML is set and data exists; in every other case the sub-form is
                    // built without data.
                    if (IsOrignalDataXML)
                    {
                        if (xpTOCollection != null)
                            sSubFormInputXML = subFormFacade.GetFormInputXML(Mode, xpTOCollection.OuterXml, out sTempSubFormInputXML, out subIndexFieldArr);
                        else
                            sSubFormInputXML = subFormFacade.GetFormInputXML(Mode, null, out sTempSubFormInputXML, out subIndexFieldArr);
                    }
                    else
                        sSubFormInputXML = subFormFacade.GetFormInputXML(Mode, null, out sTempSubFormInputXML, out subIndexFieldArr);

                    // Only a null return causes the sub-form markup from the out argument to be
                    // embedded; a non-null return leaves this field without it.
                    if (sSubFormInputXML == null)
                        sbFormInputXML.Append(sTempSubFormInputXML);
                }

                // Closes the element opened at the start; every path through the try reaches this
                // line unless an exception is thrown first.
                sbFormInputXML.Append("</Field>");
            }
            catch (Exception)
            {
                // The caller's catch turns this into the returned error text.
                throw;
            }
        }
    }
}
