/*
 * Builds search-request XML to fetch linked assets, sections and security policies for digital
 * assets, and turns the results into relation elements, queued operations and audit entries. The
 * public-facing internal methods catch exceptions and report failures as error-collection XML
 * strings, while the private helpers let exceptions propagate and return null on success. Search
 * results come back through ref string parameters. Several methods write the shared instance
 * members ErrorXML, OperObj and ALEngineErrorObj rather than locals. The expiry and revival
 * helpers each read a SECTION navigator containing SECTION_DIGITALASSET/DIGITALASSET children, the
 * shape requested by getSectionfromDigitalAssetIDList, and call addOperationInQueueForAssembly
 * once per asset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
//using Welbeza.Search.Engines;


namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        #region Internal Methods
        /// <summary>
        /// Finds the asset with the given ID in the linked-asset XML and, for each DIGITALASSETID
        /// under its DIGITALASSET_LINKASSET relation, appends two DIGITALASSET_LINKASSET elements
        /// to xmlNod_DigitalAsset. The returned string is the ALEngineError collection XML on both
        /// success and failure. xmlNod_DigitalAsset must belong to xmlDoc_DigitalAsset, because
        /// AppendChild rejects a node created by another document with an ArgumentException, which
        /// the catch below turns into error XML.
        /// </summary>
        internal string GetRelshipNodeForDigitalAsset_LinkAsset(XmlDocument xmlDoc_DigitalAsset, XmlNode xmlNod_DigitalAsset, string str_DigitalAssetID, XPathNavigator xpNav_LinkedAsset)
        {
            string strErrorData = null;
            ALEngineError objALEngineError = null;
            StringBuilder strBuilder = null;
            XPathNodeIterator xpNodIterDigitalAssetID = null;
            XPathNavigator xpNavTemp = null;
            XmlElement xmlEle_Ref = null;
            XmlElement xmlEle_DigitalAsset_LinkAsset = null;
            try
            {
                // The error object is created first inside the try, so the catch block can always
                // use it.
                objALEngineError = new ALEngineError();
                strBuilder = new StringBuilder();
                if (string.IsNullOrEmpty(str_DigitalAssetID))
                {
                    // When no ID is passed, the node must have a DIGITALASSETID child; otherwise
                    // SelectSingleNode returns null, InnerText throws, and the catch reports it.
                    str_DigitalAssetID = xmlNod_DigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText;
                }
                // The path selects the ID element itself, not the asset. For ID 42 it is
                // DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='42'], which matches
                // only an exact text match.
                strBuilder.AppendFormat("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='{0}']", str_DigitalAssetID);
                xpNavTemp = xpNav_LinkedAsset.SelectSingleNode(strBuilder.ToString());
                // If no asset in the linked-asset XML has this ID, nothing is appended and the
                // method falls through to return the error collection with nothing added.
                if (xpNavTemp != null)
                {
                    // Moves from the matched DIGITALASSETID element up to its DIGITALASSET, so the
                    // relative path on the next line is resolved under that asset.
                    xpNavTemp.MoveToParent();
                    xpNodIterDigitalAssetID = xpNavTemp.Select("DIGITALASSET_LINKASSET/DIGITALASSET/DIGITALASSETID");
                    foreach (XPathNavigator xNav in xpNodIterDigitalAssetID)
                    {
                        // Each linked ID yields two elements, so an asset with two linked assets
                        // gets four appended children. This first element carries only
                        // TYPE=RELATION.
                        xmlEle_Ref = xmlDoc_DigitalAsset.CreateElement("DIGITALASSET_LINKASSET");
                        xmlEle_Ref.SetAttribute("TYPE", "RELATION");
                        xmlEle_Ref.InnerText = xNav.Value;
                        xmlNod_DigitalAsset.AppendChild(xmlEle_Ref);
                        // The second element repeats the same ID and TYPE but adds PARENTID=TRUE,
                        // the same marker IsDigitalAssetExpired puts on DIGITALASSET_EXPIREDBY.
                        xmlEle_DigitalAsset_LinkAsset = xmlDoc_DigitalAsset.CreateElement("DIGITALASSET_LINKASSET");
                        xmlEle_DigitalAsset_LinkAsset.SetAttribute("TYPE", "RELATION");
                        xmlEle_DigitalAsset_LinkAsset.SetAttribute("PARENTID", "TRUE");
                        xmlEle_DigitalAsset_LinkAsset.InnerText = xNav.Value;
                        xmlNod_DigitalAsset.AppendChild(xmlEle_DigitalAsset_LinkAsset);
                    }
                }
            }
            catch (Exception Ex)
            {
                // The exception is recorded under this method's error code, and the same
                // ErrorCollectionXML property is returned as on success, so callers tell the two
                // apart by its content.
                objALEngineError.AppendError("DAMENGINE_DIGITALASSET_GETRELSHIPNODEFORDIGITALASSET_LINKASSETFAILED", this.GetType().ToString(), "GetRelshipNodeForDigitalAsset_LinkAsset", Ex, null);
                strErrorData = objALEngineError.ErrorCollectionXML;
                return strErrorData;
            }
            return objALEngineError.ErrorCollectionXML;
        }

        /// <summary>
        /// Collects the values that str_DAXpath selects from the collection XML into a comma list.
        /// It then runs a READ-authorized DIGITALASSET search for those IDs, requesting their
        /// DIGITALASSET_LINKASSET relation (with each linked asset's sections) and their own
        /// sections. The result is written to str_LinkedAssetXML.
        /// GetRelshipNodeForDigitalAsset_LinkAsset reads
        /// DIGITALASSET_LINKASSET/DIGITALASSET/DIGITALASSETID under each asset, which is the
        /// relation requested here.
        /// </summary>
        internal string GetLinkedAssets(string str_DigitalAssetCollXML, string str_DAXpath, ref string str_LinkedAssetXML)
        {
            XPathDocument xpDoc;
            XPathNavigator xpNav;
            XPathNodeIterator xpNodIter;
            StringBuilder strBuilder;
            StringBuilder strLinkedDABuilder;
            string Assetids = string.Empty;
            string strError = null;
            DAMSearch objDAMSearch = null;
            ALEngineError objALEngineError = null;

            try
            {
                strBuilder = new StringBuilder();
                strLinkedDABuilder = new StringBuilder();
                // The search object is scoped to this engine's user, language and tenant, the same
                // values placed in SESSIONINFO below.
                objDAMSearch = new DAMSearch(this.UserID, this.Language, this.TenantName);
                objALEngineError = new ALEngineError();

                // The caller's XPath is evaluated from the document root. Malformed XML or an
                // invalid expression throws, and the catch reports the exception.
                xpDoc = new XPathDocument(new StringReader(str_DigitalAssetCollXML));
                xpNav = xpDoc.CreateNavigator();
                xpNodIter = xpNav.Select(str_DAXpath);
                foreach (XPathNavigator digitalAssetIDNav in xpNodIter)
                {
                    // Assetids holds the separator, not IDs. It is empty before the first value
                    // and a comma after it, so the values 7, 9 and 12 become "7,9,12".
                    strBuilder.AppendFormat("{0}{1}", Assetids, digitalAssetIDNav.Value);
                    Assetids = ",";
                }

                // With no selected IDs, no search is run, str_LinkedAssetXML is left as the caller
                // passed it, and the empty error collection is returned.
                if (!string.IsNullOrEmpty(strBuilder.ToString()))
                {
                    //Form request to get Linked Assets
                    strLinkedDABuilder.AppendFormat(@"<SEARCH>
	                <SESSIONINFO TenantName=""{0}"" Language=""{1}"" UserID=""{2}"" SessionID=""{3}""/>
	                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
	                <TARGETENTITY>
		            <PRIVILEGENAME>READ</PRIVILEGENAME>
                        <SELECTLIST>
			                <EXPRESSION>
				                <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                <ALIAS>DIGITALASSETID</ALIAS>
			                </EXPRESSION>
		                </SELECTLIST>
		                <FILTERLIST>
					      <FILTER>
					        <FILTERID>1</FILTERID>
					        <EXPRESSION>DIGITALASSETID</EXPRESSION>
					        <OPERATOR>IN</OPERATOR>
					        <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
					        <ISCASESENSITIVE>False</ISCASESENSITIVE>
				           </FILTER>
		                </FILTERLIST>
		                <RELATIONSHIP NAME=""DIGITALASSET_LINKASSET"">
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                <ALIAS>DIGITALASSETID</ALIAS>
				                </EXPRESSION>
			                </SELECTLIST>
                            <RELATIONSHIP NAME=""SECTION_DIGITALASSET"">
			                    <SELECTLIST>
				                    <EXPRESSION>
					                    <FIELDNAME>SECTIONID</FIELDNAME>
				                    </EXPRESSION>
			                    </SELECTLIST>
		                    </RELATIONSHIP>  
		                </RELATIONSHIP>
		                <RELATIONSHIP NAME=""SECTION_DIGITALASSET"">
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>SECTIONID</FIELDNAME>
				                </EXPRESSION>
			            </SELECTLIST>
		                </RELATIONSHIP>
	                </TARGETENTITY>
                    </SEARCH>", TenantName, Language, UserID, SessionID, strBuilder.ToString());

                    // The search result is stored in the shared ErrorXML member. Only a non-empty
                    // value counts as failure here, and it is wrapped under this method's error
                    // code.
                    this.ErrorXML = objDAMSearch.GetLinkedAssets(strLinkedDABuilder.ToString(), ref str_LinkedAssetXML);
                    if (!string.IsNullOrEmpty(this.ErrorXML))
                    {
                        // No exception is passed on this path; the inner error XML goes in the
                        // last argument instead. The catch below does the reverse.
                        objALEngineError.AppendError("DAMENGINE_DIGITALASSET_GETLINKEDASSETSFAILED", this.GetType().ToString(), "GetLinkedAssets", null, this.ErrorXML);
                        strError = objALEngineError.ErrorCollectionXML;
                        return strError;
                    }
                }
            }
            catch (Exception Ex)
            {
                objALEngineError.AppendError("DAMENGINE_DIGITALASSET_GETLINKEDASSETSFAILED", this.GetType().ToString(), "GetLinkedAssets", Ex, null);
                strError = objALEngineError.ErrorCollectionXML;
                return strError;
            }
            return objALEngineError.ErrorCollectionXML;
        }

        /// <summary>
        /// Runs an unauthorized SECTION search, sorted by SECTIONID ascending, for sections related
        /// through SECTION_DIGITALASSET to any listed asset. For each section it returns ID, name
        /// and path, security policies with details, owner user IDs, and only the listed assets
        /// with their deleted and expired flags. str_DigitalAssetIDList is inserted verbatim into
        /// both IN filters, without the parentheses that the other requests in this file add around
        /// their own lists.
        /// </summary>
        internal string GetSectionDetailsForLinkingAndUnLinking(string str_DigitalAssetIDList, ref string str_SearchOutputXML)
        {
            string strMethodName = null;
            StringBuilder strBuilder = null;
            ALEngineError objALEngineError = null;
            try
            {
                strBuilder = new StringBuilder();
                objALEngineError = new ALEngineError();
                // Uses a WelbezaSearch object created per call rather than the shared OMIObj
                // member used by getSectionfromDigitalAssetIDList.
                WelbezaSearch objSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                strBuilder.AppendFormat(@"<SEARCH>
	                                             <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                             <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                             <SESSIONINFO Language=""{0}"" UserID=""{1}"" TenantName=""{2}""/>
	                                             <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                             <TARGETENTITY>
		                                             <SORTLIST>
			                                             <SORTEXPRESSION>
				                                             <SORTORDER>ASC</SORTORDER>
				                                             <COLUMNNAME>SECTIONID</COLUMNNAME>
			                                             </SORTEXPRESSION>
		                                             </SORTLIST>
		                                             <SELECTLIST>
			                                             <EXPRESSION>
				                                             <FIELDNAME>SECTIONID</FIELDNAME>
			                                             </EXPRESSION>
                                                         <EXPRESSION>
				                                             <FIELDNAME>NAME</FIELDNAME>
			                                             </EXPRESSION>
                                                         <EXPRESSION>
				                                             <FIELDNAME>PATH</FIELDNAME>
			                                             </EXPRESSION>   
		                                             </SELECTLIST>
		                                             <FILTERLIST>
			                                             <FILTER>
				                                             <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                             <OPERATOR>IN</OPERATOR>
				                                             <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                                             <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                             <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
			                                             </FILTER>
		                                             </FILTERLIST>
		                                             <RELATIONSHIP NAME=""SECTION_SECURITYPOLICY"">
                                                        <SELECTLIST>
				                                             <EXPRESSION>
					                                             <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
				                                             </EXPRESSION>
				                                             <EXPRESSION>
					                                             <FIELDNAME>POLICYDETAILS</FIELDNAME>
				                                             </EXPRESSION>
			                                             </SELECTLIST>
                                                      </RELATIONSHIP>
                                                      <RELATIONSHIP NAME=""SECTION_OWNER"">
                                                        <SELECTLIST>
				                                             <EXPRESSION>
					                                             <FIELDNAME>USERID</FIELDNAME>
				                                             </EXPRESSION>
			                                             </SELECTLIST>
                                                      </RELATIONSHIP>
		                                             <RELATIONSHIP NAME=""SECTION_DIGITALASSET"">
			                                             <SELECTLIST>
				                                             <EXPRESSION>
					                                             <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                             </EXPRESSION>
                                                               <EXPRESSION>
					                                             <FIELDNAME>NAME</FIELDNAME>
				                                             </EXPRESSION>
				                                             <EXPRESSION>
					                                             <FIELDNAME>MARKEDASDELETED</FIELDNAME>
				                                             </EXPRESSION>
                                                             <EXPRESSION>
					                                             <FIELDNAME>ASSETEXPIRED</FIELDNAME>
				                                             </EXPRESSION>
			                                             </SELECTLIST>
                                                         <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                <OPERATOR>IN</OPERATOR>
				                                                <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>
		                                             </RELATIONSHIP>
                                                 </TARGETENTITY>   
	                                             </SEARCH>", Language, UserID, TenantName, str_DigitalAssetIDList);                

                // Any non-null result, including an empty string, is treated as failure here,
                // unlike the IsNullOrEmpty check in GetLinkedAssets.
                ErrorXML = objSearch.GetHierarchialData(strBuilder.ToString(), ref str_SearchOutputXML);
                if (ErrorXML != null)
                {
                    objALEngineError.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "GetSectionDetailsForLinkingAndUnLinking", null, ErrorXML);
                    strMethodName = objALEngineError.ErrorCollectionXML;
                    return strMethodName;
                }
            }
            catch (Exception Ex)
            {
                objALEngineError.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "GetSectionDetailsForLinkingAndUnLinking", Ex, null);
                strMethodName = objALEngineError.ErrorCollectionXML;
                return strMethodName;
            }
            // On success strMethodName is still null, so this method returns null for success,
            // while GetLinkedAssets and GetRelshipNodeForDigitalAsset_LinkAsset return the
            // error-collection XML.
            return strMethodName;
        }

        /// <summary>
        /// Searches, without authorization, for sections containing any of the comma-separated
        /// asset IDs, wrapped in parentheses by the template. It selects each section's ID, name,
        /// path, owner and security policy IDs, plus the matching assets with their
        /// DIGITALASSET_EXPIREDBY and DIGITALASSET_REVIVEDBY user IDs. Those nested paths are
        /// exactly what processAssetExpired and processAssetsForRevival read. There is no
        /// try/catch, so exceptions reach the caller. It returns null on success or the shared
        /// ALEngineErrorObj collection XML on failure.
        /// </summary>
        private string getSectionfromDigitalAssetIDList(string DigitalAssetIDs, ref string SectionCollectionXML)
        {
            StringBuilder SearchInput = null;
            // The 200 is only an initial capacity; the builder grows to fit the much longer
            // template.
            SearchInput = new StringBuilder(200);
            SearchInput.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETOBJECT>SECTION</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                        <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>                                                              
                                                    </FILTER>
                                                </FILTERLIST>		                                                
                                                <RELATIONSHIP NAME='SECTION_OWNER'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>USERID</FIELDNAME>
		                                                    <ALIAS>USERID</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
		                                                    <ALIAS>SECURITYPOLICYID</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
		                                                    <ALIAS>DIGITALASSETID</ALIAS>
	                                                    </EXPRESSION>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>NAME</FIELDNAME>
		                                                    <ALIAS>NAME</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
	                                                    <FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
	                                                        <OPERATOR>IN</OPERATOR>
	                                                        <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <RELATIONSHIP NAME='DIGITALASSET_EXPIREDBY'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>USERID</FIELDNAME>
		                                                    <ALIAS>USERID</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='DIGITALASSET_REVIVEDBY'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>USERID</FIELDNAME>
		                                                    <ALIAS>USERID</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                </RELATIONSHIP>
                                                <SELECTLIST>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>SECTIONID</FIELDNAME>
	                                                    <ALIAS>SECTIONID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>NAME</FIELDNAME>
	                                                    <ALIAS>NAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>PATH</FIELDNAME>
	                                                    <ALIAS>PATH</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </TARGETENTITY>
                                        </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(),DigitalAssetIDs.ToString());
            // The ref output is reset to an empty string before the search, so it does not keep
            // the caller's earlier content going into the call.
            SectionCollectionXML = "";
            // It uses the shared OMIObj and ALEngineErrorObj members, so this helper and
            // getSecurityPolicyDetails report through the same error object.
            ErrorXML = OMIObj.GetHierarchialData(SearchInput.ToString(), ref SectionCollectionXML);
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "MarkDigitalAssetAsExpired", null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            else
                return null;
        }

        /// <summary>
        /// Collects the distinct SECURITYPOLICYID values from a section collection into a comma
        /// list in first-seen order and fetches their details into SecurityPolicyDetails. It
        /// returns null on success or the shared ALEngineErrorObj collection XML on failure. The
        /// navigator must be positioned where SECTIONCOLLECTION is a child, since the path below is
        /// relative.
        /// </summary>
        private string getSecurityPolicyDetails(XPathNavigator xpNav_SectionCollection, ref string SecurityPolicyDetails)
        {
            XPathNodeIterator xpNodeIter = null;
            string strExpression = "";
            List<string> IDCollection = null;
            StringBuilder SecurityPolicyIDList = null;
          
            IDCollection = new List<string>();
            SecurityPolicyIDList = new StringBuilder(100);
             
               
            // A new DAMSearch is created per call, scoped to this engine's user, language and
            // tenant.
            DAMSearch objDAMSearch = new DAMSearch(this.UserID,this.Language,this.TenantName);
            xpNodeIter = xpNav_SectionCollection.Select("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
            strExpression = "";
            foreach (XPathNavigator SPIDNav in xpNodeIter)
            {
                // The duplicate check uses List.Contains with ordinal string equality. For the
                // policy IDs 5, 3 and 5 the list becomes "5,3".
                if (!IDCollection.Contains(SPIDNav.Value))
                {
                    SecurityPolicyIDList.AppendFormat("{0}{1}", strExpression, SPIDNav.Value);
                    strExpression = ",";
                    IDCollection.Add(SPIDNav.Value);
                }
            }            
            // The search runs even when no policy IDs were found, in which case an empty list
            // string is passed.
            ErrorXML = objDAMSearch.GetSecurityPolicyDetails(SecurityPolicyIDList.ToString(), ref SecurityPolicyDetails);

            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONSECURITYPOLICYREADFAILED", this.GetType().ToString(), "MarkDigitalAssetAsExpired", null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            else
                return null;
        }

        /// <summary>
        /// For every DIGITALASSET under the selected SECTION it queues an assembly association,
        /// and, if the asset has a DIGITALASSET_REVIVEDBY user, a removal of that association. It
        /// also adds one audit block per asset when IsAuditable. It returns a comma list of the IDs
        /// processed. The audit template is built once per section with the path and reason, and
        /// only the asset name is filled in per asset.
        /// </summary>
        private StringBuilder processAssetExpired(ref OperationQueue QMQueueObj, string AssemblyXML, XPathNavigator SelectedSection, ref StringBuilder AuditInputXml, bool IsAuditable, string ReasonForAssetExpiry)
        {
            XPathNodeIterator xpNavIter;
            string strSectionPath = null;
            string strDAName = null;
            string strDAID = null;
            StringBuilder strAuditXML = null;
            StringBuilder AssetIDListBuilder = null;
            string Delimiter = null;
            XPathNavigator xpNavElement;

            strAuditXML = new StringBuilder(50);
            AssetIDListBuilder = new StringBuilder(100);
            xpNavIter = SelectedSection.Select("SECTION_DIGITALASSET/DIGITALASSET");
            if (xpNavIter != null)
            {
                // The section must have a PATH child; otherwise Value on a null navigator throws,
                // and with no catch here the exception reaches the caller.
                strSectionPath = SelectedSection.SelectSingleNode("PATH").Value;
                strAuditXML.Append("<AUDITLOG>");
                strAuditXML.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                strAuditXML.Append("<AUDITLOG_DAM>");
                // $ASSETNAME$ stays as a placeholder to be replaced for each asset. The path and
                // reason are passed through TrimAndReplaceSpecialChars before being placed inside
                // the XML, and \n puts the reason on a new line of the description.
                strAuditXML.AppendFormat("<LOGDESCRIPTION>DigitalAsset '$ASSETNAME$' is expired from '{0}' path. \n {1}</LOGDESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(strSectionPath), ALCommon.TrimAndReplaceSpecialChars(ReasonForAssetExpiry));
                strAuditXML.Append("<ENTITY_NAME>DIGITALASSET</ENTITY_NAME>");
                strAuditXML.Append("<ADDITIONAL_INFORMATION/>");
                strAuditXML.Append("</AUDITLOG_DAM>");
                strAuditXML.Append("</AUDITLOG_DAM>");
                strAuditXML.Append("</AUDITLOG>");
                // For a section holding assets A1 and A2, this queues two ASSOCIATEINSTANCE
                // operations, any REVIVEDBY removals, and returns "A1,A2".
                foreach (XPathNavigator xpNav in xpNavIter)
                {
                    // Each asset node must have DIGITALASSETID and NAME children, or Value on the
                    // null result throws.
                    strDAID = xpNav.SelectSingleNode("DIGITALASSETID").Value;
                    strDAName = xpNav.SelectSingleNode("NAME").Value;
                    // The assembly operation is queued for every asset, whether or not it has a
                    // revival link.
                    addOperationInQueueForAssembly(ref QMQueueObj, AssemblyXML, strDAID);

                    // SelectSingleNode takes only the first reviving user ID, following the nested
                    // DIGITALASSET_REVIVEDBY relationship that getSectionfromDigitalAssetIDList
                    // requests.
                    xpNavElement = xpNav.SelectSingleNode("DIGITALASSET_REVIVEDBY/USER/USERID");
                    if (xpNavElement != null)
                    {
                        // The operation removes the asset-to-user DIGITALASSET_REVIVEDBY
                        // association. It is built in the shared OperObj member, which is
                        // reassigned for every operation.
                        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                        OperObj.AddParameter("CONTAINERID", strDAID);
                        OperObj.AddParameter("CONTAINSID", xpNavElement.Value);
                        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_REVIVEDBY");
                        QMQueueObj.AddOperation(OperObj);
                    }

                    if (IsAuditable)
                    {
                        // The caller's AuditInputXml gets one complete AUDITLOG block per asset,
                        // appended after whatever it already holds. strAuditXML itself keeps the
                        // placeholder for the next asset.
                        AuditInputXml.Append(strAuditXML.ToString().Replace("$ASSETNAME$", ALCommon.TrimAndReplaceSpecialChars(strDAName)));
                    }
                    // Delimiter starts null, and appending a null string adds nothing, so the
                    // first ID has no leading comma.
                    AssetIDListBuilder.Append(Delimiter);
                    AssetIDListBuilder.Append(strDAID);
                    Delimiter = ",";
                }
            }
            // If the section has no assets, the returned builder is empty.
            return AssetIDListBuilder;
        }

        /// <summary>
        /// Fills the assembly template for one asset and queues it as a RELATION/ASSOCIATEINSTANCE
        /// operation with the result as INPUTXML. The ID read through UniqueID.Read replaces every
        /// $ASSEMBLYID$, and the asset ID replaces every $CONTAINERID$. For example, with 1001 and
        /// asset A7, both placeholders become those values. Replace returns a new string, so the
        /// caller's template stays unchanged for the next asset.
        /// </summary>
        private void addOperationInQueueForAssembly(ref OperationQueue QMQueueObj, string AssemblyXML, string DigitalAssetID)
        {
            ulong lngUniqueID = 0;
            string strAssemblyInputXML = null;
            UniqueID.Read(ref lngUniqueID);
            strAssemblyInputXML = AssemblyXML.Replace("$ASSEMBLYID$", lngUniqueID.ToString()).Replace("$CONTAINERID$", DigitalAssetID);

            OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
            OperObj.AddParameter("INPUTXML", strAssemblyInputXML);
            QMQueueObj.AddOperation(OperObj);
        }
        #endregion

        #region Private Methods
        /// <summary>        
        /// This method use to set the expiry true/false according to current date 
        /// </summary>
        private bool IsDigitalAssetExpired(XmlNode DigitalAssetNode)
        {
            // Makes sure the node has an ASSETEXPIRED child, defaulting to "0". When expiry is
            // enabled and EXPIRYDATE/DAY has text, it asks CommonFunctions.IsExpiryDateOver. If
            // that returns true, it sets the flag to "1" and adds a DIGITALASSET_EXPIREDBY
            // relation to the current user. In every other case it returns false.
            bool IsAssetExpired = false;
            XmlNode AssetExpiryDateNode = null;
            XmlNode ExpiryDay = null;
            XmlNode ExpiryNode = null;
            XmlElement eleNode = null;

            // An existing ASSETEXPIRED element keeps its current text unless the date check below
            // returns true; it is never set back to "0".
            ExpiryNode = DigitalAssetNode.SelectSingleNode("ASSETEXPIRED");
            if (ExpiryNode == null)
            {
                // The element is created from the node's OwnerDocument so it can be appended to
                // the same document.
                ExpiryNode = DigitalAssetNode.OwnerDocument.CreateElement("ASSETEXPIRED");
                ExpiryNode.InnerText = "0";
                DigitalAssetNode.AppendChild(ExpiryNode);
            }

            // When IsAssetExpiryEnabled is false, the only change is the ASSETEXPIRED default
            // above, and false is returned.
            if (IsAssetExpiryEnabled)
            {
                AssetExpiryDateNode = DigitalAssetNode.SelectSingleNode("EXPIRYDATE");
                if (AssetExpiryDateNode != null)
                {
                    ExpiryDay = AssetExpiryDateNode.SelectSingleNode("DAY");
                    if (ExpiryDay != null)
                    {
                        // A DAY element with empty text is treated like having no expiry date, so
                        // the asset is reported as not expired.
                        if (!string.IsNullOrEmpty(ExpiryDay.InnerText))
                        {
                            IsAssetExpired = CommonFunctions.IsExpiryDateOver(AssetExpiryDateNode);
                            if (IsAssetExpired)
                            {
                                ExpiryNode.InnerText = "1";

                                // An existing DIGITALASSET_EXPIREDBY element is left as it is, so
                                // the user already recorded there is not replaced by the current
                                // user.
                                eleNode = (XmlElement)DigitalAssetNode.SelectSingleNode("DIGITALASSET_EXPIREDBY");
                                if (eleNode == null)
                                {
                                    eleNode = DigitalAssetNode.OwnerDocument.CreateElement("DIGITALASSET_EXPIREDBY");
                                    eleNode.SetAttribute("TYPE", "RELATION");
                                    eleNode.SetAttribute("PARENTID", "TRUE");
                                    // The relation text is the current engine user's ID, and
                                    // PARENTID=TRUE marks it the same way as the link elements
                                    // built in GetRelshipNodeForDigitalAsset_LinkAsset.
                                    eleNode.InnerText = UserID.ToString();
                                    DigitalAssetNode.AppendChild(eleNode);
                                }
                            }
                        }
                    }
                }
            }
            return IsAssetExpired;
        }


        /// <summary>
        /// This reverses processAssetExpired for one section. For each asset it queues the assembly
        /// association, removes any DIGITALASSET_EXPIREDBY association, and writes a per-asset
        /// audit entry with the revival reason when IsAuditable. Instead of returning a list, it
        /// adds each processed ID to AssetIDCollectionToBeProcessed.
        /// </summary>
        private void processAssetsForRevival(ref OperationQueue QMQueueObj, string AssemblyXML, XPathNavigator SelectedSection, XmlDocument IDListInputXML, ref StringBuilder AuditInputXml, bool IsAuditable, StringCollection AssetIDCollectionToBeProcessed)
        {
            XPathNodeIterator xpNavIter;
            string strSectionPath = null;
            string strDAName = null;
            string strDAID = null;
            string strReasonForAssetRevivalRespective = null;
            StringBuilder strAuditXML = null;
            XmlNode xmlNod_ReasonForAssetRevival = null;
            XmlNode xmlNode_CurrentDAAttributeList = null;
            string strOutputXML = null;
            XPathNavigator xpNavExpiredBy;

            strAuditXML = new StringBuilder(50);
            xpNavIter = SelectedSection.Select("SECTION_DIGITALASSET/DIGITALASSET");
            // The collection-level reason is read once as the fallback. It must exist whenever any
            // asset lacks its own reason attribute, or InnerText on the null node throws.
            xmlNod_ReasonForAssetRevival = IDListInputXML.SelectSingleNode("DIGITALASSETCOLLECTION/REASONFORASSETREVIVAL");            
            if (xpNavIter != null)
            {
                strSectionPath = SelectedSection.SelectSingleNode("PATH").Value;
                strAuditXML.Append("<AUDITLOG>");
                strAuditXML.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                strAuditXML.Append("<AUDITLOG_DAM>");
                // Only the path is fixed per section; both $ASSETNAME$ and $REASONFORASSETREVIVAL$
                // are replaced separately for each asset.
                strAuditXML.AppendFormat("<LOGDESCRIPTION>DigitalAsset '$ASSETNAME$' is revived from '{0}' path. \n Reason for revival: $REASONFORASSETREVIVAL$</LOGDESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(strSectionPath));
                strAuditXML.Append("<ENTITY_NAME>DIGITALASSET</ENTITY_NAME>");
                strAuditXML.Append("<ADDITIONAL_INFORMATION/>");
                strAuditXML.Append("</AUDITLOG_DAM>");
                strAuditXML.Append("</AUDITLOG_DAM>");
                strAuditXML.Append("</AUDITLOG>");
                foreach (XPathNavigator xpNav in xpNavIter)
                {
                    strDAID = xpNav.SelectSingleNode("DIGITALASSETID").Value;
                    strDAName = xpNav.SelectSingleNode("NAME").Value;
                    // The lookup returns the input's DIGITALASSETID element, and the per-asset
                    // reason is an attribute on that element. For example, <DIGITALASSETID
                    // ReasonForAssetRevival="renewed">A7</DIGITALASSETID> gives A7 the reason
                    // "renewed", while assets without the attribute get the collection-level
                    // reason.
                    xmlNode_CurrentDAAttributeList = IDListInputXML.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='" + strDAID + "']");
                    if (xmlNode_CurrentDAAttributeList != null && !string.IsNullOrEmpty(((XmlElement)xmlNode_CurrentDAAttributeList).GetAttribute("ReasonForAssetRevival")))
                        strReasonForAssetRevivalRespective = ((XmlElement)xmlNode_CurrentDAAttributeList).GetAttribute("ReasonForAssetRevival");
                    else
                        strReasonForAssetRevivalRespective = xmlNod_ReasonForAssetRevival.InnerText;

                    addOperationInQueueForAssembly(ref QMQueueObj, AssemblyXML, strDAID);

                    // As in processAssetExpired, only the first expiring user is read, here
                    // through the nested DIGITALASSET_EXPIREDBY relationship.
                    xpNavExpiredBy = xpNav.SelectSingleNode("DIGITALASSET_EXPIREDBY/USER/USERID");
                    if (xpNavExpiredBy != null)
                    {
                        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                        OperObj.AddParameter("CONTAINERID", strDAID);
                        OperObj.AddParameter("CONTAINSID", xpNavExpiredBy.Value);
                        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_EXPIREDBY");
                        QMQueueObj.AddOperation(OperObj);
                    }

                    if (IsAuditable)
                    {
                        // The template is copied to a string before replacement, so strAuditXML
                        // keeps both placeholders for the next asset.
                        strOutputXML = strAuditXML.ToString();
                        strOutputXML = strOutputXML.Replace("$ASSETNAME$", ALCommon.TrimAndReplaceSpecialChars(strDAName));
                        strOutputXML = strOutputXML.Replace("$REASONFORASSETREVIVAL$", ALCommon.TrimAndReplaceSpecialChars(strReasonForAssetRevivalRespective));
                        AuditInputXml.Append(strOutputXML.ToString());
                    }
                    // Every asset is added whether or not it is audited. StringCollection keeps
                    // duplicates, so an asset found in two sections across calls is added twice.
                    AssetIDCollectionToBeProcessed.Add(strDAID);
                }
            }
        }
        #endregion
    }
}
