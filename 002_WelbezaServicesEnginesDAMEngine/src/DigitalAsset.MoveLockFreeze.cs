/*
 * Moves digital assets between sections, and locks, unlocks or freezes lists of assets, all by
 * building XML requests for the object-model interface. Move reads catalog job detail nodes and
 * fetches every listed asset with its current section and vault in one hierarchical search. It
 * then handles one asset at a time: it queues relation changes, section count updates, roll-up
 * counts, file relocation and child asset moves, executes that queue once, and marks the asset's
 * job Done. Lock, UnLock and Freeze each build one DIGITALASSET template, rewrite its ID for every
 * entry in the input list and send it through UpdateDigitalAsset. Errors are collected and
 * returned as XML rather than thrown, and these methods write shared instance members such as
 * ErrorXML, OMIObj, QMQueueObj and OperObj, so two calls running at once on one instance would
 * overwrite each other's state.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Moves each asset named in CatalogJobDetailNodes into TargetSectionID. TargetVaultNode
        /// must have VAULTID and MOUNTPOINT children; a missing one throws and ends in the catch
        /// block. ONMEDIASERVER is optional. A job detail is marked Done only when its own
        /// operation queue runs without error. Every failure is logged against the job it belongs
        /// to and added to the error collection that is returned.
        /// </summary>
        public string Move(string TargetSectionID, string TargetSectionPath, System.Xml.XmlNode TargetVaultNode, XmlNodeList CatalogJobDetailNodes, ref XmlNode CopyXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            string Move = null;
            string strSourceSectionID = null;
            string strSourceSectionVaultID = null;
            string strSourceSectionPath = null;
            string strSourceSectionMarkedForDelete = "0";
            string strDigitalAssetMarkedForDelete = "0";
            XmlDocument xmldoc_RelationshipType = null;
            XmlNode xmlnode_Assembly = null;
            XmlNode xmlnode_ContainerTypeID = null;
            XmlNode xmlnode_ContainsTypeID = null;
            XmlNode xmlnode_RelationshipTypeID = null;
            XmlNode xmlnode_RelationshipType = null;
            XmlNode xmlnode_assemblydatatypes = null;
            XmlNode xmlnode_ContainsID = null;
            XmlNode xmlnode_ContainerID = null;
            string strConnector = null;
            string strSourceSectionsXML = null;
            string strRelationshipTypeXML = null;
            string strUpdateAssetCountXML = null;
            XmlDocument xmldoc_SourceSection = null;
            XmlDocument _outXmlDoc = null;
            XmlNodeList xmlnodelist_SourceSections = null;
            XmlNodeList xmlnodelist_DigitalAssets = null;
            string strDigitalAssetID = null;
            XmlNode xmlnode_AssemblyID = null;
            ulong ulng_UniqeID = 0;
            string strDigitalAssetName = null;
            StringBuilder sbErrors = null;
            ALEngineError ErrorObj = null;
            XmlNode xmlnode_SectionID = null;
            XmlNode xmlnode_AssetCountInSection = null;
            XmlNode xmlnode_Section = null;
            StringBuilder sbValidSectionIDs = null;
            StringBuilder sbXMLForRollUpCountUpdate = null;
            string strCommonPath = null;
            string strTargetVaultID = null;
            string strTargetMountPath = null;
            StringBuilder sbFilterForValidDigitalAssets = null;
            bool boolOnMediaServer = false;
            XmlNode xmlnode_OnMediaServer = null;
            XmlNodeList xmlnodelist_Files = null;
            string strJobID = null;
            StringBuilder sbDigitalAssetIDs = null;
            HybridDictionary dict_Values = null;       

            try
            {
                // Creates a fresh interface bound to the caller's user, language and tenant. Both
                // the search below and every per-asset Execute go through this instance.
                OMIObj = new OMInterface(UserID, Language, TenantName);
                sbErrors = new StringBuilder();
                ErrorObj = new ALEngineError();
                
                // strdict_AdditionalInfo is an instance member; it is replaced here and then
                // cleared and refilled before each error is logged, so the values from one asset
                // never leak into the error for another.
                strdict_AdditionalInfo = new StringDictionary();
                sbXMLForRollUpCountUpdate = new StringBuilder(1000);
                sbValidSectionIDs = new StringBuilder();
                sbFilterForValidDigitalAssets = new StringBuilder(100);
                sbDigitalAssetIDs = new StringBuilder(50);
                
                // Maps each asset ID (ENTITYID) to its job detail ID, so errors and the Done
                // status can later be reported per job. HybridDictionary.Add throws on a repeated
                // asset ID, which sends control to the catch block and aborts the whole move.
                dict_Values = new HybridDictionary(50);

                strTargetVaultID = TargetVaultNode.SelectSingleNode("VAULTID").InnerText;
                strTargetMountPath = TargetVaultNode.SelectSingleNode("MOUNTPOINT").InnerText;
                xmlnode_OnMediaServer = TargetVaultNode.SelectSingleNode("ONMEDIASERVER");
                // bool.Parse accepts only "True" or "False", ignoring case; any other non-empty
                // text throws FormatException and ends in the catch block.
                if ((xmlnode_OnMediaServer !=  null) && (!string.IsNullOrEmpty(xmlnode_OnMediaServer.InnerText)))
                    boolOnMediaServer = bool.Parse(xmlnode_OnMediaServer.InnerText);
                else
                    boolOnMediaServer = false;

                #region Collecting Valid Section IDs, DigitalAssetIDs and forming filter to get all the DigitalAsset(s)
                // Loop thru' the job detail nodes to collect the DigitalAsset IDs
                
                sbValidSectionIDs.Append("(");
                // Example: details (JOBDETAILSID 11, ENTITYID 501) and (12, 502) give
                // sbValidSectionIDs "(501,502)", sbDigitalAssetIDs "11,12" and dict_Values
                // {501→11, 502→12}. If the list is empty, the IN list is just "()".
                foreach (XmlNode xmlnode_CatalogJobDetail in CatalogJobDetailNodes)
                {
                    strJobID = xmlnode_CatalogJobDetail.SelectSingleNode("JOBDETAILSID").InnerText;
                    strDigitalAssetID = xmlnode_CatalogJobDetail.SelectSingleNode("ENTITYID").InnerText;
                    dict_Values.Add(strDigitalAssetID, strJobID);

                    sbDigitalAssetIDs.Append(strConnector + strJobID);
                    sbValidSectionIDs.AppendFormat("{0}{1}", strConnector, strDigitalAssetID);                        
                    // The connector is null on the first pass, so the first ID gets no leading
                    // comma; every later ID is prefixed with ",".
                    if (strConnector == null)
                        strConnector = ",";
                }
                sbValidSectionIDs.Append(")");

                // Cleared so that an exception thrown before the per-asset loop is logged against
                // the whole job list in sbDigitalAssetIDs, not against the last job read above.
                strJobID = null;
                
                // The search returns sections linked to the listed assets, together with each
                // asset's ID, name and deleted flag, its revisions' renditions and file data
                // (FileRequired='NO'), and the section's vault. The same IN list is used twice: at
                // the top level to choose sections through SECTION_DIGITALASSET, and inside that
                // relationship to limit which assets are listed under each section.
                sbFilterForValidDigitalAssets.AppendFormat(@"<SEARCH>
                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                <OPERATOR>IN</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
			                                                </FILTER>
		                                                </FILTERLIST>		   
                                                        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                            <FILTERLIST>
			                                                    <FILTER>
				                                                    <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                    <OPERATOR>IN</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
		                                                    </FILTERLIST>		
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                                    <ALIAS>DIGITALASSETID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>NAME</FIELDNAME>
                                                                    <ALIAS>NAME</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>
                                                                    <ALIAS>MARKEDASDELETED</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='DIGITALASSET_CONTENTREVISION'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>CONTENTREVISIONID</FIELDNAME>
                                                                        <ALIAS>CONTENTREVISIONID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                                <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>
                                                                    <SELECTLIST>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                                            <ALIAS>ASSETRENDITIONID</ALIAS>
                                                                        </EXPRESSION>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME FileRequired='NO'>ACTUALFILE</FIELDNAME>
                                                                            <ALIAS>ACTUALFILE</ALIAS>
                                                                        </EXPRESSION>
                                                                    </SELECTLIST>
                                                                </RELATIONSHIP>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SECTION_VAULT'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>VAULTID</FIELDNAME>
                                                                    <ALIAS>VAULTID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>ONMEDIASERVER</FIELDNAME>
                                                                    <ALIAS>ONMEDIASERVER</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>MOUNTPOINT</FIELDNAME>
                                                                    <ALIAS>MOUNTPOINT</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>       
                                                    </TARGETENTITY>
                                                </SEARCH>", TenantName, Language, UserID, SessionID, sbValidSectionIDs.ToString());

                strSourceSectionsXML = null;
                // If the search fails, nothing has been changed yet. The error is logged against
                // every job ID at once, and the method returns early.
                ErrorXML = OMIObj.GetHierarchialData(sbFilterForValidDigitalAssets.ToString(), ref strSourceSectionsXML);
                if (ErrorXML != null)
                {
                    sbErrors.Remove(0, sbErrors.Length);
                    sbErrors.Append("Failed to retrieve the DigitalAsset(s).");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", sbDigitalAssetIDs.ToString(), sbErrors.ToString(), ErrorXML, null, ErrorType.Process);
                    ErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", this.GetType().ToString(), "Move", (Exception)null, ErrorXML);
                    Move = ErrorObj.ErrorCollectionXML;
                    return Move;
                }
                #endregion Collecting Valid Section IDs and forming Filter expression to get all the Section(s)

                #region do some basic stuff
                
                // Reads the SECTION_DIGITALASSET relationship type once, so that a single
                // ASSOCIATEINSTANCE payload can be reused for every asset.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("SECTION_DIGITALASSET", out strRelationshipTypeXML);
                if (ErrorXML == null)
                {
                    xmldoc_RelationshipType = new XmlDocument();
                    xmldoc_RelationshipType.LoadXml(strRelationshipTypeXML);
                    xmlnode_RelationshipType = xmldoc_RelationshipType.SelectSingleNode("RELATIONSHIPTYPE");
                    if (xmlnode_RelationshipType != null)
                    {
                        // Builds the association template in its own document. ASSEMBLYID and
                        // CONTAINSID are left empty and overwritten for each asset; CONTAINERID is
                        // fixed to the target section.
                        xmlnode_Assembly = xmldoc_RelationshipType.CreateElement("ASSEMBLY");
                        xmlnode_AssemblyID = xmldoc_RelationshipType.CreateElement("ASSEMBLYID");
                        xmlnode_Assembly.AppendChild(xmlnode_AssemblyID);
                        xmlnode_ContainerTypeID = xmldoc_RelationshipType.CreateElement("CONTAINERTYPEID");
                        xmlnode_ContainerTypeID.InnerText = xmlnode_RelationshipType.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        xmlnode_Assembly.AppendChild(xmlnode_ContainerTypeID);
                        xmlnode_ContainsTypeID = xmldoc_RelationshipType.CreateElement("CONTAINSTYPEID");
                        xmlnode_ContainsTypeID.InnerText = xmlnode_RelationshipType.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        xmlnode_Assembly.AppendChild(xmlnode_ContainsTypeID);
                        xmlnode_RelationshipTypeID = xmldoc_RelationshipType.CreateElement("RELATIONSHIPTYPEID");
                        xmlnode_RelationshipTypeID.InnerText = xmlnode_RelationshipType.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        xmlnode_Assembly.AppendChild(xmlnode_RelationshipTypeID);
                        // The variable is repointed to a new element here, so the next line must
                        // read the type name through the document path
                        // RELATIONSHIPTYPE/RELATIONSHIPTYPE and not through the variable.
                        xmlnode_RelationshipType = xmldoc_RelationshipType.CreateElement("RELATIONSHIPTYPE");
                        xmlnode_RelationshipType.InnerText = xmldoc_RelationshipType.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE").InnerText;
                        xmlnode_Assembly.AppendChild(xmlnode_RelationshipType);
                        xmlnode_assemblydatatypes = xmldoc_RelationshipType.CreateElement("TYPE");
                        xmlnode_assemblydatatypes.InnerText = "ENTITY";
                        xmlnode_Assembly.AppendChild(xmlnode_assemblydatatypes);
                        xmlnode_ContainsID = xmldoc_RelationshipType.CreateElement("CONTAINSID");
                        xmlnode_Assembly.AppendChild(xmlnode_ContainsID);
                        xmlnode_ContainerID = xmldoc_RelationshipType.CreateElement("CONTAINERID");
                        xmlnode_ContainerID.InnerText = TargetSectionID;
                        xmlnode_Assembly.AppendChild(xmlnode_ContainerID);
                    }
                }
                else
                {
                    // As with the search failure, this happens before any change is made, so every
                    // job is logged together and the method stops.
                    sbErrors.Remove(0, sbErrors.Length);
                    sbErrors.Append("Failed to retrieve Associated Facet Type Hierarchy.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", sbDigitalAssetIDs.ToString(), sbErrors.ToString(), ErrorXML, null, ErrorType.Process);
                    ErrorObj.AppendError("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", this.GetType().ToString(), "Move", (Exception)null, ErrorXML);
                    Move = ErrorObj.ErrorCollectionXML;
                    return Move;
                }
                #endregion do some basic stuff

                // parse the output & perform the operations needed...
                xmldoc_SourceSection = new XmlDocument();
                _outXmlDoc = new XmlDocument();

                // These elements are created by xmldoc_SourceSection but never attached to it, so
                // the LoadXml call below replaces the document's content without discarding them.
                // The element carries only an ID and a count expression and is reused for both
                // count updates.
                xmlnode_Section = xmldoc_SourceSection.CreateElement("SECTION");
                ((XmlElement)xmlnode_Section).SetAttribute("MODIFIED", "TRUE");
                xmlnode_SectionID = xmldoc_SourceSection.CreateElement("SECTIONID");
                xmlnode_AssetCountInSection = xmldoc_SourceSection.CreateElement("ASSETCOUNTINSECTION");
                xmlnode_Section.AppendChild(xmlnode_SectionID);
                xmlnode_Section.AppendChild(xmlnode_AssetCountInSection);

                // Parsing the search result; each SECTION in it is a current section of one or
                // more of the requested assets.
                xmldoc_SourceSection.LoadXml(strSourceSectionsXML);
                xmlnodelist_SourceSections = xmldoc_SourceSection.SelectNodes("SECTIONCOLLECTION/SECTION");

                foreach (XmlNode xmlnode_SourceSection in xmlnodelist_SourceSections)
                {
                    // VAULTID, SECTIONID, PATH and MARKEDASDELETED must all be present; if one is
                    // missing, SelectSingleNode returns null, the property access throws, and the
                    // rest of the move is abandoned.
                    strSourceSectionVaultID = xmlnode_SourceSection.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    strSourceSectionID = xmlnode_SourceSection.SelectSingleNode("SECTIONID").InnerText;                    
                    strSourceSectionPath = xmlnode_SourceSection.SelectSingleNode("PATH").InnerText;                    
                    strSourceSectionMarkedForDelete = xmlnode_SourceSection.SelectSingleNode("MARKEDASDELETED").InnerText;

                    // The descendant axis collects every DIGITALASSET under the relationship node,
                    // however deep the search output nests it.
                    xmlnodelist_DigitalAssets = xmlnode_SourceSection.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET");
                    // When an asset already sits in the target section, no operation is queued.
                    // Each such asset gets its own error entry, one job-level log lists all their
                    // job IDs, and none of those jobs is marked Done.
                    if (strSourceSectionID == TargetSectionID)
                    {
                        // The job list is rebuilt so that it names only the jobs whose assets are
                        // in this section.
                        sbDigitalAssetIDs.Remove(0, sbDigitalAssetIDs.Length);
                        strConnector = null;
                        
                        foreach (XmlNode DigitalAssetNode in xmlnodelist_DigitalAssets)
                        {
                            strDigitalAssetID = DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                            // An asset ID missing from dict_Values gives null, so only the
                            // connector is appended for it.
                            sbDigitalAssetIDs.Append(strConnector + (string)dict_Values[strDigitalAssetID]);
                            if (strConnector == null)
                                strConnector = ",";

                            sbErrors.Remove(0, sbErrors.Length);
                            sbErrors.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}. Source and Target sections are same.", strSourceSectionPath, TargetSectionPath, DigitalAssetNode.SelectSingleNode("NAME").InnerText);
                            CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText, DigitalAssetNode.SelectSingleNode("NAME").InnerText, sbErrors.ToString());
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", strSourceSectionPath);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetNode.SelectSingleNode("NAME").InnerText);
                            ErrorObj.AppendError("DAMENGINE_DIGITALASSET_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME", this.GetType().ToString(), "Move", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (Exception)null, (string)null);
                        }

                        sbErrors.Remove(0, sbErrors.Length);
                        sbErrors.AppendFormat("Source Section: {0} Target Section: {1}. Source and Target sections are same.", strSourceSectionPath, TargetSectionPath);
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME", sbDigitalAssetIDs.ToString(), sbErrors.ToString(), null, null, ErrorType.Process);
                    }
                    else
                    {
                        // Each asset in a section other than the target is handled and executed on
                        // its own, so a failure for one asset does not stop the others.
                        foreach (XmlNode DigitalAssetNode in xmlnodelist_DigitalAssets)
                        {
                            strDigitalAssetID = DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                            // strJobID is kept current so that the logging calls and the catch
                            // block can report against this asset's job.
                            strJobID = (string)dict_Values[strDigitalAssetID];
                            strDigitalAssetName = DigitalAssetNode.SelectSingleNode("NAME").InnerText;
                            strDigitalAssetMarkedForDelete = DigitalAssetNode.SelectSingleNode("MARKEDASDELETED").InnerText;
                            // The shared assembly template is rewritten for this asset; its
                            // OuterXml is taken when the parameter is added below, so later
                            // rewrites do not change operations already queued.
                            xmlnode_ContainsID.InnerText = strDigitalAssetID;

                            #region OMI Update on All DigitalAsset
                            // A new queue per asset: all of this asset's operations, including
                            // child moves, are sent in a single Execute call.
                            QMQueueObj = new OperationQueue(true);
                            // The old link from the source section is removed before the new link
                            // to the target is added, so the asset does not end up in both
                            // sections.
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", strSourceSectionID);
                            OperObj.AddParameter("CONTAINSID", strDigitalAssetID);
                            OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_DIGITALASSET");
                            QMQueueObj.AddOperation(OperObj);

                            // Each association gets a newly read unique ID, placed in ASSEMBLYID
                            // before the template is serialized.
                            UniqueID.Read(ref ulng_UniqeID);
                            xmlnode_AssemblyID.InnerText = ulng_UniqeID.ToString();
                            OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                            OperObj.AddParameter("INPUTXML", xmlnode_Assembly.OuterXml);
                            QMQueueObj.AddOperation(OperObj);

                            // Direct counts change only when both flags are exactly "0"; any other
                            // text, such as "1", is treated as deleted and the counts are left
                            // alone.
                            if (strSourceSectionMarkedForDelete == "0" && strDigitalAssetMarkedForDelete == "0")
                            {
                                // The same SECTION element is filled twice, first with the target
                                // ID and "+1", then with the source ID and "-1". Its OuterXml is
                                // captured at each AddParameter, so two distinct UPDATE operations
                                // are queued.
                                xmlnode_SectionID.InnerText = TargetSectionID;
                                xmlnode_AssetCountInSection.InnerText = "ASSETCOUNTINSECTION+1";
                                OperObj = new Operation("ENTITY", "UPDATE");
                                OperObj.AddParameter("INPUTXML", xmlnode_Section.OuterXml);
                                QMQueueObj.AddOperation(OperObj);

                                xmlnode_SectionID.InnerText = strSourceSectionID;
                                xmlnode_AssetCountInSection.InnerText = "ASSETCOUNTINSECTION-1";
                                OperObj = new Operation("ENTITY", "UPDATE");
                                OperObj.AddParameter("INPUTXML", xmlnode_Section.OuterXml);
                                QMQueueObj.AddOperation(OperObj);
                            }
                            #endregion OMI Update on All DigitalAsset

                            #region Preparing XML For Updating AssetCount in Section

                            // The common ancestor path of the two sections is passed as
                            // EXCLUDETILLPATH to both entries below. An empty result is passed
                            // through without trimming.
                            strCommonPath = SectionObj.GetCommonPathBetweenSections(TargetSectionPath, strSourceSectionPath);
                            if (!string.IsNullOrEmpty(strCommonPath))
                                strCommonPath = ALCommon.TrimAndReplaceSpecialChars(strCommonPath);

                            if (strSourceSectionMarkedForDelete == "0" && strDigitalAssetMarkedForDelete == "0")
                            {
                                // The builder is emptied first because it is reused for every
                                // asset.
                                sbXMLForRollUpCountUpdate.Remove(0, sbXMLForRollUpCountUpdate.Length);
                                sbXMLForRollUpCountUpdate.Append("<SECTIONCOLLECTION>");
                                // Example: target "T", source "S", common path "C" give one
                                // INCREMENT entry for T and one DECREMENT entry for S, each with
                                // VALUE 1 and EXCLUDETILLPATH C.
                                sbXMLForRollUpCountUpdate.AppendFormat(@"<SECTION>                                                                             
                                                                     <PATH>{0}</PATH>
                                                                     <VALUE>1</VALUE>
                                                                     <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                                     <EXCLUDETILLPATH>{1}</EXCLUDETILLPATH>
                                                                 </SECTION>", ALCommon.TrimAndReplaceSpecialChars(TargetSectionPath), strCommonPath);
                                sbXMLForRollUpCountUpdate.AppendFormat(@"<SECTION>                                                                             
                                                                     <PATH>{0}</PATH>
                                                                     <VALUE>1</VALUE>
                                                                     <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                                     <EXCLUDETILLPATH>{1}</EXCLUDETILLPATH>
                                                                 </SECTION>", ALCommon.TrimAndReplaceSpecialChars(strSourceSectionPath), strCommonPath);
                                sbXMLForRollUpCountUpdate.Append("</SECTIONCOLLECTION>");

                                // Move is reused to hold the error text. On failure, continue
                                // skips the file, child and execute steps, so this asset's queued
                                // operations are dropped and its job is not marked Done.
                                Move = SectionObj.PrepareXmlForAssetCountRollUp(sbXMLForRollUpCountUpdate.ToString(), ref strUpdateAssetCountXML);
                                if (!string.IsNullOrEmpty(Move))
                                {
                                    sbErrors.Remove(0, sbErrors.Length);
                                    sbErrors.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}", strSourceSectionPath, TargetSectionPath, strDigitalAssetName);
                                    CommonFunctionsObj.FormExtraInformationNode(strDigitalAssetID, strDigitalAssetName,sbErrors.ToString());
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", strSourceSectionPath);
                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetName);
                                    
                                    sbErrors.Remove(0, sbErrors.Length);
                                    sbErrors.AppendFormat("Source Section: {0} Target Section: {1}. XML generation for updating DigitalAsset rollup count for Section failed.", strSourceSectionPath, TargetSectionPath);
                                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_XML_GENERATION_FOR_ROLLUPCOUNT_FAILED", strJobID, sbErrors.ToString(), Move, strdict_AdditionalInfo, ErrorType.Process);
                                    ErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (Exception)null, Move);
                                    continue;
                                }
                                // The prepared roll-up XML goes into the same queue as a
                                // BATCHUPDATE, so it runs together with the relation and count
                                // changes.
                                OperObj = new Operation("ENTITY", "BATCHUPDATE");
                                OperObj.AddParameter("INPUTXML", strUpdateAssetCountXML);
                                QMQueueObj.AddOperation(OperObj);
                            }
                            #endregion Preparing XML For Updating AssetCount in Section

                            #region Update File Node
                            // Files are relocated only when the vault IDs differ as strings; a
                            // move within one vault leaves the file data as it is.
                            if (strSourceSectionVaultID != strTargetVaultID)
                            {
                                // Every FILE under any FILESYSTEM in the asset node, including
                                // those under its renditions, is stamped with the target vault's
                                // mount point and media-server flag.
                                xmlnodelist_Files = DigitalAssetNode.SelectNodes("descendant::FILESYSTEM/FILE");
                                foreach (XmlNode FileNode in xmlnodelist_Files)
                                {
                                    ((XmlElement)FileNode).SetAttribute("MountPoint", strTargetMountPath);
                                    if (boolOnMediaServer)
                                        ((XmlElement)FileNode).SetAttribute("OnMediaServer", "TRUE");
                                    else
                                        ((XmlElement)FileNode).SetAttribute("OnMediaServer", "FALSE");
                                }
                                // UPDATEDATA with MOVEFILES is queued only when at least one file
                                // was found, and it carries the whole modified asset node.
                                if (xmlnodelist_Files.Count > 0)
                                {
                                    OperObj = new Operation("ENTITY", "UPDATEDATA");
                                    OperObj.AddAttribute("MOVEFILES", "TRUE");
                                    OperObj.AddParameter("INPUTXML", DigitalAssetNode.OuterXml);
                                    QMQueueObj.AddOperation(OperObj);
                                }
                            }
                            #endregion Update File Node

                            #region Move Child Reltionships & their Assets
                            // MoveChildAssets adds its operations to this same queue and returns
                            // non-null on failure. In that case the queue is never executed, so
                            // nothing queued for this asset takes effect.
                            Move = MoveChildAssets(strDigitalAssetID, strSourceSectionID, TargetSectionID, TargetSectionPath, xmlnode_Assembly, QMQueueObj);
                            #endregion Move Child Reltionships & their Assets

                            #region exec
                            // When Move is non-null nothing is executed. The error is logged
                            // against the job and the job is not marked Done.
                            if (Move == null)
                            {
                                OperationXML = QMQueueObj.Xml;
                                // One Execute per asset. On success the job is marked Done; on
                                // failure it is logged and left as it was.
                                ErrorXML = OMIObj.Execute(ref OperationXML);
                                if (ErrorXML != null)
                                {
                                    sbErrors.Remove(0, sbErrors.Length);
                                    sbErrors.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}", strSourceSectionPath, TargetSectionPath, strDigitalAssetName);
                                    CommonFunctionsObj.FormExtraInformationNode(strDigitalAssetID, strDigitalAssetName, sbErrors.ToString());
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", strSourceSectionPath);
                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetNode.SelectSingleNode("NAME").InnerText);
                                    sbErrors.Remove(0, sbErrors.Length);
                                    sbErrors.AppendFormat("Source Section: {0} Target Section: {1}.", strSourceSectionPath, TargetSectionPath);
                                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", strJobID, sbErrors.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Process);
                                    ErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (Exception)null, ErrorXML);
                                }
                                else
                                {
                                    // This is the only place in Move that marks a job Done.
                                    CommonFunctionsObj.UpdateJobDetailsStatus(strJobID, "Done");
                                }
                            }
                            else
                            {
                                // The child-move error text in Move is logged against this asset's
                                // job and added to the collection; the next asset starts with a
                                // fresh queue.
                                sbErrors.Remove(0, sbErrors.Length);
                                sbErrors.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}", strSourceSectionPath, TargetSectionPath, strDigitalAssetName);
                                CommonFunctionsObj.FormExtraInformationNode(strDigitalAssetID, strDigitalAssetName, sbErrors.ToString());
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SOURCESECTIONPATH", strSourceSectionPath);
                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetName);
                                sbErrors.Remove(0, sbErrors.Length);
                                sbErrors.AppendFormat("Source Section: {0} Target Section: {1}.", strSourceSectionPath, TargetSectionPath);
                                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", strJobID, sbErrors.ToString(), Move, strdict_AdditionalInfo, ErrorType.Process);
                                ErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (Exception)null, Move);
                            }
                            #endregion exec
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catch-all for parse, lookup and null-node exceptions; any asset not yet
                // processed is left unmoved.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", e.Message);

                sbErrors.Remove(0, sbErrors.Length);
                sbErrors.AppendFormat("Exception thrown while moving DigitalAsset(s). Message : {0}", e.Message);
                // The exception is logged against the current asset's job if one is set. Otherwise
                // it goes against the collected job list, which is the case when the exception
                // happens before the per-asset loop.
                if(!string.IsNullOrEmpty(strJobID))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", strJobID, sbErrors.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);
                }
                else if (!string.IsNullOrEmpty(sbDigitalAssetIDs.ToString()))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", sbDigitalAssetIDs.ToString(), sbErrors.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);
                }                
                
                ErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", e, (string)null);
                // Move briefly holds the exception XML for the tenant trace; it is then replaced
                // by the error collection, which is what the caller receives.
                Move = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, Move);
                Move = ErrorObj.ErrorCollectionXML;
                return Move;
            }
            // Per-asset failures do not stop the loop; they all end up in this one collection.
            return ErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Marks each listed asset locked by the current user. Input is a DIGITALASSETCOLLECTION of
        /// DIGITALASSET/DIGITALASSETID entries. Errors are added to the instance member
        /// ALEngineErrorObj, which these methods never reset, and its XML is returned.
        /// </summary>
        public string Lock(string DigitalAssetIDListXML)
        {
            string strErrorXML = null;
            XmlDocument _InXmlDoc = null;
            XmlNodeList DigitalAssetIDNodeList = null;
            string strInputXML = null;
            XmlDocument _outXmlDoc = null;
            XmlNode DigitalAssetNode = null;
            XmlNode LockedByNode = null;
            XmlNode IsLockedNode = null;
            XmlNode LockedOnNode = null;
            XmlNode DigitalAssetIDNode = null;

            try
            {
                _outXmlDoc = new XmlDocument();
                // One template document is built and reused for every ID; only the DIGITALASSETID
                // text changes between updates.
                DigitalAssetNode = _outXmlDoc.CreateElement("DIGITALASSET");
                ((XmlElement)DigitalAssetNode).SetAttribute("MODIFY", "TRUE"); 
                _outXmlDoc.AppendChild(DigitalAssetNode);

                DigitalAssetIDNode = _outXmlDoc.CreateElement("DIGITALASSETID");
                LockedByNode = _outXmlDoc.CreateElement("DIGITALASSET_LOCKEDBY");
                ((XmlElement)LockedByNode).SetAttribute("TYPE", "RELATION");
                // The lock is written as a DIGITALASSET_LOCKEDBY relation (TYPE="RELATION") to the
                // calling user's ID.
                LockedByNode.InnerText = UserID.ToString();
                DigitalAssetNode.AppendChild(LockedByNode);

                LockedOnNode = _outXmlDoc.CreateElement("LOCKEDON");
                // The current date node is read once, so every asset locked in one call gets the
                // same LOCKEDON value.
                LockedOnNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                DigitalAssetNode.AppendChild(LockedOnNode);

                IsLockedNode = _outXmlDoc.CreateElement("ISLOCKED");
                IsLockedNode.InnerText = "1";
                // Child order in the payload is LOCKEDBY, LOCKEDON, DIGITALASSETID, ISLOCKED.
                DigitalAssetNode.AppendChild(DigitalAssetIDNode);
                DigitalAssetNode.AppendChild(IsLockedNode);
                
                _InXmlDoc = new XmlDocument();
                // Malformed input throws XmlException, which the catch turns into an error
                // collection; an input with no matching nodes does nothing.
                _InXmlDoc.LoadXml(DigitalAssetIDListXML);

                DigitalAssetIDNodeList = _InXmlDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                foreach (XmlNode DigitalAssetIDNodeFromList in DigitalAssetIDNodeList)
                {
                    // Overwriting the one ID node reuses the template; InnerXml of the document
                    // then serializes the whole DIGITALASSET element for this asset.
                    DigitalAssetIDNode.InnerText = DigitalAssetIDNodeFromList.InnerText;
                    
                    strInputXML = _outXmlDoc.InnerXml;
                    // Each update is checked against DW_MODIFY_PERMISSION. A failure is recorded
                    // with the asset ID and the loop carries on with the next asset.
                    ErrorXML = UpdateDigitalAsset(strInputXML, "DW_MODIFY_PERMISSION");
                    if (ErrorXML != null)
                    {
                        CommonFunctionsObj.FormExtraInformationNode(DigitalAssetIDNodeFromList.InnerText, null, null);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UPDATEDIGITALASSETFAILED", this.GetType().ToString(), "Lock", CommonFunctionsObj.ExtraInformationNode, (Exception)null, ErrorXML);
                    }
                }
            }
            catch (Exception e)
            {
                // Assets updated before the exception stay locked; the exception is traced for the
                // tenant and added to the collection.
                strErrorXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, strErrorXML);
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_LOCKDIGITALASSETSFAILED", this.GetType().ToString(), "Lock", e, (string)null);
                strErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Clears the lock flag on each listed asset and then removes its DIGITALASSET_LOCKEDBY
        /// links. Input has the same DIGITALASSETCOLLECTION form as Lock.
        /// </summary>
        public string UnLock(string DigitalAssetIDListXML)
        {
            string strErrorXML = null;
            XmlDocument _InXmlDoc = null;
            XmlNodeList xmlnodelist_digitalasset = null;
            string strInputXML = null;
            XmlDocument _outXmlDoc = null;
            XmlNode xmlnode_digitalasset = null;
            XmlNode xmlnode_digitalasset_digitalassetid = null;
            XmlNode xmlnode_digitalasset_islocked = null;

            try
            {
                _outXmlDoc = new XmlDocument();
                
                // Unlike Lock and Freeze, UnLock executes a relation operation directly, so it
                // needs its own interface instance.
                OMIObj = new OMInterface(UserID, Language, TenantName);
                xmlnode_digitalasset = _outXmlDoc.CreateElement("DIGITALASSET");
                ((XmlElement)xmlnode_digitalasset).SetAttribute("MODIFY", "TRUE");
                _outXmlDoc.AppendChild(xmlnode_digitalasset);

                xmlnode_digitalasset_digitalassetid = _outXmlDoc.CreateElement("DIGITALASSETID");
                xmlnode_digitalasset_islocked = _outXmlDoc.CreateElement("ISLOCKED");
                // The template carries only the ID and ISLOCKED "0"; the LOCKEDBY relation is
                // removed separately below.
                xmlnode_digitalasset_islocked.InnerText = "0";
                xmlnode_digitalasset.AppendChild(xmlnode_digitalasset_digitalassetid);
                xmlnode_digitalasset.AppendChild(xmlnode_digitalasset_islocked);

                _InXmlDoc = new XmlDocument();
                _InXmlDoc.LoadXml(DigitalAssetIDListXML);
                xmlnodelist_digitalasset = _InXmlDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                foreach (XmlNode xmlnode_digitalassetid in xmlnodelist_digitalasset)
                {
                    xmlnode_digitalasset_digitalassetid.InnerText = xmlnode_digitalassetid.InnerText;

                    strInputXML = _outXmlDoc.InnerXml;
                    // If clearing the flag fails, the relation removal is skipped for that asset,
                    // so its LOCKEDBY link stays in place.
                    ErrorXML = UpdateDigitalAsset(strInputXML, "DW_MODIFY_PERMISSION");
                    if (ErrorXML != null)
                    {
                        CommonFunctionsObj.FormExtraInformationNode(xmlnode_digitalassetid.InnerText, null, null);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UPDATEDIGITALASSETFAILED", this.GetType().ToString(), "UnLock", CommonFunctionsObj.ExtraInformationNode, (Exception)null, ErrorXML);
                    }
                    else
                    {
                        // Removes every DIGITALASSET_LOCKEDBY instance where this asset is the
                        // container, whichever user holds it.
                        QMQueueObj = new OperationQueue(true);
                        OperObj = new Operation("RELATION", "DISASSOCIATEALLINSTANCESEX");
                        OperObj.AddParameter("OBJECTID", xmlnode_digitalassetid.InnerText);
                        OperObj.AddParameter("OBJECTTYPE", "ENTITY");
                        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_LOCKEDBY");
                        OperObj.AddParameter("ISCONTAINER", "TRUE");
                        OperObj.AddParameter("ISCONTAINS", "FALSE");
                        QMQueueObj.AddOperation(OperObj);
                        
                        OperationXML = QMQueueObj.Xml;
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        // A failure here leaves ISLOCKED at "0" while the link remains; the error
                        // is recorded and the loop moves on.
                        if (ErrorXML != null)
                        {
                            CommonFunctionsObj.FormExtraInformationNode(xmlnode_digitalassetid.InnerText, null, null);
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DISASSOCIATINGDIGITALASSETANDLOCKEDBYUSERFAILED", this.GetType().ToString(), "UnLock", CommonFunctionsObj.ExtraInformationNode, (Exception)null, ErrorXML);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strErrorXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, strErrorXML);
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UNLOCKDIGITALASSETSFAILED", this.GetType().ToString(), "UnLock", e, (string)null);
                strErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Marks each listed asset frozen by the current user, in the same way Lock does it, with
        /// FROZENBY, FROZENON and ISFROZEN in place of the lock fields.
        /// </summary>
        public string Freeze(string DigitalAssetIDListXML)
        {
            string strErrorXML = null;
            XmlDocument _InXmlDoc = null;
            XmlNodeList DigitalAssetIDNodeList = null;
            string strInputXML = null;
            XmlDocument _outXmlDoc = null;
            XmlNode DigitalAssetNode = null;
            XmlNode FrozenByNode = null;
            XmlNode IsFrozenNode = null;
            XmlNode FrozenOnNode = null;
            XmlNode DigitalAssetIDNode = null;

            try
            {
                _outXmlDoc = new XmlDocument();
                DigitalAssetNode = _outXmlDoc.CreateElement("DIGITALASSET");
                ((XmlElement)DigitalAssetNode).SetAttribute("MODIFY", "TRUE");
                _outXmlDoc.AppendChild(DigitalAssetNode);

                DigitalAssetIDNode = _outXmlDoc.CreateElement("DIGITALASSETID");
                FrozenByNode = _outXmlDoc.CreateElement("DIGITALASSET_FROZENBY");
                ((XmlElement)FrozenByNode).SetAttribute("TYPE", "RELATION");
                // The freeze is recorded as a DIGITALASSET_FROZENBY relation to the calling user's
                // ID.
                FrozenByNode.InnerText = UserID.ToString();
                DigitalAssetNode.AppendChild(FrozenByNode);
                IsFrozenNode = _outXmlDoc.CreateElement("ISFROZEN");
                FrozenOnNode = _outXmlDoc.CreateElement("FROZENON");
                // The date is read once, so every asset frozen in one call shares the same
                // FROZENON value.
                FrozenOnNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                DigitalAssetNode.AppendChild(FrozenOnNode);
                IsFrozenNode.InnerText = "1";
                // Child order in the payload is FROZENBY, FROZENON, DIGITALASSETID, ISFROZEN.
                DigitalAssetNode.AppendChild(DigitalAssetIDNode);
                DigitalAssetNode.AppendChild(IsFrozenNode);

                _InXmlDoc = new XmlDocument();
                _InXmlDoc.LoadXml(DigitalAssetIDListXML);

                DigitalAssetIDNodeList = _InXmlDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                // One update per listed ID, all from the reused template; an empty list changes
                // nothing.
                foreach (XmlNode DigitalAssetIDNodeFromList in DigitalAssetIDNodeList)
                {
                    DigitalAssetIDNode.InnerText = DigitalAssetIDNodeFromList.InnerText;
                    
                    strInputXML = _outXmlDoc.InnerXml;
                    // A failed update is recorded with the asset ID, and the remaining assets are
                    // still processed.
                    ErrorXML = UpdateDigitalAsset(strInputXML, "DW_MODIFY_PERMISSION");
                    if (ErrorXML != null)
                    {
                        CommonFunctionsObj.FormExtraInformationNode(DigitalAssetIDNodeFromList.InnerText, null, null);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETFREEZEFAILED", this.GetType().ToString(), "Freeze", CommonFunctionsObj.ExtraInformationNode, (Exception)null, ErrorXML);
                    }
                }
            }
            catch (Exception e)
            {
                // Assets frozen before the exception stay frozen; the exception is traced and
                // added to the shared error collection.
                strErrorXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, strErrorXML);
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_FREEZEDIGITALASSETSFAILED", this.GetType().ToString(), "Freeze", e, (string)null);
                strErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            return ALEngineErrorObj.ErrorCollectionXML;
        }
    }
}
