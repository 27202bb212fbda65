/*
 * Moves a batch of sections, each named by a catalog job-detail entry, under one target section.
 * Sections in the target's vault are moved by rewriting paths and the parent link through a queued
 * batch of operations; sections in another vault are handed to MoveAccrossVault. MoveSection first
 * reads every source section with its vault and current container, builds one reusable
 * SECTION_SUBSECTION association template and looks up the recycle bin ID, then handles each
 * section on its own. Errors for one section are logged against its job detail and appended to the
 * returned error collection while the loop goes on. Failures in the shared lookups return at once,
 * before anything is changed.
 */
using System;
using System.Xml;
using System.Text;
using System.Data.SqlTypes;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.IO;
using System.Xml.Linq;
//using Welbeza.DataAccess;
using Welbeza;
//using Welbeza.QueueManager;
using Welbeza.Diagnostic;
using System.Xml.Schema;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : Welbeza.ALBaseEngine
    {        
         /// <summary>
         /// Returns the error-collection XML gathered in obj_ALEngineError. CatalogJobDetailNodes
         /// must give a JOBDETAILSID and an ENTITYID per source section. The VAULTID under
         /// TargetVaultNode decides, per section, whether the same-vault move or MoveAccrossVault
         /// runs. CatalogJobDetailsXMLDoc is queried again after each move and is passed by ref,
         /// together with JobXMLNode, to MoveAccrossVault.
         /// </summary>
         internal string MoveSection(ulong TargetSectionID, string TargetSectionPath, System.Xml.XmlNode TargetVaultNode, System.Xml.XmlNodeList CatalogJobDetailNodes, 
                       ref XmlNode JobXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            string strReturnXML = null;
            string strVaultID = null;
            string strEntityID = null;
            XmlDocument BaseNodeXMLDoc = null;
            XmlNode BaseNodeXMLRoot = null;
            XmlNode AssemblyNode = null;
            XmlNode ContainerTypeIDNode = null;
            XmlNode ContainsTypeIDNode = null;
            XmlNode RelationshipTypeIDNode = null;
            XmlNode RelationshipTypeNode = null;
            XmlNode TypeNode = null;
            XmlNode AssociateContainsIDNode = null;
            XmlNode AssociateContainerIDNode = null;
            string strSearchOutput = null;
            string strRelationshipOutput = null;
            XmlDocument SearchOutputXMLDoc = null;
            XmlDocument TrashBinSearchOutputXMLDoc = null;
            XmlNodeList SectionNodes = null;
            StringBuilder objSectionFilterList = null;
            string strFilterVaultID = null;
            string strSubSectionSearchOutput = null;
            XmlNode SubSectionNode = null;
            string strContainsID = null;
            string strPathOldValue = null;
            string strPath = null;
            string strSection = null;
            XmlDocument SubSectionHierarchyDoc = null;
            XmlNodeList SubsectionHierarchyNodeList = null;
            StringBuilder sb_SectionSearchPath = null;
            StringBuilder sb_SectionPath = null;
            StringBuilder sb_Path = null;
            XmlNode AssemblyIDNode = null;
            // Filled by UniqueID.Read with a fresh ID for each new association, so the shared
            // template never reuses an ASSEMBLYID.
            ulong tmp_InstanceID = 0;
            ALEngineError obj_ALEngineError = null;
            StringBuilder sb_AdditionalInfo = null;
            StringCollection string_Collection = null;
            StringBuilder sb_ErrorXML = null;
            StringBuilder SB_OutputXML = null;
            // Passed by ref to CalculateCount and MoveAccrossVault on every iteration, so whatever
            // they store in it carries over from one section to the next.
            StringDictionary sdict_Max_Filter = null;
            ulong TotalMaxRow = 0;
            string tillPath = null;
            string strBatchUpdateOutPutXML = null;
            string strTrashBinSearchOutput = null;
            string assetSearchFacet = null;
            string facetValue = null;
            string recyclebinID = null;
            string strSeparator = null;
            string batchjobdetailsID = null;
            // Comma-separated job-detail IDs. It is first used to log batch-wide failures against
            // every entry, and later rebuilt with the IDs that are marked Done after each
            // successful move.
            StringBuilder sb_JobDetailsIDs = null;
            // Maps each source ENTITYID to its JOBDETAILSID, so a failure inside the per-section
            // loop can be logged against that section's own job detail.
            HybridDictionary hdict_JobDetailsIDs = null;
            try
            {
                sb_AdditionalInfo = new StringBuilder();
                // This interface object runs the recycle bin lookup and later executes each
                // section's queued operations.
                OMIObj = new OMInterface(UserID, Language, TenantName);
                obj_ALEngineError = new ALEngineError();
                sb_SectionPath = new StringBuilder();
                string_Collection = new StringCollection();
                // strdict_AdditionalInfo is not declared in this method; it gets a fresh
                // dictionary here and is cleared before each error report fills it.
                strdict_AdditionalInfo = new StringDictionary();
                SB_OutputXML = new StringBuilder(1000);
                sb_ErrorXML = new System.Text.StringBuilder();
                sdict_Max_Filter = new StringDictionary();
                objSectionFilterList = new StringBuilder(50);
                sb_JobDetailsIDs = new StringBuilder(50);
                hdict_JobDetailsIDs = new HybridDictionary(50);

                //Keep all the entity ids in a bracket seperated by commas
                strFilterVaultID = TargetVaultNode.SelectSingleNode("VAULTID").InnerText;
                // Builds an IN list such as "(10,20,30)". strSeparator starts as null, which
                // appends as nothing, so the first ID has no prefix and every later ID is preceded
                // by a comma.
                objSectionFilterList.Append("(");
                foreach (XmlNode Node in CatalogJobDetailNodes) //Loop through all the nodes in Jobdetails element.
                {
                    batchjobdetailsID = Node.SelectSingleNode("JOBDETAILSID").InnerText;
                    strEntityID = Node.SelectSingleNode("ENTITYID").InnerText;
                    // HybridDictionary.Add throws ArgumentException when the same ENTITYID appears
                    // twice; the catch block at the end then reports the exception for the batch.
                    hdict_JobDetailsIDs.Add(strEntityID, batchjobdetailsID);
                    sb_JobDetailsIDs.Append(strSeparator + batchjobdetailsID);
                    objSectionFilterList.AppendFormat("{0}{1}", strSeparator, strEntityID);
                    if (strSeparator == null)
                        strSeparator = ",";
                }
                objSectionFilterList.Append(")");
                // Cleared so that an exception raised before the per-section loop is logged
                // against the whole ID list rather than against the last entry read here.
                batchjobdetailsID = null;

                //Create Search Object for Section Instances
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                // Results come back ordered by PATH, descending, and the main loop handles
                // sections in that order; for example, "Root\B" is handled before "Root\A".
                SearchObj.SortColumnName = "PATH";
                SearchObj.SortOrder = "DESC";
                SearchObj.Init("SECTION", "ENTITY");
                // Restricts the search to the sections named in the job details; the filter value
                // is the parenthesised list built above.
                SearchObj.AddFilter("SECTIONID", "IN", objSectionFilterList.ToString(), false, "SECTION");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("NAME", "SECTION");
                SearchObj.AddFields("ASSETCOUNTINPATH", "SECTION");
                // VAULTID decides same-vault versus cross-vault handling. The SECTION_SUBSECTION
                // fields bring back the section's current container, which the loop reads as
                // SECTION_SUBSECTION/SECTION.
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false);
                SearchObj.AddFields("PATH", "SECTION.SECTION_SUBSECTION", false, false);

                strSearchOutput = null;
                ErrorXML = SearchObj.DoSearch(ref strSearchOutput);
                // A failed read stops the whole batch before anything is modified, and the error
                // is logged against every job-detail ID at once.
                if (ErrorXML != null)
                {
                    sb_AdditionalInfo.Remove(0, sb_AdditionalInfo.Length);
                    sb_AdditionalInfo.Append("Failed to retrieve the Section(s).");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONREADFAILED", sb_JobDetailsIDs.ToString(), sb_AdditionalInfo.ToString(), ErrorXML,null,ErrorType.Technical);                   
                    obj_ALEngineError.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "MoveSection", null, ErrorXML);
                    strReturnXML = obj_ALEngineError.ErrorCollectionXML;
                    return strReturnXML;
                }

                //Retrieve SECTION_SUBSECTION RelationshipID
                ErrorXML = CommonFunctionsObj.getRelationshipByName("SECTION_SUBSECTION", out strRelationshipOutput);
                if (ErrorXML == null)
                {
                    BaseNodeXMLDoc = new XmlDocument();
                    BaseNodeXMLDoc.LoadXml(strRelationshipOutput);
                    AssemblyNode = BaseNodeXMLDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    if (AssemblyNode != null)
                    {
                        //Form IN parameter XML for Associate Relationship Instance.
                        BaseNodeXMLRoot = BaseNodeXMLDoc.CreateElement("ASSEMBLY");
                        AssemblyIDNode = BaseNodeXMLDoc.CreateElement("ASSEMBLYID");
                        BaseNodeXMLRoot.AppendChild(AssemblyIDNode);
                        ContainerTypeIDNode = BaseNodeXMLDoc.CreateElement("CONTAINERTYPEID");
                        // The container, contains and relationship type IDs are copied from the
                        // lookup, so every new association matches the SECTION_SUBSECTION
                        // definition.
                        ContainerTypeIDNode.InnerText = AssemblyNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        BaseNodeXMLRoot.AppendChild(ContainerTypeIDNode);
                        ContainsTypeIDNode = BaseNodeXMLDoc.CreateElement("CONTAINSTYPEID");
                        ContainsTypeIDNode.InnerText = AssemblyNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        BaseNodeXMLRoot.AppendChild(ContainsTypeIDNode);
                        RelationshipTypeIDNode = BaseNodeXMLDoc.CreateElement("RELATIONSHIPTYPEID");
                        RelationshipTypeIDNode.InnerText = AssemblyNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        BaseNodeXMLRoot.AppendChild(RelationshipTypeIDNode);
                        RelationshipTypeNode = BaseNodeXMLDoc.CreateElement("RELATIONSHIPTYPE");
                        RelationshipTypeNode.InnerText = AssemblyNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        BaseNodeXMLRoot.AppendChild(RelationshipTypeNode);
                        TypeNode = BaseNodeXMLDoc.CreateElement("TYPE");
                        TypeNode.InnerText = "ENTITY";
                        BaseNodeXMLRoot.AppendChild(TypeNode);                       
                        AssociateContainsIDNode = BaseNodeXMLDoc.CreateElement("CONTAINSID");
                        BaseNodeXMLRoot.AppendChild(AssociateContainsIDNode);
                        AssociateContainerIDNode = BaseNodeXMLDoc.CreateElement("CONTAINERID");
                        BaseNodeXMLRoot.AppendChild(AssociateContainerIDNode);
                    }
                    else
                    {
                        // The lookup succeeded but had no RELATIONSHIPTYPE element, so no
                        // association can be built; the whole batch is aborted.
                        sb_AdditionalInfo.Remove(0, sb_AdditionalInfo.Length);
                        sb_AdditionalInfo.Append("Failed to retrieve Section-SubSection relationship.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONSUBSECTIONRELATIONSHIPNOTFOUND", sb_JobDetailsIDs.ToString(), sb_AdditionalInfo.ToString(), ErrorXML, null, ErrorType.Technical);
                        obj_ALEngineError.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MoveSection", null,null);
                        strReturnXML = obj_ALEngineError.ErrorCollectionXML;
                        return strReturnXML;                        
                    }
                }

                //Check in Recyclebin
                StringBuilder sb_TrashBinSearch = new StringBuilder(500);
                // Builds a SEARCH request for the RECYCLEBIN entity whose NAME equals RECYCLEBIN.
                // Placeholders {0} to {3} take the tenant, language, user and session, and
                // authorization checks are switched off.
                sb_TrashBinSearch.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>NAME</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>RECYCLEBIN</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>				                                                
		                                                </FILTERLIST>		                                                                                           
	                                                </TARGETENTITY>
                                                </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString());
                // On success, GetHierarchialData writes the result into strTrashBinSearchOutput
                // through the ref parameter.
                ErrorXML = OMIObj.GetHierarchialData(sb_TrashBinSearch.ToString(), ref strTrashBinSearchOutput);

                // Unlike the null checks used elsewhere, an empty error string also counts as
                // success here.
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    sb_AdditionalInfo.Remove(0, sb_AdditionalInfo.Length);
                    sb_AdditionalInfo.Append("Failed to retrieve Recyclebin.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_RECYCLEBINREADFAILED", sb_JobDetailsIDs.ToString(), sb_AdditionalInfo.ToString(), ErrorXML, null, Welbeza.ErrorType.Technical);               
                    // This exit appends to ALEngineErrorObj and returns that object's collection,
                    // not obj_ALEngineError's.
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_RECYCLEBINREADFAILED", this.GetType().ToString(), "MoveSection", null, ErrorXML);
                    strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strReturnXML;
                }

                //Create XPath Document and Navigator
                System.Xml.XPath.XPathDocument xPathDoc = new System.Xml.XPath.XPathDocument(new StringReader(strTrashBinSearchOutput));
                System.Xml.XPath.XPathNavigator docNavigator = xPathDoc.CreateNavigator();
                // If no RECYCLEBINID is present, recyclebinID stays null. It is only passed on to
                // MoveAccrossVault.
                docNavigator = docNavigator.SelectSingleNode(@"RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID");
                if (docNavigator != null)
                    recyclebinID = docNavigator.Value;
                //Search End.

                SearchOutputXMLDoc = new XmlDocument();               
                TrashBinSearchOutputXMLDoc = new XmlDocument();
                SearchOutputXMLDoc.LoadXml(strSearchOutput);
                SectionNodes = SearchOutputXMLDoc.SelectNodes("SECTIONCOLLECTION/SECTION"); //No need to check SectionNodes is null or not, since records are present in the section table.
                                
                StringBuilder sb_SectionID;
                // Every section moves under the same target, so the template's container is set
                // once, before the loop.
                AssociateContainerIDNode.InnerText = TargetSectionID.ToString();
                sb_SectionID = new StringBuilder();
                sb_SectionSearchPath = new StringBuilder();
                sb_Path = new StringBuilder();

                string recyclebinPath;

                // Each section is processed independently. A refusal or failure appends an error
                // and moves on to the next section without undoing the earlier moves.
                foreach (XmlNode Node in SectionNodes)
                {
                    strVaultID = Node.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    
                    strEntityID = Node.SelectSingleNode("SECTIONID").InnerText;
                    // HybridDictionary's indexer returns null for an unknown key, so a section
                    // missing from the job details would be logged with a null ID.
                    batchjobdetailsID = (string)hdict_JobDetailsIDs[strEntityID];
                    // The related section is the current container. Its SECTIONID is the
                    // CONTAINERID of the association that gets removed, and its PATH is the one
                    // whose asset count is decremented. A section with no container is treated as
                    // a root and is refused.
                    SubSectionNode = Node.SelectSingleNode("SECTION_SUBSECTION/SECTION");
                    // strPath holds ASSETCOUNTINPATH, not a path, and is only passed to
                    // CalculateCount.
                    strPath = Node.SelectSingleNode("ASSETCOUNTINPATH").InnerText;
                    if (SubSectionNode != null)
                    {
                        strContainsID = SubSectionNode.SelectSingleNode("SECTIONID").InnerText;
                        // Although named recyclebinPath, this is the current container's PATH; it
                        // feeds the common-path calculation and the DECREMENT roll-up entry.
                        recyclebinPath = SubSectionNode.SelectSingleNode("PATH").InnerText;
                        AssociateContainsIDNode.InnerText = strEntityID;
                        sb_SectionID.Remove(0, sb_SectionID.Length);
                        sb_SectionID.Append(Node.SelectSingleNode("NAME").InnerText);
                        strSection = Node.SelectSingleNode("PATH").InnerText;
                        sb_SectionPath.Remove(0, sb_SectionPath.Length);
                        // The trailing backslash keeps the STARTSWITH filter to real descendants:
                        // "Root\A\" matches "Root\A\B" but not the sibling "Root\AB".
                        sb_SectionPath.AppendFormat(@"{0}\", strSection);

                        // Ordinal string comparison of vault IDs. A match means a path rewrite
                        // within the vault; anything else is delegated to MoveAccrossVault.
                        if (strVaultID == strFilterVaultID)
                        {
                            //Create Search Object for Section Instances
                            SearchObj = new SearchHelper(UserID, Language, TenantName);
                            // Authorization is off, so the whole subtree is found and rewritten
                            // whatever the current user may see.
                            SearchObj.AuthorizationRequired = false;
                            SearchObj.SearchAllFacets = false;
                            SearchObj.SortColumnName = "SECTIONID";
                            SearchObj.SortOrder = "ASC";
                            SearchObj.Init("SECTION", "ENTITY");
                            SearchObj.AddFilter("PATH", "STARTSWITH", sb_SectionPath.ToString(), false, "SECTION");
                            // Excludes the moved section itself, so only its descendants get their
                            // paths rebased in the loop below.
                            SearchObj.AddFilter("SECTIONID", "NOTEQUALTO", strEntityID, false, "SECTION");
                            SearchObj.AddFields("SECTIONID", "SECTION");
                            SearchObj.AddFields("NAME", "SECTION");
                            SearchObj.AddFields("PATH", "SECTION");
                            SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

                            SubSectionHierarchyDoc = new XmlDocument(); //Loads the subsection hierarchy.

                            strSubSectionSearchOutput = null;
                            ErrorXML = SearchObj.DoSearch(ref strSubSectionSearchOutput);
                            // A failed subtree search is logged for this section only. Nothing is
                            // queued for it and the loop goes on to the next section.
                            if (ErrorXML != null)
                            {
                                sb_AdditionalInfo.Remove(0, sb_AdditionalInfo.Length);
                                sb_AdditionalInfo.Append("Failed to retrieve Section-SubSection Hierarchy.");
                                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONSUBSECTIONHIERARCHYREADFAILED", batchjobdetailsID, sb_AdditionalInfo.ToString(), ErrorXML, null, Welbeza.ErrorType.Technical);
                                obj_ALEngineError.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONHIERARCHYREADFAILED", this.GetType().ToString(), "MoveSection", null, ErrorXML);
                            }
                            else
                            {
                                // An empty result simply means the section has no descendants, and
                                // no descendant path updates are queued.
                                SubSectionHierarchyDoc.LoadXml(strSubSectionSearchOutput);
                                SubsectionHierarchyNodeList = SubSectionHierarchyDoc.SelectNodes("SECTIONCOLLECTION/SECTION");

                                // A fresh queue for each section. Everything queued below runs
                                // together in one Execute call, or not at all if the section is
                                // skipped first.
                                QMQueueObj = new OperationQueue(true);

                                //Check whether the sourcesection and targetsection is not the same.
                                if (!TargetSectionPath.Equals(strSection, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    //Check whether the targetsection is not subsectionid of the sourcesection.
                                    if (!TargetSectionPath.StartsWith(sb_SectionPath.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        sb_SectionSearchPath.Remove(0, sb_SectionSearchPath.Length);
                                        // New path of the moved section: target "Root\X" plus name
                                        // "A" gives "Root\X\A".
                                        sb_SectionSearchPath.AppendFormat(@"{0}\{1}", TargetSectionPath, sb_SectionID);

                                        // A section with the new path already existing under the
                                        // target means a name collision, so the move is refused.
                                        if (!SectionAlreadyExists(sb_SectionSearchPath.ToString()))
                                        {
                                            //Update the PATH attribute in the SUB-SUBSECTION
                                            foreach (XmlNode SubSectionPathNode in SubsectionHierarchyNodeList)
                                            {
                                                sb_Path.Remove(0, sb_Path.Length);
                                                strPathOldValue = SubSectionPathNode.SelectSingleNode("PATH").InnerText;
                                                // Rebases each descendant path. With old path
                                                // "Root\A\B", strSection "Root\A" and new path
                                                // "Root\X\A", removing the first "Root\A" leaves
                                                // "\B", and prefixing gives "Root\X\A\B".
                                                sb_Path.AppendFormat(@"{0}{1}", sb_SectionSearchPath.ToString(), strPathOldValue.Remove(strPathOldValue.IndexOf(strSection), strSection.Length));
                                                SubSectionPathNode.SelectSingleNode("PATH").InnerText = sb_Path.ToString();
                                                OperObj = new Operation("ENTITY", "UPDATE");
                                                // The update sends the whole descendant node:
                                                // SECTIONID, NAME, the rewritten PATH and the owner
                                                // data.
                                                OperObj.AddParameter("INPUTXML", SubSectionPathNode.OuterXml);
                                                QMQueueObj.AddOperation(OperObj);
                                            }

                                            // From here on, Node's PATH holds the new path, so
                                            // every later read of PATH for this section, including
                                            // the error details, sees the new value.
                                            Node.SelectSingleNode("PATH").InnerText = sb_SectionSearchPath.ToString();
                                            // Drops the old link, with the old container as
                                            // CONTAINERID and the moved section as CONTAINSID,
                                            // before the new association is added.
                                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                                            OperObj.AddParameter("CONTAINERID", strContainsID);
                                            OperObj.AddParameter("CONTAINSID", strEntityID);
                                            OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_SUBSECTION");
                                            QMQueueObj.AddOperation(OperObj);
                                            // A new instance ID is needed for each association
                                            // because the same template is reused for every
                                            // section.
                                            Welbeza.UniqueID.Read(ref tmp_InstanceID);
                                            AssemblyIDNode.InnerText = tmp_InstanceID.ToString();
                                            OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                            // The template now links the target (CONTAINERID) to
                                            // the moved section (CONTAINSID).
                                            OperObj.AddParameter("INPUTXML", BaseNodeXMLRoot.OuterXml);
                                            QMQueueObj.AddOperation(OperObj);
                                            // The vault, container and count children are removed,
                                            // so the entity update below sends only SECTIONID,
                                            // NAME and the new PATH. OuterXml is taken after these
                                            // removals.
                                            Node.RemoveChild(Node.SelectSingleNode("SECTION_VAULT"));
                                            Node.RemoveChild(Node.SelectSingleNode("SECTION_SUBSECTION"));
                                            Node.RemoveChild(Node.SelectSingleNode("ASSETCOUNTINPATH"));
                                            OperObj = new Operation("ENTITY", "UPDATE");
                                            OperObj.AddParameter("INPUTXML", Node.OuterXml);
                                            QMQueueObj.AddOperation(OperObj);

                                            // Shared path prefix of the target and the old
                                            // container; it goes into EXCLUDETILLPATH for both
                                            // roll-up entries. Special-character handling is only
                                            // applied when the prefix is non-empty.
                                            tillPath = GetCommonPathBetweenSections(TargetSectionPath, recyclebinPath);
                                            if (!string.IsNullOrEmpty(tillPath))
                                                tillPath = Welbeza.ALCommon.TrimAndReplaceSpecialChars(tillPath);

                                            // Computes how many assets move with the section,
                                            // based on its ASSETCOUNTINPATH value.
                                            TotalMaxRow = CalculateCount(strSection, strPath, "SUBSECTION", ref sdict_Max_Filter);

                                            // A count of zero queues no roll-up, but the move
                                            // itself still executes.
                                            if (TotalMaxRow != 0)
                                            {
                                                SB_OutputXML.Remove(0, SB_OutputXML.Length);
                                                SB_OutputXML.Append("<SECTIONCOLLECTION>");
                                                // Adds the moved count to the target and subtracts
                                                // it from the old container; with TotalMaxRow 12,
                                                // the target gets +12 and the old container gets
                                                // -12.
                                                SB_OutputXML.AppendFormat(@"<SECTION>                                                                                         
                                                                                     <PATH>{0}</PATH>
                                                                                     <VALUE>{1}</VALUE>
                                                                                     <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                                                     <EXCLUDETILLPATH>{2}</EXCLUDETILLPATH>
                                                                                 </SECTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(TargetSectionPath),
                                                                                TotalMaxRow.ToString(), tillPath);
                                                SB_OutputXML.AppendFormat(@"<SECTION>                                                                                         
                                                                                     <PATH>{0}</PATH>
                                                                                     <VALUE>{1}</VALUE>
                                                                                     <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                                                     <EXCLUDETILLPATH>{2}</EXCLUDETILLPATH>
                                                                                 </SECTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(recyclebinPath),
                                                                                TotalMaxRow.ToString(), tillPath);

                                                SB_OutputXML.Append("</SECTIONCOLLECTION>");

                                                // Converts the roll-up request into input XML for a
                                                // BATCHUPDATE operation.
                                                ErrorXML = PrepareXmlForAssetCountRollUp(SB_OutputXML.ToString(), ref strBatchUpdateOutPutXML);
                                                if (!string.IsNullOrEmpty(ErrorXML))
                                                {

                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("SECTIONNAME", Node.SelectSingleNode("NAME").InnerText);
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

                                                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_XML_GENERATION_FOR_ROLLUPCOUNT_FAILED", batchjobdetailsID, "", ErrorXML, strdict_AdditionalInfo, ErrorType.Technical);
                                                    obj_ALEngineError.AppendError("DAMENGINE_SECTION_XML_GENERATION_FOR_ROLLUPCOUNT_FAILED", this.GetType().ToString(), "MoveSection", null, ErrorXML);
                                                    // continue skips Execute, so none of this section's
                                                    // queued operations run and its job details are not
                                                    // marked Done, even though Node and the subtree
                                                    // nodes were already rewritten in memory.
                                                    continue;
                                                }
                                                else
                                                {
                                                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                                                    OperObj.AddParameter("INPUTXML", strBatchUpdateOutPutXML);
                                                    QMQueueObj.AddOperation(OperObj);
                                                }
                                            }

                                            // The queue is serialised and executed in a single
                                            // call; Execute receives OperationXML by ref.
                                            OperationXML = QMQueueObj.Xml;
                                            ErrorXML = OMIObj.Execute(ref OperationXML);
                                            
                                            // A non-null result means the queued batch failed. It
                                            // is logged for this section, and its job details are
                                            // not marked Done.
                                            if (ErrorXML != null)
                                            {
                                                CommonFunctionsObj.FormExtraInformationNode(Node.SelectSingleNode("SECTIONID").InnerText, Node.SelectSingleNode("NAME").InnerText,Node.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONNAME", Node.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("SOURCESECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

                                                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", batchjobdetailsID, "", ErrorXML, strdict_AdditionalInfo, ErrorType.Technical);                                        
                                                obj_ALEngineError.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo, null, ErrorXML);
                                            }
                                            else
                                            {
                                                //retrieving all the batchjobdetailsid form the catalogjobdetails
                                                XmlNodeList sectionNodes = null;
                                                // Reset so that the first ID in the rebuilt list
                                                // gets no leading comma.
                                                strSeparator = null;
                                                string result;
                                                sb_JobDetailsIDs.Remove(0, sb_JobDetailsIDs.Length);
                                                // For strEntityID 42 this selects
                                                // JOBDETAILS[ROOTSECTIONID=42], meaning every job
                                                // detail rooted at the moved section, which can be
                                                // more than the one entry looked up earlier.
                                                result = "JOBDETAILS[ROOTSECTIONID=" + strEntityID + "]";
                                                sectionNodes = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(result);
                                                foreach (XmlNode sectionNode in sectionNodes)
                                                {
                                                    batchjobdetailsID = sectionNode.SelectSingleNode("JOBDETAILSID").InnerText;
                                                    sb_JobDetailsIDs.Append(strSeparator + batchjobdetailsID);
                                                    if (strSeparator == null)
                                                        strSeparator = ",";
                                                }
                                                // All matching job details, for example "5,6", are
                                                // marked Done together.
                                                CommonFunctionsObj.UpdateJobDetailsStatus(sb_JobDetailsIDs.ToString(), "Done");
                                            }
                                        }
                                        else
                                        {
                                            sb_AdditionalInfo.Remove(0, sb_AdditionalInfo.Length);
                                            // The refusal message names the section and the target
                                            // path the collision was found in.
                                            sb_AdditionalInfo.AppendFormat("Cannot move section: {0} as section with this name already exists in {1}", Node.SelectSingleNode("NAME").InnerText, TargetSectionPath);
                                            CommonFunctionsObj.FormExtraInformationNode(Node.SelectSingleNode("SECTIONID").InnerText, Node.SelectSingleNode("NAME").InnerText, sb_AdditionalInfo.ToString());
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("SECTIONNAME", Node.SelectSingleNode("NAME").InnerText);
                                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                            CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", batchjobdetailsID, "", ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.Technical);
                                                                                                                                        
                                            obj_ALEngineError.AppendError("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null,null);                                            
                                        }
                                    }
                                    else
                                    {
                                        // Refused because the target lies inside the section's own
                                        // subtree.
                                        CommonFunctionsObj.FormExtraInformationNode(Node.SelectSingleNode("SECTIONID").InnerText, Node.SelectSingleNode("NAME").InnerText, Node.SelectSingleNode("PATH").InnerText);
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SECTIONNAME", Node.SelectSingleNode("NAME").InnerText);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_CANNOTMOVESECTIONINTOITSSUBSECTION", batchjobdetailsID, "", ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.Technical);

                                        obj_ALEngineError.AppendError("DAMENGINE_SECTION_CANNOTMOVESECTIONINTOITSSUBSECTION", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null,null);                                        
                                    }
                                }
                                else
                                {
                                    // Refused because the source path equals the target path.
                                    CommonFunctionsObj.FormExtraInformationNode(Node.SelectSingleNode("SECTIONID").InnerText, Node.SelectSingleNode("NAME").InnerText, Node.SelectSingleNode("PATH").InnerText);
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", Node.SelectSingleNode("NAME").InnerText);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SOURCEANDTARGETSECTIONCANNOTBESAME", batchjobdetailsID, "", ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.Technical);
                                    obj_ALEngineError.AppendError("DAMENGINE_SECTION_SOURCEANDTARGETSECTIONCANNOTBESAME", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null,null);

                                }
                            } //Subsection search over.
                        }// if (strVaultID == strFilterVaultID)
                        else
                        {
                            // XPath is taken from the document root. If no job detail matches,
                            // SelectSingleNode returns null and InnerText throws, which leads to
                            // the catch block.
                            facetValue = "JOBDETAILSCOLLECTION/JOBDETAILS[JOBDETAILSID=" + batchjobdetailsID + "]/ROOTSECTIONID";
                            assetSearchFacet = CatalogJobDetailsXMLDoc.SelectSingleNode(facetValue).InnerText;
                            // The cross-vault move is done entirely by MoveAccrossVault; a
                            // non-null result is treated as failure of this section.
                            ErrorXML = MoveAccrossVault(TargetVaultNode, TargetSectionID.ToString(), assetSearchFacet, TargetSectionPath, Node, ref sdict_Max_Filter, recyclebinID, batchjobdetailsID, ref JobXMLNode,
                                                        ref CatalogJobDetailsXMLDoc);
                            if (ErrorXML != null)
                            {
                                CommonFunctionsObj.FormExtraInformationNode(Node.SelectSingleNode("SECTIONID").InnerText, Node.SelectSingleNode("NAME").InnerText, Node.SelectSingleNode("PATH").InnerText);
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SECTIONNAME", Node.SelectSingleNode("NAME").InnerText);
                                strdict_AdditionalInfo.Add("SECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                strdict_AdditionalInfo.Add("SOURCESECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", batchjobdetailsID, "", ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.Technical);                                

                                obj_ALEngineError.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);

                            }
                        }// Across vault over.
                    }//SubSectionNode != null (Parent's ROOTSECTION)
                    else
                    {
                        // No container was returned, so the section is a root section and cannot
                        // be moved.
                        CommonFunctionsObj.FormExtraInformationNode(Node.SelectSingleNode("SECTIONID").InnerText, Node.SelectSingleNode("NAME").InnerText, Node.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", Node.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", Node.SelectSingleNode("PATH").InnerText);
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_CANNOTMOVEROOTSECTION", batchjobdetailsID, "", ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.Technical);                        
                        obj_ALEngineError.AppendError("DAMENGINE_SECTION_CANNOTMOVEROOTSECTION", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null,null);
                    }
                }//Node loop over.               
            }
            catch (Exception ex)
            {
                // Any exception ends the whole batch: sections not yet processed are left
                // untouched, and the exception is reported once.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                sb_AdditionalInfo.Remove(0, sb_AdditionalInfo.Length);
                sb_AdditionalInfo.AppendFormat("Exception thrown while copying Sections. Message : {0}", ex.Message);                  
                obj_ALEngineError.AppendError("DAMENGINE_SHARED_EXCEPTION", this.GetType().ToString(), "MoveSection", ex, null);
                // Logs against the section in progress if one was set; otherwise against the whole
                // job-detail list.
                if (!string.IsNullOrEmpty(batchjobdetailsID))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", batchjobdetailsID, sb_AdditionalInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
                }
                else if (!string.IsNullOrEmpty(sb_JobDetailsIDs.ToString()))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", sb_JobDetailsIDs.ToString(), sb_AdditionalInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
                }
                // The exception XML is traced to the tenant's log and then replaced by the error
                // collection, which already holds the exception through AppendError.
                strReturnXML = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(this.TenantName, strReturnXML);
                strReturnXML = obj_ALEngineError.ErrorCollectionXML;
                return strReturnXML;
            }
            // Returns every error appended during the loop, so one call can report several failed
            // sections along with the successful ones.
            return obj_ALEngineError.ErrorCollectionXML;
        }
    }
 }
