/*
 * Moves a section tree from one vault into another by re-creating each section under a new ID in
 * the target vault and then deleting the source root. MoveAccrossVault loads the section facet
 * hierarchy once and passes its related facet types to MoveSectionAlongWithSubsections. Only when
 * that call returns null does it search the source path for digital assets or collections still
 * attached there, and then issue the entity delete. MoveSectionAlongWithSubsections fetches one
 * source section, rewrites its XML into creation input for the target, and creates it. It then
 * moves the digital assets and collections listed for that section in the catalog job details, and
 * recurses into the sub-sections those job details list. Both methods report problems through the
 * job details log and an ALEngineError collection, and they share the strdict_AdditionalInfo field
 * and the ErrorXML member, which each call overwrites.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

//using Welbeza.ObjectInterfaces.OceanCore;
//using Welbeza.ObjectInterfaces.OceanCore.Messaging;
//using Welbeza.Services.Engines.Security;
using Welbeza.Services.Engines.TMSEngine;
//using ALCommon;
//using Welbeza.BulkOperationProvider;
//using FileHelper = Welbeza.FileManager.FileHelper;
//using Welbeza.FileOperations;
//using Welbeza.Monitoring;
//using PluginManager;
//using Queries = Welbeza.ObjectInterfaces.OceanCore.Queries;


namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Handles the Section Operations
    /// </summary>
    public partial class Section : ALBaseEngine
    {
        /// <summary>
		/// Moves a Section alongwith Sub-sections, dam and collections across vaults
		/// </summary>
		private string MoveAccrossVault(XmlNode TargetVaultNode, string TargetSectionID, string SelectedSectionID, string TargetSectionPath, XmlNode SectionNode, ref StringDictionary strDict_SectionAssetCountInPath, string RecycleBinID, string JobDetailsID, ref XmlNode JobXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            // Returns the error collection XML of this call. The hierarchy lookup, the path search
            // and exceptions return right after logging. The two blocked-delete cases, a failed
            // delete and a failed move fall through to the final return with their errors
            // appended.
            string strErrorReturn = null, associatedFacetTypeXML = null;
            XmlDocument CommonFacetHierarchyDoc = null;
            XmlNodeList RelationshipTypeNodes = null;
            XmlDocument TargetDocument = null;

            System.Text.StringBuilder sbOut = null;
            TMEngine objTMEngineLib = null;
            string SectionID = null;
            ALEngineError EngineError = null;
            System.Text.StringBuilder sbInput = null;
            System.Text.StringBuilder sbXml = null;
            string strTargetNodeForInput = null;
            XmlDocument Doc = null;
            OperationQueue objOperationQueue = null;
            try
            {
                objTMEngineLib = new TMEngine(UserID, Language, TenantName);
                sbOut = new StringBuilder();
                TargetDocument = new XmlDocument();
                EngineError = new ALEngineError();
                objOperationQueue = new OperationQueue(true);
                // Replaces the shared strdict_AdditionalInfo field. The recursive call below
                // replaces it again, so every use in this method clears it before adding entries.
                strdict_AdditionalInfo = new StringDictionary();
                sbInput = new StringBuilder(1000);
                // NodeCountForOperation only sets the builder's initial capacity; the search text
                // grows it as needed.
                sbXml = new StringBuilder(NodeCountForOperation);
                Doc = new XmlDocument();

                //Retrieve Associated Facet Hierarchy Type
                ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("SECTION", "ENTITY", ref associatedFacetTypeXML);
                // A non-null ErrorXML from the hierarchy lookup ends the move before anything is
                // created in the target vault.
                if (ErrorXML != null)
                {
                    sbOut.Remove(0, sbOut.Length);
                    sbOut.Append("Failed to retrieve Associated Facet Type Hierarchy.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", JobDetailsID, sbOut.ToString(), ErrorXML, null, ErrorType.Valid);
                    EngineError.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", GetType().ToString(), "MoveAccrossVault", null, ErrorXML);
                    strErrorReturn = EngineError.ErrorCollectionXML; // returning the error to probulator directly
                    return strErrorReturn;
                }

                CommonFacetHierarchyDoc = new XmlDocument();
                CommonFacetHierarchyDoc.LoadXml(associatedFacetTypeXML);

                // The TYPE nodes under RELATEDFACETTYPECOLLECTION are read once here, and the same
                // list is passed to every level of the recursion. There each node supplies the
                // RelationshipName attribute and PRIMARYKEY value given to
                // CommonFunctions.RemovePrimaryKeyNodes.
                RelationshipTypeNodes = CommonFacetHierarchyDoc.SelectNodes("TYPE/RELATEDFACETTYPECOLLECTION/TYPE");

                // SectionNode must carry SECTIONID, NAME and PATH children. The ID is passed as
                // both the root SectionID and the first SubSectionID, and JobDetailsID fills both
                // the root and current job details slots, so the recursion starts at the root
                // section itself.
                SectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                ErrorXML = MoveSectionAlongWithSubsections(TargetVaultNode, TargetSectionID, SelectedSectionID, TargetSectionPath, SectionID, SectionID, RelationshipTypeNodes, RecycleBinID, JobDetailsID, 
					JobDetailsID, ref JobXMLNode, ref CatalogJobDetailsXMLDoc);
                // Only a null result from the recursive move leads on to deleting the source. Any
                // non-null result goes to the else branch, which logs a move failure and leaves
                // the source section undeleted.
                if (ErrorXML == null)
                {
					// check for dam and collections added to the source hierarchy after the move was stamped, if none are found delete source section
                    sbXml.AppendFormat(@"<SEARCH>
	                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                                    <TARGETENTITY>
		                                                    <FILTERLIST>
			                                                    <FILTER>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                                <FILTER>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>STARTSWITH</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}\</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>				                                            
		                                                    </FILTERLIST>
                                                            <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                    <ALIAS>DIGITALASSETID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST> 
		                                                    </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='SECTION_COLLECTION'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                                    <ALIAS>COLLECTIONID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST> 
		                                                    </RELATIONSHIP>
                                                        </TARGETENTITY>
                                                    </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), ALCommon.TrimAndReplaceSpecialChars(SectionNode.SelectSingleNode("PATH").InnerText));


                    // The search looks up sections by PATH, case-insensitively, and selects their
                    // SECTION_DIGITALASSET and SECTION_COLLECTION IDs. One filter targets the
                    // trimmed source path itself; the other targets paths starting with it plus a
                    // backslash. With source path Vault\Photos, the second value is Vault\Photos\,
                    // which Vault\PhotosOld does not start with.
                    ErrorXML = OMIObj.GetHierarchialData(sbXml.ToString(), ref strTargetNodeForInput);
                    // Unlike the hierarchy lookup above, an empty string also counts as success
                    // here, and a failure returns without deleting anything.
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        sbOut.Remove(0, sbOut.Length);
                        sbOut.Append("Failed to retrieve the Section(s) and its DigitalAsset(s).");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONREADFAILED", JobDetailsID, sbOut.ToString(), null, null, ErrorType.Valid);
                        EngineError.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", GetType().ToString(), "MoveAccrossVault", null, ErrorXML);
                        strErrorReturn = EngineError.ErrorCollectionXML; // returning the error to probulator directly
                        return strErrorReturn;
                    }

                    // strTargetNodeForInput holds the search result XML; its document element is
                    // the context for the relative XPath checks below.
                    Doc.LoadXml(strTargetNodeForInput);
                    // One digital asset ID under any returned section is enough to skip the
                    // delete. This branch and the collection branch only append an error and fall
                    // through to the final return. Nothing here removes the copy already created
                    // in the target.
                    if (Doc.DocumentElement.SelectSingleNode("SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID") != null)
                    {
                        sbOut.Remove(0, sbOut.Length);
                        sbOut.Append("Could not delete Section from source heirarchy as it contains DigitalAsset(s) cataloged after move operation was stamped.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_DIGITALASSET", JobDetailsID, sbOut.ToString(), null, null, ErrorType.Valid);
                        EngineError.AppendError("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_DIGITALASSET", GetType().ToString(), "MoveAccrossVault", null, null);
                    }
                    else if (Doc.DocumentElement.SelectSingleNode("SECTION/SECTION_COLLECTION/COLLECTION/COLLECTIONID") != null)
                    {
                        // Collections are checked only when no digital asset was found, so at most
                        // one of the two blocked-delete errors is logged per move.
                        sbOut.Remove(0, sbOut.Length);
                        sbOut.Append("Could not delete Section from source heirarchy as it contains Collection(s) created after move operation was stamped.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_COLLECTION", JobDetailsID, sbOut.ToString(), null, null, ErrorType.Valid);
                        EngineError.AppendError("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_COLLECTION", GetType().ToString(), "MoveAccrossVault", null, null);
                    }
                    else
                    {
                        // The delete is built as a one-operation queue for the root source
                        // SectionID alone and run through OMIObj.Execute, which takes the
                        // operation XML by ref.
                        OperObj = new Operation("ENTITY", "DELETE");
                        OperObj.AddParameter("ENTITYID", SectionID);
                        OperObj.AddParameter("ENTITYTYPENAME", "SECTION");
                        objOperationQueue.AddOperation(OperObj);
                        OperationXML = objOperationQueue.Xml;
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            // FormExtraInformationNode fills ExtraInformationNode from the section
                            // ID, name and path, and AppendError below receives it along with the
                            // dictionary. SECTIONPATH and SOURCESECTIONPATH both hold the source
                            // path.
                            CommonFunctionsObj.FormExtraInformationNode(SectionID, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

                            sbOut.Remove(0, sbOut.Length);
                            sbOut.Append("Section move failed.");
                            CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", JobDetailsID, sbOut.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Valid);
                            EngineError.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                        }
                    }
                }
                else
                {
                    // Same reporting as a failed delete, here for a non-null result of the
                    // recursive move; that result is attached to both the job log entry and the
                    // engine error.
                    CommonFunctionsObj.FormExtraInformationNode(SectionID, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                    strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

                    sbOut.Remove(0, sbOut.Length);
                    sbOut.Append("Section move failed.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", JobDetailsID, sbOut.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Valid);
                    EngineError.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                }
            }
            catch (Exception exc)
            {
                // Logs the exception message under the job details, appends it to EngineError and
                // writes the prepared exception XML to diagnostic tracing. It then returns the
                // error collection, overwriting that exception XML in strErrorReturn.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", exc.Message);
                sbOut.Remove(0, sbOut.Length);
                sbOut.Append("Exception thrown while moving Section(s). Exception:" + exc.Message);
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, sbOut.ToString(), null, strdict_AdditionalInfo, ErrorType.Unknown);
                EngineError.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", GetType().ToString(), "MoveAccrossVault", exc, null);
                strErrorReturn = ALEngineError.PrepareExceptionXML(exc);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strErrorReturn);
                strErrorReturn = EngineError.ErrorCollectionXML;
                return strErrorReturn;
            }

            // Reached after the delete attempt or either blocked-delete branch; the collection
            // holds whatever errors those branches appended.
            return EngineError.ErrorCollectionXML;
        }

      	
        /// <summary>
		/// Moves a Section alongwith all its  sub-sections. sub-sections alongwith its dam and collections to the target vault
		/// </summary>
		private string MoveSectionAlongWithSubsections(XmlNode TargetVaultNode, string TargetSectionID, string SelectedSectionID, string TargetSectionPath, string SectionID, string SubSectionID, XmlNodeList RelationshipTypeNodes, string RecycleBinID, string JobDetailsIDOfRootSection, string JobDetailsID, ref XmlNode JobXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            // Moves the section SubSectionID, with these parameter roles. SectionID is only
            // carried into the recursive call. SelectedSectionID filters the catalog job details
            // by ROOTSECTIONID at every level. TargetSectionID and TargetSectionPath name the
            // parent the copy is created under. JobDetailsIDOfRootSection is only passed on to the
            // next level. JobDetailsID is the job details entry this level logs against and marks
            // Done.
            string strErrorReturn = null, TargetNodeForInput = null;
            XmlDocument TargetDocument = null;
            XmlNodeList JobDetailsNode_DAM = null;
            XmlNodeList JobDetailsNode_Collection = null;
            // Filled by UniqueID.Read once the source section is found. It becomes the SECTIONID
            // of the copy, the parent ID for the asset and collection moves, and the
            // TargetSectionID of every recursive call.
            ulong uintNewSectionID = 0;
            XmlNode ChildNode = null;
            XmlNode AssetNode = null;
            System.Text.StringBuilder sbTemp = null;
            Cataloger objCatalogerLib = null;
            string strSubSectionPath = null;
            System.Text.StringBuilder sbOut = null;
            System.Text.StringBuilder sbInput = null;
            System.Text.StringBuilder sbPath = null;
            string SectionPath = null;
            System.Text.StringBuilder sbXML = null;
            XmlNode SectionNode = null;
            XmlNode SectionNodeTemp = null;
            XmlNodeList TargetNodes = null;
            XmlNode XmlNodeToDelete = null;
            ALEngineError EngineError = null;
            DigitalAsset DigitalAssetObj = null;
            XmlDocument Doc = null;
            TMEngine objTMEngineLib = null;
            Collection CollectionObj = null;
            // Holds the source section's own SECTIONID, read before that node is overwritten with
            // the new ID, and is passed to MoveCollection.
            string sourceCollectionID = null;
            string sourcesectionpath = null;
            System.Text.StringBuilder sbQuery = null;
            string relname = null;
            string primarykey = null;
            XmlNodeList JobDetailsCollectionNode_Section;
            XmlNodeList JobDetailsCollectionNode_SurfaceTag;
            string NewVaultIDValue = null;
            try
            {
                TargetDocument = new XmlDocument();
                sbOut = new StringBuilder();
                sbInput = new StringBuilder();
                sbTemp = new StringBuilder();
                sbPath = new StringBuilder(100);
                EngineError = new ALEngineError();
                Doc = new XmlDocument();
                // Replaced on each call, including each recursive one, so after a call returns the
                // caller's field points to the dictionary of the last call; every use clears it
                // first.
                strdict_AdditionalInfo = new StringDictionary();
                CollectionObj = new Collection(UserID, Language, TenantName);
                DigitalAssetObj = new DigitalAsset(UserID, Language, TenantName);
                objTMEngineLib = new TMEngine(UserID, Language, TenantName);
                objCatalogerLib = new Cataloger(UserID, Language, TenantName);
                sbQuery = new StringBuilder(1000);
                // The target VAULTID read here is later written into the copy's SECTION_VAULT
                // relation.
                NewVaultIDValue = TargetVaultNode.SelectSingleNode("VAULTID").InnerText;
				// first get the section from source vault
                sbQuery.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>SECTIONID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>				                                            
		                                                </FILTERLIST>
                                                        <RELATIONSHIP NAME='RECYCLEBIN_SECTION'/>		                                               
		                                                <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                </EXPRESSION>				                                                
			                                                </SELECTLIST>                                                            
		                                                </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SECTION_SUBSECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST> 
                                                            <RELATIONSHIP NAME='RECYCLEBIN_SECTION'/>		                                                                                                          
		                                                </RELATIONSHIP>
	                                                   ", TenantName, Language, UserID.ToString(), SessionID.ToString(), SubSectionID);

                    // The query fetches, by ID, the one section being moved, with all facets, its
                    // recycle bin link and security policy ID. It also fetches the SECTIONID, PATH
                    // and recycle bin link of the sections related through SECTION_SUBSECTION. The
                    // closing tags are appended here after the formatted body.
                    sbQuery.Append("</TARGETENTITY>\r\n                                         </SEARCH>");
            ErrorXML  = OMIObj.GetHierarchialData(sbQuery.ToString(), ref TargetNodeForInput);
                    // An error here returns before anything is created for this level. A recursive
                    // caller appends it and moves on to the next sub-section; the top-level caller
                    // treats it as a failed move.
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        sbTemp.Remove(0, sbTemp.Length);
                        sbTemp.Append("Failed to retrieve the Section and its Sub-Sections.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONSUBSECTIONREADFAILED", JobDetailsID, sbTemp.ToString(), null, null, ErrorType.Valid);
                        EngineError.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONREADFAILED", GetType().ToString(), "MoveSectionAlongWithSubsections", null, ErrorXML);
                        strErrorReturn = EngineError.ErrorCollectionXML; // returning the error to probulator directly
                        return strErrorReturn;
                    }

                    // TargetDocument holds the fetched source section and is edited in place to
                    // become the creation input.
                    TargetDocument.LoadXml(TargetNodeForInput);

                    // Runs before any node is rewritten. A type node without a RelationshipName
                    // attribute or PRIMARYKEY child throws, ending this level in the catch block.
                    foreach (XmlNode RelationshipNode in RelationshipTypeNodes)
                    {
                        relname = RelationshipNode.Attributes.GetNamedItem("RelationshipName").Value;
                        primarykey = RelationshipNode.SelectSingleNode("PRIMARYKEY").InnerText;
                        CommonFunctions.RemovePrimaryKeyNodes(primarykey, relname, TargetDocument);
                    }

                // No SECTION under SECTIONCOLLECTION means the ID was not found, and the else
                // branch ends this level with a not-found error.
                SectionNode = TargetDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (SectionNode != null)
                {
                    sourceCollectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                    // A fresh ID is taken for every moved section, so the copy never carries the
                    // source ID.
                    UniqueID.Read(ref uintNewSectionID);

                    // The source path is saved before PATH is rewritten, since the failure
                    // messages and MoveCollection need the old value.
                    sourcesectionpath = SectionNode.SelectSingleNode("PATH").InnerText;

                    sbInput.Remove(0, sbInput.Length);
                    // The new path is the target parent path plus the section name. With
                    // TargetSectionPath Archive\2021 and NAME Photos it becomes
                    // Archive\2021\Photos. sbInput keeps this value for the asset and collection
                    // moves and as the parent path of the recursion.
                    sbInput.AppendFormat("{0}\\{1}", TargetSectionPath, SectionNode.SelectSingleNode("NAME").InnerText);

                    SectionNode.SelectSingleNode("PATH").InnerText = sbInput.ToString();

                    // ISROOTSECTION is set to 0 because the copy is always placed under
                    // TargetSectionID.
                    SectionNode.SelectSingleNode("ISROOTSECTION").InnerText = "0";

                    // The copy gets a SECTION_OWNER relation holding the current UserID.
                    ChildNode = TargetDocument.CreateElement("SECTION_OWNER");
                    ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
                    ChildNode.InnerText = UserID.ToString();
                    SectionNode.AppendChild(ChildNode);

                    // The fetched section must carry SECTION_SECURITYPOLICY with a policy ID. The
                    // ID is read first, and setting InnerText then replaces the node's children
                    // with that ID, turning it into a relation.
                    AssetNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY");
                    AssetNode.InnerText = AssetNode.SelectSingleNode("SECURITYPOLICY/SECURITYPOLICYID").InnerText;
                    ((XmlElement)AssetNode).SetAttribute("TYPE", "RELATION");

                    // Links the copy to the target vault through a SECTION_VAULT relation.
                    ChildNode = TargetDocument.CreateElement("SECTION_VAULT");
                    ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
                    ChildNode.InnerText = NewVaultIDValue;
                    SectionNode.AppendChild(ChildNode);

                    // SECTIONID is overwritten only after every read of the source ID above.
                    SectionNode.SelectSingleNode("SECTIONID").InnerText = uintNewSectionID.ToString();

                    // Relationship edits below go to a deep copy, so SectionNode keeps its fetched
                    // SECTION_SUBSECTION list. That list is read later to report sub-sections
                    // missing from the job details.
                    SectionNodeTemp = SectionNode.CloneNode(true);


                    // Child relations are dropped from the creation input; digital assets,
                    // collections and sub-sections reach the target through their own moves
                    // further down.
                    if (SectionNodeTemp.SelectSingleNode("SECTION_DIGITALASSET") != null)
                        SectionNodeTemp.RemoveChild(SectionNodeTemp.SelectSingleNode("SECTION_DIGITALASSET"));
                    if (SectionNodeTemp.SelectSingleNode("SECTION_COLLECTION") != null)
                        SectionNodeTemp.RemoveChild(SectionNodeTemp.SelectSingleNode("SECTION_COLLECTION"));
                    if (SectionNodeTemp.SelectSingleNode("SECTION_SUBSECTION") != null)
                        SectionNodeTemp.RemoveChild(SectionNodeTemp.SelectSingleNode("SECTION_SUBSECTION"));
                    // The two asset count nodes are dropped only when MARKEDASDELETED exists and
                    // equals 0. A section with any other value, or without the node, keeps them in
                    // the creation input.
                    if (SectionNodeTemp.SelectSingleNode("MARKEDASDELETED") != null && SectionNodeTemp.SelectSingleNode("MARKEDASDELETED").InnerText == "0")
                    {
                        if (SectionNodeTemp.SelectSingleNode("ASSETCOUNTINPATH") != null)
                            SectionNodeTemp.RemoveChild(SectionNodeTemp.SelectSingleNode("ASSETCOUNTINPATH"));
                        if (SectionNodeTemp.SelectSingleNode("ASSETCOUNTINSECTION") != null)
                            SectionNodeTemp.RemoveChild(SectionNodeTemp.SelectSingleNode("ASSETCOUNTINSECTION"));
                    }

                    // Added after the fetched SECTION_SUBSECTION node was removed; this one,
                    // marked PARENTID, links the copy under TargetSectionID.
                    ChildNode = TargetDocument.CreateElement("SECTION_SUBSECTION");
                    ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)ChildNode).SetAttribute("PARENTID", "TRUE");
                    ChildNode.InnerText = TargetSectionID;
                    SectionNodeTemp.AppendChild(ChildNode);

                    // Only a section sitting in a recycle bin, shown by a non-empty RECYCLEBINID,
                    // is relinked, and then to the RecycleBinID passed in. A section outside any
                    // bin keeps its fetched RECYCLEBIN_SECTION node unchanged.
                    if (SectionNodeTemp.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID") != null && !string.IsNullOrEmpty(SectionNodeTemp.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID").InnerText))
                    {
                        SectionNodeTemp.RemoveChild(SectionNodeTemp.SelectSingleNode("RECYCLEBIN_SECTION"));
                        ChildNode = TargetDocument.CreateElement("RECYCLEBIN_SECTION");
                        ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
                        ((XmlElement)ChildNode).SetAttribute("PARENTID", "TRUE");
                        ChildNode.InnerText = RecycleBinID;
                        SectionNodeTemp.AppendChild(ChildNode);
                    }
                   
                    XmlNodeList nodeList;
                    // File entries two levels below the section, directly under FILESYSTEM or
                    // inside a BINDER, get their FILEID appended to PATH. For example, PATH
                    // store\a with FILEID 17 becomes store\a\17. Entries without FILEID are left
                    // alone, and an entry with FILEID must also have PATH.
                    nodeList = SectionNodeTemp.SelectNodes("*/*/FILESYSTEM/BINDER/FILE");
                    foreach (XmlNode node in nodeList)
                    {
                        if (node.SelectSingleNode("FILEID") != null)
                            node.SelectSingleNode("PATH").InnerText = node.SelectSingleNode("PATH").InnerText + "\\" + node.SelectSingleNode("FILEID").InnerText;
                    }
                    nodeList = SectionNodeTemp.SelectNodes("*/*/FILESYSTEM/FILE");
                    foreach (XmlNode node in nodeList)
                    {
                        if (node.SelectSingleNode("FILEID") != null)
                            node.SelectSingleNode("PATH").InnerText = node.SelectSingleNode("PATH").InnerText + "\\" + node.SelectSingleNode("FILEID").InnerText;
                    }
                    // The create has to succeed before anything moves into the copy, because the
                    // asset, collection and sub-section moves all use its new ID and path.
                    TargetNodeForInput = SectionNodeTemp.OuterXml;
                    ErrorXML = CreateSection(ref TargetNodeForInput);
                    // On failure the raw ErrorXML is returned rather than the EngineError
                    // collection, and no assets, collections or sub-sections of this section are
                    // moved. On success this level's job details entry is marked Done.
                    if (ErrorXML != null)
                    {
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONPATH", sourcesectionpath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", sourcesectionpath);

                        sbOut.Remove(0, sbOut.Length);
                        sbOut.Append("Section move failed.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", JobDetailsID, sbOut.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Valid);
                        sbOut.Remove(0, sbOut.Length);
                        sbOut.AppendFormat("Section move failed. Source Section: {0} Target Section: {1}", sourcesectionpath, TargetSectionPath);
                        EngineError.AppendError("DAMENGINE_SECTION_MOVESECTIONSFAILED", GetType().ToString(), "MoveSectionAlongWithSubsections", null, ErrorXML);
                        // Return the error back to parent call
                        return ErrorXML;
                    }
                    else
                        CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsID, "Done");

                    // retrieve the job details for digital asset if any and call dam's move, specific to vault
                    sbPath.Remove(0, sbPath.Length);
                    // Job details are matched on PARENTSECTIONID, the source ID of this level, and
                    // ROOTSECTIONID, the selected root, with the IDs inserted unquoted. For
                    // SubSectionID 42 and SelectedSectionID 7 the predicate reads
                    // PARENTSECTIONID=42 and ROOTSECTIONID=7. Only assets listed there are moved.
                    sbPath.AppendFormat("JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID,SelectedSectionID);
                    JobDetailsNode_DAM = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(sbPath.ToString());
                    // An asset move error is appended, and the method goes on to collections and
                    // sub-sections instead of returning.
                    if (JobDetailsNode_DAM.Count > 0)
                    {
                        ErrorXML = DigitalAssetObj.Move(uintNewSectionID.ToString(), sbInput.ToString(), TargetVaultNode ,JobDetailsNode_DAM, ref JobXMLNode, ref CatalogJobDetailsXMLDoc);
                        if (ErrorXML != null)
                        {
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", sbInput.ToString());
                            EngineError.AppendError("DAMENGINE_SECTION_DIGITALASSETMOVEFAILED", GetType().ToString(), "MoveSectionAlongWithSubsections", null, strdict_AdditionalInfo, null, ErrorXML);
                        }
                    }

                    sbPath.Remove(0, sbPath.Length);
                    sbPath.AppendFormat("JOBDETAILS[ENTITYTYPENAME='COLLECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID,SelectedSectionID);
                    JobDetailsNode_Collection = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(sbPath.ToString());
                    if (JobDetailsNode_Collection.Count > 0)
                    {
                        // MoveCollection gets the source section ID and path together with the new
                        // ID and path. Convert.ToUInt64 leaves the ulong ID unchanged. An error is
                        // appended without stopping this level.
                        ErrorXML = CollectionObj.MoveCollection(true, sourceCollectionID, sourcesectionpath, Convert.ToUInt64(uintNewSectionID), sbInput.ToString(), JobDetailsNode_Collection);
                        if (ErrorXML != null)
                        {
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", sbInput.ToString());
                            EngineError.AppendError("DAMENGINE_SECTION_COLLECTIONMOVEFAILED", GetType().ToString(), "MoveSectionAlongWithSubsections", null, strdict_AdditionalInfo, null, ErrorXML);
                        }
                    }


                    //report Sub-Sections created after the move operation was stamped
                    TargetNodes = SectionNode.SelectNodes("SECTION_SUBSECTION/SECTION/SECTIONID");
                    // Each fetched sub-section is checked against any JOBDETAILS entry with that
                    // ENTITYID, of any entity type. One without an entry is only logged and is not
                    // moved, because the recursion below follows the job details rather than this
                    // list.
                    foreach (XmlNode SubSectionNode in TargetNodes)
                    {
                        sbPath.Remove(0, sbPath.Length);
                        sbPath.AppendFormat("JOBDETAILS[ENTITYID={0}]", SubSectionNode.InnerText);
                        if (CatalogJobDetailsXMLDoc.DocumentElement.SelectSingleNode(sbPath.ToString()) == null)
                        {
                            sbOut.Remove(0, sbOut.Length);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SUBSECTION", SubSectionNode.ParentNode.SelectSingleNode("PATH").InnerText);

                            sbOut.AppendFormat("Sub-Section: {0} Created after the move operation was stamped.", SubSectionNode.ParentNode.SelectSingleNode("PATH").InnerText);
                            CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SUBSECTIONCREATEDAFTERMOVEOPERATION", JobDetailsID, sbOut.ToString(), null, strdict_AdditionalInfo, ErrorType.Valid);
                            EngineError.AppendError("DAMENGINE_SECTION_SUBSECTIONCREATEDAFTERMOVEOPERATION", GetType().ToString(), "MoveSectionAlongWithSubsections", null, null);
                        }
                    }

                    sbPath.Remove(0, sbPath.Length);
                    // Recursion visits the SECTION job details whose parent is this level's source
                    // ID. Each child is created under the new ID and path made here and reports
                    // against its own JOBDETAILSID, read from the same JOBDETAILS entry as
                    // ENTITYID. The call depth follows the nesting of the listed sub-sections.
                    sbPath.AppendFormat("JOBDETAILS[ENTITYTYPENAME='SECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]/ENTITYID", SubSectionID, SelectedSectionID);
                    TargetNodes = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(sbPath.ToString());
                    foreach (XmlNode SubSectionNode in TargetNodes)
                    {
                        ErrorXML = MoveSectionAlongWithSubsections(TargetVaultNode, uintNewSectionID.ToString(), SelectedSectionID, sbInput.ToString(), SectionID, SubSectionNode.InnerText, RelationshipTypeNodes, RecycleBinID, JobDetailsIDOfRootSection, SubSectionNode.ParentNode.SelectSingleNode("JOBDETAILSID").InnerText, ref JobXMLNode, ref CatalogJobDetailsXMLDoc);
                        // A failing child is appended and the loop continues, so one bad branch
                        // does not stop its siblings. A child whose create failed moves none of
                        // its own sub-tree.
                        if (!string.IsNullOrEmpty(ErrorXML))
                        {
                            EngineError.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", GetType().ToString(), "MoveSectionAlongWithSubsections", null, ErrorXML);
                            // move ahead for the other Sub-Sections, dont return
                        }
                    }

                }
                else
                {
                    // Not-found is logged against this level's job details entry, with placeholder
                    // name and path text in the extra information, and returned at once.
                    sbOut.Remove(0, sbOut.Length);
                    sbOut.Append("Section not found.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONNOTFOUND", JobDetailsID, sbOut.ToString(), null, null, ErrorType.Valid);
                    CommonFunctionsObj.FormExtraInformationNode(SubSectionID, "Section not Found", "Section not Found");
                    EngineError.AppendError("DAMENGINE_SECTION_SECTIONNOTFOUND", GetType().ToString(), "MoveSectionAlongWithSubsections", CommonFunctionsObj.ExtraInformationNode, null, null); // returning the error to probulator directly
                    strErrorReturn = EngineError.ErrorCollectionXML;
                    return strErrorReturn;
                }

                // The collection may carry asset, collection, unlisted sub-section and child
                // errors appended above.
                return EngineError.ErrorCollectionXML;
            }
            catch (Exception exc)
            {
                // Any exception, including one from an expected node missing in the fetched XML,
                // is logged and returned as an error collection. A recursive caller appends it and
                // continues with the next sub-section.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", exc.Message);
                sbOut.Remove(0, sbOut.Length);
                sbOut.AppendFormat("Exception thrown while moving Sections. Message : {0}", exc.Message);
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, sbOut.ToString(), null, strdict_AdditionalInfo, ErrorType.Unknown);
                EngineError.AppendError("DAMENGINE_SHARED_EXCEPTION", GetType().ToString(), "CopySections", exc, null);

                return EngineError.ErrorCollectionXML;
            }
        }
     	
    }
}
