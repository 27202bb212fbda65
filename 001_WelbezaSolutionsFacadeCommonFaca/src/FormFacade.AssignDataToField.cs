/*
 * Reads one form field's stored value out of an XML object collection and appends the matching
 * form-input markup to the caller's StringBuilder. When no display layout is given, it first finds
 * the value node, or the set of nodes for a multiselect, with XPath paths built from the object,
 * relationship and field names. A switch on the UI type then turns that node into attribute text,
 * a ValueList, an Item element or a plain control value. Multiselect and list controls also write
 * XML files into the session's temp folder, named from UniqueID or FormName plus the field Name.
 * ProcessForChangeManagement then gets a chance to adjust the value and returns a status, and the
 * value is wrapped in a Value element according to Mode before everything gathered is appended in
 * one step.
 */
using System;
using Welbeza.Solutions.Common;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza.Solutions.Logging;
using ALSearch;
using System.Text;
using Welbeza.Solutions.WSReferences.DataManagementWS;
using Welbeza.Solutions.WSReferences.UtilitiesWS;
using System.IO;
namespace Welbeza.Solutions.Facade.CommonFacade
{
    public partial class FormFacade : BaseFacade
    {
        /// <summary>
        /// Output goes to sbFormInputXML, which is passed by reference and shared with the caller.
        /// For CALENDAR and RANGECALENDAR the appended text starts with attributes and then "
        /// &gt;", so the builder must end inside an open start tag when those types are passed.
        /// xpFieldsIter.Current must sit on the field's definition node, because its Configuration
        /// child and its UseForEmail, UserNameFormat and ENTITY data are read from there.
        /// </summary>
        private void AssignDataToField(string Mode, ref XPathNavigator xpTOCollection, string UIType,
                string TargetObjectType, string TargetObjectName, string FieldName, string Name, string ObjectType,
                    string ObjectTypeName, string RelationShipName, ref StringBuilder sbFormInputXML, string[] Seperator, string FileCount,
                        string TargetPathList, string FileLabelList, XPathNodeIterator xpFieldsIter, XPathNavigator xpNav_DisplayLayout,
                             string PrimaryKeyField, XPathNavigator xpRelEntities, XPathNavigator xpRelFacets, string FilterNHID)
        {
            // xpNav holds the single node found for the field and itr holds the repeated nodes of
            // a multiselect. Both stay null when a display layout is given or when no lookup
            // branch matches.
            XPathNavigator xpNav = null;
            XPathNodeIterator itr = null;
            XPathNodeIterator xpFileIter = null;
            XPathNavigator tempNav = null;
            // These two are reused across cases: CURRENCY keeps the currency and amount nodes in
            // them, and MULTISELECT uses xpDay for the parent record's primary-key node.
            XPathNavigator xpDay = null;
            XPathNavigator xpMonth = null;

            string Day = null;
            string Month = null;
            string Year = null;
            string Hour = null;
            string Minute = null;
            string Second = null;
            string ControlValue = null;
            string MulitSelectValue = null;
            string strUserId = null;
            string strUserName = null;

            StringBuilder sbControlValue = null;
            StringBuilder sbValueList = null;
            string[] arrData = null;

            // strConfgXML is also reused: MULTISELECT keeps each record's ID in it, and
            // LISTCONTROL keeps the field's Configuration XML in it.
            string strConfgXML = null;
            string strFilePath = null;
            string strTOCollectionXML = null;
            string strSeriesxml = null;

            // Holds the OPERATION XML for list-control series, which goes to the separate
            // SeriesOperationXML file.
            StringBuilder sbUniqueKeyInputValues = null;
            FileStream objFS = null;
            FileStream objOP = null;
            StreamWriter swObj = null;
            StreamWriter swOp = null;

            string strFromDate = null;
            string strToDate = null;

            string strStatusValue = null;
            XPathNodeIterator xpUserIter = null;
            string strUseEmail = null;
            string strUserNameFormat = null;
            string strUniqueKeyInputOperationValues = null;

            // Any exception inside this block throws away everything gathered in sbControlValue,
            // because that builder is only copied to sbFormInputXML as the last step.
            try
            {
                //***** Must default to this if no display layout *****//
                sbControlValue = new StringBuilder();

                // Lookups run only when there is no display layout. With a layout, xpNav and itr
                // stay null, and unless change management sets a value, the final value comes from
                // PrepareValueUsingDisplayLayout.
                if (xpNav_DisplayLayout == null)
                {
                    // The main object is also added to relation ship entity. we need parse other pages..so added this changes 
                    if ((TargetObjectType == ObjectType) && TargetObjectName == ObjectTypeName)
                    {
                        if (IsUiTypeBinderOrFileBinder(UIType))
                        {
                            // Binder values sit under FILESYSTEM/BINDER elements and are told
                            // apart by the text of their FIELDNAME child, which must equal
                            // FieldName.
                            xpNav = xpTOCollection.SelectSingleNode(ObjectTypeName + "/FILESYSTEM/BINDER [FIELDNAME/text()='" + FieldName + "']");
                        }
                        else if (UIType == ALConstantsALL.FILEBROWSER)
                        {
                            xpNav = xpTOCollection.SelectSingleNode(ObjectTypeName + "/FILESYSTEM/FILE [FIELDNAME/text()='" + FieldName + "']");
                        }
                        else if (UIType == ALConstantsALL.MULTISELECT)
                        {
                            // Select rather than SelectSingleNode, because a multiselect stores
                            // one repeated FieldName element per chosen item.
                            itr = xpTOCollection.Select(ObjectTypeName + "/" + FieldName);
                        }

                        else
                        {
                            xpNav = xpTOCollection.SelectSingleNode(ObjectTypeName + "/" + FieldName);
                        }
                    }

                    // change for retrieving the value for relationship - feb fixpack
                    else if (RelationShipName != null && RelationShipName != "")
                    {
                        if (IsUiTypeBinderOrFileBinder(UIType))
                        {
                            xpNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/FILESYSTEM/BINDER [FIELDNAME/text()='" + FieldName + "']");
                        }
                        else if (UIType == ALConstantsALL.FILEBROWSER)
                        {
                            xpNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/FILESYSTEM/FILE [FIELDNAME/text()='" + FieldName + "']");
                        }

                        else if (UIType == ALConstantsALL.USERNAMESUGGESTIONBOX || UIType == ALConstantsALL.MULTIENTITYSUGGESTIONBOX)
                        {
                            // Suggestion boxes take the whole related object element, not one
                            // field, because the user case reads its USERID child and formats the
                            // name from its outer XML.
                            xpNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName);
                        }
                        else if (UIType == ALConstantsALL.MULTISELECT)
                        {
                            itr = xpTOCollection.Select(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/" + FieldName);
                            // No match at the direct path leads to a retry with two wildcard
                            // levels between the target and the relationship. For example,
                            // Target/Rel/Obj/Field finds nothing, and Target/x/y/Rel/Obj/Field is
                            // tried next.
                            if (itr.Count == 0)
                            {
                                itr = xpTOCollection.Select(TargetObjectName + "/*/*/" + RelationShipName + "/" + ObjectTypeName + "/" + FieldName);
                            }
                        }
                        else
                        {
                            xpNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/" + FieldName);
                            // The same two-level wildcard fallback as for multiselect, used when
                            // the relationship is nested below the target rather than directly
                            // under it.
                            if (xpNav == null)
                            {
                                xpNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/*/*/" + RelationShipName + "/" + ObjectTypeName + "/" + FieldName);
                            }
                        }
                    }

                }

                // Each case either sets ControlValue, which is wrapped in a Value element after
                // the switch, or writes its own markup to sbControlValue or sbFormInputXML. Cases
                // that write their own markup leave ControlValue null so that it is not written a
                // second time.
                switch (UIType)
                {
                    // List controls set nothing here. Their data goes to series files in the
                    // section after the switch.
                    case ALConstantsALL.LISTCONTROL:
                        break;
                    case ALConstantsALL.CALENDAR:
                        {
                            if (xpNav != null)
                            {
                                try
                                {
                                    // Each DAY, MONTH, YEAR, HOUR, MINUTE and SECOND child that is
                                    // present becomes an attribute on the caller's open start tag.
                                    // A missing child adds no attribute.
                                    tempNav = xpNav.SelectSingleNode("DAY");
                                    if (tempNav != null)
                                    {
                                        Day = tempNav.InnerXml;
                                        sbControlValue.Append(" Day=\"" + Day + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("MONTH");
                                    if (tempNav != null)
                                    {
                                        Month = tempNav.InnerXml;
                                        sbControlValue.Append(" Month=\"" + Month + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("YEAR");
                                    if (tempNav != null)
                                    {
                                        Year = tempNav.InnerXml;
                                        sbControlValue.Append(" Year=\"" + Year + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("HOUR");
                                    if (tempNav != null)
                                    {
                                        Hour = tempNav.InnerXml;
                                        sbControlValue.Append(" Hour=\"" + Hour + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("MINUTE");
                                    if (tempNav != null)
                                    {
                                        Minute = tempNav.InnerXml;
                                        sbControlValue.Append(" Minute=\"" + Minute + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("SECOND");
                                    if (tempNav != null)
                                    {
                                        Second = tempNav.InnerXml;
                                        sbControlValue.Append(" Second=\"" + Second + "\" ");
                                    }

                                    // Closes the caller's start tag after the attributes. The
                                    // catch below does the same, so the tag is closed even when a
                                    // lookup throws.
                                    sbControlValue.Append(" >");
                                }
                                catch (Exception e)
                                {
                                    sbControlValue.Append(" >");
                                }

                                // A date value needs day, month and year, and the time is added
                                // only when all three time parts are present. For example, Hour
                                // 14, Minute 05 and Second 00 give GetFormattedDate(Day, Month,
                                // Year) followed by " 14:05:00".
                                if (!string.IsNullOrEmpty(Day) && !string.IsNullOrEmpty(Month) && !string.IsNullOrEmpty(Year))
                                {
                                    if (!string.IsNullOrEmpty(Hour) && !string.IsNullOrEmpty(Minute) && !string.IsNullOrEmpty(Second))
                                    {
                                        ControlValue = GetFormattedDate(Day, Month, Year) + " " + Hour + ":" + Minute + ":" + Second;
                                    }
                                    else
                                    {
                                        ControlValue = GetFormattedDate(Day, Month, Year);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(xpNav.GetAttribute("Status", "")))
                                {
                                    // An incomplete date on a node that has a Status attribute
                                    // gives an empty string rather than null. In edit or readonly
                                    // mode an empty Value element is then still written, and it
                                    // can carry the status.
                                    ControlValue = "";
                                }
                            }
                            else
                            {
                                // With no node, the start tag is closed with no attributes and
                                // ControlValue stays null.
                                sbControlValue.Append(" >");
                            }
                        }
                        break;
                    case ALConstantsALL.RANGECALENDAR:
                        {
                            // Cleared on entry because these locals are shared with the rest of
                            // the method.
                            strFromDate = null;
                            strToDate = null;
                            if (xpNav != null)
                            {
                                try
                                {
                                    tempNav = xpNav.SelectSingleNode("FROMDAY");
                                    if (tempNav != null)
                                    {
                                        Day = tempNav.InnerXml;
                                        sbControlValue.Append(" FromDay=\"" + Day + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("FROMMONTH");
                                    if (tempNav != null)
                                    {
                                        Month = tempNav.InnerXml;
                                        sbControlValue.Append(" FromMonth=\"" + Month + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("FROMYEAR");
                                    if (tempNav != null)
                                    {
                                        Year = tempNav.InnerXml;
                                        sbControlValue.Append(" FromYear=\"" + Year + "\" ");
                                    }

                                    // The from date is formatted only when all three from parts
                                    // are non-empty.
                                    if (Day != null && Day != "" && Month != null && Month != "" && Year != null && Year != "")
                                    {
                                        strFromDate = GetFormattedDate(Day, Month, Year);
                                    }

                                    // Clearing the parts stops a missing TO part from picking up
                                    // the FROM value. For example, FROMDAY 1, FROMMONTH 2 and
                                    // FROMYEAR 2020 with no TO elements leave Day as "" and
                                    // strToDate as null.
                                    Day = Month = Year = "";
                                    tempNav = xpNav.SelectSingleNode("TODAY");
                                    if (tempNav != null)
                                    {
                                        Day = tempNav.InnerXml;
                                        sbControlValue.Append(" ToDay=\"" + Day + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("TOMONTH");
                                    if (tempNav != null)
                                    {
                                        Month = tempNav.InnerXml;
                                        sbControlValue.Append(" ToMonth=\"" + Month + "\" ");
                                    }

                                    tempNav = xpNav.SelectSingleNode("TOYEAR");
                                    if (tempNav != null)
                                    {
                                        Year = tempNav.InnerXml;
                                        sbControlValue.Append(" ToYear=\"" + Year + "\" ");
                                    }

                                    // The to date follows the same rule and needs all three of
                                    // TODAY, TOMONTH and TOYEAR.
                                    if (Day != null && Day != "" && Month != null && Month != "" && Year != null && Year != "")
                                    {
                                        strToDate = GetFormattedDate(Day, Month, Year);
                                    }

                                    sbControlValue.Append(" >");

                                }
                                catch (Exception e)
                                {
                                    sbControlValue.Append(" >");
                                }

                                // Starts empty rather than null, so with neither date present edit
                                // or readonly mode still writes an empty Value element.
                                ControlValue = "";

                                if (strFromDate != null && strFromDate.Length > 0)
                                    ControlValue = "<FromDate>" + strFromDate + "</FromDate>";
                                // With only a to date, the value starts with a space, as "
                                // <ToDate>...</ToDate>". With both dates, the FromDate and ToDate
                                // elements are separated by one space.
                                if (strToDate != null && strToDate.Length > 0)
                                    ControlValue = ControlValue + " <ToDate>" + strToDate + "</ToDate>";
                            }
                            else
                            {
                                sbControlValue.Append(" >");
                            }

                        }
                        break;
                    case ALConstantsALL.CURRENCY:
                        {
                            if (xpNav != null)
                            {
                                // xpDay holds the CURRENCY child and xpMonth holds the AMOUNT
                                // child, whatever their names suggest.
                                xpDay = xpNav.SelectSingleNode("CURRENCY");
                                xpMonth = xpNav.SelectSingleNode("AMOUNT");

                                if (xpDay != null && xpMonth != null)
                                {
                                    // Currency and amount are joined by the multiselect delimiter.
                                    // When neither child exists, ControlValue stays null and no
                                    // Value is written by the generic step.
                                    ControlValue = xpDay.InnerXml + cStr_MultiselectDelimiter + xpMonth.InnerXml;
                                }
                                else if (xpDay == null && xpMonth != null)
                                {
                                    ControlValue = xpMonth.InnerXml;
                                }
                                else if (xpDay != null && xpMonth == null)
                                {
                                    // With a currency but no amount, the value ends with the
                                    // delimiter and has an empty amount part.
                                    ControlValue = xpDay.InnerXml + cStr_MultiselectDelimiter;
                                }
                            }
                        }
                        break;
                    case ALConstantsALL.TIMEPICKER:
                        {
                            if (xpNav != null)
                            {
                                // The time is used as the node's inner XML, with no parsing.
                                ControlValue = xpNav.InnerXml;
                            }
                        }
                        break;
                    case ALConstantsALL.MULTISELECT:
                        {
                            tempNav = null;
                            xpDay = null;
                            // itr is non-null only when the multiselect lookup ran, that is, when
                            // there is no display layout and the field was matched.
                            if (itr != null)
                            {
                                //Check for new form builder.
                                if (Mode == ALConstantsALL.FORM_MODE_EDIT || Mode == ALConstantsALL.FORM_MODE_CREATE)
                                {
                                    //Added below codes to maintain id.

                                    sbValueList = new StringBuilder(100);
                                    // In edit and create modes a ValueList with one Value per
                                    // chosen piece is built for the temp file, keeping each piece
                                    // tied to the ID of the record it came from.
                                    sbValueList.Append("<ValueList>");
                                    foreach (XPathNavigator xpSelectedNav in itr)
                                    {
                                        xpDay = null;
                                        strConfgXML = null;
                                        MulitSelectValue = xpSelectedNav.InnerXml;
                                        // The item text is split on the multiselect delimiter into
                                        // arrData. MulitSelectValue is replaced by the converted
                                        // text and is not used again in this loop.
                                        ConvertDelimiterSeparatorToSeparator(MulitSelectValue, cStr_MultiselectDelimiter, out MulitSelectValue, out arrData, true);
                                        // The parent is reached through a clone, so the loop's own
                                        // position in itr is not moved. The parent is the record
                                        // element that holds both the field and its primary key.
                                        tempNav = xpSelectedNav.Clone();
                                        tempNav.MoveToParent();

                                        if (!string.IsNullOrEmpty(PrimaryKeyField))
                                        {
                                            xpDay = tempNav.SelectSingleNode(PrimaryKeyField);
                                        }

                                        if (xpDay != null)
                                        {
                                            // With no PrimaryKeyField, or no such child, the ID
                                            // stays null and string concatenation writes it as
                                            // ID="".
                                            strConfgXML = xpDay.InnerXml;
                                        }

                                        if (arrData != null)
                                        {
                                            for (int j = 0; j < arrData.Length; j++)
                                            {
                                                // Empty pieces, such as those left by a trailing
                                                // delimiter, are skipped.
                                                if (arrData[j] != "")
                                                {
                                                    // Text and Data carry the same piece, with double
                                                    // quotes turned into &quot; because both sit inside
                                                    // double-quoted attributes.
                                                    sbValueList.Append("<Value ID=\"" + strConfgXML + "\" Text=\"" + arrData[j].Replace("\"", "&quot;") + "\" Data=\"" + arrData[j].Replace("\"", "&quot;") + "\" />");
                                                }
                                            }
                                        }
                                    }

                                    sbValueList.Append("</ValueList>");

                                    // The temp folder is per session. The file is written only
                                    // when both this path and the field Name are non-empty.
                                    strFilePath = ALSolutionCommon.GetTempPath(base.SessionID.ToString());

                                    if (strFilePath != null && strFilePath != "" && Name != null && Name != "")
                                    {
                                        if (!string.IsNullOrEmpty(UniqueID))
                                        {
                                            // For example, UniqueID U1, Name Tags and FilterNHID 7
                                            // give the temp path followed by
                                            // U1_Tags_SelectedValueList_7.xml. Without a UniqueID,
                                            // FormName takes its place.
                                            strFilePath += UniqueID + "_" + Name + "_SelectedValueList";
                                        }
                                        else
                                        {
                                            strFilePath += FormName + "_" + Name + "_SelectedValueList";
                                        }

                                        if (!string.IsNullOrEmpty(FilterNHID))
                                        {
                                            strFilePath += "_" + FilterNHID;
                                        }

                                        strFilePath = strFilePath + ".xml";
                                        // FileMode.Create overwrites any existing file of the same
                                        // name, so the file always holds only the current
                                        // selection.
                                        objFS = new FileStream(strFilePath, FileMode.Create);

                                        swObj = new StreamWriter(objFS);
                                        swObj.Write(sbValueList.ToString());
                                        // Closing the writer flushes the text before the stream is
                                        // closed.
                                        swObj.Close();
                                        objFS.Close();
                                    }

                                }

                                // The display value is built in every mode, separately from the
                                // ValueList file, by joining the raw item texts.
                                StringBuilder sbFormValue = new StringBuilder(100);

                                foreach (XPathNavigator xpValueNav in itr)
                                {
                                    sbFormValue.Append(xpValueNav.InnerXml + ", ");
                                }
                                // Removes the trailing ", " left by the loop. For example, items a
                                // and b give "a, b, " and then "a, b". With no items the length is
                                // 0 and the value stays empty.
                                if (sbFormValue.Length >= 2)
                                {
                                    sbFormValue.Remove(sbFormValue.Length - 2, 2);
                                }

                                ControlValue = sbFormValue.ToString();
                                // The joined text goes through the same delimiter conversion as
                                // each item, and ControlValue is replaced by the converted form.
                                ConvertDelimiterSeparatorToSeparator(ControlValue, cStr_MultiselectDelimiter, out ControlValue, out arrData, true);
                            }
                            else
                            {
                                // With no multiselect nodes in edit mode, an empty ValueList
                                // overwrites the SelectedValueList file of the same name, and
                                // ControlValue stays null.
                                if (Mode == ALConstantsALL.FORM_MODE_EDIT)
                                {
                                    sbValueList = new StringBuilder();
                                    sbValueList.Append("<ValueList>");
                                    sbValueList.Append("</ValueList>");
                                    strFilePath = ALSolutionCommon.GetTempPath(base.SessionID.ToString());
                                    if (strFilePath != null && strFilePath != "" && Name != null && Name != "")
                                    {
                                        if (!string.IsNullOrEmpty(UniqueID))
                                        {
                                            strFilePath += UniqueID + "_" + Name + "_SelectedValueList";
                                        }
                                        else
                                        {
                                            strFilePath += FormName + "_" + Name + "_SelectedValueList";
                                        }

                                        if (!string.IsNullOrEmpty(FilterNHID))
                                        {
                                            strFilePath += "_" + FilterNHID;
                                        }

                                        strFilePath = strFilePath + ".xml";

                                        objFS = new FileStream(strFilePath, FileMode.Create);

                                        swObj = new StreamWriter(objFS);
                                        swObj.Write(sbValueList.ToString());
                                        swObj.Close();
                                        objFS.Close();
                                    }
                                }
                            }
                        }
                        break;
                    case ALConstantsALL.BINDER:
                    case ALConstantsALL.FILEBINDER:
                        {
                            // The binder is rebuilt as FILESYSTEM/BINDER, copying only FIELDNAME,
                            // OBJECTID, NAME, BINDERID and the FILE children from the stored node.
                            sbValueList = new StringBuilder();
                            sbValueList.Append("<FILESYSTEM>");
                            sbValueList.Append("<BINDER>");
                            if (xpNav != null)
                            {
                                tempNav = xpNav.SelectSingleNode("FIELDNAME");
                                if (tempNav != null)
                                {
                                    sbValueList.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", tempNav.Value);
                                }
                                tempNav = xpNav.SelectSingleNode("OBJECTID");
                                if (tempNav != null)
                                {
                                    sbValueList.AppendFormat("<OBJECTID>{0}</OBJECTID>", tempNav.Value);
                                }
                                tempNav = xpNav.SelectSingleNode("NAME");
                                if (tempNav != null)
                                {
                                    sbValueList.AppendFormat("<NAME>{0}</NAME>", tempNav.Value);
                                }
                                tempNav = xpNav.SelectSingleNode("BINDERID");
                                if (tempNav != null)
                                {
                                    sbValueList.AppendFormat("<BINDERID>{0}</BINDERID>", tempNav.Value);
                                }
                                // Each FILE gets an Order attribute from the iterator's 1-based
                                // position, so three FILE children are numbered 1, 2 and 3 in
                                // document order.
                                xpFileIter = xpNav.Select("FILE");
                                while (xpFileIter.MoveNext())
                                {
                                    sbValueList.Append("<FILE Order=\"" + xpFileIter.CurrentPosition + "\"");
                                    // A FILE's Operation attribute is copied only when it is
                                    // non-empty, and it is written in single quotes.
                                    if (!string.IsNullOrEmpty(xpFileIter.Current.GetAttribute("Operation", "")))
                                    {
                                        sbValueList.AppendFormat(" Operation='{0}'", xpFileIter.Current.GetAttribute("Operation", ""));
                                    }
                                    sbValueList.Append(">");
                                    sbValueList.Append(xpFileIter.Current.InnerXml);
                                    sbValueList.Append("</FILE>");
                                }
                            }
                            // The FieldName parameter is always appended, so even with no stored
                            // node the binder still names its field.
                            sbValueList.Append("<FIELDNAME>");
                            sbValueList.Append(FieldName);
                            sbValueList.Append("</FIELDNAME>");
                            sbValueList.Append("</BINDER>");
                            sbValueList.Append("</FILESYSTEM>");
                            ControlValue = sbValueList.ToString();
                        }
                        break;
                    case ALConstantsALL.FILEBROWSER:
                        {
                            sbValueList = new StringBuilder();
                            sbValueList.Append("<FILESYSTEM>");
                            if (xpNav != null)
                            {
                                // The stored FILE element is copied whole, including its own tag.
                                // With no node, the result is an empty FILESYSTEM element.
                                sbValueList.Append(xpNav.OuterXml);
                            }
                            sbValueList.Append("</FILESYSTEM>");
                            ControlValue = sbValueList.ToString();
                        }
                        break;
                    case ALConstantsALL.RADIOBUTTON:
                        if (xpNav != null)
                        {
                            // A non-empty Status attribute on the node marks the value as changed
                            // in the ValueList.
                            strStatusValue = xpNav.GetAttribute("Status", "");
                            sbValueList = new StringBuilder();
                            ControlValue = xpNav.InnerXml;

                            sbValueList.Append("<ValueList>");
                            // An empty stored value gives an empty ValueList element.
                            if (!string.IsNullOrEmpty(ControlValue))
                            {
                                if (!string.IsNullOrEmpty(strStatusValue))
                                {
                                    sbValueList.AppendFormat("<Value IsChanged='True' StatusValue='" + strStatusValue + "'>{0}</Value>", ControlValue);
                                }
                                else
                                {
                                    sbValueList.AppendFormat("<Value>{0}</Value>", ControlValue);
                                }
                            }
                            sbValueList.Append("</ValueList>");

                            sbControlValue.Append(sbValueList.ToString());
                            // The ValueList is already in sbControlValue, so ControlValue is
                            // cleared to keep the generic Value step from adding it again, unless
                            // change management sets it.
                            ControlValue = null;
                        }
                        break;
                    case ALConstantsALL.CHECKBOX:
                        if (xpNav != null)
                        {
                            sbValueList = new StringBuilder();
                            sbValueList.Append("<ValueList>");
                            ControlValue = xpNav.InnerXml;

                            // A checkbox can store several values in one node, joined by the
                            // multiselect delimiter. Each non-empty piece becomes its own Value
                            // element.
                            ConvertDelimiterSeparatorToSeparator(ControlValue, cStr_MultiselectDelimiter, out ControlValue, out arrData, true);
                            if (arrData != null)
                            {
                                for (int j = 0; j < arrData.Length; j++)
                                {
                                    if (!string.IsNullOrEmpty(arrData[j]))
                                    {
                                        // The Status attribute belongs to the whole node, so every
                                        // piece gets the same IsChanged marker when it is present.
                                        strStatusValue = xpNav.GetAttribute("Status", "");
                                        if (!string.IsNullOrEmpty(strStatusValue))
                                        {
                                            sbValueList.Append("<Value IsChanged='True' StatusValue='" + strStatusValue + "'>" + arrData[j] + "</Value>");
                                        }
                                        else
                                        {
                                            sbValueList.AppendFormat("<Value>{0}</Value>", arrData[j]);
                                        }
                                    }
                                }
                            }
                            sbValueList.Append("</ValueList>");

                            sbControlValue.Append(sbValueList.ToString());
                            // Cleared for the same reason as for radio buttons, because the
                            // ValueList has already been written.
                            ControlValue = null;
                        }
                        break;
                    case ALConstantsALL.USERNAMESUGGESTIONBOX:
                        if (xpNav != null)
                        {
                            strUserId = null;
                            strUserName = null;
                            // The user element must have a USERID child. Otherwise Value is read
                            // from a null result, and the outer catch drops this field's output.
                            strUserId = xpNav.SelectSingleNode("USERID").Value;

                            strUseEmail = xpFieldsIter.Current.GetAttribute("UseForEmail", "");
                            strUserNameFormat = xpFieldsIter.Current.GetAttribute("UserNameFormat", "");

                            // A UseForEmail attribute that upper-cases to the TRUE constant
                            // selects email formatting. Without a format, the default that puts
                            // name placeholders before an email placeholder is used.
                            if (!string.IsNullOrEmpty(strUseEmail) && strUseEmail.ToUpper().Equals(ALConstantsALL.TRUE))
                            {
                                if (string.IsNullOrEmpty(strUserNameFormat))
                                    strUserNameFormat = "{FN} {MN} {LN} <{EMAILID}>";
                                strUserNameFormat = getUserNameFormatForEmailIfNameIsEmpty(xpNav.OuterXml, strUserNameFormat);
                                strUserName = ALCommon.FormatUserNameForEmail(xpNav.OuterXml, TenantName, CurrentLanguage, strUserNameFormat);
                            }
                            else if (string.IsNullOrEmpty(strUserNameFormat))
                            {
                                // Without email use and without a format, the default user-name
                                // formatting of ALCommon.FormatUserName is used.
                                strUserName = ALCommon.FormatUserName(xpNav.OuterXml, TenantName, CurrentLanguage);
                            }
                            else
                            {
                                strUserName = ALCommon.FormatUserName(xpNav.OuterXml, TenantName, CurrentLanguage, strUserNameFormat);
                            }

                            // The Item goes straight to sbFormInputXML and ControlValue stays
                            // null, so only change management or a display layout can add a Value
                            // element after this.
                            sbFormInputXML.Append("<Item>");
                            // Only the display name goes through TrimAndReplaceSpecialChars. The
                            // user id is written as read.
                            sbFormInputXML.Append("<DisplayValue>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strUserName) + "</DisplayValue>");
                            sbFormInputXML.Append("<Value>" + strUserId + "</Value>");
                            sbFormInputXML.Append("</Item>");
                        }
                        break;
                    case ALConstantsALL.MULTIENTITYSUGGESTIONBOX:
                        {
                            strUserId = null;
                            strUserName = null;
                            string strControlValue = "";
                            string strUserDisplayValue = "";
                            string strSeperator = "";
                            string strSetValueFor = "";
                            string strEntityName = null;
                            string strEntityRelationshipName = null;
                            strUseEmail = null;
                            strUserNameFormat = null;
                            xpUserIter = null;
                            // Each ENTITY child of the field definition names an entity type and a
                            // relationship. Records are then read from
                            // TargetObjectName/RELATIONSHIPNAME/NAME in the collection.
                            xpUserIter = xpFieldsIter.Current.Select("ENTITY");
                            foreach (XPathNavigator xpUserNav in xpUserIter)
                            {
                                strEntityName = xpUserNav.GetAttribute("NAME", "");
                                strEntityRelationshipName = xpUserNav.GetAttribute("RELATIONSHIPNAME", "");
                                switch (strEntityName)
                                {

                                    case ALConstantsALL.USER:
                                        // Each entity's ids are wrapped in an element named after
                                        // the entity, and each id is followed by a comma. For
                                        // example, two users with ids 11 and 12 give
                                        // <USER>11,12,</USER>.
                                        strControlValue = strControlValue + "<" + strEntityName + ">";
                                        foreach (XPathNavigator xpTemp in xpTOCollection.Select(TargetObjectName + "/" + strEntityRelationshipName + "/" + strEntityName))
                                        {
                                            strUserId = xpTemp.SelectSingleNode("USERID").Value;
                                            // The same three formatting choices as in the
                                            // single-user case are made for each related user.
                                            strUseEmail = xpFieldsIter.Current.GetAttribute("UseForEmail", "");
                                            strUserNameFormat = xpFieldsIter.Current.GetAttribute("UserNameFormat", "");

                                            if (!string.IsNullOrEmpty(strUseEmail) && strUseEmail.ToUpper().Equals(ALConstantsALL.TRUE))
                                            {
                                                if (string.IsNullOrEmpty(strUserNameFormat))
                                                    strUserNameFormat = "{FN} {MN} {LN} <{EMAILID}>";
                                                strUserNameFormat = getUserNameFormatForEmailIfNameIsEmpty(xpTemp.OuterXml, strUserNameFormat);
                                                strUserName = ALCommon.FormatUserNameForEmail(xpTemp.OuterXml, TenantName, CurrentLanguage, strUserNameFormat);
                                            }
                                            else if (string.IsNullOrEmpty(strUserNameFormat))
                                            {
                                                strUserName = ALCommon.FormatUserName(xpTemp.OuterXml, TenantName, CurrentLanguage);
                                            }
                                            else
                                            {
                                                strUserName = ALCommon.FormatUserName(xpTemp.OuterXml, TenantName, CurrentLanguage, strUserNameFormat);
                                            }

                                            // Display names are joined with a trailing comma, such
                                            // as N1,N2, and both lists keep their final comma.
                                            strUserDisplayValue = strUserDisplayValue + strUserName + ",";
                                            strControlValue = strControlValue + strUserId + ",";
                                        }
                                        strControlValue = strControlValue + "</" + strEntityName + ">";
                                        break;

                                    default:
                                        strControlValue = strControlValue + "<" + strEntityName + ">";
                                        foreach (XPathNavigator xpTemp in xpTOCollection.Select(TargetObjectName + "/" + strEntityRelationshipName + "/" + strEntityName))
                                        {
                                            // A non-user entity adds a record only when its ENTITY
                                            // definition has a READONLYFIELDNAME. Otherwise it
                                            // contributes an empty element such as
                                            // <GROUP></GROUP>.
                                            if (!string.IsNullOrEmpty(xpUserNav.GetAttribute("READONLYFIELDNAME", "")))
                                            {
                                                strSeperator = xpUserNav.GetAttribute("Seperator", "");
                                                if (string.IsNullOrEmpty(strSeperator))
                                                    strSeperator = ",";
                                                // PRIMARYKEY and READONLYFIELDNAME are used as
                                                // relative paths on each record. If either path
                                                // finds nothing, Value is read from a null result
                                                // and the outer catch drops the field.
                                                strControlValue = strControlValue + xpTemp.SelectSingleNode(xpUserNav.GetAttribute("PRIMARYKEY", "")).Value + strSeperator;
                                                if (strEntityName.Equals(ALConstantsALL.GROUP))
                                                {
                                                    // Group display names get a " <Group>" suffix before
                                                    // the comma. The whole display string is later
                                                    // passed through TrimAndReplaceSpecialChars.
                                                    strUserDisplayValue = strUserDisplayValue + xpTemp.SelectSingleNode(xpUserNav.GetAttribute("READONLYFIELDNAME", "")).Value + " <Group>,";
                                                }
                                                else
                                                {
                                                    strUserDisplayValue = strUserDisplayValue + xpTemp.SelectSingleNode(xpUserNav.GetAttribute("READONLYFIELDNAME", "")).Value + ",";
                                                }

                                                if (!string.IsNullOrEmpty(xpUserNav.GetAttribute("SETVALUEFOR", "")))
                                                {
                                                    // When SETVALUEFOR is set, that child's value is
                                                    // also collected for each record, with a trailing
                                                    // comma.
                                                    strSetValueFor = strSetValueFor + xpTemp.SelectSingleNode(xpUserNav.GetAttribute("SETVALUEFOR", "")).Value + ",";
                                                }
                                            }
                                        }
                                        strControlValue = strControlValue + "</" + strEntityName + ">";
                                        break;
                                }
                            }

                            // Written straight to the caller's builder like the single-user case.
                            // SetValueFor is added only when something was collected.
                            sbFormInputXML.Append("<Item>");
                            sbFormInputXML.Append("<DisplayValue>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strUserDisplayValue) + "</DisplayValue>");
                            sbFormInputXML.Append("<Value>" + strControlValue + "</Value>");
                            if (!string.IsNullOrEmpty(strSetValueFor))
                            {
                                sbFormInputXML.Append("<SetValueFor>" + strSetValueFor + "</SetValueFor>");
                            }
                            sbFormInputXML.Append("</Item>");
                        }
                        break;
                    // Only the Value, Input and TextValue openings are written here, and TextValue
                    // is closed; Input and Value are left open for later output. When xpNav is
                    // null on this path, TextValue is left empty.
                    case ALConstantsALL.SELECTEDITOPTION: // For PromptFormInputMultiple - Popup    
                        sbFormInputXML.Append("<Value>");
                        sbFormInputXML.Append("<Input>");
                        sbFormInputXML.Append("<TextValue>");
                        if (xpNav != null)
                            sbFormInputXML.Append(xpNav.InnerXml);
                        sbFormInputXML.Append("</TextValue>");
                        break;
                    default:
                        if (xpNav != null)
                        {
                            // Plain controls use the node's inner XML as the value. With no node,
                            // ControlValue stays null.
                            ControlValue = xpNav.InnerXml;
                        }
                        break;
                }

                //***** Series Section *****//
                if (UIType == ALConstantsALL.LISTCONTROL)
                {
                    // These are reset because the same locals may already have been used by the
                    // switch above.
                    strConfgXML = null;
                    strSeriesxml = null;
                    strTOCollectionXML = null;
                    strUniqueKeyInputOperationValues = null;
                    sbUniqueKeyInputValues = null;

                    objFS = null;
                    swObj = null;
                    objOP = null;
                    swOp = null;

                    // The field definition's Configuration element is needed, because without it
                    // no series file is written.
                    if (xpFieldsIter.Current.SelectSingleNode("Configuration") != null)
                    {
                        strConfgXML = xpFieldsIter.Current.SelectSingleNode("Configuration").OuterXml;
                    }

                    strFilePath = ALSolutionCommon.GetTempPath(base.SessionID.ToString());

                    if (strFilePath != null && strFilePath != "" && Name != null && Name != "")
                    {
                        if (!string.IsNullOrEmpty(UniqueID))
                        {
                            // For example, FormName F and Name Grid, with no UniqueID, give the
                            // temp path followed by F_Grid_Series.xml and
                            // F_Grid_SeriesOperationXML.xml.
                            strSeriesxml = strFilePath + UniqueID + "_" + Name + "_Series.xml";
                            strUniqueKeyInputOperationValues = strFilePath + UniqueID + "_" + Name + "_SeriesOperationXML.xml";
                        }
                        else
                        {
                            strSeriesxml = strFilePath + FormName + "_" + Name + "_Series.xml";
                            strUniqueKeyInputOperationValues = strFilePath + FormName + "_" + Name + "_SeriesOperationXML.xml";
                        }
                    }

                    if (xpNav != null)
                    {
                        if (!string.IsNullOrEmpty(xpNav.InnerXml))
                        {
                            // MoveToParent moves xpNav itself, so later steps, including
                            // ProcessForChangeManagement, get the moved navigator. Two moves go
                            // from the field to its record and then to the record's container. For
                            // Target/Rel/Obj/Field that is Rel, whose inner XML holds every Obj
                            // sibling record.
                            if (xpNav.MoveToParent() && xpNav.MoveToParent())
                            {
                                if (xpNav != null)
                                {
                                    // For example, ObjectTypeName Item gives
                                    // <SEARCHOUTPUTXML><ItemCOLLECTION>records</ItemCOLLECTION></SEARCHOUTPUTXML>.
                                    strTOCollectionXML = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION>" + xpNav.InnerXml + "</" + ObjectTypeName + "COLLECTION></SEARCHOUTPUTXML>";
                                }
                                else
                                {
                                    strTOCollectionXML = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION/></SEARCHOUTPUTXML>";
                                }
                            }
                            else
                            {
                                strTOCollectionXML = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION/></SEARCHOUTPUTXML>";
                            }
                        }
                        else
                        {
                            // A field node with no content gives an empty collection rather than
                            // its siblings.
                            strTOCollectionXML = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION/></SEARCHOUTPUTXML>";
                        }
                    }
                    else
                    {
                        // With no field node, create mode (compared case-insensitively) looks up
                        // the related record itself, trying the direct path first and then the
                        // two-level wildcard path.
                        if (Mode.ToUpper() == "CREATE")
                        {
                            xpNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName);
                            if (xpNav == null)
                            {
                                xpNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/*/*/" + RelationShipName + "/" + ObjectTypeName);
                            }
                        }

                        if (xpNav == null)
                        {
                            // Outside create mode xpNav is still null here, so the series is an
                            // empty collection.
                            strTOCollectionXML = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION/></SEARCHOUTPUTXML>";
                        }
                        else if (xpNav.MoveToParent())
                        {
                            if (xpNav != null)
                            {
                                strTOCollectionXML = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION>" + xpNav.InnerXml + "</" + ObjectTypeName + "COLLECTION></SEARCHOUTPUTXML>";
                            }
                            else
                            {
                                strTOCollectionXML = "<SEARCHOUTPUTXML><" + ObjectTypeName + "COLLECTION/></SEARCHOUTPUTXML>";
                            }
                        }
                    }

                    // The series file needs a temp path and Name, the Configuration XML and the
                    // collection XML. If any of these is missing, neither file is written.
                    if (!string.IsNullOrEmpty(strSeriesxml) && !string.IsNullOrEmpty(strConfgXML) && !string.IsNullOrEmpty(strTOCollectionXML))
                    {
                        // The series file is opened before its content is final, and it is written
                        // only after key assignment and sorting below.
                        objFS = new FileStream(strSeriesxml, FileMode.Create);
                        swObj = new StreamWriter(objFS);


                        sbUniqueKeyInputValues = new StringBuilder(50);

                        // The facet configuration is the first FACET anywhere under xpRelFacets
                        // whose TYPENAME equals ObjectTypeName.
                        XPathNavigator configxpnav = xpRelFacets.SelectSingleNode("descendant::FACET [@TYPENAME='" + ObjectTypeName + "']");

                        if (configxpnav != null)
                        {
                            // In create mode every record gets a new Guid under the facet's
                            // PRIMARYKEY element, replacing any existing one, and is listed as a
                            // Create operation.
                            if (Mode.ToUpper() == "CREATE")
                            {
                                string primaryKey = configxpnav.GetAttribute("PRIMARYKEY", "");
                                XmlDocument xDoc = null;
                                xDoc = new XmlDocument();
                                // With no resolver, no external resources are fetched while the
                                // collection XML loads.
                                xDoc.XmlResolver = null;
                                xDoc.LoadXml(strTOCollectionXML);
                                XmlNodeList xNodeList = xDoc.SelectNodes("SEARCHOUTPUTXML/" + ObjectTypeName + "COLLECTION/" + ObjectTypeName);
                                // With zero records, nothing is appended, so the builder stays
                                // empty and the operation file is skipped below.
                                if (xNodeList.Count > 0)
                                    sbUniqueKeyInputValues.Append("<OPERATION>");
                                for (int i = 0; i < xNodeList.Count; i++)
                                {
                                    if (xNodeList[i].SelectSingleNode(primaryKey) != null)
                                        xNodeList[i].RemoveChild(xNodeList[i].SelectSingleNode(primaryKey));

                                    XmlNode newElem = xDoc.CreateElement(primaryKey);
                                    newElem.InnerXml = System.Guid.NewGuid().ToString();
                                    xNodeList[i].AppendChild(newElem);

                                    // For example, two records give <OPERATION><Item
                                    // Operation='Create'>...</Item><Item
                                    // Operation='Create'>...</Item></OPERATION>, each holding the
                                    // record's inner XML with its new key.
                                    sbUniqueKeyInputValues.AppendFormat("<{0} Operation='Create'>{1}</{0}>", ObjectTypeName, xNodeList[i].InnerXml);
                                }
                                if (xNodeList.Count > 0)
                                {
                                    sbUniqueKeyInputValues.Append("</OPERATION>");
                                    // The series XML is replaced by the document with the new
                                    // keys, so the series and operation files carry the same
                                    // Guids.
                                    strTOCollectionXML = xDoc.InnerXml;
                                }
                            }
                            else
                            {
                                // Outside create mode an empty OPERATION element is recorded, so
                                // the operation file is still written.
                                sbUniqueKeyInputValues.Append("<OPERATION></OPERATION>");
                            }

                            if (SortFacetSeriesData)
                            {
                                string sortOrder = null;
                                string sortDataType = null;
                                // Sorting needs SORTORDER, SORTCOLUMN and SORTCOLUMNDATATYPE all
                                // set. An unlisted data type leaves sortDataType null, and then it
                                // is not passed to the stylesheet.
                                if (configxpnav != null && !string.IsNullOrEmpty(configxpnav.GetAttribute("SORTORDER", "")) && !string.IsNullOrEmpty(configxpnav.GetAttribute("SORTCOLUMN", ""))
                                            && !string.IsNullOrEmpty(configxpnav.GetAttribute("SORTCOLUMNDATATYPE", "")))
                                {
                                    XPathDocument _xpathDoc = new XPathDocument(new StringReader(strTOCollectionXML));
                                    var nav = _xpathDoc.CreateNavigator();
                                    XsltArgumentList args = null;
                                    switch (configxpnav.GetAttribute("SORTCOLUMNDATATYPE", "").ToUpper())
                                    {
                                        case ALConstantsALL.UD_TYPE_STRING:
                                        case ALConstantsALL.UD_TYPE_TEXT:
                                            sortDataType = "Text";
                                            break;
                                        case ALConstantsALL.UD_TYPE_INTEGER:
                                        case ALConstantsALL.UD_TYPE_FLOAT:
                                            sortDataType = "Number";
                                            break;
                                        case ALConstantsALL.UD_TYPE_DATETIME:
                                            sortDataType = "Date";
                                            break;
                                    }
                                    // SORTORDER is compared to DESC without case, so desc or Desc
                                    // gives descending. Any other value gives ascending.
                                    if (string.Compare(configxpnav.GetAttribute("SORTORDER", ""), "DESC", true) == 0)
                                    {
                                        sortOrder = "descending";
                                    }
                                    else
                                    {
                                        sortOrder = "ascending";
                                    }
                                    args = new XsltArgumentList();
                                    if (sortDataType != null)
                                        args.AddParam("SortDataType", "", sortDataType);
                                    args.AddParam("SortOrder", "", sortOrder);
                                    XslCompiledTransform objTransform = null;
                                    objTransform = new XslCompiledTransform();
                                    // The stylesheet is read from the tenant's XSLT folder under
                                    // the installation directory. The $SORTCOLUMN$ placeholder is
                                    // swapped as plain text for the configured column before the
                                    // XSLT is parsed.
                                    string strFileXSLTData = System.IO.File.ReadAllText(m_InstallationDir + TenantName + "\\XSLT\\FormBuilder\\SortForFacetSeries.xslt");
                                    strFileXSLTData = strFileXSLTData.Replace("$SORTCOLUMN$", configxpnav.GetAttribute("SORTCOLUMN", ""));
                                    using (XmlReader xslt = XmlReader.Create(new StringReader(strFileXSLTData)))
                                    {
                                        objTransform.Load(xslt);



                                        using (var ms = new MemoryStream())
                                        {
                                            objTransform.Transform(nav, args, ms);
                                            ms.Position = 0; // Stream pos is now at end - so wind it back to front
                                            var reader = new StreamReader(ms); // Setup the reader 
                                            strTOCollectionXML = reader.ReadToEnd();
                                            objTransform = null;
                                            // The transform output is cut down to what
                                            // ALCommon.GetInnerValue returns between the
                                            // SEARCHOUTPUTXML markers, and that is wrapped again
                                            // in a single SEARCHOUTPUTXML element.
                                            strTOCollectionXML = "<SEARCHOUTPUTXML>" + ALCommon.GetInnerValue(ref strTOCollectionXML, "<SEARCHOUTPUTXML>", "</SEARCHOUTPUTXML>") + "</SEARCHOUTPUTXML>";
                                        }


                                    }

                                }
                            }
                        }
                        else
                        {
                            // Without a matching facet, an empty OPERATION is still recorded, and
                            // no key assignment or sorting takes place.
                            sbUniqueKeyInputValues.Append("<OPERATION></OPERATION>");
                        }

                        // The builder is empty only in create mode with no records, so that is the
                        // one case in which the operation file is not written.
                        if (sbUniqueKeyInputValues.ToString() != string.Empty)
                        {
                            objOP = new FileStream(strUniqueKeyInputOperationValues, FileMode.Create);
                            swOp = new StreamWriter(objOP);
                            swOp.Write(sbUniqueKeyInputValues.ToString());
                            swOp.Close();
                            objOP.Close();
                        }

                        // The series file gets the collection XML after any Guid assignment and
                        // sorting.
                        swObj.Write(strTOCollectionXML);
                        swObj.Close();
                        objFS.Close();
                    }
                }

                // Runs for every UI type, including those that wrote their own markup. It gets the
                // possibly moved xpNav and the field definition, may change ControlValue through
                // ref, and returns a status that marks the value as changed.
                strStatusValue = ProcessForChangeManagement(Mode, UIType, TargetObjectName, FieldName, RelationShipName, xpNav, sbControlValue, itr, xpTOCollection, xpFieldsIter.Current, ref ControlValue);
                // A null ControlValue means the case wrote its own markup or found no value. Only
                // then can the display-layout fallback apply.
                if (ControlValue != null)
                {
                    // Create mode drops empty values. Edit and readonly modes write the Value
                    // element even when it is empty, and any other Mode writes nothing here.
                    if (Mode == ALConstantsALL.FORM_MODE_CREATE && ControlValue != "")
                    {
                        sbControlValue.Append("<Value>");
                        sbControlValue.Append(ControlValue);
                        sbControlValue.Append("</Value>");
                    }
                    else if (Mode == ALConstantsALL.FORM_MODE_EDIT || Mode == "READONLY")
                    {
                        if (!string.IsNullOrEmpty(strStatusValue))
                        {
                            // A non-empty status from change management marks the Value as changed
                            // and records that status on it.
                            sbControlValue.Append("<Value IsChanged='True' StatusValue='" + strStatusValue + "'>");
                        }
                        else
                        {
                            sbControlValue.Append("<Value>");
                        }
                        sbControlValue.Append(ControlValue);
                        sbControlValue.Append("</Value>");
                    }
                }
                else if (xpNav_DisplayLayout != null)
                {
                    // Used only when no control value was produced and a display layout was given,
                    // in which case the lookups above were skipped.
                    sbControlValue.AppendFormat("<Value>{0}</Value>", PrepareValueUsingDisplayLayout(TargetObjectName, UIType, xpNav_DisplayLayout, xpTOCollection));
                }

                // Everything gathered for the field reaches the caller's builder in this one step,
                // so an earlier exception means none of it is written.
                sbFormInputXML.Append(sbControlValue.ToString());
            }
            catch (Exception e)
            {
                // Exceptions are swallowed. For calendar types the caller's open start tag is
                // still closed with " >", even though any attribute text gathered for it is lost.
                if (UIType == ALConstantsALL.CALENDAR || UIType == ALConstantsALL.RANGECALENDAR)
                    sbFormInputXML.Append(" >");
            }
        }
    }
}
