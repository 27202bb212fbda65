/*
 * Collects the parent assets that lose their last live child, moves an asset to another vault,
 * relinks a cloned asset's link relations, and reads the default facet settings. The two parent
 * lookups run the same pair of searches. The first finds the content revision that lists the child
 * and reads its parent. The second reads that parent's current revision, and the parent is
 * collected only when the two revisions match. MoveAccrossVault copies the asset through
 * MoveDigitalAssetAlongWithChildAsset, then queues the topic disassociation, the source delete and
 * the section count decrements, and runs them in one Execute call. All these methods share the
 * instance fields SearchObj, ResultXml, ErrorXML, OperObj and QMQueueObj and overwrite them on
 * each call, so two calls should not interleave on one instance.
 */
#region Namespace

using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.Specialized;

//using Welbeza.AuditsEngine.SysAuditsManager;
//using Welbeza.AuditsEngine.SysExceptionHandler;
//using Welbeza.Notification;
using Welbeza.Services.Engines.TMSEngine;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Class for digital asset related service operations
    /// </summary>
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Method get unique parent id in case of last child is deleted
        /// </summary>
        /// <param name="ChildAssetID">ChildAssetID</param>
        /// <param name="DigitalAssetIDCollection">DigitalAssetIDCollection</param>
        /// <param name="ParentIDCollection">ParentIDCollection</param>
        private string GetParentIncaseLastChild(string ChildAssetID, StringCollection DigitalAssetIDCollection, ref StringCollection ParentIDCollection)
        {
            // Runs two searches. The first finds the revision that holds ChildAssetID as a child,
            // with the parent's ID, that revision's ID and the parent's other children. The second
            // finds the parent's current revision. When the two revision IDs match, the parent is
            // added to ParentIDCollection if it has no other live child, or if every other live
            // child is also in DigitalAssetIDCollection. A failed search or a missing revision
            // appends an error and returns the error collection XML without changing
            // ParentIDCollection.
            try
            {
                // Counts the leading other children that are also listed in
                // DigitalAssetIDCollection. The parent qualifies only if this count reaches the
                // number of other children.
                long currenctChildCountInParent = 0;

                XmlNodeList childNodeList = null;
                StringBuilder expression = new StringBuilder();

                // A new SearchHelper replaces the shared SearchObj, so filters and fields from any
                // earlier search on this instance are not carried into this one.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = DigitalAssetSetting.CONTENTREVISIONID;
                SearchObj.SortOrder = "ASC";
                // With an ascending sort on revision ID and one result, only the lowest-numbered
                // revision that lists the child is returned. For example, if revisions 12 and 15
                // both list it, revision 12 is used.
                SearchObj.MaxResultSize = 1;
                SearchObj.Init(DigitalAssetSetting.CONTENTREVISION, DigitalAssetSetting.ENTITY);
                // The filter runs through the child-asset relation, so the match is a revision
                // whose children include ChildAssetID, not the child's own revision.
                SearchObj.AddFilter(DigitalAssetSetting.DIGITALASSETID, DigitalAssetSetting.EQUALTO, ChildAssetID, false, "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                SearchObj.AddFields(DigitalAssetSetting.CONTENTREVISIONID, DigitalAssetSetting.CONTENTREVISION);
                // These fields give the parent asset's ID, plus each child's ID and deletion flag,
                // which the sibling check below reads.
                SearchObj.AddFields(DigitalAssetSetting.DIGITALASSETID, "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields(DigitalAssetSetting.DIGITALASSETID, "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                SearchObj.AddFields(DigitalAssetSetting.MARKEDASDELETED, "CONTENTREVISION.CONTENTREVISION_CHILDASSET");

                // ResultXml is a shared field passed by reference, so it is cleared before the
                // search fills it.
                ResultXml = null;
                ErrorXML = SearchObj.DoSearch(ref ResultXml);

                // A non-null ErrorXML means the search failed. The failure is wrapped in the
                // shared error collection, and that collection is returned.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED, this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                XmlDocument xmlDocumentResult = new XmlDocument();
                XmlNode parentContentRevisionNode = null;
                string parentContentRevisionID = null;
                string parentDigitalAssetID = null;
                string currentContentRevisionID = null;
                XmlNode digitalAssetNode = null;

                xmlDocumentResult.LoadXml(ResultXml);
                parentContentRevisionNode = xmlDocumentResult.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                // The parent asset node is looked up only when a revision was found. Otherwise it
                // stays null, and the else branch below reports the missing revision.
                digitalAssetNode = parentContentRevisionNode != null ? parentContentRevisionNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET") : null;

                if (parentContentRevisionNode != null)
                {
                    parentDigitalAssetID = digitalAssetNode.SelectSingleNode(DigitalAssetSetting.DIGITALASSETID).InnerText;
                    parentContentRevisionID = parentContentRevisionNode.SelectSingleNode(DigitalAssetSetting.CONTENTREVISIONID).InnerText;

                    expression.Remove(0, expression.Length);
                    // $CURRENT_STATUS_FILTER$
                    // here by default $CURRENT_STATUS_FILTER$ will not be considered which define only live and deleted assets since for target we need
                    // total child count which include all the child assets  that are in te custody of the parent
                    expression.AppendFormat("CONTENTREVISION_CHILDASSET/DIGITALASSET[DIGITALASSETID!={0} and MARKEDASDELETED!=1]", ChildAssetID);
                    // Selects the parent's other children that are not marked deleted. For
                    // example, with children 5, 7 and 9, 9 marked deleted and ChildAssetID 5, only
                    // 7 is selected. The comment above says no status filter is applied, so
                    // children in every state other than MARKEDASDELETED=1 are counted.
                    childNodeList = parentContentRevisionNode.SelectNodes(expression.ToString());
                }
                else
                {
                    // No revision lists the child as a child asset, so no parent can be found.
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_PARENTCONTENTREVISIONNOTFOUND, this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // The second search filters on the parent ID through the current-revision
                // relation, so it returns the revision that is current for the parent asset.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = DigitalAssetSetting.CONTENTREVISIONID;
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init(DigitalAssetSetting.CONTENTREVISION, DigitalAssetSetting.ENTITY);
                SearchObj.AddFilter(DigitalAssetSetting.DIGITALASSETID, DigitalAssetSetting.EQUALTO, parentDigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields(DigitalAssetSetting.CONTENTREVISIONID, DigitalAssetSetting.CONTENTREVISION);

                ResultXml = null;
                ErrorXML = SearchObj.DoSearch(ref ResultXml);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED, this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // LoadXml replaces the document's earlier content, so the same XmlDocument can be
                // reused for the second result.
                xmlDocumentResult.LoadXml(ResultXml);
                parentContentRevisionNode = xmlDocumentResult.SelectSingleNode(@"CONTENTREVISIONCOLLECTION/CONTENTREVISION");

                if (parentContentRevisionNode != null)
                {
                    currentContentRevisionID = parentContentRevisionNode.SelectSingleNode(DigitalAssetSetting.CONTENTREVISIONID).InnerText;

                    // The parent is considered only if the revision that holds the child is its
                    // current revision. For example, if the child was found in revision 12 but the
                    // parent is now at 15, the parent is not collected.
                    if (parentContentRevisionID == currentContentRevisionID)
                    {
                        // A parent already collected by an earlier call for another child is
                        // skipped, so each parent ID appears only once.
                        if (!ParentIDCollection.Contains(parentDigitalAssetID))
                        {
                            if (childNodeList.Count > 0)
                            {
                                // Stops at the first other child that is not in
                                // DigitalAssetIDCollection. For example, with other children 7 and
                                // 8: a collection of {5,7,8} gives a count of 2, which equals 2,
                                // and the parent is added. A collection of {5,7} stops at 8 with a
                                // count of 1, and the parent is not added.
                                foreach (XmlNode child in childNodeList)
                                {
                                    if (DigitalAssetIDCollection.Contains(child.SelectSingleNode(DigitalAssetSetting.DIGITALASSETID).InnerText))
                                    {
                                        currenctChildCountInParent++;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                if (currenctChildCountInParent == childNodeList.Count)
                                {
                                    if (!ParentIDCollection.Contains(parentDigitalAssetID))
                                        ParentIDCollection.Add(parentDigitalAssetID);
                                }
                            }
                            else
                            {
                                // With no other live children, ChildAssetID was the parent's last
                                // live child, so the parent is collected straight away.
                                ParentIDCollection.Add(parentDigitalAssetID);
                            }
                        }
                    }
                }
                else
                {
                    // The parent asset has no current revision, so the revision comparison cannot
                    // be made.
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND, this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown to the caller rather than turned into error XML, unlike
                // MoveAccrossVault.
                throw ex;
            }

            // On the success path nothing is appended here, and the shared error collection XML is
            // returned as it stands.
            return ALEngineErrorObj.ErrorCollectionXML;
        }


        /// <summary>
        /// Method get unique parent id in case of last child is deleted
        /// </summary>
        /// <param name="ChildAssetID">ChildAssetID</param>
        /// <param name="ParentIDCollection">ParentIDCollection</param>
        private string GetParentOnlyIfHasChildSetToFalse(string ChildAssetID, ref StringCollection ParentIDCollection)
        {
            // Uses the same two searches as GetParentIncaseLastChild. The decision, though, rests
            // on the parent's HASCHILDS value instead of counting siblings. The parent is added
            // only when the revision that holds ChildAssetID is the parent's current revision and
            // HASCHILDS equals DigitalAssetSetting.Zero.
            try
            {
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = DigitalAssetSetting.CONTENTREVISIONID;
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init(DigitalAssetSetting.CONTENTREVISION, DigitalAssetSetting.ENTITY);
                SearchObj.AddFilter(DigitalAssetSetting.DIGITALASSETID, DigitalAssetSetting.EQUALTO, ChildAssetID, false, "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                SearchObj.AddFields(DigitalAssetSetting.CONTENTREVISIONID, DigitalAssetSetting.CONTENTREVISION);
                SearchObj.AddFields(DigitalAssetSetting.DIGITALASSETID, "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                // HASCHILDS is read from the parent asset record through the revision's asset
                // relation, and it is kept for the check at the end.
                SearchObj.AddFields(DigitalAssetSetting.HASCHILDS, "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields(DigitalAssetSetting.DIGITALASSETID, "CONTENTREVISION.CONTENTREVISION_CHILDASSET", true, true);

                ResultXml = null;
                ErrorXML = SearchObj.DoSearch(ref ResultXml);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED, this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                XmlDocument xmlDocumentResult = new XmlDocument();
                XmlNode parentContentRevisionNode = null;
                string parentContentRevisionID = null;
                string parentDigitalAssetID = null;
                string currentContentRevisionID = null;
                XmlNode digitalAssetNode = null;
                XmlNode parentChildCountNode = null;

                xmlDocumentResult.LoadXml(ResultXml);
                parentContentRevisionNode = xmlDocumentResult.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                digitalAssetNode = parentContentRevisionNode != null ? parentContentRevisionNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET") : null;

                if (parentContentRevisionNode != null)
                {
                    parentDigitalAssetID = digitalAssetNode.SelectSingleNode(DigitalAssetSetting.DIGITALASSETID).InnerText;
                    // The node is kept instead of its text, and its InnerText is compared only
                    // after the current-revision check passes.
                    parentChildCountNode = digitalAssetNode.SelectSingleNode(DigitalAssetSetting.HASCHILDS);
                    parentContentRevisionID = parentContentRevisionNode.SelectSingleNode(DigitalAssetSetting.CONTENTREVISIONID).InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_PARENTCONTENTREVISIONNOTFOUND, this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = DigitalAssetSetting.CONTENTREVISIONID;
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init(DigitalAssetSetting.CONTENTREVISION, DigitalAssetSetting.ENTITY);
                // Keyed by the parent ID from the first search, this returns the parent's current
                // revision for the comparison below.
                SearchObj.AddFilter(DigitalAssetSetting.DIGITALASSETID, DigitalAssetSetting.EQUALTO, parentDigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields(DigitalAssetSetting.CONTENTREVISIONID, DigitalAssetSetting.CONTENTREVISION);

                ResultXml = null;
                ErrorXML = SearchObj.DoSearch(ref ResultXml);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED, this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                xmlDocumentResult.LoadXml(ResultXml);
                parentContentRevisionNode = xmlDocumentResult.SelectSingleNode(@"CONTENTREVISIONCOLLECTION/CONTENTREVISION");

                if (parentContentRevisionNode != null)
                {
                    currentContentRevisionID = parentContentRevisionNode.SelectSingleNode(DigitalAssetSetting.CONTENTREVISIONID).InnerText;

                    if (parentContentRevisionID == currentContentRevisionID)
                    {
                        // This is a plain string comparison with DigitalAssetSetting.Zero, so the
                        // stored HASCHILDS text must match it exactly. The Contains check stops
                        // the same parent from being added twice.
                        if (!ParentIDCollection.Contains(parentDigitalAssetID) && parentChildCountNode.InnerText == DigitalAssetSetting.Zero)
                        {
                            ParentIDCollection.Add(parentDigitalAssetID);
                        }
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError(DigitalAssetSetting.DAM_ENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND, this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ALEngineErrorObj.ErrorCollectionXML;
        }


        /// <summary>
        /// Method to move digitalasset from one vault to another
        /// </summary>
        /// <param name="TargetSectionID">TargetSectionID</param>
        /// <param name="TargetSectionVaultID">TargetSectionVaultID</param>
        /// <param name="TargetSectionPath">TargetSectionPath</param>
        /// <param name="DigitalAssetID">DigitalAssetID</param>
        /// <param name="SectionID">SourceSectionID</param>
        private string MoveAccrossVault(ulong TargetSectionID, ulong TargetSectionVaultID, string TargetSectionPath, string SectionPath, string DigitalAssetID, string DigitalAssetName, string SectionID)
        {
            // Copies the asset and its children to the target section through
            // MoveDigitalAssetAlongWithChildAsset. Only if that returns null does it queue the
            // topic disassociation, the deletion of the source asset and the source section count
            // decrements. It then executes them together. Failures and exceptions come back as
            // error collection XML and are not thrown.
            TMEngine TMEngineObject = null;
            // This local hides the instance field of the same name, so each call collects and
            // returns only the errors this method appends.
            ALEngineError ALEngineErrorObj = null;
            try
            {
                TMEngineObject = new TMEngine(UserID, Language, TenantName);

                XmlNodeList RelationshipTypeNodes = null;
                XmlDocument DigitalAssetXMLDoc = null;
                XmlDocument xmlDocumentResult = null;
                StringBuilder messageBuilder = null;
                string resultXml = null;

                messageBuilder = new StringBuilder();
                DigitalAssetXMLDoc = new XmlDocument();
                QMQueueObj = new OperationQueue(true);
                ALEngineErrorObj = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();
                StringBuilder sectionUpdate = new StringBuilder();
                string batchUpdateInputXML = null;

                // Reads the related facet type hierarchy of the DIGITALASSET entity. Its related
                // TYPE nodes are passed to the move call, which receives the relationship types to
                // process.
                ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy(DigitalAssetSetting.DIGITALASSET, DigitalAssetSetting.ENTITY, ref resultXml);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", this.GetType().ToString(), "MoveAccrossVault", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                xmlDocumentResult = new XmlDocument();
                xmlDocumentResult.LoadXml(resultXml);
                RelationshipTypeNodes = xmlDocumentResult.SelectNodes("TYPE/RELATEDFACETTYPECOLLECTION/TYPE");

                // The asset is passed as its own parent, with IsParentDigitalAsset true and no
                // parent revision ID. The target section ID is passed as a string.
                ErrorXML = MoveDigitalAssetAlongWithChildAsset(DigitalAssetID, DigitalAssetName, DigitalAssetID, true, null, DigitalAssetXMLDoc, TargetSectionID.ToString(), TargetSectionPath, SectionPath, RelationshipTypeNodes);

                if (ErrorXML == null)
                {
                    // A fresh queue is assigned here so that the delete and count operations below
                    // go out as their own batch, separate from the queue created at the start.
                    QMQueueObj = new OperationQueue(true);

                    // Removes the asset's topic relations, taking the asset as the container side
                    // only (ISCONTAINS FALSE), before the entity itself is deleted.
                    OperObj = new Operation("RELATION", DigitalAssetSetting.DISASSOCIATEALLINSTANCESEX);
                    OperObj.AddParameter("OBJECTID", DigitalAssetID);
                    OperObj.AddParameter("OBJECTTYPE", DigitalAssetSetting.ENTITY);
                    OperObj.AddParameter("RELATIONSHIPNAME", DigitalAssetSetting.DIGITALASSET_TOPIC);
                    OperObj.AddParameter("ISCONTAINER", "TRUE");
                    OperObj.AddParameter("ISCONTAINS", "FALSE");
                    QMQueueObj.AddOperation(OperObj);

                    // The source asset entity is deleted only after the move call above returned
                    // no error.
                    OperObj = new Operation(DigitalAssetSetting.ENTITY, DigitalAssetSetting.DELETE);
                    OperObj.AddParameter(DigitalAssetSetting.ENTITYID, DigitalAssetID);
                    OperObj.AddParameter(DigitalAssetSetting.ENTITYTYPENAME, DigitalAssetSetting.DIGITALASSET);
                    QMQueueObj.AddOperation(OperObj);

                    sectionUpdate.Remove(0, sectionUpdate.Length);
                    // Builds a roll-up request that decrements the asset count along the source
                    // section path by 1. The path goes through TrimAndReplaceSpecialChars before
                    // it is placed inside the XML.
                    sectionUpdate.AppendFormat(@"<SECTIONCOLLECTION>
                                                    <SECTION>
                                                        <PATH>{0}</PATH>
                                                        <VALUE>1</VALUE>
                                                        <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                    </SECTION>
                                                </SECTIONCOLLECTION>",
                                                    ALCommon.TrimAndReplaceSpecialChars(SectionPath));
                    // If preparing the roll-up fails, the method returns here. Nothing queued so
                    // far is executed, because Execute is only called further down.
                    ErrorXML = SectionObj.PrepareXmlForAssetCountRollUp(sectionUpdate.ToString(), ref batchUpdateInputXML);

                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }

                    sectionUpdate.Remove(0, sectionUpdate.Length);
                    // Adds a SECTION update, filtered by the source SectionID, that sets
                    // ASSETCOUNTINSECTION to its current value minus one. For example, a section
                    // holding 10 assets should read 9 after the batch runs.
                    sectionUpdate.AppendFormat(@"<SECTION>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>SECTIONID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <ASSETCOUNTINSECTION>ASSETCOUNTINSECTION-1</ASSETCOUNTINSECTION>
                                                </SECTION>",
                                                    SectionID);
                    // The section node is merged into the batch XML in place, because
                    // batchUpdateInputXML is passed by reference.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref batchUpdateInputXML, sectionUpdate.ToString());
                    OperObj = new Operation(DigitalAssetSetting.ENTITY, DigitalAssetSetting.BATCHUPDATE);
                    OperObj.AddParameter(DigitalAssetSetting.INPUTXML, batchUpdateInputXML);
                    QMQueueObj.AddOperation(OperObj);

                    // The queue is serialized here, so the disassociation, the delete and the
                    // batch count update are submitted together, in the order they were added.
                    OperationXML = QMQueueObj.Xml;

                    ErrorXML = OMIObj.Execute(ref OperationXML);

                    // On execution failure, the error records the source path, the target path and
                    // the asset name, and wraps the returned ErrorXML.
                    if (ErrorXML != null)
                    {
                        messageBuilder.Remove(0, messageBuilder.Length);
                        messageBuilder.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1}", SectionPath, DigitalAssetName);
                        CommonFunctionsObj.FormExtraInformationNode(DigitalAssetID, DigitalAssetName, messageBuilder.ToString());
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetName);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                    }
                }
                else
                {
                    // The move call failed, so nothing queued here is executed. The same source,
                    // target and name details are recorded with the move error.
                    CommonFunctionsObj.FormExtraInformationNode(DigitalAssetID, DigitalAssetName, messageBuilder.ToString());
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetName);
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are turned into error XML, logged against the tenant and returned,
                // not rethrown.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", ex, null);
                string exceptionXML = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, exceptionXML);
                exceptionXML = ALEngineErrorObj.ErrorCollectionXML;
                return exceptionXML;
            }

            return ALEngineErrorObj.ErrorCollectionXML;
        }


        /// <summary>
        /// When we clone, the latest revision of the asset will be cloned and all the values relavant to the cloned asset we should stay as it is.
        /// When we are cloning the metadata, metadata contains all the old digitalassets linked to the digitalasset, so we need to remove it before
        /// we are cloning the asset.
        /// </summary>
        /// <param name="DigitalAssetXMLDoc">DigitalAssetXMLDoc</param>
        /// <param name="DigitalAssetID">DigitalAssetID</param>
        /// <param name="QMQueueObjWithTransaction">QMQueueObjWithTransaction</param>
        private string UnLinkOldDigitalAssetsAndLinkNewDigitalAssets(XmlDocument DigitalAssetXMLDoc, UInt64 DigitalAssetID, ref OperationQueue QMQueueObjWithTransaction)
        {
            // Only adds operations to the caller's queue and executes none of them. First it
            // removes every existing link-asset relation of the asset. Then, if the given document
            // holds DIGITALASSET/DIGITALASSET_LINKASSET nodes, it queues an UPDATEDATA that
            // re-creates those links on the asset with the given ID. It returns null on success.
            try
            {
                XmlDocument tempXmlDocument = new XmlDocument();
                OperObj = new Operation("RELATION", DigitalAssetSetting.DISASSOCIATEALLINSTANCESEX);
                OperObj.AddParameter("OBJECTID", DigitalAssetID.ToString());
                OperObj.AddParameter("OBJECTTYPE", DigitalAssetSetting.ENTITY);
                OperObj.AddParameter("RELATIONSHIPNAME", DigitalAssetSetting.DIGITALASSET_LINKASSET);
                OperObj.AddParameter("ISCONTAINER", "TRUE");
                OperObj.AddParameter("ISCONTAINS", "TRUE");
                QMQueueObjWithTransaction.AddOperation(OperObj);

                // The update payload is a DIGITALASSET element holding the target ID, built in a
                // separate document so the source document is left unchanged.
                XmlElement DigitalAssetElement = tempXmlDocument.CreateElement(DigitalAssetSetting.DIGITALASSET);
                XmlElement DigitalAssetIDElement = tempXmlDocument.CreateElement(DigitalAssetSetting.DIGITALASSETID);
                DigitalAssetIDElement.InnerText = DigitalAssetID.ToString();
                DigitalAssetElement.AppendChild(DigitalAssetIDElement);

                XmlNodeList DigitalAssetNodeList = DigitalAssetXMLDoc.SelectNodes(@"DIGITALASSET/DIGITALASSET_LINKASSET");

                foreach (XmlNode DigitalAssetNode in DigitalAssetNodeList)
                {
                    // ImportNode with deep set to true copies each link node with its children
                    // into the temporary document. Nodes from another document cannot be appended
                    // directly.
                    DigitalAssetElement.AppendChild(tempXmlDocument.ImportNode(DigitalAssetNode, true));
                }

                // The update is queued only when link nodes exist. With none, only the
                // disassociation runs, and the asset ends up with no link assets.
                if (DigitalAssetNodeList.Count > 0)
                {
                    OperObj = new Operation(DigitalAssetSetting.ENTITY, DigitalAssetSetting.UPDATEDATA);
                    OperObj.AddParameter(DigitalAssetSetting.INPUTXML, DigitalAssetElement.OuterXml);
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }

                return null;
            }
            catch (Exception ex)
            {
                // Failures go to the shared instance error collection, are logged for the tenant,
                // and the collection XML is returned.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETCREATIONFAILED", this.GetType().ToString(), "UnLinkOldDigitalAssetsAndLinkNewDigitalAssets", ex, null);
                string exceptionXML = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, exceptionXML);
                exceptionXML = ALEngineErrorObj.ErrorCollectionXML;
                return exceptionXML;
            }
        }


        /// <summary>
        /// This method return all the facettypenames along with the specials keywords
        /// i.e ExpandByDefaultFacettypes, IsMandatoryFacets, ItemLevelFacetsToBeDisplayed.
        /// :$AL$FacetTypeName$AL$
        /// </summary>
        /// <param name="str_DefaultExpandedFacetInfo"></param>
        /// <param name="str_IsMandatoryInfo"></param>
        /// <param name="str_ShowInDrpDwnFacets"></param>
        public void GetDefaultFacetSettings(ref string str_DefaultExpandedFacetInfo, ref string str_IsMandatoryInfo, ref string str_ShowInDrpDwnFacets)
        {
            // Reads each FACETTYPE under APPLICATIONSETTINGS/DEFAULTFACETCONFIGURATION in the
            // tenant's Application_Preferences file and builds three lists of facet names
            // delimited by $AL$. The checks are nested: a facet counts as expanded only if it is
            // also shown in the dropdown, and as mandatory only if it is also expanded. For
            // example, A (show, expand, mandatory), B (show) and C (expand only) give a dropdown
            // list of $AL$A$AL$B$AL$ and expanded and mandatory lists of $AL$A$AL$. C is left out.
            XPathNodeIterator XPthNodeIterator = null;
            XPathDocument xPathDocument = null;
            XPathNavigator xPathNavigator = null;
            XPathNavigator rootNode = null;
            string str_ExpandedFacetTypeMembers = null;
            string str_IsMandatory = null;
            string str_ShowInDrop = null;
            string FilePath = null;
            StringBuilder sbIsMandatory = null;
            StringBuilder sbExpanded = null;
            StringBuilder sbExpandedOut = null;
            StringBuilder sbIsMadatoryOut = null;
            StringBuilder sbShowInDropOut = null;
            StringBuilder sbShowInDrop = null;

            // The outputs are reset to null first, so they stay null when there is no config path,
            // no DEFAULTFACETCONFIGURATION node or no matching facet.
            str_DefaultExpandedFacetInfo = null;
            str_IsMandatoryInfo = null;
            str_ShowInDrpDwnFacets = null;

            try
            {
                // An empty path skips all parsing, and the three outputs stay null.
                FilePath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, DigitalAssetSetting.DAM, "Application_Preferences");

                if (!string.IsNullOrEmpty(FilePath))
                {
                    xPathDocument = new XPathDocument(FilePath);
                    xPathNavigator = xPathDocument.CreateNavigator();
                    rootNode = xPathNavigator.SelectSingleNode("APPLICATIONSETTINGS/DEFAULTFACETCONFIGURATION");

                    if (rootNode != null)
                    {
                        XPthNodeIterator = rootNode.Select("FACETTYPE");
                        sbIsMandatory = new StringBuilder(100);
                        sbExpanded = new StringBuilder(100);
                        sbIsMadatoryOut = new StringBuilder(100);
                        sbExpandedOut = new StringBuilder(100);
                        sbShowInDrop = new StringBuilder(100);
                        sbShowInDropOut = new StringBuilder(100);

                        while (XPthNodeIterator.MoveNext())
                        {
                            // The comparison is upper-cased, so any casing of true matches. A
                            // missing attribute gives an empty string and does not match.
                            if (XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.SHOWINDROPDOWN, string.Empty).ToUpper() == DigitalAssetSetting.TRUE)
                            {
                                // The first name is stored on its own and each later name is
                                // appended with a leading $AL$, so A then B becomes A$AL$B.
                                if (string.IsNullOrEmpty(str_ShowInDrop))
                                    str_ShowInDrop = XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.FACETTYPENAME, string.Empty);
                                else
                                {
                                    sbShowInDrop.Remove(0, sbShowInDrop.Length);
                                    sbShowInDropOut.Remove(0, sbShowInDropOut.Length);
                                    sbShowInDrop.AppendFormat("$AL${0}", XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.FACETTYPENAME, string.Empty));
                                    sbShowInDropOut.AppendFormat("{0}{1}", str_ShowInDrop, sbShowInDrop.ToString());
                                    str_ShowInDrop = sbShowInDropOut.ToString();
                                }

                                // This check sits inside the dropdown branch, so a facet marked
                                // expanded but not shown in the dropdown is never listed as
                                // expanded.
                                if (XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.DISPLAYEXPANDEDBYDEFAULT, string.Empty).ToUpper() == DigitalAssetSetting.TRUE)
                                {
                                    if (string.IsNullOrEmpty(str_ExpandedFacetTypeMembers))
                                        str_ExpandedFacetTypeMembers = XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.FACETTYPENAME, string.Empty);
                                    else
                                    {
                                        sbExpanded.Remove(0, sbExpanded.Length);
                                        sbExpandedOut.Remove(0, sbExpandedOut.Length);
                                        sbExpanded.AppendFormat("$AL${0}", XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.FACETTYPENAME, string.Empty));
                                        sbExpandedOut.AppendFormat("{0}{1}", str_ExpandedFacetTypeMembers, sbExpanded.ToString());
                                        str_ExpandedFacetTypeMembers = sbExpandedOut.ToString();
                                    }

                                    // This check sits inside the expanded branch, so a facet
                                    // marked mandatory must also be shown in the dropdown and
                                    // expanded to be listed.
                                    if (XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.ISMANDATORYFACET, string.Empty).ToUpper() == DigitalAssetSetting.TRUE)
                                    {
                                        if (string.IsNullOrEmpty(str_IsMandatory))
                                            str_IsMandatory = XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.FACETTYPENAME, string.Empty);
                                        else
                                        {
                                            sbIsMandatory.Remove(0, sbIsMandatory.Length);
                                            sbIsMadatoryOut.Remove(0, sbIsMadatoryOut.Length);
                                            sbIsMandatory.AppendFormat("$AL${0}", XPthNodeIterator.Current.GetAttribute(DigitalAssetSetting.FACETTYPENAME, string.Empty));
                                            sbIsMadatoryOut.AppendFormat("{0}{1}", str_IsMandatory, sbIsMandatory.ToString());
                                            str_IsMandatory = sbIsMadatoryOut.ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Wrapping the list in $AL$ on both sides makes each entry read $AL$Name$AL$,
                // including the first and last. A name can then be looked for as a whole delimited
                // token.
                if (!string.IsNullOrEmpty(str_ExpandedFacetTypeMembers))
                    str_DefaultExpandedFacetInfo = "$AL$" + str_ExpandedFacetTypeMembers + "$AL$";

                if (!string.IsNullOrEmpty(str_ShowInDrop))
                    str_ShowInDrpDwnFacets = "$AL$" + str_ShowInDrop + "$AL$";

                if (!string.IsNullOrEmpty(str_IsMandatory))
                    str_IsMandatoryInfo = "$AL$" + str_IsMandatory + "$AL$";
            }
            catch (Exception ex)
            {
                // Errors while reading or parsing the configuration file are rethrown to the
                // caller.
                throw ex;
            }
        }

        /// <summary>
        /// Used in Move,Delete,Userdelete,unlink Digital Assets
        /// </summary>
        /// <param name="ParentDigitalAssetID">ParentDigitalAssetID</param>
        /// <param name="DigitalAssetID">DigitalAssetID</param>
        /// <param name="IsParentDigitalAsset">IsParentDigitalAsset</param>
        /// <param name="ParentContentRevisionID">ParentContentRevisionID</param>
        /// <param name="DigitalAssetXMLDoc">DigitalAssetXMLDoc</param>
        /// <param name="TargetSectionID">TargetSectionID</param>
        /// <param name="TargetSectionPath">TargetSectionPath</param>
        /// <param name="RelationshipTypeNodes">RelationshipTypeNodes</param>
        internal string MoveDigitalAssetAlongWithChildAsset(string ParentDigitalAssetID, string ParentDigitalAssetName, string DigitalAssetID, bool IsParentDigitalAsset, string ParentContentRevisionID, XmlDocument DigitalAssetXMLDoc, string TargetSectionID, string TargetSectionPath, string SectionPath, XmlNodeList RelationshipTypeNodes)
        {
            // Forwards all its arguments to the twelve-parameter overload, with false and null as
            // the last two values.
            return MoveDigitalAssetAlongWithChildAsset(ParentDigitalAssetID, ParentDigitalAssetName, DigitalAssetID, IsParentDigitalAsset, ParentContentRevisionID, DigitalAssetXMLDoc, TargetSectionID, TargetSectionPath, SectionPath, RelationshipTypeNodes, false, null);
        }
    }
}
