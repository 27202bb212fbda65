/*
 * Walks a form's field definitions and writes each field's current value into an XML text for
 * saving or searching. Each value is read from the form control, may be replaced by a default from
 * TypeDetails, and is written in a shape chosen by its UI type. When getNSearchXML is set, the
 * same loop appends FILTER elements to sbNSearchInputXML and their ids, joined with AND and OR, to
 * FilterCombination, moving the shared FilterID counter on by one per filter. Section conditional
 * information decides whether a hidden field's value is read. File-browser entries are gathered in
 * a FILESYSTEM block appended after all field elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Text;

using Welbeza.CustomControls;
using Welbeza.ALWebServiceInterface.ALCC_FormInterface;
using Welbeza.ALWebServiceInterface.ALCC_InfraInterface;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Common Class for Form Generate and Save 
    /// </summary> 
    public partial class FormFacade : BaseFacade
    {

        #region Private Methods

        /// <summary>
        /// This method will Form input/SearchData for Save/Search
        /// </summary>
        /// <param name="Mode">Mode can be create/edit/search</param>
        /// <param name="xpFieldIter">Contains XpathExpression for Fetching Info For Form</param>
        /// <param name="sbFormOutputXML">OutPut XMl For Save/Search</param>
        /// <param name="FormCtrl">Form Instance</param>
        /// <param name="AddPrimaryKeyField">AddPrimaryKeyField</param>
        /// <param name="FilterValue">Depicts The Value </param>
        ///  <param name="RecPrimaryKeyValue">Depicts The Primary Key Field Value </param>
        private void AddDataFields(string Mode, XPathNodeIterator xpFieldIter, ref StringBuilder sbFormOutputXML, Form FormCtrl, bool AddPrimaryKeyField, string FilterValue, string RecPrimaryKeyValue, string TypeDetails)
        {

            // Element names for the date and time parts written for CALENDAR and RANGECALENDAR
            // fields. The range fields also write them with FROM and TO prefixes, as in FROMDAY or
            // TOYEAR.
            const string cStr_Day = "DAY";
            const string cStr_Month = "MONTH";
            const string cStr_Year = "YEAR";
            const string cStr_Hour = "HOUR";
            const string cStr_Minute = "MINUTE";
            const string cStr_Second = "SECOND";
            // '/' separates day, month and year inside a date part. ':' separates hour, minute and
            // second inside a time part. '$' separates the parts of a calendar value.
            const char cStr_SeperatorChar = '/';
            const char cStr_SeperatorChar1 = ':';
            const char cStr_SeperatorChar2 = '$';

            // Per-field working values declared once for the whole loop. Those that must not carry
            // over from the previous field are reset at the top of each pass. The rest are set
            // before use in the branch that reads them.
            string sFieldName = null;
            string sName = null;
            string sFieldValue = null;
            string sUIType = null;
            string sDataType = null;
            string sActualUIType = null;
            string sConjAttr = null;
            string sRelationShipName = null;
            string sIsPrimaryKey = null;
            string sCurOperator = null;
            string sBinderFileName = null;
            string sDisassociatedKeys = null;
            string sSetValueFor = null;

            string[] arrDateInfo = null;
            string[] arrCurrencyElements = null;
            string[] arrDateElements = null;
            string[] arrToDateElements = null;
            string[] arrTimeElements = null;

            // Split separator for CURRENCY and USERNAMESUGGESTIONBOX values, whose parts are
            // joined with the multi-select delimiter.
            string[] delimiter = new string[] { cStr_MultiselectDelimiter };
            
            // Text of the FromDate and ToDate elements of a RANGECALENDAR value. Both are set
            // empty when that value cannot be read.
            string sFromDateValue = null;
            string sToDateValue = null;

            string[] FromDateArray = null;
            string[] ToDateArray = null;

            string[] arrSelectedValues;

            // Scratch document used to load a RANGECALENDAR value so its FromDate and ToDate
            // children can be selected.
            XmlNode xmlNodeJoinWithDate;
            XmlDocument xmlDocJoinWithDate;

            // Collects FILEBROWSER entries during the loop. It joins the form output as one
            // FILESYSTEM block only after the last field, and only when some FILEBROWSER field had
            // a value.
            StringBuilder sbFileSystemOutputXML;
            bool bUploadFilesInFilesTable;
            FileTransfer objFileTransfer;
            // True unless the section rules below say a hidden field's value must not be read.
            bool bAddField = true;
            string sSectionOrder;
            XPathNavigator xpNavigator;
            string sSectionMode;
            string sFieldMode = null;
            string sConditionalAttr = null;
            // The field's own hidden reason and its section's hidden reason. Together with
            // sFieldMode they decide bAddField.
            string sSectionConditionalAttr = null;
       

            try
            {
                // Uppercased once, so the later Mode.Equals("EDIT") checks also match a mode
                // passed as "edit" or "Edit".
                Mode = Mode.ToUpper();
                sbFileSystemOutputXML = new StringBuilder();
                sbFileSystemOutputXML.Append("<FILESYSTEM>");

                bUploadFilesInFilesTable = false;
                // Built once from the facade's session values and shared by every FILEBROWSER
                // field in the loop.
                objFileTransfer = new FileTransfer(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

                // Each node the iterator yields is one field definition. Its attributes say how
                // the value is read and written. On sectioned forms, its grandparent element
                // carries the section's Order.
                while (xpFieldIter.MoveNext())
                {
                    // Reset for each field so that a value, section order or hidden state found
                    // for one field does not leak into the next.
                    sFieldValue = "";
                    sSectionOrder = null;
                    xpNavigator = null;
                    bAddField = true;
                    sFieldMode = null;
                    sConditionalAttr = null;
                    sSectionConditionalAttr = null;

                    // FIELDNAME becomes the element name in the output, and Name is the key for
                    // reading the value from the form, so both keep their case. The other
                    // attributes are uppercased so the comparisons below can use upper-case
                    // literals.
                    sFieldName = xpFieldIter.Current.GetAttribute("FIELDNAME", "");
                    sName = xpFieldIter.Current.GetAttribute("Name", "");
                    sUIType = xpFieldIter.Current.GetAttribute("UIType", "").ToUpper();
                    sActualUIType = xpFieldIter.Current.GetAttribute("ActualUIType", "").ToUpper();
                    sConjAttr = xpFieldIter.Current.GetAttribute("Conjunction", "").ToUpper();
                    sDataType = xpFieldIter.Current.GetAttribute("DataType", "").ToUpper();
                    sRelationShipName = xpFieldIter.Current.GetAttribute("RELATIONSHIPNAME", "").ToUpper();

                    // Section visibility is only consulted when the form has sections. Otherwise
                    // sFieldMode stays null and bAddField stays true, so the value is always read.
                    if (FormCtrl.ListOfSections != null)
                    {
                        // The clone is moved so the field iterator itself keeps its position. Two
                        // MoveToParent steps reach the section element, the field's grandparent.
                        // If the first step fails, the navigator stays on the field and the
                        // field's own Order attribute is read.
                        xpNavigator=xpFieldIter.Current.Clone();
                        if (xpNavigator.MoveToParent())
                        {
                            xpNavigator.MoveToParent();
                        }
                        // Order is one-based, hence the - 1 when indexing ListOfSections: Order 2
                        // picks ListOfSections[1].
                        sSectionOrder = xpNavigator.GetAttribute("Order", "");

                        if (FormCtrl.ListOfSections[Convert.ToInt32(sSectionOrder) - 1] != null)
                        {
                            // Finds the first conditional entry whose FieldName equals the field's
                            // Name, a case-sensitive match. It takes the entry's mode and hidden
                            // reason and the section's hidden reason. With no match, sFieldMode
                            // stays null and the field is kept.
                            for (int i = 0; i < FormCtrl.ListOfSections[Convert.ToInt32(sSectionOrder) - 1].ConditionalFieldInfo.Count; i++)
                            {

                                if (FormCtrl.ListOfSections[Convert.ToInt32(sSectionOrder) - 1].ConditionalFieldInfo[i].FieldName == sName)
                                {
                                    sSectionMode = FormCtrl.ListOfSections[Convert.ToInt32(sSectionOrder) - 1].SectionMode;
                                    sSectionConditionalAttr = FormCtrl.ListOfSections[Convert.ToInt32(sSectionOrder) - 1].SectionHiddenDueTo;
                                    sFieldMode = FormCtrl.ListOfSections[Convert.ToInt32(sSectionOrder) - 1].ConditionalFieldInfo[i].FieldMode;
                                    sConditionalAttr = FormCtrl.ListOfSections[Convert.ToInt32(sSectionOrder) - 1].ConditionalFieldInfo[i].HiddenDueTo;

                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A null section slot treats the field as editable, with no hidden
                            // reason.
                            sFieldMode = "EDIT";
                        }

                        // A hidden field's value is not read in two cases: it is hidden because of
                        // a condition, or it is hidden because of its parent while the section
                        // itself is hidden because of a condition. Hidden for any other reason, it
                        // is still read. The comparisons ignore case, and a null attribute never
                        // matches.
                        if (String.Compare(sFieldMode, "HIDDEN", true) == 0)
                        {
                            if (String.Compare(sConditionalAttr, "PARENT", true) == 0)
                            {
                                // Hidden through the parent counts only when the section's own
                                // hidden reason is a condition. A section hidden for another
                                // reason leaves the field's value read.
                                if (String.Compare(sSectionConditionalAttr, "CONDITION", true) == 0)
                                {
                                    bAddField = false;
                                }

                            }
                            else if (String.Compare(sConditionalAttr, "CONDITION", true) == 0)
                            {
                                bAddField = false;
                            }
                        }

                    }


                    sIsPrimaryKey = "";
                    sIsPrimaryKey = xpFieldIter.Current.GetAttribute("ISPRIMARYKEY", "").ToUpper();

                    // Primary-key fields are processed only when AddPrimaryKeyField is set.
                    // User-name suggestion boxes, multi-entity suggestion boxes and file browsers
                    // are processed even when marked as the key.
                    if ((AddPrimaryKeyField) || (sUIType.ToUpper() == "USERNAMESUGGESTIONBOX") || (sUIType.ToUpper() == "MULTIENTITYSUGGESTIONBOX") || (sUIType.ToUpper() == "FILEBROWSER") || (string.Compare(sIsPrimaryKey, "TRUE", true)) != 0)
                    {
                        // A field needs both its Name, to read the value, and its FIELDNAME, to
                        // name the element. Without either, nothing at all is written for it.
                        if ((sName != null) && (sName != "") && (sFieldName != null) && (sFieldName != ""))
                        {

                            // The field's own element wraps its value for every type except those
                            // IsUiTypeBinderOrFileBinder accepts and the three listed types. Those
                            // write their own relation or FILESYSTEM elements instead. The
                            // matching close tag is written after the switch under the same test.
                            if ((!IsUiTypeBinderOrFileBinder(sUIType)) && (sUIType.ToUpper() != "USERNAMESUGGESTIONBOX") && (sUIType.ToUpper() != "MULTIENTITYSUGGESTIONBOX") && (sUIType.ToUpper() != "FILEBROWSER"))
                            {
                                sbFormOutputXML.Append("<" + sFieldName + ">");
                            }

                            if (!IsUiTypeBinderOrFileBinder(sUIType))
                            {
                                // When the field is hidden by a condition, its value is not read
                                // and stays empty. An empty element is then written, unless the
                                // default-value step below fills it.
                                if(bAddField)
                                {
                                    // Without a FilterValue, the form returns the field's value
                                    // under the current field mode. With one, the value belonging
                                    // to that filter value is read, and the field mode is not
                                    // passed.
                                    if (String.IsNullOrEmpty(FilterValue))
                                    {
                                        sFieldValue = FormCtrl.GetValues(sName, GetAllValues , sFieldMode);
                                    }
                                    else
                                    {
                                        sFieldValue = FormCtrl.GetValues(sName, FilterValue);
                                    }
                                }
                            }
                            else
                            {
                                // Cleared before the call because GetBinderValues fills it by ref.
                                // The binder case of the switch then branches on that text:
                                // UPDATE, CREATE or anything else.
                                sBinderFileName = "";
                                if (String.IsNullOrEmpty(FilterValue))
                                {
                                    sFieldValue = FormCtrl.GetBinderValues(sName, ref sBinderFileName, sFieldMode, GetAllValues );
                                }
                                else
                                {
                                    sFieldValue = FormCtrl.GetBinderValues(sName, GetAllValues , FilterValue, ref sBinderFileName);
                                }
                            }

                            // Called with the raw attribute values, not the uppercased copies, for
                            // every processed field. This includes a hidden field whose value was
                            // not read and is still empty.
                            if (GetOnlyChangedFieldValues)
                                CheckForFieldValueChanged(xpFieldIter.Current.GetAttribute("RELATIONSHIPNAME", ""), xpFieldIter.Current.GetAttribute("OBJECTTYPENAME", ""), xpFieldIter.Current.GetAttribute("FIELDNAME", ""), sUIType, sFieldValue, sDataType);


                            // A stored default is used only when the field gave no value, no
                            // record key was passed, and no search XML is being built. With a
                            // record key or in a search, an empty field stays empty.
                            if (String.IsNullOrEmpty(sFieldValue) && String.IsNullOrEmpty(RecPrimaryKeyValue) && !getNSearchXML)
                            {
                                if (sDataType.ToUpper() != "BOOLEAN" || sDataType.ToUpper() == "DATETIME")
                                {
                                    XPathDocument xpd = null;
                                    XPathNavigator xpn = null;
                                    if (!String.IsNullOrEmpty(TypeDetails))
                                    {
                                        // TypeDetails is parsed as XML text. The FIELD whose
                                        // FIELDNAME child text equals this field's FIELDNAME is
                                        // looked up.
                                        xpd = new XPathDocument(new System.IO.StringReader(TypeDetails));
                                        xpn = xpd.CreateNavigator();
                                        xpn = xpn.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD [FIELDNAME/text()='" + sFieldName + "']");

                                        if (xpn != null)
                                        {
                                            // The DEFAULTVALUE child's text, when that child
                                            // exists, replaces the empty value. A field without a
                                            // DEFAULTVALUE keeps its empty value.
                                            xpn = xpn.SelectSingleNode("DEFAULTVALUE");
                                            if (xpn != null)
                                            {
                                                sFieldValue = xpn.Value;

                                                // Non-empty numeric defaults are run through the
                                                // form's GetFormattedValue for this field before
                                                // use. An empty default is left as it is.
                                                if (sDataType.ToUpper() == "FLOAT" || sDataType.ToUpper() == "INTEGER")
                                                {
                                                    if (!String.IsNullOrEmpty(sFieldValue))
                                                    {
                                                        sFieldValue = FormCtrl.GetFormattedValue(sName, sFieldValue);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // sUIType is already uppercased, so the case labels are upper-case.
                            // Most cases write inside the open field element. The binder,
                            // suggestion-box and file-browser cases write standalone elements.
                            switch (sUIType)
                            {
                                case "CALENDAR":
                                    {
                                        if (sFieldValue != null && sFieldValue != "")
                                        {
                                            // The value passes through TrimAndReplaceSpecialChars
                                            // and is then split on '$'. Part 1 is the date and
                                            // part 2 the time; part 0 is not used. For a value
                                            // shaped p$d/m/y$h:n:s, DAY gets d, MONTH m, YEAR y,
                                            // HOUR h, MINUTE n and SECOND s.
                                            arrDateInfo = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sFieldValue).Split(cStr_SeperatorChar2);

                                            // Both the date and the time parts must be present and
                                            // non-empty. Otherwise nothing is written, and the
                                            // field element stays empty.
                                            if ((arrDateInfo != null) && (arrDateInfo.Length >= 3) && (arrDateInfo[1] != null) && (arrDateInfo[1] != "") && (arrDateInfo[2] != null) && (arrDateInfo[2] != ""))
                                            {
                                                arrDateElements = arrDateInfo[1].Split(cStr_SeperatorChar);
                                                arrTimeElements = arrDateInfo[2].Split(cStr_SeperatorChar1);

                                                // Each part must split into at least three pieces; a
                                                // date without a full time, or the reverse, writes
                                                // nothing. Pieces after the third are ignored.
                                                if ((arrDateElements != null) && (arrDateElements.Length >= 3) && (arrTimeElements != null) && (arrTimeElements.Length >= 3))
                                                {
                                                    sbFormOutputXML.Append("<" + cStr_Day + ">");
                                                    sbFormOutputXML.Append(arrDateElements[0]);
                                                    sbFormOutputXML.Append("</" + cStr_Day + ">");

                                                    sbFormOutputXML.Append("<" + cStr_Month + ">");
                                                    sbFormOutputXML.Append(arrDateElements[1]);
                                                    sbFormOutputXML.Append("</" + cStr_Month + ">");

                                                    sbFormOutputXML.Append("<" + cStr_Year + ">");
                                                    sbFormOutputXML.Append(arrDateElements[2]);
                                                    sbFormOutputXML.Append("</" + cStr_Year + ">");

                                                    sbFormOutputXML.Append("<" + cStr_Hour + ">");
                                                    sbFormOutputXML.Append(arrTimeElements[0]);
                                                    sbFormOutputXML.Append("</" + cStr_Hour + ">");

                                                    sbFormOutputXML.Append("<" + cStr_Minute + ">");
                                                    sbFormOutputXML.Append(arrTimeElements[1]);
                                                    sbFormOutputXML.Append("</" + cStr_Minute + ">");

                                                    sbFormOutputXML.Append("<" + cStr_Second + ">");
                                                    sbFormOutputXML.Append(arrTimeElements[2]);
                                                    sbFormOutputXML.Append("</" + cStr_Second + ">");

                                                    // In a search, the same six parts become one EQUALTO
                                                    // filter. The id goes into FilterCombination before
                                                    // FilterID++ runs in the format arguments, so both
                                                    // use one number. With FilterID 3, FilterCombination
                                                    // gains " AND (3)", the filter gets FILTERID 3, and
                                                    // FilterID becomes 4.
                                                    if (getNSearchXML)
                                                    {
                                                        FilterCombination.AppendFormat(" AND ({0})", FilterID);
                                                        sbNSearchInputXML.AppendFormat("<FILTER>\r\n" +
                                                                "                            \t\t\t\t                    <EXPRESSION>{0}</EXPRESSION>\r\n" +
                                                                "\t\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                                                "\t\t\t\t                                                <EXPRESSIONVALUE><VALUE>\r\n" +
                                                                "                                                                    <DAY>{1}</DAY>\r\n" +
                                                                "\t\t\t\t\t\t                                            <MONTH>{2}</MONTH>\r\n" +
                                                                "\t\t\t\t\t\t                                            <YEAR>{3}</YEAR>\r\n" +
                                                                "                                                                    <HOUR>{4}</HOUR>\r\n" +
                                                                "                                                                    <MINUTE>{5}</MINUTE>\r\n" +
                                                                "                                                                    <SECOND>{6}</SECOND>\r\n" +
                                                                "                                                                </VALUE></EXPRESSIONVALUE>\r\n" +
                                                                "\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                                "                                                                <FILTERID>{7}</FILTERID>", sFieldName, arrDateElements[0], arrDateElements[1], arrDateElements[2], arrTimeElements[0], arrTimeElements[1], arrTimeElements[2], FilterID++);
                                                        // The RELATIONSHIPNAME element is added only for
                                                        // fields that carry that attribute, inside the
                                                        // FILTER element before its close tag.
                                                        if (!String.IsNullOrEmpty(sRelationShipName))
                                                        {
                                                            sbNSearchInputXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", sRelationShipName);

                                                        }
                                                        sbNSearchInputXML.Append("</FILTER>");

                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case "RANGECALENDAR":
                                    {
                                        if (sFieldValue != null && sFieldValue != "")
                                        {
                                            try
                                            {
                                                // The value is an XML fragment. It is loaded as the
                                                // children of a FieldValue wrapper element so
                                                // FromDate and ToDate can be selected by name.
                                                xmlDocJoinWithDate = new XmlDocument();
                                                xmlNodeJoinWithDate = xmlDocJoinWithDate.CreateElement("FieldValue");
                                                xmlDocJoinWithDate.AppendChild(xmlNodeJoinWithDate);
                                                xmlNodeJoinWithDate.InnerXml = sFieldValue;
                                                sFromDateValue = xmlNodeJoinWithDate.SelectSingleNode("FromDate").InnerText;
                                                sToDateValue = xmlNodeJoinWithDate.SelectSingleNode("ToDate").InnerText;
                                            }
                                            catch (Exception)
                                            {
                                                // Malformed XML, or a missing FromDate or ToDate
                                                // element, sets both dates empty. In the missing
                                                // case, SelectSingleNode returns null and InnerText
                                                // throws. The field is then written with no range
                                                // and makes no filter.
                                                sFromDateValue = sToDateValue = "";
                                            }
                                            if (sFromDateValue != null && sFromDateValue != "")
                                            {

                                                // Each date is split on '$', and part 1 is split on
                                                // '/'. Only day, month and year are used; any
                                                // further part of the text is ignored.
                                                FromDateArray = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sFromDateValue).Split(cStr_SeperatorChar2);

                                                // Only one '$' is needed here, unlike CALENDAR,
                                                // which also needs a time part.
                                                if (FromDateArray != null && FromDateArray.Length >= 2)
                                                {

                                                    arrDateElements = FromDateArray[1].Split(cStr_SeperatorChar);

                                                    if ((arrDateElements != null) && (arrDateElements.Length >= 3))
                                                    {
                                                        // The from-date is written twice: once grouped as
                                                        // DateFrom with DAY, MONTH and YEAR children, and
                                                        // once as the flat FROMDAY, FROMMONTH and FROMYEAR
                                                        // elements.
                                                        sbFormOutputXML.Append("<DateFrom>");

                                                        sbFormOutputXML.Append("<" + cStr_Day + ">" + arrDateElements[0] + "</" + cStr_Day + ">");
                                                        sbFormOutputXML.Append("<" + cStr_Month + ">" + arrDateElements[1] + "</" + cStr_Month + ">");
                                                        sbFormOutputXML.Append("<" + cStr_Year + ">" + arrDateElements[2] + "</" + cStr_Year + ">");

                                                        sbFormOutputXML.Append("</DateFrom>");

                                                        sbFormOutputXML.Append("<FROM" + cStr_Day + ">" + arrDateElements[0] + "</FROM" + cStr_Day + ">");
                                                        sbFormOutputXML.Append("<FROM" + cStr_Month + ">" + arrDateElements[1] + "</FROM" + cStr_Month + ">");
                                                        sbFormOutputXML.Append("<FROM" + cStr_Year + ">" + arrDateElements[2] + "</FROM" + cStr_Year + ">");
                                                    }
                                                }
                                            }

                                            if (sToDateValue != null && sToDateValue != "")
                                            {

                                                ToDateArray = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sToDateValue).Split(cStr_SeperatorChar2);


                                                // The to-date goes through the same split and checks
                                                // as the from-date, each end on its own. One end can
                                                // be written while the other is missing.
                                                if (ToDateArray != null && ToDateArray.Length >= 2)
                                                {

                                                    arrToDateElements = ToDateArray[1].Split(cStr_SeperatorChar);

                                                    if ((arrToDateElements != null) && (arrToDateElements.Length >= 3))
                                                    {

                                                        // The to-date is written in the same two ways: as
                                                        // DateTo, and as the flat TODAY, TOMONTH and TOYEAR
                                                        // elements.
                                                        sbFormOutputXML.Append("<DateTo>");

                                                        sbFormOutputXML.Append("<" + cStr_Day + ">" + arrToDateElements[0] + "</" + cStr_Day + ">");
                                                        sbFormOutputXML.Append("<" + cStr_Month + ">" + arrToDateElements[1] + "</" + cStr_Month + ">");
                                                        sbFormOutputXML.Append("<" + cStr_Year + ">" + arrToDateElements[2] + "</" + cStr_Year + ">");

                                                        sbFormOutputXML.Append("</DateTo>");

                                                        sbFormOutputXML.Append("<TO" + cStr_Day + ">" + arrToDateElements[0] + "</TO" + cStr_Day + ">");
                                                        sbFormOutputXML.Append("<TO" + cStr_Month + ">" + arrToDateElements[1] + "</TO" + cStr_Month + ">");
                                                        sbFormOutputXML.Append("<TO" + cStr_Year + ">" + arrToDateElements[2] + "</TO" + cStr_Year + ">");


                                                    }
                                                }
                                            }

                                            // One search filter covers the whole range, and its
                                            // operator depends on which ends were given. Both
                                            // dates give INRANGE, only the from-date
                                            // GREATERTHANEQUALTO, and only the to-date
                                            // LESSTHANEQUALTO.
                                            if (getNSearchXML && (!String.IsNullOrEmpty(sFromDateValue) || !String.IsNullOrEmpty(sToDateValue)))
                                            {
                                                string strOperator = null;
                                                if (!String.IsNullOrEmpty(sFromDateValue) && !String.IsNullOrEmpty(sToDateValue))
                                                {
                                                    strOperator = "INRANGE";
                                                }
                                                else if (!String.IsNullOrEmpty(sFromDateValue))
                                                {
                                                    strOperator = "GREATERTHANEQUALTO";
                                                }
                                                else if (!String.IsNullOrEmpty(sToDateValue))
                                                {
                                                    strOperator = "LESSTHANEQUALTO";
                                                }
                                                FilterCombination.AppendFormat(" AND ({0})", FilterID);
                                                sbNSearchInputXML.AppendFormat("<FILTER>\r\n" +
                                                            "                            \t\t\t\t                    <EXPRESSION>{0}</EXPRESSION>\r\n" +
                                                            "\t\t\t\t                                                <OPERATOR>{1}</OPERATOR>\r\n" +
                                                            "\t\t\t\t                                                <EXPRESSIONVALUE>", sFieldName, strOperator);


                                                // The from-date is the first VALUE, and the to-date
                                                // is the VALUE with Order="2". With only one end
                                                // given, the filter holds only that VALUE.
                                                if (!String.IsNullOrEmpty(sFromDateValue) && arrDateElements != null && arrDateElements.Length >= 3)
                                                {
                                                    sbNSearchInputXML.AppendFormat("<VALUE>\r\n" +
                                                                    "                                                                    <DAY>{0}</DAY>\r\n" +
                                                                    "\t\t\t\t\t\t                                            <MONTH>{1}</MONTH>\r\n" +
                                                                    "\t\t\t\t\t\t                                            <YEAR>{2}</YEAR>\r\n" +
                                                                "                                                                </VALUE>", arrDateElements[0], arrDateElements[1], arrDateElements[2]);
                                                }

                                                if (!String.IsNullOrEmpty(sToDateValue) && arrToDateElements != null && arrToDateElements.Length >= 3)
                                                {

                                                    sbNSearchInputXML.Append("<VALUE Order=\"2\">");
                                                    sbNSearchInputXML.AppendFormat("<DAY>{0}</DAY>\r\n" +
                                                                    "\t\t\t\t\t                                            <MONTH>{1}</MONTH>\r\n" +
                                                                    "\t\t\t\t\t                                            <YEAR>{2}</YEAR>\r\n" +
                                                                "                                                            </VALUE>", arrToDateElements[0], arrToDateElements[1], arrToDateElements[2]);

                                                }

                                                // FilterID++ here closes the filter. The id used in
                                                // FilterCombination above matches the FILTERID, and
                                                // the next filter gets the next number.
                                                sbNSearchInputXML.AppendFormat("</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                            "                                                                <FILTERID>{0}</FILTERID>", FilterID++);
                                                if (!String.IsNullOrEmpty(sRelationShipName))
                                                {
                                                    sbNSearchInputXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", sRelationShipName);

                                                }
                                                sbNSearchInputXML.Append("</FILTER>");
                                            }
                                        }

                                        break;
                                    }
                                case "CURRENCY":
                                    {
                                        if (sFieldValue != null && sFieldValue != "")
                                        {
                                            // The value holds the currency and the amount joined
                                            // by the multi-select delimiter. With fewer than two
                                            // parts nothing is written; the break leaves the
                                            // switch, and the field's close tag is still written
                                            // after it.
                                            arrCurrencyElements = sFieldValue.Split(delimiter, StringSplitOptions.None);

                                            if ((arrCurrencyElements == null) || (arrCurrencyElements.Length < 2))
                                            {
                                                break;
                                            }

                                            // Part 0 becomes CURRENCY and part 1 becomes AMOUNT.
                                            // Each passes through TrimAndReplaceSpecialChars.
                                            // Parts after the second are ignored.
                                            if (arrCurrencyElements[0] != null)
                                            {
                                                sbFormOutputXML.Append("<CURRENCY>");
                                                sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(arrCurrencyElements[0]));
                                                sbFormOutputXML.Append("</CURRENCY>");
                                            }

                                            if (arrCurrencyElements[1] != null)
                                            {
                                                sbFormOutputXML.Append("<AMOUNT>");
                                                sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(arrCurrencyElements[1]));
                                                sbFormOutputXML.Append("</AMOUNT>");
                                            }

                                        }

                                        break;
                                    }
                                case "TIMEPICKER":
                                    {
                                        if (sFieldValue != null && sFieldValue != "")
                                        {
                                            // A time value is appended as it comes, without the
                                            // special-character handling the other types get. It
                                            // makes no search filter.
                                            sbFormOutputXML.Append(sFieldValue);
                                        }

                                        break;
                                    }
                                // Multi-select and check-box values are stored as delimited text
                                // when saved. In a search, they become one filter per selected
                                // value.
                                case "MULTISELECT":
                                case "CHECKBOX":
                                    {
                                        if (sFieldValue != null && sFieldValue != "")
                                        {
                                            // Starts empty, so a Boolean field in a search, which
                                            // is not split, produces no filters in the loop below.
                                            arrSelectedValues = new string[0];

                                            if (!getNSearchXML)
                                            {
                                                if (sDataType.ToUpper() != "BOOLEAN")
                                                {
                                                    // For a save, a non-Boolean value such as "a, b" is
                                                    // split on commas and on the delimiter, then
                                                    // trimmed. ConvertSeparatorToDelimiterSeparator
                                                    // rebuilds it as D+a+D+b+D, with D the multi-select
                                                    // delimiter. Empty parts are dropped from the stored
                                                    // text.
                                                    ConvertSeparatorToDelimiterSeparator(sFieldValue, cStr_MultiselectDelimiter, out sFieldValue, out arrSelectedValues, false);
                                                }
                                                else
                                                {
                                                    if (String.IsNullOrEmpty(sFieldValue))
                                                    {
                                                        sFieldValue = "0";
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                string strFilterValue = null;
                                                string strLikeValue = null;

                                                if (sDataType.ToUpper() != "BOOLEAN")
                                                {
                                                    // For a search, empty parts are removed at the
                                                    // split. A part of only spaces survives the split
                                                    // and is trimmed to empty afterwards, which is why
                                                    // the loop below still skips empty entries.
                                                    ConvertSeparatorToDelimiterSeparator(sFieldValue, cStr_MultiselectDelimiter, out sFieldValue, out arrSelectedValues, true);
                                                }

                                                // Each selected value becomes its own filter. When
                                                // the underlying control is not a drop-down list or
                                                // radio button, values are matched with LIKE and
                                                // joined with OR, or with the field's Conjunction
                                                // when it has one.
                                                foreach (string K in arrSelectedValues)
                                                {
                                                    if (String.Compare(sActualUIType, "DROPDOWNLIST", true) != 0 && String.Compare(sActualUIType, "RADIOBUTTON", true) != 0)
                                                    {
                                                        if (!String.IsNullOrEmpty(K))
                                                        {
                                                            // The first value opens the group with its bare id.
                                                            // Each later value adds its joiner and id.
                                                            if (String.IsNullOrEmpty(strFilterValue))
                                                            {
                                                                strFilterValue = "(" + FilterID + ")";
                                                            }
                                                            else
                                                            {
                                                                if (String.IsNullOrEmpty(sConjAttr))
                                                                {
                                                                    strFilterValue = strFilterValue + " OR (" + FilterID + ")";
                                                                }
                                                                else
                                                                {
                                                                    strFilterValue = strFilterValue + " " + sConjAttr + " (" + FilterID + ")";
                                                                }
                                                            }
                                                            // With an ActualUIType set, the value is wrapped in
                                                            // the delimiter, the way each entry sits inside a
                                                            // stored delimited value. Without one, the bare
                                                            // value is matched.
                                                            if (!String.IsNullOrEmpty(sActualUIType))
                                                            {
                                                                strLikeValue = cStr_MultiselectDelimiter + K + cStr_MultiselectDelimiter;
                                                            }
                                                            else
                                                            {
                                                                strLikeValue = K;
                                                            }

                                                            sbNSearchInputXML.AppendFormat("<FILTER>\r\n" +
                                                    "                        \t\t\t\t                    <EXPRESSION>{0}</EXPRESSION>\r\n" +
                                    "\t\t\t                                                <OPERATOR>LIKE</OPERATOR>\r\n" +
                                    "\t\t\t                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n" +
                                    "\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                    "                                                            <FILTERID>{2}</FILTERID>", sFieldName, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strLikeValue), FilterID++);
                                                            if (!String.IsNullOrEmpty(sRelationShipName))
                                                            {
                                                                sbNSearchInputXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", sRelationShipName);

                                                            }
                                                            sbNSearchInputXML.Append("</FILTER>");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A drop-down or radio control is matched with
                                                        // EQUALTO on the bare value, and its values are
                                                        // always joined with OR, whatever Conjunction says.
                                                        if (!String.IsNullOrEmpty(K))
                                                        {
                                                            if (String.IsNullOrEmpty(strFilterValue))
                                                            {
                                                                strFilterValue = "(" + FilterID + ")";
                                                            }
                                                            else
                                                            {
                                                                strFilterValue = strFilterValue + " OR (" + FilterID + ")";
                                                            }
                                                            sbNSearchInputXML.AppendFormat("<FILTER>\r\n" +
                                                    "                        \t\t\t\t                    <EXPRESSION>{0}</EXPRESSION>\r\n" +
                                    "\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                    "\t\t\t                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n" +
                                    "\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                    "                                                            <FILTERID>{2}</FILTERID>", sFieldName, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(K), FilterID++);
                                                            if (!String.IsNullOrEmpty(sRelationShipName))
                                                            {
                                                                sbNSearchInputXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", sRelationShipName);

                                                            }
                                                            sbNSearchInputXML.Append("</FILTER>");

                                                        }
                                                    }
                                                }

                                                // The per-value filters are added as one group.
                                                // Starting at FilterID 5 with values a and b and no
                                                // Conjunction, strFilterValue is "(5) OR (6)", and
                                                // FilterCombination gains " AND ((5) OR (6))".
                                                if (arrSelectedValues.Length > 0)
                                                {
                                                    FilterCombination.AppendFormat(" AND ({0})", strFilterValue);
                                                }

                                            }

                                        }
                                        else
                                        {
                                            // An empty Boolean check box is stored as "0". An
                                            // empty non-Boolean multi-select stays empty.
                                            if ((sDataType.ToUpper() == "BOOLEAN") && (sUIType.ToUpper() == "CHECKBOX"))
                                            {
                                                sFieldValue = "0";
                                            }
                                        }

                                        // The delimited text, or the unsplit value for Booleans,
                                        // is written inside the field element after
                                        // TrimAndReplaceSpecialChars.
                                        sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sFieldValue));

                                        break;
                                    }

                                case "BINDER":
                                case "FILEBINDER":
                                    {

                                        // sBinderFileName was set by GetBinderValues for this
                                        // field. A null result is handled as if no operation was
                                        // named.
                                        if (sBinderFileName == null)
                                        {
                                            sBinderFileName = "";
                                        }

                                        // UPDATE and CREATE write a FILESYSTEM/BINDER block with
                                        // that Operation attribute, whatever GetAllValues is. Any
                                        // other text writes a block without Operation, only when
                                        // GetAllValues is set and a value came back. The binder
                                        // value is appended as XML, without special-character
                                        // handling.
                                        switch (sBinderFileName.ToUpper())
                                        {
                                            case "UPDATE":
                                                {
                                                    // The block carries the FIELDNAME twice, as NAME and
                                                    // as FIELDNAME, followed by the value XML from
                                                    // GetBinderValues.
                                                    sbFormOutputXML.Append("<FILESYSTEM>");
                                                    sbFormOutputXML.Append("<BINDER Operation=\"UPDATE\">");
                                                    sbFormOutputXML.Append("<NAME>");
                                                    sbFormOutputXML.Append(sFieldName);
                                                    sbFormOutputXML.Append("</NAME>");
                                                    sbFormOutputXML.Append("<FIELDNAME>");
                                                    sbFormOutputXML.Append(sFieldName);
                                                    sbFormOutputXML.Append("</FIELDNAME>");
                                                    if (sFieldValue != null)
                                                        sbFormOutputXML.Append(sFieldValue);
                                                    sbFormOutputXML.Append("</BINDER>");
                                                    sbFormOutputXML.Append("</FILESYSTEM>");

                                                    // continue moves straight on to the next field. The
                                                    // close-tag step after the switch skips binders
                                                    // anyway, so here it has the same effect as break.
                                                    continue;
                                                }
                                            case "CREATE":
                                                {
                                                    sbFormOutputXML.Append("<FILESYSTEM>");
                                                    sbFormOutputXML.Append("<BINDER Operation=\"CREATE\">");
                                                    sbFormOutputXML.Append("<NAME>");
                                                    sbFormOutputXML.Append(sFieldName);
                                                    sbFormOutputXML.Append("</NAME>");
                                                    sbFormOutputXML.Append("<FIELDNAME>");
                                                    sbFormOutputXML.Append(sFieldName);
                                                    sbFormOutputXML.Append("</FIELDNAME>");
                                                    if (sFieldValue != null)
                                                        sbFormOutputXML.Append(sFieldValue);
                                                    sbFormOutputXML.Append("</BINDER>");
                                                    sbFormOutputXML.Append("</FILESYSTEM>");
                                                    continue;
                                                }
                                            default:
                                                {
                                                    if (GetAllValues)
                                                    {
                                                        if (sFieldValue != null)
                                                        {
                                                            sbFormOutputXML.Append("<FILESYSTEM>");
                                                            sbFormOutputXML.Append("<BINDER>");
                                                            sbFormOutputXML.Append("<NAME>");
                                                            sbFormOutputXML.Append(sFieldName);
                                                            sbFormOutputXML.Append("</NAME>");
                                                            sbFormOutputXML.Append("<FIELDNAME>");
                                                            sbFormOutputXML.Append(sFieldName);
                                                            sbFormOutputXML.Append("</FIELDNAME>");
                                                            sbFormOutputXML.Append(sFieldValue);
                                                            sbFormOutputXML.Append("</BINDER>");
                                                            sbFormOutputXML.Append("</FILESYSTEM>");
                                                        }
                                                    }

                                                    break;
                                                }
                                        }


                                        break;
                                    }

                                // The value's parts are joined by the multi-select delimiter. Part
                                // 0 is the value to set, part 1 goes into the UserName attribute,
                                // and part 2, when present, holds what to disassociate. The
                                // element name comes from str_RelationShipName, not from the
                                // field's RELATIONSHIPNAME attribute.
                                case "USERNAMESUGGESTIONBOX":
                                    {
                                        sDisassociatedKeys = null;
                                        sSetValueFor = null;

                                        if (!String.IsNullOrEmpty(sFieldValue))
                                        {
                                            arrSelectedValues = sFieldValue.Split(delimiter, StringSplitOptions.None);
                                            sDisassociatedKeys = arrSelectedValues[1];
                                            sSetValueFor = arrSelectedValues[0];

                                            // A part 0 other than "0" writes a relation element
                                            // for that value.
                                            if (sSetValueFor != "0")
                                            {
                                                sbFormOutputXML.Append("<" + str_RelationShipName + " TYPE=\"RELATION\">");

                                                // The opening tag was written with its closing '>'.
                                                // Removing that one character reopens the tag so the
                                                // UserName attribute can be added. With relationship
                                                // R, user u and value v, the output so far is <R
                                                // TYPE="RELATION" UserName="u">v.
                                                sbFormOutputXML.Remove(sbFormOutputXML.Length - 1, 1);

                                                sbFormOutputXML.AppendFormat(" UserName=\"{0}\">{1}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sDisassociatedKeys), Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sSetValueFor));

                                                // With a third part and a relationship name, the
                                                // relation element is closed and a DISASSOCIATE
                                                // element is opened holding part 2. The close tag
                                                // after this block then closes whichever element is
                                                // open.
                                                if (!String.IsNullOrEmpty(str_RelationShipName) && arrSelectedValues.Length > 2)
                                                {
                                                    sbFormOutputXML.Append("</" + str_RelationShipName + ">");
                                                    sbFormOutputXML.Append("<" + str_RelationShipName + " TYPE=\"RELATION\" DISASSOCIATE=\"TRUE\">");
                                                    sSetValueFor = arrSelectedValues[2];
                                                    sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sSetValueFor));
                                                }

                                                sbFormOutputXML.Append("</" + str_RelationShipName + ">");
                                            }
                                            else
                                            {
                                                if (arrSelectedValues.Length > 2 && !string.IsNullOrEmpty(arrSelectedValues[2])) /* all relationships originated from the field are removed */
                                                {
                                                    // With part 0 equal to "0", only the disassociation
                                                    // element is written, and nothing at all when part 2
                                                    // is missing or empty.
                                                    sbFormOutputXML.Append("<" + str_RelationShipName + " TYPE=\"RELATION\" DISASSOCIATE=\"TRUE\">");
                                                    sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(arrSelectedValues[2]));
                                                    sbFormOutputXML.Append("</" + str_RelationShipName + ">");
                                                }

                                            }
                                        }

                                        break;
                                    }
                                case "MULTIENTITYSUGGESTIONBOX":
                                    {
                                        sDisassociatedKeys = null;
                                        sSetValueFor = null;

                                        XPathNodeIterator xpEntityNodeIter = null;
                                        XPathNodeIterator xpEntityFieldIter = null;
                                        string sEntityName = "";
                                        string sEntityRelationName = "";
                                        string sSeparator = "";

                                        XPathDocument xpd = null;
                                        XPathNavigator xpn = null;
                                        string sPreviousValues = null;
                                        string[] OriginalValueArray = null;
                                        string[] sSeparatorArray = null;
                                        string sNewValues = null;

                                        XPathNavigator xpNavRelMetaData = null;
                                        XPathNavigator xpElement = null;

                                        // An empty value writes nothing for the field, not even
                                        // disassociations of earlier values.
                                        if (String.IsNullOrEmpty(sFieldValue))
                                        {
                                            break;
                                        }

                                        /* Getting post xml previous values */
                                        if (Mode.Equals("EDIT"))
                                        {
                                            // In edit mode, the previous values come from the
                                            // form's input XML. With InputXMLType XML, the text is
                                            // given to XPathDocument as a location to load.
                                            // Otherwise it is parsed as XML content.
                                            if (!String.IsNullOrEmpty(FormCtrl.InputXML))
                                            {
                                                if (FormCtrl.InputXMLType == Form.InputType.XML)
                                                {
                                                    xpd = new XPathDocument(FormCtrl.InputXML);
                                                }
                                                else
                                                {
                                                    xpd = new XPathDocument(new System.IO.StringReader(FormCtrl.InputXML));
                                                }

                                                xpn = xpd.CreateNavigator();
                                                if (String.IsNullOrEmpty(FilterValue))
                                                {
                                                    // The field is found by its Name, and also by its
                                                    // FilterValue attribute when a FilterValue was
                                                    // passed. The filter value goes through
                                                    // GetXpathValueString before it is placed in the
                                                    // expression.
                                                    xpNavRelMetaData = xpn.SelectSingleNode("FieldList/Field[@Name='" + sName + "']/PreviousValues/Item/Value");
                                                }
                                                else
                                                {
                                                    xpNavRelMetaData = xpn.SelectSingleNode("FieldList/Field[@Name='" + sName + "' and @FilterValue=" + Welbeza.ALXmlUtil.GetXpathValueString(FilterValue) + "]/PreviousValues/Item/Value");
                                                }

                                                // When a previous Value exists, the inner XML of the
                                                // SetValueFor sibling is preferred over the Value's
                                                // own inner XML. Without a previous Value,
                                                // sPreviousValues stays null and every current key
                                                // counts as new.
                                                if (xpNavRelMetaData != null)
                                                {
                                                    if (String.IsNullOrEmpty(FilterValue))
                                                    {
                                                        xpElement = xpn.SelectSingleNode("FieldList/Field[@Name='" + sName + "']/PreviousValues/Item/SetValueFor");
                                                    }
                                                    else
                                                    {
                                                        xpElement = xpn.SelectSingleNode("FieldList/Field[@Name='" + sName + "' and @FilterValue=" + Welbeza.ALXmlUtil.GetXpathValueString(FilterValue) + "]/PreviousValues/Item/SetValueFor");
                                                    }
                                                    if (xpElement != null)
                                                    {
                                                        sPreviousValues = xpElement.InnerXml;
                                                    }
                                                    else
                                                    {
                                                        sPreviousValues = xpNavRelMetaData.InnerXml;
                                                    }
                                                }
                                            }
                                        }

                                        /* Iterating Entities and their corresponding fieldnames */

                                        xpEntityNodeIter = xpFieldIter.Current.Select("ENTITY");

                                        // Each ENTITY child of the field definition is handled on
                                        // its own. Its NAME tags its block within the value,
                                        // RELATIONSHIPNAME names the relation elements written,
                                        // and Seperator splits its key list, ',' when absent.
                                        foreach (XPathNavigator xpEntityNode in xpEntityNodeIter)
                                        {
                                            sEntityName = xpEntityNode.GetAttribute("NAME", "");
                                            sEntityRelationName = xpEntityNode.GetAttribute("RELATIONSHIPNAME", "");
                                            xpEntityFieldIter = xpEntityNode.Select("FIELDCOLLECTION/FIELD");
                                            sSeparator = xpEntityNode.GetAttribute("Seperator", "");
                                            // Reset per entity. It starts as the entity's previous
                                            // keys and ends as the keys no longer selected.
                                            sDisassociatedKeys = "";

                                            if (String.IsNullOrEmpty(sSeparator))
                                            {
                                                sSeparatorArray = new string[] { "," };
                                            }
                                            else
                                            {
                                                sSeparatorArray = new string[] { sSeparator };
                                            }

                                            /* Finding Previous values */

                                            if (Mode.Equals("EDIT"))
                                            {
                                                if (!String.IsNullOrEmpty(sPreviousValues))
                                                {
                                                    if (sPreviousValues.IndexOf("<" + sEntityName + ">") > -1 && sPreviousValues.IndexOf("</" + sEntityName + ">") > -1)
                                                    {
                                                        // Only the first <Name> block counts. For previous
                                                        // values <E>a,b</E>, the first Substring gives
                                                        // <E>a,b</E>, the second cuts it to <E>a,b, and the
                                                        // Replace calls leave "a,b".
                                                        sNewValues = sPreviousValues.Substring(sPreviousValues.IndexOf("<" + sEntityName + ">"));
                                                        sNewValues = sNewValues.Substring(0, sNewValues.IndexOf("</" + sEntityName + ">"));
                                                        sDisassociatedKeys = sNewValues.Replace("<" + sEntityName + ">", "").Replace("</" + sEntityName + ">", "");
                                                    }
                                                }
                                            }

                                            /* Processing field values */

                                            if (!String.IsNullOrEmpty(sEntityName) && !String.IsNullOrEmpty(sEntityRelationName) && sFieldValue.IndexOf("<" + sEntityName + ">") > -1 && sFieldValue.IndexOf("</" + sEntityName + ">") > -1)
                                            {
                                                // The current value's block is cut the same way and
                                                // split on the separator, with empty entries
                                                // removed. An entity is processed only when it has a
                                                // name and a relationship name and its block appears
                                                // in the value.
                                                sNewValues = sFieldValue.Substring(sFieldValue.IndexOf("<" + sEntityName + ">"));
                                                sNewValues = sNewValues.Substring(0, sNewValues.IndexOf("</" + sEntityName + ">"));
                                                sNewValues = sNewValues.Replace("<" + sEntityName + ">", "").Replace("</" + sEntityName + ">", "");
                                                OriginalValueArray = sNewValues.Split(sSeparatorArray, StringSplitOptions.RemoveEmptyEntries);

                                                // Without a field collection, each key is written as
                                                // its own relation element. In edit mode, a key
                                                // already among the previous keys is taken out of
                                                // that list instead. Previous a,b and current b,c
                                                // write c, drop b from the list, and leave a for
                                                // disassociation below.
                                                if (xpEntityFieldIter.Count == 0)
                                                {
                                                    foreach (string str in OriginalValueArray)
                                                    {
                                                        if (!String.IsNullOrEmpty(str))
                                                        {
                                                            if (Mode.Equals("EDIT"))
                                                            {
                                                                if (!String.IsNullOrEmpty(sDisassociatedKeys))
                                                                {
                                                                    List<string> lstKeys = new List<string>(sDisassociatedKeys.Split(sSeparatorArray, StringSplitOptions.RemoveEmptyEntries));
                                                                    if (lstKeys.Contains(str))
                                                                    {
                                                                        lstKeys.RemoveAll(delegate(string sKey) { return sKey == str; });
                                                                        // The remaining keys are rejoined with the first
                                                                        // separator, so the check for the next key and the
                                                                        // disassociation step see the shortened list.
                                                                        sDisassociatedKeys = String.Join(sSeparatorArray[0], lstKeys.ToArray());
                                                                    }
                                                                    else
                                                                    {
                                                                        sbFormOutputXML.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{0}>", sEntityRelationName, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(str));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sbFormOutputXML.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{0}>", sEntityRelationName, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(str));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Outside edit mode there are no previous keys, so
                                                                // every non-empty key is written as a relation.
                                                                if (!String.IsNullOrEmpty(str))
                                                                {
                                                                    sbFormOutputXML.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{0}>", sEntityRelationName, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(str));

                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                                else if (xpEntityFieldIter.Count > 0 && OriginalValueArray.Length > 0)
                                                {
                                                    // With a field collection, one relation element
                                                    // holds an entity element per key. Previous keys are
                                                    // not matched in this branch, so in edit mode all of
                                                    // them are disassociated below.
                                                    sbFormOutputXML.AppendFormat("<{0} TYPE=\"RELATION\">", sEntityRelationName);

                                                    foreach (string str in OriginalValueArray)
                                                    {
                                                        if (!String.IsNullOrEmpty(str))
                                                        {
                                                            sbFormOutputXML.AppendFormat("<{0}>", sEntityName);
                                                            foreach (XPathNavigator ixpEntityField in xpEntityFieldIter)
                                                            {
                                                                // Each FIELD writes a child named by its NAME
                                                                // attribute. The child holds the FIELD's fixed VALUE
                                                                // when it has one, and the key otherwise.
                                                                if (!String.IsNullOrEmpty(ixpEntityField.GetAttribute("VALUE", "")))
                                                                {
                                                                    sbFormOutputXML.AppendFormat("<{0}>{1}</{0}>", ixpEntityField.GetAttribute("NAME", ""), ixpEntityField.GetAttribute("VALUE", ""));
                                                                }
                                                                else
                                                                {
                                                                    sbFormOutputXML.AppendFormat("<{0}>{1}</{0}>", ixpEntityField.GetAttribute("NAME", ""), Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(str));
                                                                }
                                                            }
                                                            sbFormOutputXML.AppendFormat("</{0}>", sEntityName);
                                                        }
                                                    }
                                                    sbFormOutputXML.AppendFormat("</{0}>", sEntityRelationName);

                                                }
                                            }

                                            /* If any entities removed from the fields */

                                            if (!String.IsNullOrEmpty(sDisassociatedKeys))
                                            {
                                                // Each key left in the list gets its own
                                                // DISASSOCIATE relation element for the entity's
                                                // relationship.
                                                OriginalValueArray = sDisassociatedKeys.Split(sSeparatorArray, StringSplitOptions.RemoveEmptyEntries);
                                                foreach (string str in OriginalValueArray)
                                                {
                                                    if (!String.IsNullOrEmpty(str))
                                                    {
                                                        sbFormOutputXML.AppendFormat("<{0} TYPE=\"RELATION\" DISASSOCIATE=\"TRUE\">{1}</{0}>", sEntityRelationName, str);
                                                    }
                                                }
                                            }

                                        }
                                        break;
                                    }
                                case "DROPDOWNLIST":
                                case "RADIOBUTTON":
                                    {
                                        // The single selected value is written inside the field
                                        // element after TrimAndReplaceSpecialChars.
                                        sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sFieldValue));

                                        if (getNSearchXML && !String.IsNullOrEmpty(sFieldValue))
                                        {
                                            // When the underlying control is not a multi-select or
                                            // check box, the value is matched exactly with
                                            // EQUALTO. Otherwise the stored value is delimited, so
                                            // the value is wrapped in the multi-select delimiter
                                            // and matched with LIKE.
                                            if (String.Compare(sActualUIType, "MULTISELECT", true) != 0 && String.Compare(sActualUIType, "CHECKBOX", true) != 0)
                                            {
                                                FilterCombination.AppendFormat(" AND ({0})", FilterID);
                                                sbNSearchInputXML.AppendFormat("<FILTER>\r\n" +
                                                   "                            \t\t\t\t                    <EXPRESSION>{0}</EXPRESSION>\r\n" +
                                   "\t\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                   "\t\t\t\t                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n" +
                                   "\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                   "                                                                <FILTERID>{2}</FILTERID>", sFieldName, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sFieldValue), FilterID++);
                                                if (!String.IsNullOrEmpty(sRelationShipName))
                                                {
                                                    sbNSearchInputXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", sRelationShipName);
                                                }
                                                sbNSearchInputXML.Append("</FILTER>");
                                            }
                                            else
                                            {
                                                FilterCombination.AppendFormat(" AND ({0})", FilterID);
                                                sbNSearchInputXML.AppendFormat("<FILTER>\r\n" +
                                                    "                            \t\t\t\t                    <EXPRESSION>{0}</EXPRESSION>\r\n" +
                                    "\t\t\t\t                                                <OPERATOR>LIKE</OPERATOR>\r\n" +
                                    "\t\t\t\t                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n" +
                                    "\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                    "                                                                <FILTERID>{2}</FILTERID>", sFieldName, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(cStr_MultiselectDelimiter + sFieldValue + cStr_MultiselectDelimiter), FilterID++);
                                                if (!String.IsNullOrEmpty(sRelationShipName))
                                                {
                                                    sbNSearchInputXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", sRelationShipName);

                                                }
                                                sbNSearchInputXML.Append("</FILTER>");
                                            }
                                        }
                                        break;
                                    }

                                /* case for FileBrowser */
                                case "FILEBROWSER":
                                    {
                                        // An empty file browser writes nothing. This type has no
                                        // field element of its own.
                                        if (String.IsNullOrEmpty(sFieldValue)) break;

                                        string sFieldValues = null;
                                        // Marks that the FILESYSTEM block must be appended after
                                        // the loop.
                                        bUploadFilesInFilesTable = true;

                                        // With SaveFileToWebServiceMachine set, the value is
                                        // wrapped in FILECOLLECTION and passed by ref to SaveFile.
                                        // The text that comes back has the wrapper tags stripped
                                        // before it joins the FILESYSTEM block.
                                        if (SaveFileToWebServiceMachine)
                                        {
                                            sFieldValues = "<FILECOLLECTION>" + sFieldValue + "</FILECOLLECTION>";
                                            objFileTransfer.SaveFile(ref sFieldValues);
                                            sFieldValues = sFieldValues.Replace("<FILECOLLECTION>", "");
                                            sFieldValues = sFieldValues.Replace("</FILECOLLECTION>", "");

                                            sbFileSystemOutputXML.Append(sFieldValues);
                                        }
                                        else
                                        {
                                            // Otherwise the file entries are added to the
                                            // FILESYSTEM block as they came from the form.
                                            sbFileSystemOutputXML.Append(sFieldValue);
                                        }

                                        break;
                                    }

                                default:
                                    {
                                        // Fields of data type XML are appended raw, so their
                                        // markup stays elements. Every other value goes through
                                        // TrimAndReplaceSpecialChars.
                                        if (String.Compare(sDataType, "XML", true) == 0)
                                        {
                                            sbFormOutputXML.Append(sFieldValue);
                                        }
                                        else
                                        {
                                            sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sFieldValue));
                                        }

                                        if (getNSearchXML && !String.IsNullOrEmpty(sFieldValue))
                                        {
                                            // The search operator comes from getoperator for the
                                            // field's data type. The id goes into
                                            // FilterCombination and FILTERID before FilterID++
                                            // moves it on, as in the other filters.
                                            sCurOperator = getoperator(sDataType);
                                            FilterCombination.AppendFormat(" AND ({0})", FilterID);

                                            sbNSearchInputXML.AppendFormat("<FILTER>\r\n" +
                                                        "                            \t\t\t\t                    <EXPRESSION>{0}</EXPRESSION>\r\n" +
                                                        "\t\t\t\t                                                <OPERATOR>{1}</OPERATOR>\r\n" +
                                                        "\t\t\t\t                                                <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>\r\n" +
                                                        "\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                        "                                                                <FILTERID>{3}</FILTERID>", sFieldName, sCurOperator, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sFieldValue), FilterID++);
                                            if (!String.IsNullOrEmpty(sRelationShipName))
                                            {
                                                sbNSearchInputXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", sRelationShipName);

                                            }
                                            sbNSearchInputXML.Append("</FILTER>");

                                        }
                                        break;
                                    }

                            }

                            // Mirrors the test that wrote the opening tag, so each field element
                            // written above is closed exactly once.
                            if ((!IsUiTypeBinderOrFileBinder(sUIType)) && (sUIType.ToUpper() != "USERNAMESUGGESTIONBOX") && (sUIType.ToUpper() != "MULTIENTITYSUGGESTIONBOX") && (sUIType.ToUpper() != "FILEBROWSER"))
                            {
                                sbFormOutputXML.Append("</" + sFieldName + ">");
                            }
                        }
                    }
                }

                // The block is always closed. It joins the form output only if some FILEBROWSER
                // field had a value, and it then follows all field elements.
                sbFileSystemOutputXML.Append("</FILESYSTEM>");

                if (bUploadFilesInFilesTable)
                {
                    sbFormOutputXML.Append(sbFileSystemOutputXML.ToString());
                }


            }
            catch (Exception)
            {
                // The caller's catch turns this into the returned error text.
                throw;
            }
        }

        #endregion


    }
}
