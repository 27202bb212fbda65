/*
 * Helpers on the partial FormFacade that work out what a form field shows and whether it is valid,
 * reading a form definition and a target-object data collection through XPath navigators.
 * ProcessForChangeManagement only acts in READONLY mode. It finds a Status value from the field
 * node, the relationship node or a nested field path, can replace the caller's Value with
 * relationship display text, and then passes Value through ProcessForSeparator.
 * PrepareValueUsingDisplayLayout builds text for edit boxes and text areas from a token list, and
 * GetFormattedDate turns a numeric month into an English month name. CheckForValidField decides
 * whether a data field counts as present, sharing the RelationShipNameList and
 * ActualRelationShipNameList members with PrepareActualRelationShipNameList.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Data;
using Welbeza.Solutions.Facade;
using ALCC_TaskPane;

using Welbeza.SolutionsServices;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public partial class FormFacade : BaseFacade
    {
        /// <summary>
        /// Returns the fixed format only when user XML is given and its FIRSTNAME, MIDDLEINITIAL
        /// and LASTNAME values are all empty; null or empty XML, or any one name part present,
        /// returns ParamUserNameFormat unchanged.
        /// </summary>
        private string getUserNameFormatForEmailIfNameIsEmpty(string UserDetailsXML, string ParamUserNameFormat)
        {
            string FIRSTNAME = null;
            string MIDDLEINITIAL = null;
            string LASTNAME = null;
            if (!string.IsNullOrEmpty(UserDetailsXML))
            {
                // Each name part is read by its literal opening and closing tag text, so tags with
                // attributes or different casing will not be matched.
                FIRSTNAME = ALCommon.GetInnerValue(ref UserDetailsXML, "<FIRSTNAME>", "</FIRSTNAME>");
                MIDDLEINITIAL = ALCommon.GetInnerValue(ref UserDetailsXML, "<MIDDLEINITIAL>", "</MIDDLEINITIAL>");
                LASTNAME = ALCommon.GetInnerValue(ref UserDetailsXML, "<LASTNAME>", "</LASTNAME>");
                if (string.IsNullOrEmpty(FIRSTNAME) && string.IsNullOrEmpty(MIDDLEINITIAL) && string.IsNullOrEmpty(LASTNAME))
                {
                    // The replacement format uses only the login and email placeholders, so a user
                    // without any name part still gets a usable display string.
                    return "{LGN} <{EMAILID}>";
                }
            }
            return ParamUserNameFormat;
        }
        #region Form

        /// <summary>
        /// Returns the Status to apply to the field, or null when none is found; the whole lookup
        /// runs only when Mode is exactly "READONLY" (case-sensitive), otherwise Value is left
        /// untouched and null is returned.
        /// </summary>
        private string ProcessForChangeManagement(string Mode, string UIType, string TargetObjectName, string FieldName, string RelationShipName, XPathNavigator xpField, StringBuilder sbDataXML, XPathNodeIterator xpathnodeiter_Field, XPathNavigator xpTOCollection, XPathNavigator FieldNode, ref string Value)
        {
            string UIProperties = null;
            XPathNavigator xpRelationship = null;
            string[] strArrField;
            string[] strArrFinalUIValues;
            string[] strArrUIValues;
            int count;
            // The same delimiter splits DisplayFieldName and DisplayText, which must line up entry
            // by entry for the index match below.
            strArrField = new string[] { cStr_MultiselectDelimiter };
            if (Mode == "READONLY")
            {
                if (xpField != null)
                {
                    // A Status on the field's own node wins, and no relationship lookups are made.
                    UIProperties = xpField.GetAttribute("Status", "");
                }
                else if (!string.IsNullOrEmpty(RelationShipName))//added for Defect Bug-#22289-Oct21,2019, when CorrectiveAction tried to modify for ApprovedCM ID2308
                {

                    // Relationship nodes carrying a DISASSOCIATE attribute are skipped, so a
                    // removed association never supplies a status or value.
                    xpRelationship = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "[not(@DISASSOCIATE)]");
                    if (xpRelationship != null)
                    {
                        // A relationship with no child elements holds only attributes, so both the
                        // status and the display text must come from the relationship node itself.
                        if (xpRelationship.SelectChildren(XPathNodeType.Element).Count == 0)//when server return only upward relationship is not changed then get value from upward relationship: EG Client create processor then choose productionline from drop down list
                        {
                            UIProperties = xpRelationship.GetAttribute("Status", "");
                            string DisplayFieldName = xpRelationship.GetAttribute("DisplayFieldName", "");
                            string DisplayText = xpRelationship.GetAttribute("DisplayText", "");
                            if (!string.IsNullOrEmpty(DisplayFieldName) && !string.IsNullOrEmpty(DisplayText))
                            {
                                strArrFinalUIValues = DisplayFieldName.Split(strArrField, StringSplitOptions.None);
                                strArrUIValues = DisplayText.Split(strArrField, StringSplitOptions.None);
                                for (count = 0; count < strArrFinalUIValues.Length; count++)
                                {
                                    // The field name is matched case-insensitively, and the first
                                    // match wins. For example, DisplayFieldName "CODE" then "NAME"
                                    // and DisplayText "P1" then "Press", with FieldName "name",
                                    // sets Value to "Press" before trimming.
                                    if (FieldName.ToUpper() == strArrFinalUIValues[count].ToUpper())
                                    {
                                        Value = strArrUIValues[count];
                                        Value = ALCommon.TrimAndReplaceSpecialChars(Value);
                                        break;
                                    }
                                }

                            }
                        }
                        else if (xpRelationship != null)
                        {
                            // When the relationship has child elements, the status comes from the
                            // field under the related object type named by the field node's
                            // OBJECTTYPENAME, and only when that Status is non-empty.
                            string TOName = FieldNode.GetAttribute("OBJECTTYPENAME", "");
                            if (!string.IsNullOrEmpty(TOName))
                            {
                                XPathNavigator RelTONode = xpRelationship.SelectSingleNode(TOName + "/" + FieldName);
                                if (RelTONode != null && !string.IsNullOrEmpty(RelTONode.GetAttribute("Status", "")))
                                {
                                    UIProperties = RelTONode.GetAttribute("Status", "");
                                }
                            }
                        }

                    }//added for Defect Bug-#22289-Oct21,2019, when CorrectiveAction tried to modify for ApprovedCM ID2308
                    else if (UIType.ToUpper() == "MULTISELECT" && xpField == null && string.IsNullOrEmpty(UIProperties) && !string.IsNullOrEmpty(FieldNode.GetAttribute("OBJECTTYPENAME", "").ToString()))
                    {
                        xpRelationship = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + FieldNode.GetAttribute("OBJECTTYPENAME", "") + "/" + FieldName);
                        if (xpRelationship != null && !string.IsNullOrEmpty(xpRelationship.GetAttribute("Status", "")))
                        {
                            UIProperties = xpRelationship.GetAttribute("Status", "");
                        }
                    }
                }
                else if (UIType.ToUpper() == "MULTISELECT" && xpField == null && string.IsNullOrEmpty(UIProperties))
                {
                    xpRelationship = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + FieldName);
                    if (xpRelationship != null && !string.IsNullOrEmpty(xpRelationship.GetAttribute("Status", "")))
                    {
                        UIProperties = xpRelationship.GetAttribute("Status", "");
                    }
                }
                // Separator replacement runs after every READONLY lookup, so it also applies to a
                // Value just taken from relationship display text.
                ProcessForSeparator(FieldNode, ref Value);
            }
            return UIProperties;
        }
        /// <summary>
        /// Replaces every occurrence of the field's Separator with its SeparatorPlaceHolder, and
        /// only when both attributes are non-empty. For example, Separator ";" and placeholder "|"
        /// turn "a;b" into "a|b".
        /// </summary>
        private void ProcessForSeparator(XPathNavigator FieldNode, ref string Value)
        {
            if (!string.IsNullOrEmpty(FieldNode.GetAttribute("Separator", "")) && !string.IsNullOrEmpty(FieldNode.GetAttribute("SeparatorPlaceHolder", "")))
            {
                Value = Value.Replace(FieldNode.GetAttribute("Separator", ""), FieldNode.GetAttribute("SeparatorPlaceHolder", ""));
            }
        }
        /// <summary>
        /// Returns an empty string for any UIType other than exactly "EDITBOX" or "TEXTAREA". For
        /// those two types, the layout's VALUE token list is turned into one string, with the
        /// tokens concatenated with nothing between them.
        /// </summary>
        private string PrepareValueUsingDisplayLayout(string TargetObjectName, string UIType, XPathNavigator xpNav_DisplayLayout, XPathNavigator xpTOCollection)
        {
            XPathNavigator xpNav_DisplayField = null;
            XPathNavigator xpTOField = null;
            StringBuilder sbValue = new StringBuilder();
            string sValue;
            string[] strArrSplitTokens;
            string sTokenValue;
            string[] strArrFields;

            strArrSplitTokens = new string[] { cStr_MultiselectDelimiter };

            switch (UIType)
            {
                case "EDITBOX":
                case "TEXTAREA":
                    sValue = null;
                    sTokenValue = xpNav_DisplayLayout.GetAttribute("VALUE", "");
                    // RemoveEmptyEntries drops the empty tokens left by consecutive or trailing
                    // delimiters, so they add nothing to the output.
                    strArrFields = sTokenValue.Split(strArrSplitTokens, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string FieldName in strArrFields)
                    {
                        sValue = null;
                        // Each token is tried as the UNIQUENAME of a field under ADDITIONALINFO;
                        // the token is placed inside a quoted XPath literal.
                        xpNav_DisplayField = xpNav_DisplayLayout.SelectSingleNode("ADDITIONALINFO/Field [@UNIQUENAME='" + FieldName + "']");
                        if (xpNav_DisplayField != null)
                        {

                            string TargetObjectTypeName = xpNav_DisplayField.GetAttribute("OBJECTTYPENAME", "");
                            // The object type names are compared case-insensitively. A field on
                            // the target object itself is its direct child, while any other object
                            // is reached through the field's relationship and type names.
                            if (string.Compare(TargetObjectTypeName, TargetObjectName, true) == 0)
                            {
                                string ActualFieldName = xpNav_DisplayField.GetAttribute("FIELDNAME", "");
                                xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + ActualFieldName);
                                if (xpTOField != null)
                                {
                                    // InnerXml keeps any markup inside the node. If no node is
                                    // found, sValue stays null, and appending a null string adds
                                    // nothing.
                                    sValue = xpTOField.InnerXml;
                                }
                            }
                            else
                            {
                                string ActualFieldName = xpNav_DisplayField.GetAttribute("FIELDNAME", "");
                                string RelationShipName = xpNav_DisplayField.GetAttribute("RELATIONSHIPNAME", "");
                                string ObjectTypeName = xpNav_DisplayField.GetAttribute("OBJECTTYPENAME", "");
                                xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/" + ActualFieldName);
                                if (xpTOField != null)
                                {
                                    sValue = xpTOField.InnerXml;
                                }
                            }
                            // The UIType parameter is reused for the display field's own UI type;
                            // the outer switch has already chosen its case, so this does not
                            // change which branch the loop runs in.
                            UIType = xpNav_DisplayField.GetAttribute("UIType", "");
                            if (!string.IsNullOrEmpty(UIType))
                            {
                                switch (UIType.ToUpper())
                                {
                                    case "MULTISELECT":
                                        string[] MultiSelectFieldValues = null;
                                        // Multiselect values go through the base helper with ", "
                                        // as the separator, and its first output replaces sValue;
                                        // the array of separate values is discarded.
                                        base.ConvertDelimiterSeparatorToSeparator(sValue, ", ", out sValue, out MultiSelectFieldValues, false);
                                        sbValue.Append(sValue);
                                        break;
                                    default:
                                        sbValue.Append(sValue);
                                        break;
                                }

                            }
                            else
                            {
                                sbValue.Append(sValue);
                            }
                        }
                        else
                        {
                            // A token that names no display field is appended literally. For
                            // example, tokens FIRST, " - " and LAST, where only FIRST and LAST are
                            // fields, give "John - Smith".
                            sbValue.Append(FieldName);
                        }
                    }
                    break;
            }
            return sbValue.ToString();
        }
        /// <summary>
        /// Builds "Day Month Year" with the month spelled out in English. Day "7" and Month "11"
        /// give "7 November " followed by Year. Day and Year are not checked and are inserted as
        /// given.
        /// </summary>
        private string GetFormattedDate(string Day, string Month, string Year)
        {
            int iMonth = 0;
            string outVal;
            try
            {
                // "03" parses to 3. A null Month converts to 0 and falls to the default case.
                // Non-numeric text throws, and the catch turns that into an empty result.
                iMonth = Convert.ToInt32(Month);
                switch (iMonth)
                {
                    case 1:
                        Month = "January";
                        break;
                    case 2:
                        Month = "February";
                        break;
                    case 3:
                        Month = "March";
                        break;
                    case 4:
                        Month = "April";
                        break;
                    case 5:
                        Month = "May";
                        break;
                    case 6:
                        Month = "June";
                        break;
                    case 7:
                        Month = "July";
                        break;
                    case 8:
                        Month = "August";
                        break;
                    case 9:
                        Month = "September";
                        break;
                    case 10:
                        Month = "October";
                        break;
                    case 11:
                        Month = "November";
                        break;
                    case 12:
                        Month = "December";
                        break;
                    default:
                        // Months outside 1 to 12 empty the month name, which makes the whole
                        // result empty below.
                        Month = "";
                        break;
                }
                //To keep the previous format/result
                if (Month == "")
                    return "";
                outVal = Day + " " + Month + " " + Year;
            }
            catch (Exception)
            {
                outVal = "";
            }
            return outVal;
        }

        /// <summary>
        /// Returns true for every content type other than DATAFIELD. A DATAFIELD is valid when its
        /// relationship is listed, when its own node exists in the data, when another form field of
        /// the same object or relationship exists there, or when the parent facet's primary key
        /// exists. Otherwise, and on any exception, it returns false.
        /// </summary>
        private bool CheckForValidField(string Mode, string UIType, ref XPathNavigator xpFormNav, ref XPathNavigator xpTOCollection, string TargetObjectType, string TargetObjectName, string FieldContentType, string FieldName, string ObjectType, string ObjectTypeName, string RelationShipName)
        {
            XPathNavigator xpTOField = null;
            XPathNodeIterator xpNodeIter_SimpleFields = null;
            string sSimpleField = null;

            try
            {
                // Mode is upper-cased before the content-type check, so a null Mode throws here
                // and the catch returns false even for non-data fields.
                Mode = Mode.ToUpper();

                //Check if this field is a valid (active) field
                if (FieldContentType != null && FieldContentType == "DATAFIELD")
                {
                    // The relationship list is filled from the form definition on first use and
                    // reused afterwards. The name is wrapped in semicolons, so only a whole entry
                    // matches: with ";REL1;REL2;", "REL1" returns true but "REL" does not.
                    if (!string.IsNullOrEmpty(this.RelationShipNameList)) // Added as part of bug#20643
                    {
                        if (string.IsNullOrEmpty(ActualRelationShipNameList))  // Added as part of bug#20643
                            PrepareActualRelationShipNameList(xpFormNav);  // Added as part of bug#20643
                        // Added as part of bug#20643
                        if (ActualRelationShipNameList.Contains(";" + RelationShipName + ";"))
                        {
                            return true;
                        }
                    }
                    //Check in TO Data XML
                    if (xpTOCollection != null)
                    {
                        // Get relevant field node in the object collection using the 
                        // object name, relationship name, field name.
                        if (TargetObjectType == ObjectType && TargetObjectName == ObjectTypeName)
                        {
                            // Outside CREATE mode, binder fields are stored as BINDER entries
                            // under FILESYSTEM, matched by their FIELDNAME text rather than by a
                            // child element of that name.
                            if (IsUiTypeBinderOrFileBinder(UIType) && Mode != "CREATE")
                            {
                                xpTOField = xpTOCollection.SelectSingleNode(ObjectTypeName + "/FILESYSTEM/BINDER [FIELDNAME/text()='" + FieldName + "']");
                            }
                            else
                            {
                                xpTOField = xpTOCollection.SelectSingleNode(ObjectTypeName + "/" + FieldName);
                            }
                        }
                        else if (RelationShipName != null && RelationShipName != "")
                        {
                            if (IsUiTypeBinderOrFileBinder(UIType) && Mode != "CREATE")
                            {
                                xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/FILESYSTEM/BINDER [FIELDNAME/text()='" + FieldName + "']");
                            }
                            else if (UIType == "FILEBROWSER")
                            {
                                // FILEBROWSER fields are looked up as FILE entries under
                                // FILESYSTEM only on this relationship path; on the primary-object
                                // path they are looked up as a plain child.
                                xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/FILESYSTEM/FILE [FIELDNAME/text()='" + FieldName + "']");
                            }
                            else
                            {
                                xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/" + FieldName);
                                // Issue in relationship TO DAta xml - it maybe under <FAC_XXX> when RelationName field TargetObjectName are the same.
                                if (xpTOField == null)
                                {
                                    // The fallback path allows two arbitrary element levels
                                    // between the target object and the relationship.
                                    xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/*/*/" + RelationShipName + "/" + ObjectTypeName + "/" + FieldName);
                                }
                            }
                        }

                        if (xpTOField != null)
                        {
                            xpTOField = null;
                            return true; // Field exists.
                        }

                        // If it is the primary object, then use the relationship name for parent to do a match.
                        // If it is the primary object, then use the list of other fields defined for 
                        // this object, relationshipname
                        if (TargetObjectType == ObjectType && TargetObjectName == ObjectTypeName)
                        {
                            // When the field's own node is missing, any other field of the same
                            // primary object on the form that exists in the data shows the
                            // object's data is present. If none exists, the method returns false
                            // without trying the facet check.
                            xpNodeIter_SimpleFields = xpFormNav.Select("Section/Column/Field [@OBJECTTYPE='" + ObjectType + "' and @OBJECTTYPENAME='" + ObjectTypeName + "' and @FIELDNAME != '" + FieldName + "']");
                            while (xpNodeIter_SimpleFields.MoveNext())
                            {
                                sSimpleField = xpNodeIter_SimpleFields.Current.GetAttribute("FIELDNAME", "");
                                if (sSimpleField != null && sSimpleField != "")
                                {
                                    xpTOField = xpTOCollection.SelectSingleNode(ObjectTypeName + "/" + sSimpleField);
                                    if (xpTOField != null)
                                    {
                                        return true;// Field exists
                                    }
                                }
                            }
                            return false;
                        }
                        else if (RelationShipName != null && RelationShipName != "")
                        {
                            // The relationship version also filters on RELATIONSHIPNAME and paths
                            // through the relationship. If nothing is found, control falls through
                            // to the facet check.
                            xpNodeIter_SimpleFields = xpFormNav.Select("Section/Column/Field [@OBJECTTYPE='" + ObjectType + "' and @OBJECTTYPENAME='" + ObjectTypeName + "' and @RELATIONSHIPNAME='" + RelationShipName + "' and @FIELDNAME != '" + FieldName + "']");
                            while (xpNodeIter_SimpleFields.MoveNext())
                            {
                                sSimpleField = xpNodeIter_SimpleFields.Current.GetAttribute("FIELDNAME", "");
                                if (sSimpleField != null && sSimpleField != "")
                                {
                                    xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + RelationShipName + "/" + ObjectTypeName + "/" + sSimpleField);
                                    if (xpTOField != null)
                                    {
                                        return true;// Field exists
                                    }
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(ObjectTypeName))
                        {
                            XPathNavigator xpTONode = null;
                            // XPath 1.0 has no upper-case function, so translate upper-cases
                            // TYPENAME for a case-insensitive match. Only facets nested one level
                            // below a top facet are searched.
                            xpTONode = xpFormNav.SelectSingleNode("RELATEDFACETS/FACET/RELATEDFACETS/FACET [translate(@TYPENAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = '" + ObjectTypeName.ToUpper() + "']");
                            if (xpTONode != null)
                            {
                                // MoveToParent moves this navigator in place: first up to the
                                // enclosing RELATEDFACETS, then up to the owning FACET, whose
                                // attributes are read next.
                                if (xpTONode.MoveToParent())//RELATEDFACETS
                                    xpTONode.MoveToParent();//FACET
                                if (xpTONode != null)
                                {
                                    string sTypeName = null;
                                    string sPrimaryKey = null;
                                    string sRelationShipName=null;
                                    sTypeName = xpTONode.GetAttribute("TYPENAME", "");
                                    sPrimaryKey = xpTONode.GetAttribute("PRIMARYKEY", "");
                                    sRelationShipName = xpTONode.GetAttribute("RELATIONSHIPNAME", "");
                                    // A primary-key node under the parent facet's relationship and
                                    // type shows that the related record exists, so the field
                                    // counts as valid.
                                    xpTOField = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + sRelationShipName + "/" + sTypeName + "/" + sPrimaryKey);
                                    if (xpTOField != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                    // A DATAFIELD checked without any data collection is treated as invalid.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a null argument or an XPath error from a name containing a
                // quote, makes the field invalid rather than stopping the caller.
                xpTOField = null;
                return false;
            }
        }

        #endregion
    }
}
