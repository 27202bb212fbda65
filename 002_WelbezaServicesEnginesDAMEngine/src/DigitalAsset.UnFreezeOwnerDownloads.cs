/*
 * Marks digital assets as unfrozen, changes an asset's owner and raises download counts, each time
 * by building XML requests and sending them through an OMInterface. Each method reports problems
 * by appending entries to the ALEngineErrorObj collection and returning its XML, so one bad asset
 * or section adds an entry and the others are still processed. UnFreeze first writes ISFROZEN 0
 * through UpdateDigitalAsset, and only for ids where that succeeds does it drop their
 * DIGITALASSET_FROZENBY relations. ChangeDigitalAssetOwner reads the current owner and the
 * relationship type data, then queues the removal of the old link before the association of the
 * new one. IncrementDownloadCounts finds the sections holding the assets, checks DW_VIEW_ORIGINAL
 * access once per security policy, and sends one batch update for the permitted ids. The methods
 * share the instance fields OMIObj, QMQueueObj, OperObj, ErrorXML and SearchObj, and each call
 * overwrites them.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Main Class to perform Digital Asset Section Operations.
    /// </summary>
    public partial class DigitalAsset : ALBaseEngine
    {
        #region UnFreeze Methods

        /// <summary>
        /// Takes a DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID list and handles each id on
        /// its own, so a failure on one asset is appended to the error collection and the loop goes
        /// on with the next. The return value is the error collection XML after the whole list has
        /// been processed, or after an exception.
        /// </summary>
        public string UnFreeze(string DigitalAssetIDListXML)
        {
            //Instatiate a string to hold return messagevalue  
            string strReturn = null;

            #region variable declaration

            XmlDocument xdoc = null;
            XmlNodeList xNodeList = null;
            string strInputXML = null;
            XmlDocument dXml = null;
            XmlNode xNode_Assembly = null;
            XmlNode xNode_DigitalAssetID = null;
            XmlNode xNode_IsFrozen = null;

            #endregion

            try
            {
                // One template document is built once and reused for every id. Only the
                // DIGITALASSETID text changes between iterations, so every update carries the same
                // MODIFIED attribute and ISFROZEN value.
                dXml = new XmlDocument();

                // Created before the loop because each successful flag update is followed by an
                // Execute call on this object.
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);

                xNode_Assembly = dXml.CreateElement("DIGITALASSET");
                ((XmlElement)xNode_Assembly).SetAttribute("MODIFIED", "TRUE");
                dXml.AppendChild(xNode_Assembly);

                xNode_DigitalAssetID = dXml.CreateElement("DIGITALASSETID");

                xNode_IsFrozen = dXml.CreateElement("ISFROZEN");
                // The update sends 0 as the ISFROZEN value, which is what clears the frozen state
                // for each asset.
                xNode_IsFrozen.InnerText = "0";

                xNode_Assembly.AppendChild(xNode_DigitalAssetID);
                xNode_Assembly.AppendChild(xNode_IsFrozen);

                xdoc = new XmlDocument();
                // Malformed input XML throws here, before any asset is touched, and ends in the
                // catch block with the UNFREEZEDIGITALASSETSFAILED error.
                xdoc.LoadXml(DigitalAssetIDListXML);

                // If nothing matches this path, the loop body never runs and the method returns
                // the error collection without changes.
                xNodeList = xdoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                foreach (XmlNode xnode in xNodeList)
                {
                    // The shared DIGITALASSETID node is overwritten in place, and the request text
                    // is read right after, so each update holds only the current id.
                    xNode_DigitalAssetID.InnerText = xnode.InnerText;

                    strInputXML = dXml.InnerXml;

                    // A non-null ErrorXML marks a failed update for this id. In that case the
                    // relation removal in the else branch is skipped, so the frozen-by links are
                    // kept for any asset whose flag could not be cleared.
                    ErrorXML = UpdateDigitalAsset(strInputXML, "DW_MODIFY_PERMISSION");

                    if (ErrorXML != null)
                    {
                        // This fills CommonFunctionsObj.ExtraInformationNode with the failing id,
                        // and the next call reads that node, so the two calls must stay in this
                        // order.
                        CommonFunctionsObj.FormExtraInformationNode(xnode.InnerText, null, null);

                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUNFREEZEFAILED", this.GetType().ToString(), "UnFreeze",
                            CommonFunctionsObj.ExtraInformationNode, (System.Exception)null, ErrorXML);
                    }
                    else
                    {
                        // A new queue is made for every asset, so each asset's relation removal
                        // goes out in its own Execute call and a failure is reported against that
                        // id only.
                        QMQueueObj = new OperationQueue(true);
                        // Removes every DIGITALASSET_FROZENBY instance in which the asset is the
                        // container, whoever froze it.
                        OperObj = new Operation("RELATION", "DISASSOCIATEALLINSTANCESEX");

                        OperObj.AddParameter("OBJECTID", xnode.InnerText);
                        OperObj.AddParameter("OBJECTTYPE", "ENTITY");
                        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_FROZENBY");
                        OperObj.AddParameter("ISCONTAINER", "TRUE");
                        OperObj.AddParameter("ISCONTAINS", "FALSE");

                        QMQueueObj.AddOperation(OperObj);

                        OperationXML = QMQueueObj.Xml;

                        // OperationXML is passed by ref, and a non-null result is recorded under
                        // the same UNFREEZEFAILED code as a failed flag update.
                        ErrorXML = OMIObj.Execute(ref OperationXML);

                        if (ErrorXML != null)
                        {
                            CommonFunctionsObj.FormExtraInformationNode(xnode.InnerText, null, null);

                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUNFREEZEFAILED", this.GetType().ToString(), "UnFreeze",
                                CommonFunctionsObj.ExtraInformationNode, (System.Exception)null, ErrorXML);
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                // The exception XML is written to the tenant log, then strReturn is replaced by
                // the error collection. The caller therefore gets the collection, which also keeps
                // any per-asset errors appended before the exception.
                strReturn = ALEngineError.PrepareExceptionXML(_e);

                ExceptionTracing.LogError(this.TenantName, strReturn);

                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UNFREEZEDIGITALASSETSFAILED", this.GetType().ToString(), "UnFreeze", _e, (string)null);

                strReturn = ALEngineErrorObj.ErrorCollectionXML;

                return strReturn;
            }

            // Reached after all ids are processed. Whatever entries the collection holds at this
            // point are returned to the caller.
            return ALEngineErrorObj.ErrorCollectionXML;

        }
        #endregion UnFreeze Methods

        #region ChangeDigitalAssetOwner Methods

        /// <summary>
        /// Method to change the owner of Digital Asset.
        /// </summary>
        public string ChangeDigitalAssetOwner(ulong DigitalAssetID, ulong OwnerID)
        {
            string strReturn = null;

            #region variable declaration

            string strOperationXML = null;
            string strDigitalAssetXML = null;
            XmlDocument xdoc = null;
            XmlNode xnode_User = null;
            string strCurrentOwner = null;
            string strSRTypeXML = null;
            XmlDocument srTypeDoc = null;
            XmlNode xnode_SRType = null;
            string strSRResult = null;

            XmlDocument AssemblyDoc = null;
            XmlNode xNode_Assembly = null;
            XmlNode xNode = null;
            // Receives the new id from UniqueID.Read, which is used as the ASSEMBLYID of the new
            // owner link.
            ulong temp = 0;

            #endregion Local variables Declaration over

            try
            {
                //do as admin
                if (!this.IsUserAdmin)
                {
                    // A non-admin caller gets this error before any search or change runs. The
                    // error is appended to the collection as it stands, because the collection is
                    // only replaced further down.
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_USERNOTADMIN", this.GetType().ToString(), "ChangeDigitalAssetOwner",
                                              (System.Exception)null, ErrorXML);

                    strReturn = ALEngineErrorObj.ErrorCollectionXML;

                    return strReturn;
                }

                // The admin path starts a fresh error collection, so entries left in the old
                // collection by earlier calls on this instance are not returned from here on.
                ALEngineErrorObj = new ALEngineError();

                #region "Getting Digital Asset Xml - GetEntity (id)"

                // Searches DIGITALASSET entities filtered on this exact id, limited to one result,
                // and asks only for USERID through the DIGITALASSET_OWNER relation.
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID.ToString(), false, "DIGITALASSET");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_OWNER");

                // If the search fails, the method returns before any change, with the read error
                // in the collection.
                ErrorXML = SearchObj.DoSearch(ref strDigitalAssetXML);
                if (ErrorXML != null)
                {
                    strDigitalAssetXML = null;

                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", this.GetType().ToString(), "ChangeDigitalAssetOwner",
                                              (System.Exception)null, ErrorXML);

                    strReturn = ALEngineErrorObj.ErrorCollectionXML;

                    return strReturn;
                }

                xdoc = new XmlDocument();
                xdoc.LoadXml(strDigitalAssetXML);
                // If the asset or its owner node is not in the result, SelectSingleNode yields
                // null, reading InnerText throws, and the catch block reports
                // CHANGEDIGITALASSETOWNERFAILED.
                xnode_User = xdoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_OWNER/USER/USERID");
                strCurrentOwner = xnode_User.InnerText;

                #endregion  Digital Asset Xml Completed

                #region "Getting typeData xml of relation sections owner DIGITALASSET_OWNER"

                // Reads the type data of the DIGITALASSET_OWNER relationship. The container type,
                // contains type and relationship type ids needed by the new ASSEMBLY element come
                // from this result.
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_OWNER");
                QMQueueObj.AddOperation(OperObj);
                strOperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // The type data is returned through strSRTypeXML. On error the method returns
                // before building the new link.
                ErrorXML = OMIObj.GetTypeData(strOperationXML, ref strSRTypeXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETTYPEDATAFAILED", this.GetType().ToString(), "ChangeSectionOwner",
                        (System.Exception)null, ErrorXML);

                    strReturn = ALEngineErrorObj.ErrorCollectionXML;

                    return strReturn;
                }

                srTypeDoc = new XmlDocument();
                srTypeDoc.LoadXml(strSRTypeXML);
                #endregion Owner TypeData Xml obtained

                // Builds the relation instance for the new owner: the asset as container, OwnerID
                // as the contained item, TYPE ENTITY, a fresh ASSEMBLYID, and the four type fields
                // copied from the relationship type data.
                AssemblyDoc = new XmlDocument();
                xNode_Assembly = AssemblyDoc.CreateElement("ASSEMBLY");
                AssemblyDoc.AppendChild(xNode_Assembly);

                xNode = AssemblyDoc.CreateElement("ASSEMBLYID");
                // UniqueID.Read fills temp through its ref parameter. The id is produced here
                // rather than taken from the caller.
                UniqueID.Read(ref temp);
                xNode.InnerText = temp.ToString();
                xNode_Assembly.AppendChild(xNode);

                xNode = AssemblyDoc.CreateElement("CONTAINERID");
                xNode.InnerText = DigitalAssetID.ToString();
                xNode_Assembly.AppendChild(xNode);

                xNode = AssemblyDoc.CreateElement("CONTAINSID");
                xNode.InnerText = OwnerID.ToString();
                xNode_Assembly.AppendChild(xNode);

                xNode = AssemblyDoc.CreateElement("TYPE");
                xNode.InnerText = "ENTITY";
                xNode_Assembly.AppendChild(xNode);

                // Each of the four type fields is read with SelectSingleNode. If any element is
                // absent, InnerText throws and the catch block handles it, so no change is sent.
                xnode_SRType = srTypeDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                strSRResult = xnode_SRType.InnerText;
                xNode = AssemblyDoc.CreateElement("CONTAINERTYPEID");
                xNode.InnerText = strSRResult;
                xNode_Assembly.AppendChild(xNode);

                xnode_SRType = srTypeDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                strSRResult = xnode_SRType.InnerText;
                xNode = AssemblyDoc.CreateElement("CONTAINSTYPEID");
                xNode.InnerText = strSRResult;
                xNode_Assembly.AppendChild(xNode);

                xnode_SRType = srTypeDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");
                strSRResult = xnode_SRType.InnerText;
                xNode = AssemblyDoc.CreateElement("RELATIONSHIPTYPE");
                xNode.InnerText = strSRResult;
                xNode_Assembly.AppendChild(xNode);

                xnode_SRType = srTypeDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
                strSRResult = xnode_SRType.InnerText;
                xNode = AssemblyDoc.CreateElement("RELATIONSHIPTYPEID");
                xNode.InnerText = strSRResult;
                xNode_Assembly.AppendChild(xNode);

                #region "encapsulating RemoveAssociations and Associate operations"

                QMQueueObj = null;
                // Both operations go into this one queue and one Execute call, with removal queued
                // first, so the old owner link is dropped before the new one is added.
                QMQueueObj = new OperationQueue(true);

                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                // The link to remove is found by the owner id read in the search, not by OwnerID.
                // If OwnerID is already the owner, the same link is removed and added again.
                OperObj.AddParameter("CONTAINSID", strCurrentOwner);
                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_OWNER");
                QMQueueObj.AddOperation(OperObj);

                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                // The whole ASSEMBLY element, as built above, is passed as the INPUTXML of
                // ASSOCIATEINSTANCE.
                OperObj.AddParameter("INPUTXML", xNode_Assembly.OuterXml);
                QMQueueObj.AddOperation(OperObj);

                strOperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // A fresh OMInterface is used for the change. On error the method returns the
                // collection with CHANGEDIGITALASSETOWNERFAILED.
                ErrorXML = OMIObj.Execute(ref strOperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CHANGEDIGITALASSETOWNERFAILED", this.GetType().ToString(), "ChangeDigitalAssetOwner",
                        (System.Exception)null, ErrorXML);

                    strReturn = ALEngineErrorObj.ErrorCollectionXML;

                    return strReturn;
                }

                #endregion
            }
            catch (Exception _e)
            {
                // Same handling as in UnFreeze: the exception XML is only logged, and the caller
                // receives the error collection.
                strReturn = ALEngineError.PrepareExceptionXML(_e);

                ExceptionTracing.LogError(this.TenantName, strReturn);

                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CHANGEDIGITALASSETOWNERFAILED", this.GetType().ToString(), "ChangeDigitalAssetOwner", _e, (string)null);

                strReturn = ALEngineErrorObj.ErrorCollectionXML;

                return strReturn;
            }
            // On success this method returns null, while the other two methods in this class
            // return the error collection.
            return null;
            }
        #endregion ChangeDigitalAssetOwner Methods

        #region IncrementDownloadCounts

        /// <summary>
        /// Method to increment download count of Digital Assets
        /// </summary>
        public string IncrementDownloadCounts(string DigitalAssetIDListXML)
        {
            // Raises the download count only for assets in sections whose security policy grants
            // DW_VIEW_ORIGINAL. Assets in sections that are denied access, or that lack an owner
            // or a policy, get an error entry instead. Every permitted id goes into one
            // BATCHUPDATE.
            string strReturn = null;
            XmlDocument doc = null;
            string strSectionResult = null;
            XmlNodeList xNodeList_Section = null;
            XmlNodeList xNodeList_DigitalAsset = null;
            XmlDocument doc_Section = null;
            XmlDocument doc_DA = null;
            XmlNode xNode_DigitalAsset = null;
            XmlNode xNode_DownloadCount = null;
            // Used twice: first for the parenthesised id list in the search filter, then cleared
            // and refilled with only the ids allowed to be incremented.
            StringBuilder strBuilder_OldCount = new StringBuilder();
            XmlDocument doc_DigitalAssetInput = null;
            XmlNodeList xNodeList_DigitalAssetIDs = null;
            string seperator = "";
            XmlNode xNode_SecurityPolicyIdExpVal = null;
            XmlNode xNodeSecurityPolicy = null;
            XmlNode xNodeSectionOwner = null;
            string strSecurityPolicy = "";
            // Caches access results per SECURITYPOLICYID for this call only. strColl_Success holds
            // full grants and strColl_OwnerSuccess holds grants returned with IsOnlyAdd set.
            // strColl_Fail holds denials found in the owner branch, and strColl_NeedToast holds
            // denials from either branch.
            StringCollection strColl_Success = new StringCollection();
            StringCollection strColl_OwnerSuccess = new StringCollection();
            StringCollection strColl_Fail = new StringCollection();
            // Set through the ref argument of SectionObj.IsAccessAllowed. It decides which success
            // cache a granted policy goes into.
            bool IsOnlyAdd = false;
            StringBuilder strBuilderAdd = new StringBuilder();
            StringCollection strColl_NeedToast = new StringCollection();
            XmlNode xNodeEntityCollection = null;
            XmlNode xNodeEntity = null;
            XmlNode xNodeFilterList = null;
            XmlNode xNodeFilter = null;
            XmlNode xNodeOperator = null;
            XmlNode xNodeIsCaseSensitive = null;
            StringBuilder strBuilderNode_ExpVal = null;

            try
            {
                // The queue is created up front, but an operation is added to it only when at
                // least one id passes the checks.
                QMQueueObj = new OperationQueue(true);

                // The dictionary is replaced on every call and cleared before each error, so each
                // entry holds only that error's section path and name.
                strdict_AdditionalInfo = new StringDictionary();

                doc_DigitalAssetInput = new XmlDocument();
                doc_DigitalAssetInput.LoadXml(DigitalAssetIDListXML);

                xNodeList_DigitalAssetIDs = doc_DigitalAssetInput.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                // For the input ids 11, 12 and 13 this builds "(11,12,13)", the value form used by
                // the IN filter below. An empty id list gives "()".
                strBuilder_OldCount = new StringBuilder();
                strBuilder_OldCount.Append("(");
                foreach (XmlNode _xNode in xNodeList_DigitalAssetIDs)
                {
                    strBuilder_OldCount.AppendFormat("{0}{1}", seperator, _xNode.InnerText);
                    seperator = ",";
                }
                strBuilder_OldCount.Append(")");

                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                // Sections come back in ascending SECTIONID order, which sets the order of the
                // error entries and of the collected ids.
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";

                SearchObj.Init("SECTION", "ENTITY");
                // The IN filter runs through the SECTION_DIGITALASSET relation, so the result
                // holds every section linked to any of the requested assets, each with its own
                // digital asset list.
                SearchObj.AddFilter("DIGITALASSETID", "IN", strBuilder_OldCount.ToString(), false, "SECTION.SECTION_DIGITALASSET");
                // Requests the section entity, the owner's USERID, the security policy entity, and
                // the id, name and download count of the linked assets.
                SearchObj.AddFields("ENTITY", (string)null, "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", (string)null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("DIGITALASSETID", "SECTION.SECTION_DIGITALASSET", true, true);
                SearchObj.AddFields("NAME", "SECTION.SECTION_DIGITALASSET", true, true);
                SearchObj.AddFields("DOWNLOADCOUNT", "SECTION.SECTION_DIGITALASSET", true, true);

                strSectionResult = null;
                ErrorXML = SearchObj.DoSearch(ref strSectionResult);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "IncrementDownloadCounts",
                                      (System.Exception)null, ErrorXML);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return strReturn;
                }

                doc = new XmlDocument();
                doc_Section = new XmlDocument();
                doc_DA = new XmlDocument();
                doc.LoadXml(strSectionResult);
                xNodeList_Section = doc.SelectNodes("SECTIONCOLLECTION/SECTION");

                // Builds the batch update body: an ENTITYCOLLECTION with one DIGITALASSET entry
                // marked AuthorizationRequired, a DIGITALASSETID IN filter, and DOWNLOADCOUNT.
                // EXPRESSIONVALUE stays empty until the loop has collected the ids.
                xNodeEntityCollection = doc_DA.CreateElement("ENTITYCOLLECTION");
                xNode_DigitalAsset = doc_DA.CreateElement("DIGITALASSET");
                ((XmlElement)xNode_DigitalAsset).SetAttribute("AuthorizationRequired", "TRUE");
                xNodeEntityCollection.AppendChild(xNode_DigitalAsset);

                xNodeFilterList = doc_DA.CreateElement("FILTERLIST");
                xNode_DigitalAsset.AppendChild(xNodeFilterList);

                xNodeFilter = doc_DA.CreateElement("FILTER");
                xNodeFilterList.AppendChild(xNodeFilter);

                xNodeEntity = doc_DA.CreateElement("EXPRESSION");
                xNodeEntity.InnerText = "DIGITALASSETID";
                xNodeFilter.AppendChild(xNodeEntity);

                xNodeOperator = doc_DA.CreateElement("OPERATOR");
                xNodeOperator.InnerText = "IN";
                xNodeFilter.AppendChild(xNodeOperator);

                xNodeIsCaseSensitive = doc_DA.CreateElement("ISCASESENSITIVE");
                xNodeIsCaseSensitive.InnerText = "NO";
                xNodeFilter.AppendChild(xNodeIsCaseSensitive);

                xNode_SecurityPolicyIdExpVal = doc_DA.CreateElement("EXPRESSIONVALUE");
                xNodeFilter.AppendChild(xNode_SecurityPolicyIdExpVal);

                xNode_DownloadCount = doc_DA.CreateElement("DOWNLOADCOUNT");
                // The new count is sent as the text DOWNLOADCOUNT+1 for the update to apply. The
                // DOWNLOADCOUNT values read by the search play no part in it.
                xNode_DownloadCount.InnerText = "DOWNLOADCOUNT+1";
                xNode_DigitalAsset.AppendChild(xNode_DownloadCount);

                seperator = "";
                // The builder and the separator are reset, so from here on the builder holds only
                // the ids of assets cleared for increment.
                strBuilder_OldCount.Remove(0, strBuilder_OldCount.Length);

                foreach (XmlNode _xnode in xNodeList_Section)
                {
                    xNodeSecurityPolicy = _xnode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

                    xNodeSectionOwner = _xnode.SelectSingleNode("SECTION_OWNER/USER/USERID");

                    // A section without an owner node gets SECTIONOWNERNOTFOUND, and one with an
                    // owner but no policy gets SECURITYPOLICYNOTFOUND. In both cases its assets
                    // are not counted.
                    if (xNodeSectionOwner != null)
                    {
                        if (xNodeSecurityPolicy != null)
                        {
                            // The descendant axis finds DIGITALASSET elements at any depth under
                            // SECTION_DIGITALASSET.
                            xNodeList_DigitalAsset = _xnode.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET");

                            strSecurityPolicy = xNodeSecurityPolicy.SelectSingleNode("SECURITYPOLICYID").InnerText;

                            // A policy already in strColl_Success skips every check and goes
                            // straight to collecting this section's ids.
                            if (!strColl_Success.Contains(strSecurityPolicy))
                            {
                                // Compares the section owner's id text with the current UserID. A
                                // match takes the owner branch, which uses strColl_OwnerSuccess
                                // and strColl_Fail as its caches.
                                if (xNodeSectionOwner.InnerText == UserID.ToString())
                                {
                                    // A policy cached with IsOnlyAdd skips the checks below and
                                    // reaches the id collection, the same as a full grant.
                                    if (!strColl_OwnerSuccess.Contains(strSecurityPolicy))
                                    {
                                        if (!strColl_Fail.Contains(strSecurityPolicy))
                                        {
                                            // Asks whether the policy details grant
                                            // DW_VIEW_ORIGINAL to the section owner. The result is
                                            // then cached by policy id, so later sections under
                                            // the same policy skip this call.
                                            if (!SectionObj.IsAccessAllowed(xNodeSectionOwner.InnerText, xNodeSecurityPolicy.
                                            SelectSingleNode("POLICYDETAILS").InnerXml, "DW_VIEW_ORIGINAL", ref IsOnlyAdd))
                                            {
                                                // Every asset in a denied section gets its own
                                                // VIEWORIGINALACCESSDENIED entry carrying the
                                                // section path and the asset name.
                                                foreach (XmlNode _xnode_notAccess in xNodeList_DigitalAsset)
                                                {
                                                    strBuilderAdd.Remove(0, strBuilderAdd.Length);
                                                    strBuilderAdd.AppendFormat("DigitalAsset download count increment failed.Source Section : {0} DigitalAsset: {1}", _xnode.SelectSingleNode("PATH").InnerText, _xnode_notAccess.SelectSingleNode("NAME").InnerText);
                                                    CommonFunctionsObj.FormExtraInformationNode(_xnode_notAccess.SelectSingleNode("DIGITALASSETID").InnerText, _xnode_notAccess.SelectSingleNode("NAME").InnerText, strBuilderAdd.ToString());
                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", _xnode.SelectSingleNode("PATH").InnerText);
                                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", _xnode_notAccess.SelectSingleNode("NAME").InnerText);
                                                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", this.GetType().ToString(), "IncrementDownloadCounts",
                                                        CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null);
                                                }
                                                // A denial here goes into both strColl_NeedToast and
                                                // strColl_Fail, so later sections under this policy
                                                // are rejected without a new check in either branch.
                                                if (!strColl_NeedToast.Contains(strSecurityPolicy))
                                                    strColl_NeedToast.Add(strSecurityPolicy);

                                                if (!strColl_Fail.Contains(strSecurityPolicy))
                                                    strColl_Fail.Add(strSecurityPolicy);

                                                // Skips the id collection, so none of this section's
                                                // assets is incremented.
                                                continue;
                                            }
                                            else
                                            {
                                                // After a grant, IsOnlyAdd only chooses the cache.
                                                // Either way the section's ids are collected below.
                                                if (IsOnlyAdd)
                                                {
                                                    if (!strColl_OwnerSuccess.Contains(strSecurityPolicy))
                                                        strColl_OwnerSuccess.Add(strSecurityPolicy);
                                                }
                                                else
                                                {
                                                    if (!strColl_Success.Contains(strSecurityPolicy))
                                                        strColl_Success.Add(strSecurityPolicy);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The policy was already denied for an owned section,
                                            // so each asset is reported without calling
                                            // IsAccessAllowed again. Here the message text names
                                            // the asset by its id.
                                            foreach (XmlNode _xnode_notAccess in xNodeList_DigitalAsset)
                                            {
                                                strBuilderAdd.Remove(0, strBuilderAdd.Length);
                                                strBuilderAdd.AppendFormat("DigitalAsset download count increment failed.Source Section : {0} DigitalAsset: {1}", _xnode.SelectSingleNode("PATH").InnerText, _xnode_notAccess.SelectSingleNode("DIGITALASSETID").InnerText);
                                                CommonFunctionsObj.FormExtraInformationNode(_xnode_notAccess.SelectSingleNode("DIGITALASSETID").InnerText, _xnode_notAccess.SelectSingleNode("NAME").InnerText, strBuilderAdd.ToString());
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONPATH", _xnode.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", _xnode_notAccess.SelectSingleNode("NAME").InnerText);
                                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", this.GetType().ToString(), "IncrementDownloadCounts",
                                                    CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null);
                                            }
                                            continue;
                                        }

                                    }
                                }
                                else
                                {
                                    // The non-owner branch treats any policy in strColl_NeedToast
                                    // as denied. It does not look at strColl_OwnerSuccess, so a
                                    // policy granted only with IsOnlyAdd is checked again here.
                                    if (!strColl_NeedToast.Contains(strSecurityPolicy))
                                    {
                                        // The id passed is still the section owner's, taken from
                                        // the search result, not the current user's.
                                        if (!SectionObj.IsAccessAllowed(xNodeSectionOwner.InnerText, xNodeSecurityPolicy.
                                            SelectSingleNode("POLICYDETAILS").InnerXml, "DW_VIEW_ORIGINAL", ref IsOnlyAdd))
                                        {
                                            foreach (XmlNode _xnode_notAccess in xNodeList_DigitalAsset)
                                            {
                                                strBuilderAdd.Remove(0, strBuilderAdd.Length);
                                                strBuilderAdd.AppendFormat("DigitalAsset download count increment failed.Source Section : {0} DigitalAsset: {1}", _xnode.SelectSingleNode("PATH").InnerText, _xnode_notAccess.SelectSingleNode("NAME").InnerText);
                                                CommonFunctionsObj.FormExtraInformationNode(_xnode_notAccess.SelectSingleNode("DIGITALASSETID").InnerText, _xnode_notAccess.SelectSingleNode("NAME").InnerText, strBuilderAdd.ToString());
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONPATH", _xnode.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", _xnode_notAccess.SelectSingleNode("NAME").InnerText);
                                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", this.GetType().ToString(), "IncrementDownloadCounts",
                                                    CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null);
                                            }
                                            // A denial here goes only into strColl_NeedToast. An
                                            // owned section under the same policy later finds it
                                            // absent from strColl_Fail and checks it again.
                                            if (!strColl_NeedToast.Contains(strSecurityPolicy))
                                                strColl_NeedToast.Add(strSecurityPolicy);

                                            continue;
                                        }
                                        else
                                        {
                                            if (IsOnlyAdd)
                                            {
                                                if (!strColl_OwnerSuccess.Contains(strSecurityPolicy))
                                                    strColl_OwnerSuccess.Add(strSecurityPolicy);
                                            }
                                            else
                                            {
                                                if (!strColl_Success.Contains(strSecurityPolicy))
                                                    strColl_Success.Add(strSecurityPolicy);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Cached denial: each asset of the section is reported
                                        // without a new access check, and continue then skips the
                                        // id collection.
                                        foreach (XmlNode _xnode_notAccess in xNodeList_DigitalAsset)
                                        {
                                            strBuilderAdd.Remove(0, strBuilderAdd.Length);
                                            strBuilderAdd.AppendFormat("DigitalAsset download count increment failed.Source Section : {0} DigitalAsset: {1}", _xnode.SelectSingleNode("PATH").InnerText, _xnode_notAccess.SelectSingleNode("DIGITALASSETID").InnerText);
                                            CommonFunctionsObj.FormExtraInformationNode(_xnode_notAccess.SelectSingleNode("DIGITALASSETID").InnerText, _xnode_notAccess.SelectSingleNode("NAME").InnerText, strBuilderAdd.ToString());
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("SECTIONPATH", _xnode.SelectSingleNode("PATH").InnerText);
                                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", _xnode_notAccess.SelectSingleNode("NAME").InnerText);
                                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", this.GetType().ToString(), "IncrementDownloadCounts",
                                                    CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null);

                                        }

                                        continue;

                                    }
                                }
                            }

                            // Adds the section's asset ids with comma separators. For example, a
                            // section holding 11 and 12 followed by one holding 13 gives
                            // "11,12,13". An asset linked to two permitted sections appears twice.
                            foreach (XmlNode _xnode_DigitalAsset in xNodeList_DigitalAsset)
                            {
                                strBuilder_OldCount.AppendFormat("{0}{1}", seperator, _xnode_DigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText);
                                seperator = ",";
                            }
                        }
                        else
                        {
                            // These section-level errors are keyed by SECTIONID, with NAME and
                            // PATH, because no asset is named for them.
                            CommonFunctionsObj.FormExtraInformationNode(_xnode.SelectSingleNode("SECTIONID").InnerText, _xnode.SelectSingleNode("NAME").InnerText, _xnode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", _xnode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONNAME", _xnode.SelectSingleNode("NAME").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "IncrementDownloadCounts",
                                    CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null);
                        }
                    }
                    else
                    {
                        CommonFunctionsObj.FormExtraInformationNode(_xnode.SelectSingleNode("SECTIONID").InnerText, _xnode.SelectSingleNode("NAME").InnerText, _xnode.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONPATH", _xnode.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONNAME", _xnode.SelectSingleNode("NAME").InnerText);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "IncrementDownloadCounts",
                                    CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null);
                    }

                }

                // Runs only if some id was collected. For "11,12,13" EXPRESSIONVALUE becomes
                // "(11,12,13)". If nothing was collected, no update is sent and only the errors
                // are returned.
                if (!string.IsNullOrEmpty(strBuilder_OldCount.ToString()))
                {
                    strBuilderNode_ExpVal = new StringBuilder();
                    strBuilderNode_ExpVal.AppendFormat("({0})", strBuilder_OldCount.ToString());
                    xNode_SecurityPolicyIdExpVal.InnerText = strBuilderNode_ExpVal.ToString();

                    // One BATCHUPDATE covers all permitted assets through the IN filter, so a
                    // single Execute changes every counted asset.
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");

                    OperObj.AddParameter("INPUTXML", xNodeEntityCollection.OuterXml);

                    QMQueueObj.AddOperation(OperObj);

                    OperationXML = QMQueueObj.Xml;

                    OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                    // If Execute fails, the method returns with
                    // INCREMENTINGDIGITALASSETCOUNTFAILED added to any access errors already in
                    // the collection.
                    ErrorXML = OMIObj.Execute(ref OperationXML);

                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTINGDIGITALASSETCOUNTFAILED", this.GetType().ToString(), "IncrementDownloadCounts",
                                      (System.Exception)null, ErrorXML);
                        strReturn = ALEngineErrorObj.ErrorCollectionXML;
                        return strReturn;
                    }

                }
            }
            catch (Exception _e)
            {
                // Here the error is appended before the exception XML is built and logged. The
                // caller receives the collection, not the exception XML.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTINGDIGITALASSETCOUNTFAILED", this.GetType().ToString(), "IncrementDownloadCounts",
                                      _e, (string)null);

                strReturn = ALEngineError.PrepareExceptionXML(_e);

                ExceptionTracing.LogError(this.TenantName, strReturn);

                strReturn = ALEngineErrorObj.ErrorCollectionXML;

                return strReturn;
            }

            // Access and lookup errors from skipped sections are returned even when the batch
            // update succeeded for the other assets.
            return ALEngineErrorObj.ErrorCollectionXML;

        }

        #endregion IncrementDownloadCounts

    }
}
