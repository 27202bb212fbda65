/*
 * Builds the data XML for a named form by joining its configuration XML with the values held in a
 * Form control, and can also build a search request XML alongside it. GetFormDataXML loads the
 * configuration from a file path or from inline XML and finds the Form node. It writes a root
 * element named after the target object, holding the key token in edit mode, the target's own
 * fields, and then the related entity and related facet blocks. AddRelatedEntityDataFields and
 * AddRelatedFacetDataFields recurse through nested relation nodes, and sub-forms are run on a
 * memberwise copy of this facade. Instance fields such as getNSearchXML, sbNSearchInputXML,
 * FilterCombination and TargetEntityName carry state between these calls, so the order in which
 * they run matters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security;
using System.Web;
using System.Xml.XPath;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Xml.Xsl;

using Welbeza.Solutions.Facade.CommonFacade ;
using Welbeza.WebServices.ALTMSWS;
using Welbeza.CustomControls;
using Welbeza.Solutions ;

namespace Welbeza.Solutions.Facade.CommonFacade
{
	public partial class FormFacade : BaseFacade 
	{
		#region Get Form Data

		/// <summary>
		/// Returns null on success, with FormOutputXML set. On failure it returns the error text
		/// and sets FormOutputXML to null. FormName and the configuration settings must already be
		/// set on the instance. Any exception inside is caught and its message is returned, so
		/// callers only ever see a string.
		/// </summary>
		public string GetFormDataXML(string Mode, string FieldType, Form FormCtrl, List<ObjectInfo> ObjInfoList, out string FormOutputXML)
		{
			string ConfigFile = null;
			XPathDocument xpDoc = null;
			XPathNavigator xpNav = null;
			XPathNavigator xpFormNav = null;
			XPathNodeIterator xpObjIter = null;
			string ObjType = null;
			string ObjName = null;
			string TokenName = null;
			string TokenValue = null;
			StringBuilder sbFormOutputXML = null;
			string ErrDescription = null;
			StringReader stringReader = null;
			string ConfigFileName = null;
			// Stays true unless edit mode finds a key token for the target. It is passed to
			// AddDataFields as the create flag for the target's own fields.
			bool IsCreateMode = true;

			try
			{
				// FormName is instance state and is checked first, so a missing name returns
				// before any configuration is loaded.
				if (FormName == null || FormName == "")
				{
					ErrDescription = "FormName is not specified";
					FormOutputXML = null;
					return ErrDescription;
				}
				
				// Mode is compared later only in upper case ("EDIT"), so "edit" and "Edit" behave
				// the same.
				if (Mode != null && Mode != "")
					Mode = Mode.ToUpper();
				else
				{
					ErrDescription = "Mode is not specified";
					FormOutputXML = null;
					return ErrDescription;
				}

				// An empty FieldType defaults to DATAFIELD. Any other value, once upper-cased,
				// takes the sample-fields branch below; for example "Sample" becomes "SAMPLE" and
				// lists the non-data fields.
				if (FieldType == null || FieldType == "")
					FieldType = "DATAFIELD";
				else
					FieldType = FieldType.ToUpper();

				// The installation directory is looked up once and kept in the field for later
				// calls.
				if (m_InstallationDir == null)
				{
					m_InstallationDir = ALSolutionCommon.GetInstallationDir();
				}

				// ConfigurationXMLType decides whether ConfigurationXML is a file path or the XML
				// text. A null type throws on ToUpper, and a type that is neither value leaves
				// xpDoc null so CreateNavigator throws; both cases end in the catch below and are
				// returned as the message.
				if (this.ConfigurationXMLType.ToUpper() == "XMLPATH")
				{
					if (this.ConfigurationXML == null)
					{
						// With no explicit path, the file name comes from the form name: FormName
						// "Order" gives "Order_FormConfiguration", which is resolved with the
						// tenant, solution and widget names.
						ConfigFileName = this.FormName + "_FormConfiguration" ;
						ConfigFile = ALSolutionCommon.GetFormConfigurationXMLPath(base.TenantName, base.SolutionName, this.WidgetName, ConfigFileName);
					}
					else 
					{
						ConfigFile = this.ConfigurationXML ;
					}
					
					xpDoc = new XPathDocument(ConfigFile);
				}
				else if (this.ConfigurationXMLType.ToUpper() == "INNERXML")
				{
					// Here ConfigurationXML is the XML itself, as AddSubFormData sets it from a
					// nested Form element.
					stringReader = new StringReader(this.ConfigurationXML);
					xpDoc = new XPathDocument(stringReader);
				}
				
				xpNav = xpDoc.CreateNavigator();
				// Selects a top-level Form element whose Name attribute equals FormName, with the
				// name placed between single quotes in the expression.
				xpFormNav = xpNav.SelectSingleNode("Form [@Name=\'" + FormName + "\']");

				sbFormOutputXML = new StringBuilder();
				// The search builder is replaced on every call, so GetNSearchInputXML must read it
				// right after this call returns. A sub-form copy assigns its own builder here and
				// leaves the caller's builder alone.
				sbNSearchInputXML = new StringBuilder();

				if (xpFormNav != null)
				{
					if (FieldType == "DATAFIELD")
					{
						// Without both a target type and a target name, nothing is appended, and
						// the call succeeds with an empty FormOutputXML.
						ObjType = xpFormNav.GetAttribute("TARGETOBJECTTYPE", "");
						ObjName = xpFormNav.GetAttribute("TARGETOBJECTNAME", "");
						// A FilterField child makes the form filter-based. Its FIELDNAME becomes
						// FilterName, which AddRelatedFacetDataFields uses to write one facet row
						// per filter value.
						if (xpFormNav.SelectSingleNode("FilterField") != null)
						{
							this.IsFilterBasedForm = true;
							FilterName = xpFormNav.SelectSingleNode("FilterField").GetAttribute("FIELDNAME", "");
						}
						else
							this.IsFilterBasedForm = false;
						
						// This is set even when empty. AddSubFormData reads it from the sub-form
						// copy to find the root element of the sub-form's output.
						TargetEntityName = ObjName;
						
						if (ObjType != null && ObjType != "" && ObjName != null && ObjName != "")
						{
							// The root element takes the target name; TARGETOBJECTNAME="CUSTOMER"
							// wraps all output in <CUSTOMER>…</CUSTOMER>.
							sbFormOutputXML.Append("<" + ObjName + ">");
							if (this.getNSearchXML)
							{
								// The search request is opened here: SEARCH, session info, the
								// target, an open TARGETENTITY, an optional SELECTLIST on the
								// primary key, and an open FILTERLIST. These elements are closed
								// only after the field steps below.
								sbNSearchInputXML.AppendFormat("<SEARCH>");
								sbNSearchInputXML.AppendFormat("<SESSIONINFO SessionID=\"{0}\" UserID=\"{1}\" TenantName=\"{2}\" Language=\"{3}\"/>",
									base.SessionID, base.UserID, base.TenantName,base.CurrentLanguage);
								// This is a verbatim string, so its line breaks and indentation
								// become part of the request text.
								sbNSearchInputXML.AppendFormat(@"<TARGETOBJECT>{0}</TARGETOBJECT>
	                                                        <TARGETOBJECTTYPE>{1}</TARGETOBJECTTYPE>
                                                			<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
	                                                        <TARGETENTITY>", ObjName, ObjType);
								if (xpFormNav.GetAttribute("TARGETOBJECTPRIMARYKEY", "") != "")
								{
									sbNSearchInputXML.AppendFormat(@"<SELECTLIST>
			                            <EXPRESSION>
				                            <FIELDNAME>{0}</FIELDNAME>
				                            <ALIAS>{0}</ALIAS>
			                            </EXPRESSION>
		                            </SELECTLIST>", xpFormNav.GetAttribute("TARGETOBJECTPRIMARYKEY", ""));
								}
								sbNSearchInputXML.AppendFormat("<FILTERLIST>");
							}
							// Picks only the target's own fields, those whose OBJECTTYPE and
							// OBJECTTYPENAME equal the target. Fields of related objects carry
							// other type names and are handled by the related helpers.
							xpObjIter = xpFormNav.Select("Section/Column/Field[@OBJECTTYPE=\'" + ObjType + "\' and @OBJECTTYPENAME=\'" + ObjName + "\']");
							
							if (Mode == "EDIT")
							{
								// GetObjectInfo gets the target type and name with an empty
								// relationship name. A non-empty token name and value put the key
								// first, e.g. <CUSTOMERID>42</CUSTOMERID>, and turn the create
								// flag off. Without a token, the fields are added as for a new
								// record.
								GetObjectInfo(ObjType, ObjName, "", ref ObjInfoList, out TokenName, out TokenValue);
								
								if (TokenName != null && TokenValue != null && TokenName != "" && TokenValue != "")
								{
									sbFormOutputXML.Append("<" + TokenName + ">");
									sbFormOutputXML.Append(TokenValue);
									sbFormOutputXML.Append("</" + TokenName + ">");
									IsCreateMode = false;
								}
							}

							if (xpObjIter.Count > 0)
							{
								// getTypeDetails makes a web-service call each time it is used.
								// Its metadata string, or null, goes to AddDataFields. TokenValue
								// is still null here in create mode.
								AddDataFields(Mode, xpObjIter, ref sbFormOutputXML, FormCtrl, IsCreateMode, null, TokenValue, this.getTypeDetails(ObjName, "ENTITYTYPE"));
							}

							// Both helpers start from the Form node, so the RELATEDENTITIES and
							// RELATEDFACETS directly under it are searched. Related entities are
							// written before related facets inside the root element.
							AddRelatedEntityDataFields(Mode, ObjType, ObjName, xpFormNav, xpFormNav, FormCtrl, ref ObjInfoList, ref sbFormOutputXML);
							AddRelatedFacetDataFields(Mode, ObjType, ObjName, xpFormNav, xpFormNav, FormCtrl, ref ObjInfoList, ref sbFormOutputXML);

							sbFormOutputXML.Append("</" + ObjName + ">");
							if (this.getNSearchXML)
							{
								sbNSearchInputXML.AppendFormat("</FILTERLIST></TARGETENTITY></SEARCH>");
							}
						}
					}
					else //Sample fields
					{
						sbFormOutputXML.Append("<SAMPLEFIELDS>");
						// translate upper-cases the attribute, so the comparison ignores case. A
						// field without FIELDCONTENTTYPE becomes the empty string, which is not
						// 'DATAFIELD', so it is also listed as a sample field.
						xpObjIter = xpFormNav.Select("Section/Column/Field[(translate(@FIELDCONTENTTYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'))!= 'DATAFIELD']");

						if (xpObjIter.Count > 0)
						{
							AddFields(xpObjIter, ref sbFormOutputXML, FormCtrl);
						}

						sbFormOutputXML.Append("</SAMPLEFIELDS>");
					}
				}
				else
				{
					xpNav = null;
					xpDoc = null;
					// No Form element with that name was found in the configuration.
					ErrDescription = "FormName does not exist";
					FormOutputXML = null;
					return ErrDescription;
				}

				xpFormNav = null;
				xpNav = null;
				xpDoc = null;
				// On success ErrDescription has stayed null, and callers test for exactly that.
				FormOutputXML = sbFormOutputXML.ToString();
				return ErrDescription;
			}
			catch (Exception ex)
			{
				xpFormNav = null;
				xpNav = null;
				xpDoc = null;
				// Any exception in loading, in XPath, in a helper or in a service call ends here,
				// and the partial form output is dropped. sbNSearchInputXML keeps whatever was
				// appended before the failure, and GetNSearchInputXML still reads it.
				ErrDescription = ex.Message;
				FormOutputXML = null;
				return ErrDescription;
			}
		}

		/// <summary>
		/// Returns the metadata XML for a type by name, or null. The type kinds ENTITYTYPE and
		/// FACETTYPE are mapped to the service's names ENTITY and FACET. The service is only called
		/// when the session and user ids parse to non-zero numbers.
		/// </summary>
		protected string getTypeDetails(string TypeName, string ObjectType)
		{
			string RTypes = null;
			ulong SessionIdTemp = 0;
			ulong UserIdTemp = 0;

			// TryParse leaves 0 when parsing fails, so a null or non-numeric session or user id
			// skips the service call and the method returns null.
			ulong.TryParse(base.SessionID, out SessionIdTemp);
			ulong.TryParse(base.UserID, out UserIdTemp);

			if (SessionIdTemp != 0 && UserIdTemp != 0)
			{
                // Only these two kinds are renamed; "entitytype" becomes "ENTITY", and any other
                // value is passed to the service unchanged.
                if (ObjectType.ToUpper() == "ENTITYTYPE")
                {
                    ObjectType = "ENTITY";
                 }
                if (ObjectType.ToUpper() == "FACETTYPE")
                {
                    ObjectType = "FACET";
                 }
                
				// A new proxy is made on each call, but the header is built once and then reused
				// from the field.
				ALTMS = new ALTMSWS();
				if (this.ServiceHeader == null)
				{
					this.InitializeServiceHeader();
				}
				ALTMS.ALServiceHeaderValue = this.ServiceHeader;

                ALTMS.Url = ALCommon.GetWebServiceURL("ALTMSWS");
				// RTypes is filled through ref. If the service leaves it null, the method returns
				// null.
				ALTMS.GetTypeInfobyName(ObjectType, TypeName, ref RTypes);
				if (RTypes == null)
				{
					return null;
				}
			}
			return RTypes;
		}

		/// <summary>
		/// A session or user id that cannot be parsed becomes 0 instead of failing. Language is
		/// always "English" here, while the header built in AddSeriesData uses CurrentLanguage.
		/// </summary>
		private void InitializeServiceHeader()
		{
			this.ServiceHeader = new ALServiceHeader();
			try
			{
				this.ServiceHeader.SessionID = ulong.Parse(base.SessionID);
			}
			catch { this.ServiceHeader.SessionID = 0; }
			this.ServiceHeader.TenantName = base.TenantName;
			try
			{
				this.ServiceHeader.UserID = ulong.Parse(this.UserID);
			}
			catch { this.ServiceHeader.UserID = 0; }

			this.ServiceHeader.Language = "English";
		}
        #endregion 
		#region NSearch data

		/// <summary>
		/// Runs GetFormDataXML with getNSearchXML switched on, so the search request is built in
		/// the same pass as the form data. It returns that call's error text unchanged.
		/// FilterCombination and FilterID are reset before the run and read after it.
		/// GetFormDataXML catches its own exceptions, so getNSearchXML is always switched off
		/// again.
		/// </summary>
		public string GetNSearchInputXML(string Mode, string FieldType, Form FormCtrl, List<ObjectInfo> ObjInfoList, out string FormOutputXML, out string NSerachInputXML, out string SelectedFilterCombination, out int NoOfFilters)
		{

			string ErrDescription;
			// This starts an empty combination with room for 50 characters; code that appends to
			// it during the run adds to this builder.
			FilterCombination = new StringBuilder(50);
			getNSearchXML = true;
			// The filter counter starts at 1, and its final value is reported as NoOfFilters.
			FilterID = 1;
			ErrDescription = null;
			ErrDescription = GetFormDataXML(Mode, FieldType, FormCtrl, ObjInfoList, out FormOutputXML);
            NSerachInputXML = sbNSearchInputXML.ToString();
            getNSearchXML = false;
			// The content is expected to start with the five-character separator " AND ". For
			// example, " AND 1 AND 2" becomes "<FILTERCOMBINATION>1 AND 2</FILTERCOMBINATION>". An
			// empty combination is returned as an empty string.
			if (FilterCombination.Length > 0)
			{
				FilterCombination.Remove(0, " AND ".Length);
				FilterCombination.Insert(0, "<FILTERCOMBINATION>");
				FilterCombination.Append("</FILTERCOMBINATION>");
			}
			SelectedFilterCombination = FilterCombination.ToString();
			NoOfFilters = FilterID;
			return ErrDescription;
		}

		#endregion 

        /// <summary>
        /// For each RELATEDENTITIES/ENTITY under xpSearchNav that points at the given parent type
        /// and name, it finds the form fields for that relationship and writes &lt;RelName
        /// TYPE="RELATION"&gt;&lt;TypeName&gt;…&lt;/TypeName&gt;&lt;/RelName&gt;. It then recurses
        /// with that ENTITY node as the new search node, so nested relations land inside the same
        /// wrapper. Form fields are always looked up from xpFormNav, the whole form.
        /// </summary>
        private void AddRelatedEntityDataFields(string Mode, string RelatedObjectType, string RelatedObjectName, XPathNavigator xpFormNav, XPathNavigator xpSearchNav, Form FormCtrl, ref List<ObjectInfo> ObjInfoList, ref StringBuilder sbFormOutputXML)
        {
            string RelationShipType = null;
            string RelationShipName = null;
            string TypeName = null;
            string TokenName = null;
            string TokenValue = null;
            XPathNodeIterator xpRelatedEntities = null;
            bool bModified = false;
            XPathNodeIterator xpFieldIter = null;
            bool bSeries;
            bool bAddFormData = true;

            // A non-empty RelationShipNameList limits the relations to those in
            // ActualRelationShipNameList. The contains test wraps each name in ';', so the list
            // needs a leading and trailing ';'; ";Owner;Manager;" matches Owner but not "Own".
            // PrepareActualRelationShipNameList is called first when the list is empty.
            if (RelationShipNameList == null || RelationShipNameList == "")
            {
                xpRelatedEntities = xpSearchNav.Select("RELATEDENTITIES/ENTITY [@RELATEDOBJECTTYPE=\'" + RelatedObjectType + "\' and @RELATEDOBJECTNAME=\'" + RelatedObjectName + "\']");
            }
            else
            {
                if (!String.IsNullOrEmpty(ActualRelationShipNameList))
                {
                    xpRelatedEntities = xpSearchNav.Select("RELATEDENTITIES/ENTITY [@RELATEDOBJECTTYPE=\'" + RelatedObjectType + "\' and @RELATEDOBJECTNAME=\'" + RelatedObjectName + "\' and (contains('" + ActualRelationShipNameList + "', concat(';', @RELATIONSHIPNAME, ';')))]");
                }
                else
                {
                    PrepareActualRelationShipNameList(xpFormNav);
                    xpRelatedEntities = xpSearchNav.Select("RELATEDENTITIES/ENTITY [@RELATEDOBJECTTYPE=\'" + RelatedObjectType + "\' and @RELATEDOBJECTNAME=\'" + RelatedObjectName + "\' and (contains('" + ActualRelationShipNameList + "', concat(';', @RELATIONSHIPNAME, ';')))]");
                }
            }

            while (xpRelatedEntities.MoveNext())
            {
                RelationShipType = xpRelatedEntities.Current.GetAttribute("RELATIONSHIPTYPE", "");
                RelationShipName = xpRelatedEntities.Current.GetAttribute("RELATIONSHIPNAME", "");
                TypeName = xpRelatedEntities.Current.GetAttribute("TYPENAME", "");
                // This is reset for each relation, so a key found for one relation does not affect
                // the next one.
                bAddFormData = true;

                // IsSeries is compared without regard to case, so "yes" also marks a series.
                if (string.Compare(xpRelatedEntities.Current.GetAttribute("IsSeries", ""), "YES", true) == 0)
                    bSeries = true;
                else
                    bSeries = false;

                
                bModified = false;
                if (RelationShipType != null && RelationShipType != "" &&
                                RelationShipName != null && RelationShipName != "" &&
                                TypeName != null && TypeName != "")
                {
                    // Only form fields with the same type name, relationship type and relationship
                    // name belong to this relation. With none, the relation writes nothing at all.
                    xpFieldIter = xpFormNav.Select("Section/Column/Field [@OBJECTTYPENAME=\'" + TypeName + "\' and @RELATIONSHIPTYPE=\'" + RelationShipType + "\' and @RELATIONSHIPNAME=\'" + RelationShipName + "\']");

                    if (xpFieldIter.Count > 0)
                    {
                        string UIType = null;
                        // The UI type is read only for a USER relation with exactly one field.
                        // Suggestion-box types then skip both the opening and the closing wrapper
                        // tags, though their fields are still added. Every other case gets "" and
                        // always gets its wrapper.
                        if (TypeName == "USER" && xpFieldIter.Count == 1)
                        {
                            foreach (XPathNavigator xNav in xpFieldIter)
                            {
                                UIType = xNav.GetAttribute("UIType", "");
                            }
                        }
                        else
                            UIType = "";

                        // This keeps the name of the most recently handled relationship; nested
                        // calls overwrite it.
                        str_RelationShipName = RelationShipName;

                        if (Mode == "EDIT")
                        {
                            if (!bSeries)
                            {
                                // The lookup is keyed by ENTITY, the type name and the
                                // relationship name, so two relationships to the same type can
                                // carry different keys.
                                GetObjectInfo("ENTITY", TypeName, RelationShipName, ref ObjInfoList, out TokenName, out TokenValue);
                                if (UIType.ToUpper() == "USERNAMESUGGESTIONBOX" || UIType.ToUpper() == "MULTIENTITYSUGGESTIONBOX")
                                {
                                    //do nothing
                                }
                                else
                                {
                                    if (TokenName != null && TokenValue != null && TokenName != "" && TokenValue != "")
                                    {
                                        sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\">");
                                        sbFormOutputXML.Append("<" + TypeName + " MODIFIED='TRUE'>");
                                        sbFormOutputXML.Append("<" + TokenName + ">");
                                        sbFormOutputXML.Append(TokenValue);
                                        sbFormOutputXML.Append("</" + TokenName + ">");
                                        bModified = true;
                                        // This is reset for each relationship, so only this one
                                        // adds its form data as for an existing record.
                                        bAddFormData = false;
                                    }
                                    else
                                    {
                                        // With ReturnOnlyRelatedInfo set, an unmodified relation
                                        // opens no wrapper, and the block below then writes
                                        // nothing for it.
                                        if (!ReturnOnlyRelatedInfo)
                                        {
                                            sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\">");
                                            sbFormOutputXML.Append("<" + TypeName + ">");
                                        }
                                        bModified = false;
                                    }
                                }
                            }
                            else //it is a series and edit mode
                            {
                                // For a series, only the first matching field is handed to
                                // AddSeriesData, which writes the whole series itself. No wrapper
                                // or data fields are added here, because the block below runs only
                                // for non-series relations.
                                xpFieldIter.MoveNext();
                                AddSeriesData(xpFieldIter.Current, FormCtrl, ref sbFormOutputXML);
                            }
                        }
                        else //Create mode and all other cases
                        {
                            if (!bSeries)
                            {
                                if (UIType.ToUpper() == "USERNAMESUGGESTIONBOX" || UIType.ToUpper() == "MULTIENTITYSUGGESTIONBOX")
                                {
                                    //do nothing
                                }
                                else
                                {
                                    sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\">");
                                    sbFormOutputXML.Append("<" + TypeName + ">");
                                }
                            }
                            else //it is a series and create mode
                            {
                                xpFieldIter.MoveNext();
                                AddSeriesData(xpFieldIter.Current, FormCtrl, ref sbFormOutputXML);
                            }

                        }

                        if (!bSeries)
                        {
                            //A Modified entity should not have related Entity information by default.
                            //It should have related entity information only if ReturnOnlyRelatedInfo is "true"
                            if (Mode == "EDIT" && ReturnOnlyRelatedInfo == true)
                            {
                                if (bModified)
                                {
                                    AddDataFields(Mode, xpFieldIter, ref sbFormOutputXML, FormCtrl, bAddFormData, null, TokenValue, this.getTypeDetails(TypeName, "ENTITYTYPE"));
                                    // The current ENTITY node becomes the search node, so only
                                    // relations nested under this one are followed at the next
                                    // level.
                                    AddRelatedEntityDataFields(Mode, "ENTITY", TypeName, xpFormNav, xpRelatedEntities.Current, FormCtrl, ref ObjInfoList, ref sbFormOutputXML);
                                    if (UIType.ToUpper() == "USERNAMESUGGESTIONBOX" || UIType.ToUpper() == "MULTIENTITYSUGGESTIONBOX")
                                    {
                                       //do nothing
                                    }
                                    else // Suggestion box does not need a end node.
                                    {
                                        sbFormOutputXML.Append("</" + TypeName + ">");
                                        sbFormOutputXML.Append("</" + RelationShipName + ">");
                                    }
                                }
                            }
                            else
                            {
                                // TypeName and RelationShipName are still this relation's values
                                // here, because the recursive call above uses its own locals.
                                AddDataFields(Mode, xpFieldIter, ref sbFormOutputXML, FormCtrl, bAddFormData, null, TokenValue, this.getTypeDetails(TypeName, "ENTITYTYPE"));
                                AddRelatedEntityDataFields(Mode, "ENTITY", TypeName, xpFormNav, xpRelatedEntities.Current, FormCtrl, ref ObjInfoList, ref sbFormOutputXML);
                                if (UIType.ToUpper() == "USERNAMESUGGESTIONBOX" || UIType.ToUpper() == "MULTIENTITYSUGGESTIONBOX")
                                {
                                   //do nothing
                                }
                                else // Suggestion box does not need a end node.
                                {
                                    sbFormOutputXML.Append("</" + TypeName + ">");
                                    sbFormOutputXML.Append("</" + RelationShipName + ">");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as AddRelatedEntityDataFields, but for RELATEDFACETS/FACET,
        /// with two added cases. On filter-based forms it writes one facet row per filter value.
        /// Facets marked IsSubForm are handed to AddSubFormData instead.
        /// </summary>
        private void AddRelatedFacetDataFields(string Mode, string  RelatedObjectType, string  RelatedObjectName, XPathNavigator xpFormNav, XPathNavigator xpSearchNav, Form FormCtrl, ref List<ObjectInfo> ObjInfoList, ref StringBuilder sbFormOutputXML)
        {
            string RelationShipType = null;
            string RelationShipName = null;
            string TypeName = null;
            string TokenName = null;
            string TokenValue = null;
            XPathNodeIterator xpRelatedFacets = null;
            bool bModified = false;
            XPathNodeIterator xpFieldIter = null;
            bool bSeries;
            bool bIsSubForm;
            bool bAddFormData = true;
            List<FilterInfo> FilterValues = null;
            List<FilterInfo> fValues;
            int i;
			int j;

            if (RelationShipNameList == null || RelationShipNameList == "")
            {
                xpRelatedFacets = xpSearchNav.Select("RELATEDFACETS/FACET [@RELATEDOBJECTTYPE=\'" + RelatedObjectType + "\' and @RELATEDOBJECTNAME=\'" + RelatedObjectName + "\']");
            }
            else 
            {
                if (!String.IsNullOrEmpty(ActualRelationShipNameList))
                {
                    xpRelatedFacets = xpSearchNav.Select("RELATEDFACETS/FACET [@RELATEDOBJECTTYPE=\'" + RelatedObjectType + "\' and @RELATEDOBJECTNAME=\'" + RelatedObjectName + "\' and (contains('" + ActualRelationShipNameList + "', concat(';', @RELATIONSHIPNAME, ';')))]");
                }
                else
                {
                    PrepareActualRelationShipNameList(xpFormNav);
                    xpRelatedFacets = xpSearchNav.Select("RELATEDFACETS/FACET [@RELATEDOBJECTTYPE=\'" + RelatedObjectType + "\' and @RELATEDOBJECTNAME=\'" + RelatedObjectName + "\' and (contains('" + ActualRelationShipNameList + "', concat(';', @RELATIONSHIPNAME, ';')))]");
                }
            }

            while (xpRelatedFacets.MoveNext())
            {
                RelationShipType = xpRelatedFacets.Current.GetAttribute("RELATIONSHIPTYPE", "");
                RelationShipName = xpRelatedFacets.Current.GetAttribute("RELATIONSHIPNAME", "");
                TypeName = xpRelatedFacets.Current.GetAttribute("TYPENAME", "");
                bAddFormData = true;
                // The facet's PRIMARYKEY attribute names the key element in filter rows and is
                // passed on to sub-forms. In edit mode, GetObjectInfo may replace it.
                TokenName = xpRelatedFacets.Current.GetAttribute("PRIMARYKEY", "");
                if (string.Compare(xpRelatedFacets.Current.GetAttribute("IsSeries", ""), "YES", true) == 0)
                    bSeries = true;
                else
                    bSeries = false;
                if (string.Compare(xpRelatedFacets.Current.GetAttribute("IsSubForm", ""), "YES", true) == 0)
                    bIsSubForm = true;
                else
                    bIsSubForm = false;

                bModified = false;
                if (RelationShipType != null && RelationShipType != "" &&
                                RelationShipName != null && RelationShipName != "" &&
                                TypeName != null && TypeName != "")
                {
                    xpFieldIter = xpFormNav.Select("Section/Column/Field [@OBJECTTYPENAME=\'" + TypeName + "\' and @RELATIONSHIPTYPE=\'" + RelationShipType + "\' and @RELATIONSHIPNAME=\'" + RelationShipName + "\']");

                    if (xpFieldIter.Count > 0)
                    {
                        if (!bIsSubForm)
                        {
                            // Filter-based facets ignore Mode and IsSeries and do not follow
                            // nested facets. Form.GetFilterValues returns every FilterList row, or
                            // only the one marked Selected, depending on GetAllValues.
                            if (IsFilterBasedForm)
                            {
                                FilterValues = null;
                                fValues = null;
                                FilterValues = new List<FilterInfo>();
                                FormCtrl.GetFilterValues(GetAllValues, out fValues);
                                for (i = 0; i < fValues.Count; i++)
                                {
                                    // A row is kept when its value equals GetValuesForFilter or
                                    // when that is empty; with rows "North" and "South" and
                                    // GetValuesForFilter "South", only South is kept.
                                    if (fValues[i].FilterValue == GetValuesForFilter || string.IsNullOrEmpty(GetValuesForFilter))
                                    {
                                        FilterValues.Add(fValues[i]);
                                    }
                                }

                                if (GetAllValues)
                                {
                                    // The series is keyed by the filter name:
                                    // 1. Sending the filter value also as part of the series data with the filter name.
                                    // 2. Sending AddDataFields as false - so that filter name will not be sent for the type corresponding to the filter name.
                                    sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\" ISFACETSERIES='true' PKID='" + FilterName + "'>");
                                }
                                else
                                    sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\">");
								
                                for (j = 0; j < FilterValues.Count; j++)
                                {
                                    // A row without a primary key is written as new. A row with
                                    // one is marked MODIFIED and carries
                                    // <TokenName>key</TokenName>.
                                    if (String.IsNullOrEmpty(FilterValues[j].PrimaryKey))
                                        sbFormOutputXML.AppendFormat("<{0}>", TypeName);
                                    else
                                    {
                                        sbFormOutputXML.AppendFormat("<{0} MODIFIED='TRUE'>", TypeName);
                                        sbFormOutputXML.AppendFormat("<{0}>{1}</{0}>", TokenName, FilterValues[j].PrimaryKey);
                                    }

                                    // The create flag is false, and the row's filter value and
                                    // primary key are passed on, so the fields are written for
                                    // this row.
                                    AddDataFields(Mode, xpFieldIter, ref sbFormOutputXML, FormCtrl, false , FilterValues[j].FilterValue, FilterValues[j].PrimaryKey, this.getTypeDetails(TypeName, "FACETTYPE"));
                                    // Convert special characters to XML friendly characters
                                    // The Filtername will be in the format of NAME and not in the format of RelationshipName.
                                    sbFormOutputXML.AppendFormat("<{0}>{1}</{0}>", FilterName, ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValues[j].FilterValue));
                                    // AddDataFields has consumed xpFieldIter, so it must be reset.
                                    xpFieldIter = xpFormNav.Select("Section/Column/Field [@OBJECTTYPENAME=\'" + TypeName + "\' and @RELATIONSHIPTYPE=\'" + RelationShipType + "\' and @RELATIONSHIPNAME=\'" + RelationShipName + "\']");
													
                                   // Each row closes its own type element, so n kept rows give n
                                   // type elements inside a single relation wrapper.
                                   sbFormOutputXML.AppendFormat("</{0}>", TypeName);
                                }
                                sbFormOutputXML.Append("</" + RelationShipName + ">");
                            }
                            else
                            {
                                if (Mode == "EDIT")
                                {
                                    if (!bSeries)
                                    {
                                        // As in the entity version, the key is looked up by FACET,
                                        // the type and the relationship name; facets have no
                                        // suggestion-box case.
                                        GetObjectInfo("FACET", TypeName, RelationShipName, ref ObjInfoList, out TokenName, out TokenValue);
                                        if (TokenName != null && TokenValue != null && TokenName != "" && TokenValue != "")
                                        {
                                            sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\">");
                                            sbFormOutputXML.Append("<" + TypeName + " MODIFIED='TRUE'>");
                                            sbFormOutputXML.Append("<" + TokenName + ">");
                                            sbFormOutputXML.Append(TokenValue);
                                            sbFormOutputXML.Append("</" + TokenName + ">");
                                            bModified = true;
                                            bAddFormData = false;
                                        }
                                        else
                                        {
                                            if (!ReturnOnlyRelatedInfo)
                                            {
                                                sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\">");
                                                sbFormOutputXML.Append("<" + TypeName + ">");
                                            }
                                            bModified = false;
                                        }
                                    }
                                    else //it is a series and edit mode
                                    {
                                        xpFieldIter.MoveNext();
                                        AddSeriesData(xpFieldIter.Current, FormCtrl, ref sbFormOutputXML);
                                    }
                                }
                                else //Create mode and all other cases
                                {
                                    if (!bSeries)
                                    {
                                        sbFormOutputXML.Append("<" + RelationShipName + " TYPE=\"RELATION\">");
                                        sbFormOutputXML.Append("<" + TypeName + ">");

                                    }
                                    else //it is a series and create mode
                                    {
                                        xpFieldIter.MoveNext();
                                        AddSeriesData(xpFieldIter.Current, FormCtrl, ref sbFormOutputXML);
                                    }

                                }

                                if (!bSeries)
                                {
                                    //A Modified facet should not have related Facet information by default.
                                    //It should have related facet information only if ReturnOnlyRelatedInfo is "true"
                                    if (Mode == "EDIT" && ReturnOnlyRelatedInfo == true)
                                    {
                                        if (bModified)
                                        {
                                            // Nested facets are searched under the current FACET
                                            // node, while fields still come from the whole form.
                                            AddDataFields(Mode, xpFieldIter, ref sbFormOutputXML, FormCtrl, bAddFormData, null, TokenValue, this.getTypeDetails(TypeName, "FACETTYPE"));
                                            AddRelatedFacetDataFields(Mode, "FACET", TypeName, xpFormNav, xpRelatedFacets.Current, FormCtrl, ref ObjInfoList, ref sbFormOutputXML);
                                            sbFormOutputXML.Append("</" + TypeName + ">");
                                            sbFormOutputXML.Append("</" + RelationShipName + ">");
                                        }
                                    }
                                    else
                                    {
                                        AddDataFields(Mode, xpFieldIter, ref sbFormOutputXML, FormCtrl, bAddFormData, null, TokenValue, this.getTypeDetails(TypeName, "FACETTYPE"));
                                        AddRelatedFacetDataFields(Mode, "FACET", TypeName, xpFormNav, xpRelatedFacets.Current, FormCtrl, ref ObjInfoList, ref sbFormOutputXML);
                                        sbFormOutputXML.Append("</" + TypeName + ">");
                                        sbFormOutputXML.Append("</" + RelationShipName + ">");
                                    }
                                }
                            }
                        }
                        else  //it's a sub form
                        {
                            // A sub-form facet gets no wrapper here; AddSubFormData appends the
                            // sub-form's content directly.
                            AddSubFormData(RelationShipName, TypeName, TokenName, Mode, xpFieldIter, ref sbFormOutputXML, FormCtrl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first matching field. Its Name attribute picks a child Form control from
        /// FormCtrl, and if there is none, nothing is written. A memberwise copy of this facade
        /// runs GetFormDataXML for the sub-form with its own configuration and form name. The inner
        /// XML of the copy's root element is then appended at the current position. An error from
        /// the sub-form run drops its output without a message.
        /// </summary>
        private void AddSubFormData(string RelName, string TypeName, string PKeyName, string Mode,
                                XPathNodeIterator xpFieldIter, ref StringBuilder sbFormOutputXML, Form FormCtrl)
        {
            Form subFormCtrl = null;

            xpFieldIter.MoveNext();
            subFormCtrl = FormCtrl.GetSubFormControl(xpFieldIter.Current.GetAttribute("Name", ""));
            if (subFormCtrl != null)
            {
                FormFacade objForm = null;
                string strFormDataXML = null;
                string ErrMessage = null;
                // The shallow copy keeps the session, tenant, flags and lists of this instance.
                // Values that the copy assigns to its own fields, such as FormName and
                // TargetEntityName, do not change this instance.
                objForm = (FormFacade)this.MemberwiseClone();
                objForm.ConfigurationXML = null;
                if (this.ConfigurationXMLType.ToUpper() == "INNERXML")
                {
                    // With inline configuration, a Form element nested in the field is the
                    // sub-form's configuration.
                    if (xpFieldIter.Current.SelectSingleNode("Form") != null)
                    {
                        objForm.ConfigurationXML = xpFieldIter.Current.SelectSingleNode("Form").OuterXml;
                        objForm.ConfigurationXMLType = "INNERXML";
                        objForm.FormName = xpFieldIter.Current.GetAttribute("SubFormName", "");
                    }
                }

                // Without a nested Form, or with file-based configuration, the copy loads its file
                // from SubFormName, because the null ConfigurationXML makes GetFormDataXML derive
                // the path.
                if (String.IsNullOrEmpty(objForm.ConfigurationXML))
                {
                    objForm.ConfigurationXMLType = "XMLPATH";
                    objForm.FormName = xpFieldIter.Current.GetAttribute("SubFormName", "");
                }
				
                // "DataField" is upper-cased inside to DATAFIELD. A null list is passed, so the
                // sub-form's own edit lookup has no object info to draw on.
                ErrMessage = objForm.GetFormDataXML(Mode, "DataField", subFormCtrl, null, out strFormDataXML); 
                if (ErrMessage == null)
                {
                    XPathDocument xPathStringDoc = null;
                    XPathNavigator xpStringNav = null;

                    xPathStringDoc = new XPathDocument(new StringReader(strFormDataXML));
                    xpStringNav = xPathStringDoc.CreateNavigator();
                    // The root is selected by TargetEntityName, which the recursive call has just
                    // set on the copy and not on this instance, so the copy's value is used.
                    xpStringNav = xpStringNav.SelectSingleNode(objForm.TargetEntityName);
                    if (xpStringNav != null)
                    {
                        // Only the children of the sub-form root are appended; for a root
                        // <CONTACT>…</CONTACT>, only what lies inside it is copied.
                        sbFormOutputXML.Append(xpStringNav.InnerXml);
                    }
                    xpStringNav = null;
                    xPathStringDoc = null;
                }

            }
        }

        /// <summary>
        /// Writes one series field. It reads the field's value from the Form control, renames the
        /// collection wrapper to the relationship, and appends it to the output. It also turns
        /// values deleted on the page into a FILTER element in sbFacetSeriesFilterXML.
        /// </summary>
        private void AddSeriesData(XPathNavigator xpField, Form FormCtrl, ref StringBuilder sbFormOutputXML)
        {
            string FieldName = null;
            string FieldAlias = null;
            string ValueList = null;
            string DeletedValues = null;
            string[] arrDeletedVal = null;
            string RelationshipName = null;
            string ObjectTypeName = null;
            XPathNavigator xpAncestorSec = null;
            string ParentSecIndex = null;
            string IsCreateMode = null;
			int i;
            FieldName = xpField.GetAttribute("Name", "");
            FieldAlias = xpField.GetAttribute("FIELDNAME", "");
            RelationshipName = xpField.GetAttribute("RELATIONSHIPNAME", "");
            ObjectTypeName = xpField.GetAttribute("OBJECTTYPENAME", "");

            ParentSecIndex = null;
            xpAncestorSec = null;
            // When the form tracks sections, the field's mode comes from its section's conditional
            // fields. Without ListOfSections, the mode stays null.
            if (FormCtrl.ListOfSections != null)
            {
                xpAncestorSec = xpField.Clone();
                // From Field to Column to Section takes two steps up. A field with no parent stays
                // where it is and reads its own Order attribute.
                if (xpAncestorSec.MoveToParent())
                {
                    xpAncestorSec.MoveToParent();
                }
                // Order counts from 1 and the list from 0, so Order "3" reads ListOfSections[2]. A
                // field that is not among the conditional fields leaves the mode null.
                ParentSecIndex = xpAncestorSec.GetAttribute("Order", "");
                // handling Null reference exception
                if (FormCtrl.ListOfSections[Convert.ToInt32(ParentSecIndex) - 1] != null)
                {
                    for (i = 0; i < FormCtrl.ListOfSections[Convert.ToInt32(ParentSecIndex) - 1].ConditionalFieldInfo.Count; i++)
                    {
                        if (FormCtrl.ListOfSections[Convert.ToInt32(ParentSecIndex) - 1].ConditionalFieldInfo[i].FieldName == FieldName)
                        {
                            IsCreateMode = FormCtrl.ListOfSections[Convert.ToInt32(ParentSecIndex) - 1].ConditionalFieldInfo[i].FieldMode;
                            break;
                        }
                    }
                }
                else
                {
                    // A missing section entry makes the field read as EDIT.
                    IsCreateMode = "EDIT";
                }
            }

            
            // On a postback the Form control returns the posted value, otherwise the value from
            // its input XML; list values are joined with commas.
            ValueList = FormCtrl.GetValues(FieldName, GetAllValues, IsCreateMode);

            if (!String.IsNullOrEmpty(ValueList))
            {
                if (GetAllValues)
                {
                    string  FacetCollectionName;
					FacetCollectionName = xpField.GetAttribute("OBJECTTYPENAME", "");
                    // With OBJECTTYPENAME "ADDRESS", RELATIONSHIPNAME "HomeAddr" and FIELDNAME
                    // "ADDRID", an empty "<ADDRESSCOLLECTION />" becomes '<HomeAddr
                    // TYPE="RELATION" ISFACETSERIES="true" PKID="ADDRID" ></HomeAddr>'. A
                    // collection with content has only its opening and closing tags renamed.
                    if (ValueList == ("<" + FacetCollectionName + "COLLECTION />") )
                    {
                        ValueList = ("<" + RelationshipName + " TYPE=\"RELATION\" ISFACETSERIES=\"true\" PKID=\"" + FieldAlias + "\" ></" + RelationshipName + ">");
                    }
                    else
                    {
                        ValueList = ValueList.Replace(("<" + FacetCollectionName + "COLLECTION>"), ("<" + RelationshipName + " TYPE=\"RELATION\" ISFACETSERIES=\"true\" PKID=\"" + FieldAlias + "\" >"));
                        ValueList = ValueList.Replace(("</" + FacetCollectionName + "COLLECTION>"), ("</" + RelationshipName + ">"));
                    }
                    sbFormOutputXML.Append(ValueList);
                }
                else
                    sbFormOutputXML.Append(ValueList.Replace("RELATIONSHIPNAMENODE", RelationshipName));
            }


            //Deleted Values
            // Get deleted values if any; add them to facet series filter XML.
            StringBuilder sbTemp;
			int j;
            ALServiceHeader WSHeader;
            ALTMSWS altms;
            string strResultInfo;
            string strFacetInfo;
            XPathDocument strResultsInfoDoc;
            XPathNavigator xpNavResults;

            sbTemp = null;

            // The Form control returns the posted FieldName_Deleted value, or an empty string.
            // Empty parts are skipped and each value is XML-escaped; "7;;9;" gives "7,9", later
            // written as "(7,9)".
            DeletedValues = FormCtrl.GetDeletedValuesOfList(FieldName);
            if (!string.IsNullOrEmpty(DeletedValues))
            {
                arrDeletedVal = DeletedValues.Split(';');
                for (j = 0; j < arrDeletedVal.Length; ++j)
                {
                    if (!string.IsNullOrEmpty(arrDeletedVal[j]))
                    {
                        if (sbTemp == null)
                        {
                            sbTemp = new StringBuilder(16);
                            sbTemp.Append(SecurityElement.Escape(arrDeletedVal[j]));
                        }
                        else
                            sbTemp.AppendFormat(",{0}", SecurityElement.Escape(arrDeletedVal[j]));
                    }
                }


                WSHeader = null;
                altms = null;
                strResultInfo = null;
                strFacetInfo = null;

                // The service is called only when at least one deleted value is non-empty.
                // Convert.ToUInt64 throws on a non-numeric id, and GetFormDataXML catches that and
                // returns its message.
                if (sbTemp != null)
                {
                    WSHeader = new ALServiceHeader();
                    WSHeader.SessionID = Convert.ToUInt64(this.SessionID);
                    WSHeader.UserID = Convert.ToUInt64(this.UserID);
                    WSHeader.Language = this.CurrentLanguage;
                    WSHeader.TenantName = this.TenantName;
                    altms = new ALTMSWS();
                    altms.ALServiceHeaderValue = WSHeader;
                    altms.Url = ALCommon.GetWebServiceURL("ALTMSWS");
                    // Asks which types are associated with the ENTITY type DIGITALASSET. A null
                    // result means success, with strFacetInfo holding the XML.
                    strResultInfo = altms.GetAssociatedObjectTypes("ENTITY", "DIGITALASSET", ref strFacetInfo);

                    if (strResultInfo == null)
                    {
                        strResultsInfoDoc = new XPathDocument(new StringReader(strFacetInfo));
                        xpNavResults = strResultsInfoDoc.CreateNavigator();
                        xpNavResults = xpNavResults.SelectSingleNode("RELATIONSHIPTYPECOLLECTION/FACETCOLLECTION");
                        if (xpNavResults != null)
                        {
                            // The relationship type whose CONTAINSTYPENAME equals the field's
                            // OBJECTTYPENAME supplies the relationship name for the filter. If any
                            // step of this path is missing, no filter is added.
                            xpNavResults = xpNavResults.SelectSingleNode("RELATIONSHIPTYPE [CONTAINSTYPENAME/text()=\'" + ObjectTypeName + "\']");
                            if (xpNavResults != null)
                            {
                                xpNavResults = xpNavResults.SelectSingleNode("RELATIONSHIPNAME");
                                if (xpNavResults != null)
                                {
                                    // The builder is created on first use and keeps growing across
                                    // series fields and calls; nothing here empties it.
                                    if (this.sbFacetSeriesFilterXML == null)
                                        this.sbFacetSeriesFilterXML = new StringBuilder(100);
                                    this.sbFacetSeriesFilterXML.Append("<FILTER>");
                                    this.sbFacetSeriesFilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldAlias);
                                    this.sbFacetSeriesFilterXML.Append("<OPERATOR>IN</OPERATOR>");
                                    this.sbFacetSeriesFilterXML.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", sbTemp);
                                    this.sbFacetSeriesFilterXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", xpNavResults.Value);
                                    this.sbFacetSeriesFilterXML.Append("</FILTER>");
                                }
                            }
                        }
                    }

                }
            } 
        }
    }
}
