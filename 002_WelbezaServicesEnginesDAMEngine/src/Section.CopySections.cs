/*
 * Copies a set of catalogued sections, with their sub-sections, digital assets and collections,
 * under a chosen target section of a vault. CopySections loads the related facet types once and
 * then, for each job detail node, calls CopySectionAndItsSubSections. That method reads one source
 * section through OMInterface and rewrites its XML into a new section with a new unique ID, path,
 * owner, vault and parent. It creates the section, then copies the matching asset and collection
 * job details and recurses into child sections. Errors are gathered in an ALEngineError collection
 * rather than stopping the batch, and each job detail is marked Done or Error through
 * CommonFunctionsObj.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using Welbeza;
using Welbeza.Services.Engines.TMSEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class is the implementation of all methods relevent to Section on DAM
    /// </summary>
    public partial class Section : ALBaseEngine
    {
        #region private Methods

        /// <summary>
        /// This method is used to copy section 
        /// </summary>
        /// <param name="TargetSectionID">TargetSectionID</param>
        /// <param name="TargetSectionPath">Path of the section into which digital assets has to be copied</param>
        /// <param name="TargetVaultNode">TargetVault neode to derive selected vault id of the digital digital asset</param>
        /// <param name="CatalogJobDetailNodes">CatalogJobDetailNodes to derive all Sections that has to be copied</param>
        /// <param name="CopyXMLDoc">CopyXMLDocument to keep track of copied entities</param>
        /// <param name="CatalogJobDetailsXMLDoc">CatalogJobDetailNodes to keep track of jobdetails for catalogue</param>
        /// <returns>string</returns>
        private string CopySections( string TargetSectionID, string TargetSectionPath, System.Xml.XmlNode TargetVaultNode, System.Xml.XmlNodeList CatalogJobDetailNodes, 
                                ref System.Xml.XmlDocument CopyXMLDoc, ref System.Xml.XmlDocument CatalogJobDetailsXMLDoc)
        {
            System.Xml.XmlDocument TargetSectionXMLDoc = null;
            string strVaultID = null;
            StringBuilder sbLogParameter = null;
            Cataloger CatalogerObj = null;
            Welbeza.Services.Engines.TMSEngine.TMEngine TMSObj = null;
            string LogMessage = null;
            XmlDocument AssociatedFacetsXMLDoc;
            XmlNodeList RelationshipTypeNodes;
            StringBuilder logMessageSB = null;
            ALEngineError engineError = null;
            string JobDetailsID = null;
            StringBuilder LogParameterSB = null;
            string ErrorMessage = null;
            try
            {
                TargetSectionXMLDoc = new XmlDocument();
                sbLogParameter = new StringBuilder();
                logMessageSB = new StringBuilder();
                engineError = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();
                LogParameterSB = new System.Text.StringBuilder(50);
                CatalogerObj = new Cataloger( this.UserID, this.Language, this.TenantName);
                // With no job detail nodes nothing is read or logged, and the untouched error
                // collection is returned.
                if (CatalogJobDetailNodes.Count > 0)
                {
                    // Joins every job detail ID into LogParameterSB so that failures before any
                    // single section is processed can be logged against the whole batch.
                    foreach (XmlNode CatalogJobDetailNode in CatalogJobDetailNodes)
                    {
                        JobDetailsID = CatalogJobDetailNode.SelectSingleNode("JOBDETAILSID").InnerText;                        
                        // ErrorMessage serves only as the separator here: it is null on the first
                        // pass, so IDs 10, 11 and 12 give "10,11,12".
                        LogParameterSB.Append(ErrorMessage + JobDetailsID);
                        if( ( null == ErrorMessage ))
                            ErrorMessage = ",";
                    }
                    // Cleared so that the catch block logs against the joined ID list unless a
                    // specific section was being processed when the exception was thrown.
                    JobDetailsID = null;
                    // Every section in the batch goes into this one vault, read once from the
                    // target vault node.
                    strVaultID = TargetVaultNode.SelectSingleNode("VAULTID").InnerText;
                    TMSObj = new TMSEngine.TMEngine( this.UserID, this.Language, this.TenantName);                    
                    //associated facet type hierarchy
                    ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("SECTION", "ENTITY", ref LogMessage);
                    if (null != ErrorXML)
                    {
                        sbLogParameter.Remove( 0, sbLogParameter.Length);
                        sbLogParameter.Append("Failed to retrieve associated facet type hierarchy.");
                        // This failure is logged against the comma-joined list of all job detail
                        // IDs, because no single section has started yet.
                        CommonFunctionsObj.LogErrorForJobDetails( "DAMENGINE_SHARED_RELATIONSHIPREADFAILED", LogParameterSB.ToString(), sbLogParameter.ToString(), 
                                                                ErrorXML, null, ErrorType.Critical);
                        engineError.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED",
                                                    this.GetType().ToString(), "CopySections", null, ErrorXML);
                        // Returning here copies nothing, because the relationship types are needed
                        // by every section copy.
                        return engineError.ErrorCollectionXML;
                    }
                    AssociatedFacetsXMLDoc = new XmlDocument();
                    AssociatedFacetsXMLDoc.LoadXml( LogMessage);
                    // Each TYPE node is later read for its RelationshipName attribute and its
                    // PRIMARYKEY child, so both are expected on every node.
                    RelationshipTypeNodes = AssociatedFacetsXMLDoc.SelectNodes( "descendant::RELATEDFACETTYPECOLLECTION/TYPE");
                    foreach( XmlNode node in CatalogJobDetailNodes)
                    {
                        // Set before the copy call so that an exception inside it is logged
                        // against this section's job detail.
                        JobDetailsID = node.SelectSingleNode( "JOBDETAILSID").InnerText;
                        
                        string strSectionID = node.SelectSingleNode( "ENTITYID").InnerText;
                        // The entity ID is passed three times: as SectionID, as SubSectionID (the
                        // section to read now) and as SelectedSectionID (the root used to filter
                        // job details by ROOTSECTIONID at every depth).
                        ErrorXML = CopySectionAndItsSubSections(strVaultID, TargetSectionID, TargetSectionPath, TargetVaultNode, strSectionID, strSectionID, strSectionID,
                                                                    RelationshipTypeNodes, JobDetailsID,
                                                                    ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);

                        // A failed section marks only its own job detail as Error, and the loop
                        // moves on to the next section, so one failure does not stop the batch.
                        if( null != ErrorXML)
                        {
                            CommonFunctionsObj.UpdateJobDetailsStatus( JobDetailsID, "Error");
                            engineError.AppendError("DAMENGINE_SECTION_COPYSECTIONFAILED",
                                                       this.GetType().ToString(), "CopySections", null, ErrorXML);
                        }
                    }
                }
                // Returns whatever errors were appended across all sections.
                return engineError.ErrorCollectionXML;
            }
            catch( Exception Ex)
            {
                // strdict_AdditionalInfo is a shared field that the copy methods also clear and
                // refill, so it is reset before the exception message is added.
                this.strdict_AdditionalInfo.Clear();
                this.strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);
                logMessageSB.Remove( 0, logMessageSB.Length);
                logMessageSB.AppendFormat("Exception thrown while copying Sections. Message : {0}", Ex.Message);
                // Logs against the section being processed if there is one; otherwise against the
                // joined list; if neither exists, only the error collection records the failure.
                if (!string.IsNullOrEmpty(JobDetailsID))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, logMessageSB.ToString(), null, this.strdict_AdditionalInfo, ErrorType.Warning);
                }
                else if (!string.IsNullOrEmpty(LogParameterSB.ToString()))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", LogParameterSB.ToString(), logMessageSB.ToString(), null, this.strdict_AdditionalInfo, ErrorType.Warning);
                }
                engineError.AppendError("DAMENGINE_SECTION_COPYSECTIONFAILED", this.GetType().ToString(), "CopySections", Ex, null);
                return engineError.ErrorCollectionXML;
            }
        }

        
        /// <summary>
        /// This method is used to copy section and its subsections
        /// </summary>
        /// <param name="VaultID">VaultID</param>
        /// <param name="TargetSectionID">TargetSectionID</param>
        /// <param name="TargetSectionPath">Path of the section into which digital assets has to be copied</param>
        /// <param name="TargetVaultNode">TargetVault node to derive selected vault id of the digital digital asset</param>
        /// <param name="SectionID">Section id</param>
        /// <param name="SubSectionID">Sub section id</param>
        /// <param name="SelectedSectionID">selected section id</param>
        /// <param name="RelationshipTypeNodes">RelationshipTypeNodes</param>
        /// <param name="JobDetailsID">Job Details Id</param>
        /// <param name="CopyXMLDoc">CopyXMLDocument to keep track of copied entities</param>
        /// <param name="CatalogJobDetailsXMLDoc">CatalogJobDetailNodes to keep track of jobdetails for catalogue</param>
        /// <returns>string</returns>
        private string CopySectionAndItsSubSections(string VaultID, string TargetSectionID, string TargetSectionPath, System.Xml.XmlNode TargetVaultNode,
                                                    string SectionID, string SubSectionID, string SelectedSectionID, XmlNodeList RelationshipTypeNodes, string JobDetailsID, 
                                                    ref System.Xml.XmlDocument CopyXMLDoc, ref System.Xml.XmlDocument CatalogJobDetailsXMLDoc)
        {
            #region Declaration
            
            System.Xml.XmlDocument SectionCollectionTemplate = null;
            System.Xml.XmlNodeList DigitalAssetNodes;
            System.Xml.XmlNodeList CollectionNodes;
            // Receives the new unique ID from UniqueID.Read; it becomes the copy's SECTIONID and
            // the parent ID for its assets, collections and child sections.
            UInt64 TargetSectionIDRead = 0;
            System.Xml.XmlNode ElemenetOwnerNode;
            System.Text.StringBuilder sbExtInfo = null;
            Cataloger CatalogerObj = null;
            string strCriteria = null;
            System.Text.StringBuilder LogParameterSB = null;
            System.Text.StringBuilder sbFilterClause = null;
            System.Text.StringBuilder logMessageSB = null;
            System.Xml.XmlNode FirstNode;
            System.Xml.XmlNodeList SubsectionNodes;
            System.Xml.XmlNode TargetSectionNode;
            ALEngineError engineError = null;
            string SourceSectionPath = null;
            System.Text.StringBuilder sbStringBuilder;
            System.Text.StringBuilder sbPath = null;
            StringBuilder sbAllFacetXmlBuilder = null;
            string RelationshipName = null;
            string strPrimKey = null;
            XmlNodeList FileNodesInsideBinders;
            XmlNodeList FileNodesInPath;

            #endregion
            try
            {
                SectionCollectionTemplate = new System.Xml.XmlDocument();
                LogParameterSB = new StringBuilder();
                sbExtInfo = new StringBuilder();
                sbFilterClause = new System.Text.StringBuilder();
                LogParameterSB = new System.Text.StringBuilder();
                logMessageSB = new System.Text.StringBuilder();
                engineError = new ALEngineError();
                // Each call, recursive ones included, puts a new dictionary into the shared field,
                // so after a nested call returns, the field holds the callee's dictionary; every
                // use below clears it first.
                strdict_AdditionalInfo = new StringDictionary();
                CatalogerObj = new Cataloger(this.UserID, this.Language, this.TenantName);
                sbAllFacetXmlBuilder = new StringBuilder(1000);

                // OMIObj is a member field, and it is replaced on each call, including each
                // recursive call.
                OMIObj = new Welbeza.Framework.OMInterface( this.UserID, this.Language, this.TenantName);

                #region Build Input XML

                // The search asks for the SECTION entity whose SECTIONID equals SubSectionID and
                // whose MARKEDASDELETED is 0, with all facets and files, plus its
                // SECTION_SECURITYPOLICY relationship selecting SECURITYPOLICYID; placeholders 0
                // to 3 carry the session and 4 the section ID.
                sbAllFacetXmlBuilder.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS FileRequired='YES'>TRUE</SEARCHALLFACETS>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>SECTIONID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
				                                            <FILTER>
				                                                <FILTERID>2</FILTERID>
				                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>
                                                        <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                </EXPRESSION>				                                                
			                                                </SELECTLIST>                                                            
		                                                </RELATIONSHIP>
                                                    </TARGETENTITY>
                                                </SEARCH>		                                               
		                                                ", this.TenantName, this.Language,
                                                                this.UserID.ToString(), this.SessionID.ToString(), SubSectionID);
                #endregion
                
                #region Search
                
                // The returned string is error XML; on success the section collection XML comes
                // back through strCriteria.
                ErrorXML = OMIObj.GetHierarchialData( sbAllFacetXmlBuilder.ToString(), ref strCriteria);

                if (!string.IsNullOrEmpty( ErrorXML))
                {
                    sbExtInfo.Remove(0, sbExtInfo.Length);
                    // SourceSectionPath has not been read yet at this point, so the message
                    // carries only the target path.
                    sbExtInfo.AppendFormat("Source Section: {0} TargetSection: {1} Message: Section read failed.",
                                                        SourceSectionPath, TargetSectionPath);
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONREADFAILED", JobDetailsID, sbExtInfo.ToString(),
                                                          ErrorXML, null, ErrorType.Critical);
                    engineError.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED",
                                                this.GetType().ToString(), "CopySectionAndItsSubSections", null, ErrorXML);
                    return engineError.ErrorCollectionXML;
                }
                // strCriteria is reused: after holding the search result here, it later carries
                // the rewritten section XML to CreateSection.
                SectionCollectionTemplate.LoadXml( strCriteria);

                #endregion

                // For each related facet type, its primary key name and relationship name are
                // passed to RemovePrimaryKeyNodes, which works on the loaded document in place
                // before any node is taken from it.
                foreach( XmlNode relatioshipNode in RelationshipTypeNodes)
                {
                    RelationshipName = relatioshipNode.Attributes.GetNamedItem( "RelationshipName").Value;
                    strPrimKey = relatioshipNode.SelectSingleNode( "PRIMARYKEY").InnerText;
                    CommonFunctions.RemovePrimaryKeyNodes(strPrimKey, RelationshipName, SectionCollectionTemplate);
                }
                

                // This node is null when the filter matched nothing, meaning the section is
                // missing or marked deleted, which leads to the not-found branch at the end.
                TargetSectionNode = SectionCollectionTemplate.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (null != TargetSectionNode)
                {
                    
                    // The new ID is reserved before the path checks, so a rejected copy still
                    // consumes one ID.
                    Welbeza.UniqueID.Read(ref TargetSectionIDRead);
                    SourceSectionPath = TargetSectionNode.SelectSingleNode("PATH").InnerText;
                    sbPath = new StringBuilder();
                    sbPath.Remove(0, sbPath.Length);
                    // Adding the trailing backslash makes the prefix test match only true
                    // descendants: with source "A\B", target "A\B\C" is rejected, but target
                    // "A\BC" is allowed.
                    sbPath.AppendFormat("{0}\\", SourceSectionPath);

                    // Both path comparisons ignore case, so "Root\Photos" and "root\photos" count
                    // as the same section.
                    if (!TargetSectionPath.Equals(SourceSectionPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Copying a section into its own sub-section is refused here.
                        if (TargetSectionPath.StartsWith( sbPath.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SourceSectionPath);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            sbExtInfo.Remove(0, sbExtInfo.Length);
                            sbExtInfo.AppendFormat("Source Section: {0} TargetSection: {1} Message: Cannot copy section into its subsection.",
                                                        SourceSectionPath, TargetSectionPath);
                            CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_CANNOTCOPYSECTIONINTOITSSUBSECTION", JobDetailsID, sbExtInfo.ToString(),
                                                           ErrorXML, this.strdict_AdditionalInfo, ErrorType.Critical);
                            // Builds the extra information node from the section ID and name; it
                            // is then attached to the error so the caller can see which section
                            // was refused.
                            CommonFunctionsObj.FormExtraInformationNode(SubSectionID, TargetSectionNode.SelectSingleNode("NAME").InnerText, sbExtInfo.ToString());
                            engineError.AppendError("DAMENGINE_SECTION_CANNOTCOPYSECTIONINTOITSSUBSECTION",
                                                             this.GetType().ToString(), "CopySectionAndItsSubSections", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, (Exception)null, (string)null);
                            return engineError.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        // Equal source and target paths mean copying a section into itself, which
                        // is refused the same way.
                        this.strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SourceSectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        sbExtInfo.Remove(0, sbExtInfo.Length);
                        sbExtInfo.AppendFormat("Source Section: {0} TargetSection: {1} Message: Cannot copy section into itself.",
                                                    SourceSectionPath, TargetSectionPath);
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SOURCEANDTARGETSECTIONCANNOTBESAME", JobDetailsID, sbExtInfo.ToString(),
                                                        ErrorXML, this.strdict_AdditionalInfo, ErrorType.Critical);
                        CommonFunctionsObj.FormExtraInformationNode(SubSectionID, TargetSectionNode.SelectSingleNode("NAME").InnerText, sbExtInfo.ToString());
                        engineError.AppendError("DAMENGINE_SECTION_SOURCEANDTARGETSECTIONCANNOTBESAME",
                                                        this.GetType().ToString(), "CopySectionAndItsSubSections", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, (Exception)null, (string)null);
                        return engineError.ErrorCollectionXML;
                    }

                    sbStringBuilder = new StringBuilder();
                    sbStringBuilder.Remove(0, sbStringBuilder.Length);
                    // The new path is the target path plus the section name: target "Root\Dest"
                    // and name "Photos" give "Root\Dest\Photos". The same builder later becomes
                    // the target path for child sections.
                    sbStringBuilder.AppendFormat("{0}\\{1}", TargetSectionPath, TargetSectionNode.SelectSingleNode("NAME").InnerText);
                    TargetSectionNode.SelectSingleNode("PATH").InnerText = sbStringBuilder.ToString();//new path of the section.

                    FirstNode = TargetSectionNode.SelectSingleNode("ISROOTSECTION");
                    // The copy always sits under the target section, so it is never flagged as a
                    // root section.
                    FirstNode.InnerText = "0";

                    // The current user becomes the owner of the copy through a RELATION-typed
                    // SECTION_OWNER element.
                    ElemenetOwnerNode = SectionCollectionTemplate.CreateElement("SECTION_OWNER");
                    (ElemenetOwnerNode as XmlElement).SetAttribute("TYPE", "RELATION");
                    ElemenetOwnerNode.InnerText = this.UserID.ToString();
                    TargetSectionNode.AppendChild(ElemenetOwnerNode);

                    // This line throws if the security policy relationship is missing, and the
                    // catch block then reports the failure.
                    FirstNode = TargetSectionNode.SelectSingleNode("SECTION_SECURITYPOLICY");
                    // Setting InnerText replaces the nested SECURITYPOLICY element with just its
                    // ID, which turns the read result into a RELATION value that keeps the
                    // source's policy.
                    FirstNode.InnerText = FirstNode.SelectSingleNode("SECURITYPOLICY/SECURITYPOLICYID").InnerText;
                    (FirstNode as XmlElement).SetAttribute("TYPE", "RELATION");
                    
                    // The vault relation takes VaultID, which CopySections read from the target
                    // vault node, so every section in the tree lands in the same vault.
                    ElemenetOwnerNode = SectionCollectionTemplate.CreateElement("SECTION_VAULT");
                    (ElemenetOwnerNode as XmlElement).SetAttribute("TYPE", "RELATION");
                    ElemenetOwnerNode.InnerText = VaultID;
                    TargetSectionNode.AppendChild(ElemenetOwnerNode);

                    // Replaces the source ID so that CreateSection makes a new row instead of
                    // pointing at the original.
                    TargetSectionNode.SelectSingleNode("SECTIONID").InnerText = TargetSectionIDRead.ToString();

                    // Asset counts are dropped from the copy because they describe the source.
                    if( null != TargetSectionNode.SelectSingleNode( "ASSETCOUNTINPATH"))
                        TargetSectionNode.RemoveChild( TargetSectionNode.SelectSingleNode( "ASSETCOUNTINPATH"));
                    if( null != TargetSectionNode.SelectSingleNode( "ASSETCOUNTINSECTION"))
                        TargetSectionNode.RemoveChild( TargetSectionNode.SelectSingleNode( "ASSETCOUNTINSECTION"));

                    // PARENTID TRUE marks this SECTION_SUBSECTION relation as the link from the
                    // parent TargetSectionID to the new section.
                    ElemenetOwnerNode = SectionCollectionTemplate.CreateElement("SECTION_SUBSECTION");
                    (ElemenetOwnerNode as XmlElement).SetAttribute("TYPE", "RELATION");
                    (ElemenetOwnerNode as XmlElement).SetAttribute("PARENTID", "TRUE");
                    ElemenetOwnerNode.InnerText = TargetSectionID;
                    TargetSectionNode.AppendChild(ElemenetOwnerNode);
                    

                    // Only files two levels below the section under FILESYSTEM/BINDER are matched;
                    // each one with a FILEID gets it added to its PATH, so "X\Y" with FILEID 77
                    // becomes "X\Y\77".
                    FileNodesInsideBinders = TargetSectionNode.SelectNodes("*/*/FILESYSTEM/BINDER/FILE");

                    foreach( XmlNode node in FileNodesInsideBinders)
                    {
                        if( null != node.SelectSingleNode( "FILEID"))
                            node.SelectSingleNode( "PATH").InnerText = node.SelectSingleNode( "PATH").InnerText + @"\" + node.SelectSingleNode( "FILEID").InnerText;
                    }
                    // The same path rewrite is applied to files directly under FILESYSTEM; file
                    // nodes without a FILEID keep their path.
                    FileNodesInPath = TargetSectionNode.SelectNodes("*/*/FILESYSTEM/FILE");
                    foreach( XmlNode node in FileNodesInPath)
                    {
                        if( null != node.SelectSingleNode( "FILEID"))
                            node.SelectSingleNode( "PATH").InnerText = node.SelectSingleNode( "PATH").InnerText + @"\" + node.SelectSingleNode( "FILEID").InnerText;
                    }                
                
                    #region Adding Section to the database

                    // Only the rewritten SECTION element is sent, without its SECTIONCOLLECTION
                    // wrapper.
                    strCriteria = TargetSectionNode.OuterXml;
                    ErrorXML = CreateSection(ref strCriteria);
                    // If creation fails, the job detail status is left unchanged, and none of the
                    // section's assets, collections or sub-sections are copied.
                    if (null != ErrorXML)
                    {
                        this.strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SourceSectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        sbExtInfo.Remove(0, sbExtInfo.Length);
                        sbExtInfo.AppendFormat("Source Section: {0} TargetSection: {1}.",
                                                        SourceSectionPath, TargetSectionPath);
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYSECTIONSFAILED", JobDetailsID, sbExtInfo.ToString(),
                                                        ErrorXML, this.strdict_AdditionalInfo, ErrorType.Critical);
                        engineError.AppendError("DAMENGINE_SECTION_COPYSECTIONSFAILED",
                                                        this.GetType().ToString(), "CopySectionAndItsSubSections", (XmlNode)null, this.strdict_AdditionalInfo, (Exception)null, ErrorXML);
                        return engineError.ErrorCollectionXML;
                    }

                    #endregion

                    // Marked Done once the section itself exists; later failures for its assets,
                    // collections or sub-sections are appended as errors but do not change this
                    // status.
                    CommonFunctionsObj.UpdateJobDetailsStatus( JobDetailsID, "Done");
                    sbFilterClause.Remove(0, sbFilterClause.Length);
                    // The filter pairs the source parent with the root selection: SubSectionID 15
                    // and SelectedSectionID 7 give "JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and
                    // PARENTSECTIONID=15 and ROOTSECTIONID=7]"; the values are unquoted, so XPath
                    // compares them as numbers.
                    sbFilterClause.AppendFormat("JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID, SelectedSectionID );
                    DigitalAssetNodes = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(sbFilterClause.ToString());

                    if (DigitalAssetNodes.Count > 0)
                    {
                        // Assets go into the new section by its new ID, and the new section's PATH
                        // is passed so their paths can be built under it.
                        ErrorXML = CopyDigitalAssets(TargetSectionIDRead.ToString(), TargetSectionPath, TargetVaultNode,
                                                DigitalAssetNodes, true, TargetSectionNode.SelectSingleNode("PATH").InnerText,
                                                ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
                        // An asset copy failure is recorded, and the collections and sub-sections
                        // are still copied.
                        if (null != ErrorXML)
                        {
                            engineError.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETSFAILED",
                                                             this.GetType().ToString(), "CopySectionAndItsSubSections", null, ErrorXML);
                        }
                    }
                    sbFilterClause.Remove(0, sbFilterClause.Length);
                    sbFilterClause.AppendFormat("JOBDETAILS[ENTITYTYPENAME='COLLECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID, SelectedSectionID);
                    CollectionNodes = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(sbFilterClause.ToString());

                    if (CollectionNodes.Count > 0)
                    {
                        // Collections are attached to the new section the same way as assets, but
                        // without the vault node or CopyXMLDoc.
                        ErrorXML = CopyCollections(TargetSectionIDRead.ToString(), TargetSectionPath,
                                                CollectionNodes, true, TargetSectionNode.SelectSingleNode("PATH").InnerText, ref CatalogJobDetailsXMLDoc);
                        if (null != ErrorXML)
                        {
                            engineError.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED",
                                                            this.GetType().ToString(), "CopySectionAndItsSubSections", null, ErrorXML);
                        }
                    }
                    sbFilterClause.Remove(0, sbFilterClause.Length);
                    // The filter selects the ENTITYID children, so each match's parent is read
                    // below to get the child's own JOBDETAILSID.
                    sbFilterClause.AppendFormat("JOBDETAILS[ENTITYTYPENAME='SECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]/ENTITYID", SubSectionID, SelectedSectionID);
                    SubsectionNodes = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(sbFilterClause.ToString());
                    foreach (XmlNode node in SubsectionNodes)
                    {
                        // Recursion makes the new section the target and its new path the target
                        // path, while SectionID and SelectedSectionID pass through unchanged, so
                        // the ROOTSECTIONID filter holds at every depth.
                        ErrorXML = CopySectionAndItsSubSections(VaultID, TargetSectionIDRead.ToString(), sbStringBuilder.ToString(), TargetVaultNode,
                                                                    SectionID, node.InnerText, SelectedSectionID,
                                                                    RelationshipTypeNodes, node.ParentNode.SelectSingleNode("JOBDETAILSID").InnerText,
                                                                    ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
                        // A failed child is recorded, and its siblings are still copied.
                        if (!string.IsNullOrEmpty(ErrorXML))
                        {
                            engineError.AppendError("DAMENGINE_SECTION_COPYSECTIONSFAILED",
                                                        this.GetType().ToString(), "CopySectionAndItsSubSections", null, ErrorXML);
                        }
                    }
                }
                else
                {
                    // Reached when the section is missing or marked deleted; it is logged against
                    // this job detail without changing its status.
                    CommonFunctionsObj.FormExtraInformationNode(SubSectionID, "Section not Found", "Section not Found");
                    sbExtInfo.Remove(0, sbExtInfo.Length);
                    sbExtInfo.AppendFormat("Source Section: {0} TargetSection: {1}. Message: Section not found.",
                                                        SourceSectionPath, TargetSectionPath);
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_SECTIONNOTFOUND", JobDetailsID, sbExtInfo.ToString(),
                                                          null, null, ErrorType.Critical);
                    engineError.AppendError("DAMENGINE_SECTION_SECTIONNOTFOUND",
                                                this.GetType().ToString(), "CopySectionAndItsSubSections", CommonFunctionsObj.ExtraInformationNode, (Exception)null, (string)null);
                    return engineError.ErrorCollectionXML;
                }

                // Returns the errors gathered from the asset, collection and sub-section copies.
                return engineError.ErrorCollectionXML;
            }
            catch( Exception Ex)
            {
                // Any exception, including one from a missing node in the XML rewrite, ends this
                // section's copy and is logged as Critical against its job detail.
                this.strdict_AdditionalInfo.Clear();
                this.strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);
                sbExtInfo.Remove(0, sbExtInfo.Length);
                sbExtInfo.AppendFormat("Exception thrown while copying Sections. Message : {0}", Ex.Message);
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, sbExtInfo.ToString(), null, this.strdict_AdditionalInfo, ErrorType.Critical);
                engineError.AppendError("DAMENGINE_SECTION_COPYSECTIONFAILED", this.GetType().ToString(), "CopySections", Ex, null);
                return engineError.ErrorCollectionXML;
            }
        }
        #endregion
    }
}
