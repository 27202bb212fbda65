using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Xml.Xsl;
using Welbeza.Services.Common;
using Welbeza.Services.Caching;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Framework;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.InfrastructureEngine
{

    /// <summary>
    /// Derives from ALBaseEngine, whose UserID, Language, TenantName, SessionID and SolutionName
    /// members feed the search session info, the OM calls and the business events raised here.
    /// </summary>
    public class BatchUpdateEntityFacets : ALBaseEngine
    {

        #region CONSTRUCTORS

        public BatchUpdateEntityFacets()
        {
            
            // Every constructor creates the error collector, so the catch block of
            // BatchUpdateEntityFacetInstances can append to it even when no update helper has run.
            ALEngineErrorObj = new ALEngineError();
        }

        /// <summary>
        /// User, language and tenant passed to the base class become the session info of every
        /// search, named hierarchy lookup and OM call the class makes.
        /// </summary>
        public BatchUpdateEntityFacets(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            
            ALEngineErrorObj = new ALEngineError();
        }

        /// <summary>
        /// The SessionID given here is later passed to InfrastructureEngineClass and
        /// BusinessEvent.AppendChangeByRelationship after each successful instance update.
        /// </summary>
        public BatchUpdateEntityFacets(ulong SessionID, ulong UserID, string Language, string TenantName)
            : base(SessionID, UserID, Language, TenantName)
        {
            
            ALEngineErrorObj = new ALEngineError();
        }

        #endregion CONSTRUCTORS

        #region CLASS MEMBERS
        /// <summary>
        /// Same named hierarchy name as the literal that getNamedHierarchyValues passes to
        /// NHEngine; that hierarchy supplies the job status names.
        /// </summary>
        const string BatchJObStatusNamedHierarchy = "BATCHUPDATEJOBSTATUS";
        
        /// <summary>
        /// Shared error collector: UpdateEntityFacetInstances replaces it with a fresh instance and
        /// appends to it, so its entries are still present if the public method's catch block
        /// appends afterwards; UpdateEntityInstances uses a local of the same name instead.
        /// </summary>
        private ALEngineError ALEngineErrorObj;
        /// <summary>
        /// Entity name read from ENTITYNAME in the job input; used as written for element tags and
        /// upper-cased for collection and row steps in XPath.
        /// </summary>
        private string str_EntityType;
        /// <summary>
        /// Key field name read from PRIMARYKEY; it is an element name in update XML and,
        /// upper-cased, the field tested in XPath predicates.
        /// </summary>
        private string str_PrimaryKey;
        /// <summary>
        /// Empty string means no timestamp field is added; GetAuditFieldsForUpdate tests it with
        /// IsNullOrEmpty.
        /// </summary>
        private string str_LastUpdatedOnField = "";
        /// <summary>
        /// Empty string turns off both the last-updated-by search selection and the relation swap
        /// in GetAuditFieldsForUpdate.
        /// </summary>
        private string str_LastUpdatedByRelationName = "";
       
        #endregion CLASS MEMBERS

        #region PROPERTIES

         /// <summary>
         /// Set by GetEntityInstancesForUpdate; for an entity named Asset the code writes tags such
         /// as &lt;Asset&gt; and queries paths such as ASSETCOLLECTION/ASSET.
         /// </summary>
         public string EntityType
        {
            get { return str_EntityType; }
            set { str_EntityType = value; }
        }

        
        /// <summary>
        /// With EntityType Asset and key AssetId, the update input for id 42 starts
        /// &lt;Asset&gt;&lt;AssetId&gt;42&lt;/AssetId&gt;.
        /// </summary>
        public string PrimaryKey
        {
            get { return str_PrimaryKey; }
            set { str_PrimaryKey = value; }
        }

        /// <summary>
        /// Relationship through which the last modifier's USERID is read and, when it differs from
        /// the current user, replaced.
        /// </summary>
        public string LastUpdatedByRelation
        {
            get { return str_LastUpdatedByRelationName; }
            set { str_LastUpdatedByRelationName = value; }
        }

        /// <summary>
        /// Field that receives the GetDateXML timestamp on each instance update whenever the name
        /// is non-empty.
        /// </summary>
        public string LastUpdatedOnField
        {
            get { return str_LastUpdatedOnField; }
            set { str_LastUpdatedOnField = value; }
        }
        #endregion PROPERTIES

        #region PUBLIC METHODS
        /// <summary>
        /// This method will first fetch the batch update job referred by the job id.
        /// It will then extract the entity instance info from the job input xml and update each of the entity instances.
        /// Once all entities are updated it will store the job status and the job result in the batch update job.
        /// </summary>
        /// <returns>Error XMl if any entity record is failed</returns>
        public string BatchUpdateEntityFacetInstances(string JobInfoXML)
        {
            XPathDocument xmldoc_Job = null;
            XPathNavigator xpNav_JobInfo = null;
            XPathNavigator xpNav_BatchUpdateJobDetails = null;
            XPathNavigator xpNav_JobInputXML = null;
            string str_BatchUpdateJobID = null;
            ArrayList EntityInstanceIDs = null;
            string ReturnErrorXML = null;
            XPathNodeIterator xpNI_FacetDetailsCollection = null;
            XPathNodeIterator xpNI_EntityDetailCollection = null;
            string str_ExceptionMessage = null;
            string str_InnerXML = null;
            // failureCnt and EntityInstanceStatus are filled by reference by whichever update
            // method runs, and they later decide the job's overall status.
            int failureCnt = 0;
            Dictionary<string, string> EntityInstanceStatus = null;
            try
            {
                // The incoming XML is expected to carry the job id at
                // EXTRAINFORMATION/BATCHUPDATEJOB/JOBID under its root.
                xmldoc_Job = new XPathDocument(new StringReader(JobInfoXML));
                xpNav_JobInfo = xmldoc_Job.CreateNavigator();
                xpNav_BatchUpdateJobDetails = xpNav_JobInfo.SelectSingleNode("EXTRAINFORMATION/BATCHUPDATEJOB");
                if (xpNav_BatchUpdateJobDetails != null)
                {
                    str_BatchUpdateJobID = xpNav_BatchUpdateJobDetails.SelectSingleNode("JOBID").Value;
                }
                // Without a job id the navigator still points at the job info node, so the later
                // JOBINPUTXML lookup along the search-output path finds nothing unless that node
                // has the same structure, and the invalid-input error follows.
                if (!string.IsNullOrEmpty(str_BatchUpdateJobID))
                {

                    // Replaces the navigator with the root of the job search output; the helper's
                    // returned error string is not checked here, and on a search error the
                    // navigator keeps its current node.
                    GetBatchUpdateJobDetails(str_BatchUpdateJobID, ref xpNav_BatchUpdateJobDetails);
                }
                if (xpNav_BatchUpdateJobDetails != null)
                {
                     
                    // The path is relative to the search output root: the search returns a
                    // BATCHUPDATEJOBCOLLECTION row whose JOBINPUTXML field holds the job input as
                    // child elements.
                    xpNav_JobInputXML = xpNav_BatchUpdateJobDetails.SelectSingleNode("BATCHUPDATEJOBCOLLECTION/BATCHUPDATEJOB/JOBINPUTXML");
                    if (xpNav_JobInputXML != null)
                    {
                        // Besides filling the id list, this sets EntityType, PrimaryKey and the
                        // two audit settings that all later steps read.
                        GetEntityInstancesForUpdate(xpNav_JobInputXML, ref EntityInstanceIDs);
                    }
                    // The null test comes first so EntityInstanceIDs, which is still null when
                    // JOBINPUTXML is missing, is not dereferenced; a job input that lists no
                    // instances takes the same path.
                    if (xpNav_JobInputXML == null || EntityInstanceIDs.Count == 0)
                    {
                        str_ExceptionMessage = Welbeza.Localization.GetStringByPath("ALErrorResource", this.TenantName, this.Language, "ERR_BatchUpdateJob_InvalidXML");
                        Exception ex = new Exception(str_ExceptionMessage);
                        ReturnErrorXML = ALEngineError.PrepareExceptionXML(ex);
                        // Marks the job before throwing: with this error XML and a null or empty
                        // id list, updateBatchJobStatus picks the Error status and stores the
                        // error as the job result, and passing "" leaves out the job input copy.
                        updateBatchJobStatus(ReturnErrorXML, str_BatchUpdateJobID, EntityInstanceIDs, 0, "");
                        // Caught by the catch block below, which turns it into the returned error
                        // collection.
                        throw ex;
                    }


                    // Any FACETDETAILS element selects the facet path, where ENTITYDETAILS is
                    // optional; without facets ENTITYDETAILS must be present.
                    xpNI_FacetDetailsCollection = xpNav_JobInputXML.Select("BATCHUPDATE/FACETDETAILS");
                    // Created here and filled by reference, keyed by instance id, with values
                    // Completed, Error or Completed with errors.
                    EntityInstanceStatus = new Dictionary<string, string>();
                    if (xpNI_FacetDetailsCollection.Count == 0)
                    {
                        xpNI_EntityDetailCollection = xpNav_JobInputXML.Select("BATCHUPDATE/ENTITYDETAILS");

                        if (xpNI_EntityDetailCollection.Count > 0)
                        {
                            ReturnErrorXML = UpdateEntityInstances(EntityInstanceIDs, xpNav_JobInputXML, ref failureCnt, ref EntityInstanceStatus);
                        }
                        else
                        {
                            // A job input with neither FACETDETAILS nor ENTITYDETAILS has nothing
                            // to write, so it is failed the same way as missing input.
                            str_ExceptionMessage = Welbeza.Localization.GetStringByPath("ALErrorResource", this.TenantName, this.Language, "ERR_BatchUpdateJob_InvalidXML");
                            Exception ex = new Exception(str_ExceptionMessage);
                            ReturnErrorXML = ALEngineError.PrepareExceptionXML(ex);
                            updateBatchJobStatus(ReturnErrorXML, str_BatchUpdateJobID, EntityInstanceIDs, 0, "");
                            throw ex;
                        }
                    }
                    else
                    {
                        // Also applies any ENTITYDETAILS fields, sending them together with the
                        // facet changes in a single update per instance.
                        ReturnErrorXML = UpdateEntityFacetInstances(EntityInstanceIDs, xpNav_JobInputXML, ref failureCnt, ref EntityInstanceStatus);
                 
                    }
                    // Produces the JOBINPUTXML element with a BATCHUPDATESTATUS child under each
                    // instance row that received a status.
                    str_InnerXML = addStatusNode(xpNav_JobInputXML, EntityInstanceStatus);
                    // Saves status, result and annotated input in one UPDATEDATA call; a non-null
                    // return means that save failed.
                    string str_StatusErrorXML = updateBatchJobStatus(ReturnErrorXML, str_BatchUpdateJobID, EntityInstanceIDs, failureCnt, str_InnerXML);
                    // A failed status save is reported only when the updates produced no error
                    // text, so update errors take precedence in the return value.
                    if (str_StatusErrorXML != null && string.IsNullOrEmpty(ReturnErrorXML))
                    {
                        ReturnErrorXML = str_StatusErrorXML;
                    }
                    
                }
                else 
                {
                    // Reached only when the job info XML had no EXTRAINFORMATION/BATCHUPDATEJOB
                    // node, because GetBatchUpdateJobDetails never sets the navigator to null; no
                    // job status is written on this path.
                    str_ExceptionMessage = Welbeza.Localization.GetStringByPath("ALErrorResource", this.TenantName, this.Language, "ERR_BatchUpdateJob_InvalidJOBXML");
                    Exception ex = new Exception(str_ExceptionMessage);
                     
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                // Every exception, including those thrown above after their status save, ends
                // here: it is logged for the tenant, appended to the shared collector, and the
                // collection is returned instead of rethrown.
                ReturnErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName,ReturnErrorXML);
                ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_BATCHUPDATEENTITYFACETINSTANCESINJOB_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(),
                              "BatchUpdateEntityFacetInstances", ex, null);
                // Replaces the single exception XML with the collector's combined XML, which can
                // also hold entries appended earlier by UpdateEntityFacetInstances.
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                
                return ReturnErrorXML;
               

            }
            // On normal completion this is the update method's error collection XML, or the
            // status-save error when the updates left it empty.
            return ReturnErrorXML;

            
        }
        
        #endregion PUBLIC METHODS

        #region PRIVATE METHODS
        /// <summary>
        /// This function loads the batch update job referred by the job id.
        /// </summary>
        /// <param name="str_BatchUpdateJobID"></param>
        private string GetBatchUpdateJobDetails(string str_BatchUpdateJobID, ref XPathNavigator xpNav_BatchUpdateJobDetails)
        {   

            WelbezaSearch WelbezaSearchObj = null;
            string str_SearchXML = null;
            string SearchOutputXml = null;
            XPathDocument xPathDoc = null;
            
            string ErrorXML = null;

            #region SearchXML

            // Searches the BATCHUPDATEJOB entity with authorization turned off and one
            // case-insensitive EQUALTO filter on JOBID, selecting the job fields including
            // JOBINPUTXML and JOBRESULTXML; session attributes come from the base class.
            str_SearchXML = @"<SEARCH>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETOBJECT>BATCHUPDATEJOB</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='" + this.Language + "' TenantName='" + this.TenantName + "' UserID='" + this.UserID + @"'/>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>JOBID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + str_BatchUpdateJobID + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                               
                                            </FILTER>
                                        </FILTERLIST>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>JOBID</FIELDNAME>
                                                <ALIAS>JOBID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>JOBNUMBER</FIELDNAME>
                                                <ALIAS>JOBNUMBER</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>JOBTYPE</FIELDNAME>
                                                <ALIAS>JOBTYPE</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>JOBSTATUS</FIELDNAME>
                                                <ALIAS>JOBSTATUS</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>CREATEDON</FIELDNAME>
                                                <ALIAS>CREATEDON</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>JOBINPUTXML</FIELDNAME>
                                                <ALIAS>JOBINPUTXML</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>JOBRESULTXML</FIELDNAME>
                                                <ALIAS>JOBRESULTXML</ALIAS>
                                            </EXPRESSION>
                                             <EXPRESSION>
                                                <FIELDNAME>PROCESSEDON</FIELDNAME>
                                                <ALIAS>PROCESSEDON</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                    </TARGETENTITY>
                                </SEARCH>";
            #endregion SearchXML

            WelbezaSearchObj = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
            // The search result arrives through the ref argument; a non-null return is error XML
            // from the search.
            ErrorXML = WelbezaSearchObj.GetHierarchialData(str_SearchXML, ref SearchOutputXml);

            // On error the ref navigator is left untouched, so the caller keeps the navigator it
            // passed in.
            if (ErrorXML != null)
            {
                return ErrorXML;
            }

            // The navigator handed back is the document root, which is why the caller's next path
            // begins with BATCHUPDATEJOBCOLLECTION.
            xPathDoc = new XPathDocument(new StringReader(SearchOutputXml));
            xpNav_BatchUpdateJobDetails = xPathDoc.CreateNavigator();
            // Always null here, since the error case has already returned.
            return ErrorXML;
        }


         /// <summary>
         /// Reads the ENTITYINSTANCECOLLECTION block of the job input; the instance fields it sets
         /// are shared state that the update, search and status helpers read afterwards, so it must
         /// run before them.
         /// </summary>
         private void GetEntityInstancesForUpdate(XPathNavigator xpNav_JobInputXML, ref ArrayList EntityInstanceIDs)
        {
            XPathNavigator xpNav_EntityInstanceCllxn = null;
            XPathNavigator xpNav_EntityInstance = null;
            XPathNodeIterator xpNI_EntityIntances = null;
            // A fresh empty list is assigned before anything else, so the caller can test Count
            // whenever JOBINPUTXML exists, even when the collection block is missing.
            EntityInstanceIDs = new ArrayList();
            xpNav_EntityInstanceCllxn = xpNav_JobInputXML.SelectSingleNode("BATCHUPDATE/ENTITYINSTANCECOLLECTION");
            if (xpNav_EntityInstanceCllxn != null)
            {
                // ENTITYNAME and PRIMARYKEY are read without a presence check, while the two audit
                // children below are optional.
                this.EntityType = xpNav_EntityInstanceCllxn.SelectSingleNode("ENTITYNAME").Value;
                this.PrimaryKey = xpNav_EntityInstanceCllxn.SelectSingleNode("PRIMARYKEY").Value;
                // When an optional child is missing the property keeps its current value, which is
                // the empty string on a new object.
                if (xpNav_EntityInstanceCllxn.SelectSingleNode("LASTUPDATEDONFIELD") != null)
                    this.LastUpdatedOnField = xpNav_EntityInstanceCllxn.SelectSingleNode("LASTUPDATEDONFIELD").Value;
                if (xpNav_EntityInstanceCllxn.SelectSingleNode("LASTUPDATEDBYRELATION") != null)
                   this.LastUpdatedByRelation = xpNav_EntityInstanceCllxn.SelectSingleNode("LASTUPDATEDBYRELATION").Value;
                // With ENTITYNAME Asset and PRIMARYKEY AssetId this selects
                // ENTITYCOLLECTION/ASSETCOLLECTION and then Asset/ASSETID: the collection name is
                // upper-cased, the row element keeps the given case and the key element is
                // upper-cased.
                xpNI_EntityIntances = xpNav_EntityInstanceCllxn.SelectSingleNode("ENTITYCOLLECTION/" + EntityType.ToUpper() + "COLLECTION").Select(EntityType + "/" + PrimaryKey.ToUpper());
                if (xpNI_EntityIntances.Count > 0)
                {
                    while (xpNI_EntityIntances.MoveNext())
                    {
                        xpNav_EntityInstance = xpNI_EntityIntances.Current;
                        if (xpNav_EntityInstance != null)
                        {
                            // Ids are stored as text in document order; a repeated id is stored
                            // twice, and the status dictionary's Add then throws when the second
                            // one is recorded.
                            EntityInstanceIDs.Add(xpNav_EntityInstance.Value);
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Applies one set of ENTITYDETAILS field values to every instance, with one OM UPDATEDATA
        /// call per instance, recording a status for each and counting OM failures in failureCnt.
        /// </summary>
        private string UpdateEntityInstances(ArrayList EntityInstances, XPathNavigator xpNav_JobInputXML, ref int failureCnt, ref Dictionary<string, string> EntityInstancesStatus)
          {
              string ReturnValue = null;
              string ErrorXml = null;
              string str_OmPipeErrorXML = null;
              string str_EntityInstanceIDs = null;
              string Separator = null;
              string LastModifiedUserID = null;
              // Local collector that hides the field of the same name, so errors gathered here
              // reach the caller only through the returned XML.
              ALEngineError ALEngineErrorObj = null;
              
              ALEngineErrorObj = new ALEngineError();
              // Reset because the caller's counter is passed in by reference.
              failureCnt = 0;
              

              string XMLforAudit = null;
              // The last-updated-by search runs only when a relation name is configured; its
              // output lets GetAuditFieldsForUpdate compare each instance's last modifier with the
              // current user.
              if (!string.IsNullOrEmpty(this.LastUpdatedByRelation))
              {
                  #region SyntxOutput
                   
                  // Selects the primary key on the entity and USERID through the last-updated-by
                  // relationship; the filter and closing tags are appended once the id list is
                  // built.
                  string Syntxoutput = @"<SEARCH>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETOBJECT>" + EntityType + @"</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='" + this.Language + "' TenantName='" + this.TenantName + "' UserID='" + this.UserID + @"'/>
                                    <SELECTLIST> 
                                    <EXPRESSION>
                                       <FIELDNAME>" + PrimaryKey + @"</FIELDNAME> 
                                       <ALIAS>" + PrimaryKey + @"</ALIAS> 
                                       </EXPRESSION>      
                                     </SELECTLIST>              
                                    <TARGETENTITY>
                                     <RELATIONSHIP NAME='" + this.LastUpdatedByRelation + @"'>
                                    <SELECTLIST>
                                        <EXPRESSION>
			                                <FIELDNAME>USERID</FIELDNAME>
			                                <ALIAS>USERID</ALIAS>
		                                </EXPRESSION>
                                     </SELECTLIST>     
                                     </RELATIONSHIP> ";
                  #endregion SyntxOutput
                  // Joins the ids with commas: for 7, 8 and 9 the first pass appends a null
                  // separator, which concatenates as nothing, and the result is 7,8,9.
                  foreach (string Entityinstance in EntityInstances)
                  {
                      str_EntityInstanceIDs = str_EntityInstanceIDs + Separator + Entityinstance;
                      if (str_EntityInstanceIDs.Length > 0)
                          Separator = ",";
                  }

                  
                  // One IN filter on the primary key limits the search to the job's instances;
                  // this also closes TARGETENTITY and SEARCH.
                  Syntxoutput = Syntxoutput + "<FILTERLIST><FILTER>" +
                  "<EXPRESSION>" + PrimaryKey + "</EXPRESSION>" +
                  "<OPERATOR>IN</OPERATOR>" +
                  "<EXPRESSIONVALUE>" + str_EntityInstanceIDs + "</EXPRESSIONVALUE>" +
                  "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                  "<FILTERID>999</FILTERID>" +
                  "</FILTER></FILTERLIST>" +
                  "</TARGETENTITY></SEARCH>";
                  WelbezaSearch WelbezaSearchObj = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                  // The search output is written into str_OmPipeErrorXML, which
                  // GetAuditFieldsForUpdate then reads as search output; the value this call
                  // returns is not kept.
                  WelbezaSearchObj.GetHierarchialData(Syntxoutput, ref str_OmPipeErrorXML);
              }
               

              // Non-null here because the caller only takes this path after finding
              // BATCHUPDATE/ENTITYDETAILS.
              XPathNavigator xpNav_JobDetailInputXML = xpNav_JobInputXML.SelectSingleNode("BATCHUPDATE/ENTITYDETAILS");
              XPathNodeIterator xpNI_EntityDetailCollection = xpNav_JobDetailInputXML.Select("FIELDCOLLECTION/FIELD");
              XPathNavigator xPathDetailField = null;
              StringBuilder strBuilder_EntityDetails = null;
              // The field fragment is built once and reused for every instance: a FIELD with
              // FIELD_NAME STATUS and FIELD_VALUE Open becomes <STATUS>Open</STATUS>; the value is
              // copied as inner XML so markup inside it is kept, and FIELD nodes missing either
              // child are skipped.
              if (xpNI_EntityDetailCollection.Count > 0)
              {
                  strBuilder_EntityDetails = new StringBuilder();
                  while (xpNI_EntityDetailCollection.MoveNext())
                  {
                      xPathDetailField = xpNI_EntityDetailCollection.Current;
                      if (xPathDetailField.SelectSingleNode("FIELD_NAME") != null && xPathDetailField.SelectSingleNode("FIELD_VALUE") != null)
                      {
                          string EntityField = xPathDetailField.SelectSingleNode("FIELD_NAME").Value;
                          strBuilder_EntityDetails.Append("<" + EntityField + ">");
                          strBuilder_EntityDetails.Append(xPathDetailField.SelectSingleNode("FIELD_VALUE").InnerXml);
                          strBuilder_EntityDetails.Append("</" + EntityField + ">");
                      }
                  }
              }


              // Each instance gets its own input made of the entity tag, the key element, the
              // shared fields and then the audit fields.
              foreach (string Entityinstance in EntityInstances)
              {
                  StringBuilder strBuilder_EntityInputXML = new StringBuilder();
                  strBuilder_EntityInputXML.Append("<" + this.EntityType + ">");
                  strBuilder_EntityInputXML.Append("<" + this.PrimaryKey + ">");
                  strBuilder_EntityInputXML.Append(Entityinstance);
                  strBuilder_EntityInputXML.Append("</" + this.PrimaryKey + ">");
                  if (strBuilder_EntityDetails != null)
                  {
                      strBuilder_EntityInputXML.Append(strBuilder_EntityDetails.ToString());
                  }
                  // Also sets LastModifiedUserID by reference, which the success branch below
                  // compares with the current user.
                  XMLforAudit = GetAuditFieldsForUpdate(Entityinstance, str_OmPipeErrorXML, ref LastModifiedUserID);
                  if (!string.IsNullOrEmpty(XMLforAudit))
                  {
                      strBuilder_EntityInputXML.Append(XMLforAudit);
                  }
                  strBuilder_EntityInputXML.Append("</" + this.EntityType + ">");
                  // One queue holding a single ENTITY UPDATEDATA operation per instance, so an OM
                  // failure is recorded against that instance alone and the loop continues.
                  OperationQueue OQInstance = new OperationQueue(false);
                  Operation OperationInstance = new Operation("ENTITY", "UPDATEDATA");
                  OperationInstance.AddParameter("INPUTXML", strBuilder_EntityInputXML.ToString());
                  OQInstance.AddOperation(OperationInstance);
                  string str_OMPipeInputXml = OQInstance.Xml;
                  OMInterface ObjOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                  // A null result means success; anything else is error XML from the OM pipe.
                  ReturnValue = ObjOMInterface.Execute(ref str_OMPipeInputXml);

                  // The failed instance's OM error XML goes into the local collector and the
                  // failure is counted.
                  if (ReturnValue != null)
                  {
                      ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_BATCHUPDATEENTITYFACETINSTANCESINJOB_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(),
                              "UpdateEntityInstances", null, ReturnValue);
                      failureCnt++;
                  }
                  else
                  {
                      // The queue XML is cut down to the part between the entity's own tags and
                      // rewrapped, giving the change XML used for relationship processing and the
                      // business event.
                      string str_OpOutput = OQInstance.Xml;
                      str_OpOutput = ALCommon.GetInnerValue(ref str_OpOutput, "<" + EntityType + ">", "</" + EntityType + ">");
                      str_OpOutput = "<" + EntityType + ">" + str_OpOutput + "</" + EntityType + ">";
                      // When the last modifier already is the current user,
                      // GetAuditFieldsForUpdate emitted no relation swap, so the relation is added
                      // to the change XML here so the event still carries the user.
                      if (LastModifiedUserID == this.UserID.ToString())
                      {
                          string str_LastUpdatedBy = "<" + LastUpdatedByRelation + " TYPE='RELATION'>"
                                            + this.UserID + "</" + LastUpdatedByRelation + ">";
                          str_OpOutput = ALCommon.InsertBefore(ref str_OpOutput, "</" + EntityType + ">", ref str_LastUpdatedBy);

                      }
                      // The change XML is first adjusted for relationships and then appended as a
                      // business event with the session, user and current time.
                      InfrastructureEngineClass infraEngine = new InfrastructureEngineClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                      infraEngine.ProcessChangeXMLForRelationship("ENTITY", EntityType, ref str_OpOutput);

                      BusinessEvent.AppendChangeByRelationship(SessionID.ToString(), UserID.ToString(), TenantName, Language, this.SolutionName
                          , null, null, null, UserID.ToString(), DateTime.Now, str_OpOutput, null, "INNERXML", null, true, null);
                  }

                  // Status follows the OM result only; Dictionary.Add throws for an id already
                  // present, and the public method's catch turns that into an error result.
                  if (!string.IsNullOrEmpty(ReturnValue))
                  {
                      EntityInstancesStatus.Add(Entityinstance, "Error");
                  }
                  else
                  {
                      EntityInstancesStatus.Add(Entityinstance, "Completed");    
                  }
              }
               
              // The caller treats a non-empty result as errors when it chooses the job status.
              ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
              return ErrorXml;
          }

        /// <summary>
        /// Copies the job input into an editable XmlDocument, since the XPathDocument behind the
        /// navigator cannot be edited, and adds a BATCHUPDATESTATUS child to the row of each
        /// instance in the status map.
        /// </summary>
        private string addStatusNode(XPathNavigator xpNav_JobInputXML, Dictionary<string, string> EntityStatusInstances)
        {

            XPathNodeIterator xpNI_EntityInstanceCollection;
            XPathNavigator xpNav_EntityInstanceCllxn;
            XmlDocument xmlDoc = new XmlDocument();
            // OuterXml includes the JOBINPUTXML element itself, which is why the path below starts
            // with JOBINPUTXML.
            xmlDoc.LoadXml(xpNav_JobInputXML.OuterXml);
            XPathNavigator xpNav_JobInput = xmlDoc.CreateNavigator();
            string str_Status=null;
            foreach (string entInst in EntityStatusInstances.Keys)
            {
                str_Status =(string) EntityStatusInstances[entInst];
                
                // The id goes into the predicate unquoted: for Asset, AssetId and id 42 the query
                // is Asset[ASSETID=42] under ASSETCOLLECTION, so numeric ids compare as numbers.
                xpNI_EntityInstanceCollection = xpNav_JobInput.SelectSingleNode("JOBINPUTXML/BATCHUPDATE/ENTITYINSTANCECOLLECTION/ENTITYCOLLECTION/" + EntityType.ToUpper() + "COLLECTION")
                    .Select(EntityType + "[" + PrimaryKey.ToUpper() + "=" + entInst + "]");
                // Ids with no matching row are skipped; when several rows match, only the first
                // receives the status.
                if (xpNI_EntityInstanceCollection.Count > 0)
                {
                    xpNI_EntityInstanceCollection.MoveNext();
                    xpNav_EntityInstanceCllxn =xpNI_EntityInstanceCollection.Current;
                    
                    // Empty prefix and namespace with the status as text, giving for example
                    // <BATCHUPDATESTATUS>Completed</BATCHUPDATESTATUS>.
                    xpNav_EntityInstanceCllxn.AppendChildElement("","BATCHUPDATESTATUS","",str_Status);
                }
            }
            // The returned string is embedded whole inside the job update by updateBatchJobStatus.
            return xmlDoc.OuterXml;
        }

      


        /// <summary>
        /// Builds a BATCHUPDATEJOB update holding the job id, a status name from the named
        /// hierarchy, the error XML as result when there are errors, the processing time and the
        /// annotated job input, and saves it with one OM UPDATEDATA call.
        /// </summary>
        private string updateBatchJobStatus(string ReturnErrorXML, string str_BatchUpdateJobId, ArrayList EntityInstances, int failureCnt,string JobInputXml)
		{
                #region UPDATE_STATUS

				string str_InputXml="<BATCHUPDATEJOB>";
				str_InputXml = str_InputXml +  "<JOBID>"+str_BatchUpdateJobId+"</JOBID>";
            string status = null;
            string str_NamedHierarchVal = null;
            XPathDocument doc = null;
            string NHName = null;
            XPathNavigator nav = null;
            XPathNavigator xpNav_NH = null;
            XPathNodeIterator xpNI_NHCollection=null;
 
            // Status names come from the BATCHUPDATEJOBSTATUS hierarchy; the helper's error return
            // is not checked, and a null result leaves the node iterator null.
            getNamedHierarchyValues(ref str_NamedHierarchVal);
            if (str_NamedHierarchVal != null)
            {
                doc = new XPathDocument(new StringReader(str_NamedHierarchVal));
                nav = doc.CreateNavigator();
                xpNI_NHCollection = nav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
            }

            // Full success: empty error XML and no failures picks the value named Completed; if no
            // value has exactly that name, status stays null and the JOBSTATUS element is written
            // empty.
            if (string.IsNullOrEmpty(ReturnErrorXML) && failureCnt==0)
            {
                if (xpNI_NHCollection.Count > 0)
                {
                    while (xpNI_NHCollection.MoveNext())
                    {
                        xpNav_NH = xpNI_NHCollection.Current;
                        NHName = xpNav_NH.SelectSingleNode("NAME").Value;
                        if (NHName.Equals("Completed"))
                        {
                            status = NHName;
                            break;


                        }
                    }
                }
                str_InputXml = str_InputXml + "<JOBSTATUS>" + status + "</JOBSTATUS>";

               
            }
            else
            {
                // Total failure: error XML with a null or empty id list, or with every instance
                // failed, picks Error; for 3 instances and failureCnt 3 the job is marked Error.
                if (!string.IsNullOrEmpty(ReturnErrorXML) && (EntityInstances == null || (EntityInstances.Count == failureCnt) || EntityInstances.Count==0))
                {
                    
                    if (xpNI_NHCollection.Count > 0)
                    {
                        while (xpNI_NHCollection.MoveNext())
                        {
                            xpNav_NH = xpNI_NHCollection.Current;
                            NHName = xpNav_NH.SelectSingleNode("NAME").Value;
                            if (NHName.Equals("Error"))
                            {
                                status = NHName;
                                break;


                            }
                        }
                    }
					str_InputXml = str_InputXml + "<JOBSTATUS>" + status + "</JOBSTATUS>";
                   // The error XML is inserted as raw markup, so the job result holds the error
                   // collection itself.
                   str_InputXml = str_InputXml + "<JOBRESULTXML>" + ReturnErrorXML + "</JOBRESULTXML>";
                   
                }
                else if (!string.IsNullOrEmpty(ReturnErrorXML) && (EntityInstances.Count != failureCnt))
                {
                    
                    // Partial failure: error XML with fewer failures than instances, such as 1 of
                    // 3, picks the value named Completed with errors and also stores the error XML
                    // as the result.
                    if (xpNI_NHCollection.Count > 0)
                    {
                        while (xpNI_NHCollection.MoveNext())
                        {
                            xpNav_NH = xpNI_NHCollection.Current;
                            NHName = xpNav_NH.SelectSingleNode("NAME").Value;
                            if (NHName.Equals("Completed with errors"))
                            {
                                status = NHName;
                                break;


                            }
                        }
                    }
					str_InputXml = str_InputXml + "<JOBSTATUS>" + status + "</JOBSTATUS>";
                    str_InputXml = str_InputXml + "<JOBRESULTXML>" + ReturnErrorXML + "</JOBRESULTXML>";

                }
            }
                       
            // PROCESSEDON is written in every case, including when the error XML is empty but
            // failureCnt is non-zero and none of the branches above added a status.
            str_InputXml = str_InputXml + "<PROCESSEDON>" + GetDateXML() + "</PROCESSEDON>";
            // Empty on the early failure paths, where no annotated input exists, so no JOBINPUTXML
            // is sent then.
            if (!string.IsNullOrEmpty(JobInputXml))
            {
                str_InputXml += JobInputXml;
            }

            str_InputXml += "</BATCHUPDATEJOB>";
			OperationQueue OQInstance = new OperationQueue(false);
			Operation OperationInstance = new Operation("ENTITY", "UPDATEDATA");
            OperationInstance.AddParameter("INPUTXML", str_InputXml.ToString());
			OQInstance.AddOperation(OperationInstance);

            string str_OMPipeInputXml = OQInstance.Xml;
            OMInterface objOMInterface = new OMInterface(this.UserID,this.Language,this.TenantName);

            // Returns null on success; otherwise the OM error is wrapped by PrepareErrorXML before
            // being returned.
            string ErrorXML = objOMInterface.Execute(ref str_OMPipeInputXml);

            if (ErrorXML != null)
            {
                return ALEngineError.PrepareErrorXML(ErrorXML);
            }
            return ErrorXML;
                #endregion
		}

        /// <summary>
        /// Uses local time and writes each part as a plain integer without padding, so 09:05:03
        /// gives
        /// &lt;HOUR&gt;9&lt;/HOUR&gt;&lt;MINUTE&gt;5&lt;/MINUTE&gt;&lt;SECOND&gt;3&lt;/SECOND&gt;,
        /// preceded by DAY, MONTH and YEAR elements built the same way.
        /// </summary>
        private string GetDateXML()
        {
            DateTime dt = DateTime.Now;
            return "<DAY>" + dt.Day + "</DAY><MONTH>" + dt.Month + "</MONTH><YEAR>" + dt.Year + "</YEAR><HOUR>" + dt.Hour + "</HOUR><MINUTE>" + dt.Minute
                + "</MINUTE><SECOND>" + dt.Second + "</SECOND>";
        }


		/// <summary>
		/// Loads the BATCHUPDATEJOBSTATUS values into the ref string; updateBatchJobStatus reads
		/// them as ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE elements, each with a
		/// NAME child.
		/// </summary>
		private string getNamedHierarchyValues(ref string xml_NamedHierarchy)
        {
            NHEngine NHEngineInstance = null;
            string ErrorXML = null;
            NHEngineInstance = new NHEngine(this.UserID, this.Language, this.TenantName);
            ErrorXML = NHEngineInstance.GetNamedHierarchyValues("BATCHUPDATEJOBSTATUS", false, true, ref xml_NamedHierarchy);
            return ErrorXML;
        }
        /// <summary>
        /// Loads the values of the hierarchy given by id into the ref string through the
        /// three-argument NHEngine overload and returns its error XML.
        /// </summary>
        private string getNamedHierarchyTranslatedValuesByID(string NHID, ref string xml_NamedHierarchy)
        {
            NHEngine NHEngineInstance = null;
            string ErrorXML = null;


            NHEngineInstance = new NHEngine(this.UserID, this.Language, this.TenantName);
            ErrorXML = NHEngineInstance.GetNamedHierarchyValues(NHID, false, ref xml_NamedHierarchy);
            return ErrorXML;
        }


        /// <summary>
        /// Updates each instance's related records for every facet in the job, plus any
        /// ENTITYDETAILS fields, using one hierarchical search over all instances; each instance is
        /// saved with at most one OM call, and instances where nothing could be written are counted
        /// as failures.
        /// </summary>
        private string UpdateEntityFacetInstances(ArrayList EntityInstances, XPathNavigator xpNav_JobInputXML, ref int failureCnt, ref Dictionary<string, string> EntityInstancesStatus)
        {
            // Replaces the shared collector, so the errors appended here stay visible to the
            // public method's catch block.
            ALEngineErrorObj = new ALEngineError();
            failureCnt = 0;
            #region GetSyntaxOutput
            WelbezaSearch WelbezaSearchObj;
            string str_SearchXML;
            string str_SearchOutputXML = null;
            string str_InlineXML = null;
            StringBuilder strBuilder_FacetDetailXML = null;
            string ErrorXML;
            string str_EntityInstanceIDs = null;
            string Separator = null;
            string LastModifiedUserID = null;
            Hashtable htfacetFilters = null;
            Hashtable htfacetValues = null;
            Dictionary<string, string> relNameForfacet = null;
            Dictionary<string, string> fieldNameValues = null;
            
            // The search is assembled in pieces: this root, then an optional audit relationship,
            // one RELATIONSHIP fragment per facet, and finally the primary key filter.
            str_SearchXML = @"<SEARCH>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETOBJECT>" + EntityType + @"</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='" + this.Language + "' TenantName='" + this.TenantName + "' UserID='" + this.UserID + @"'/>
                                    <TARGETENTITY>";


            // Adds USERID through the last-updated-by relationship so the same search output can
            // feed GetAuditFieldsForUpdate.
            if (!string.IsNullOrEmpty(this.LastUpdatedByRelation))
            {
                str_SearchXML = str_SearchXML + "<RELATIONSHIP NAME='" + this.LastUpdatedByRelation + @"'>
                                    <SELECTLIST>
	                                    <EXPRESSION>
			                                <FIELDNAME>USERID</FIELDNAME>
			                                <ALIAS>USERID</ALIAS>
		                                </EXPRESSION>
                                     </SELECTLIST>     
                                     </RELATIONSHIP> ";
            }

            // Never empty here, since the caller only takes this path when FACETDETAILS exist, so
            // the four maps below are always created.
            XPathNodeIterator FacetDetailsCollection = xpNav_JobInputXML.Select("BATCHUPDATE/FACETDETAILS");
            XPathNavigator FacetDetail=null;
            string str_ReltnName=null;

            if (FacetDetailsCollection.Count > 0)
            {
                htfacetFilters=new Hashtable();
                htfacetValues=new Hashtable();
                relNameForfacet = new Dictionary<string, string>();
                fieldNameValues = new Dictionary<string, string>();
                while (FacetDetailsCollection.MoveNext())
                {
                    FacetDetail=FacetDetailsCollection.Current;
                    // IsSubform missing, empty or NO marks a plain facet whose existing records
                    // all get the same values; YES marks a subform facet whose records are matched
                    // to job values through a filter field.
                    str_ReltnName = FacetDetail.GetAttribute("IsSubform", "");
                    if ((str_ReltnName == null) || str_ReltnName.Length == 0 || str_ReltnName.ToUpper() == "NO") 
                    {
                        // Registers the facet's field values and relationship name under the
                        // facet's Name and returns its RELATIONSHIP fragment.
                        str_InlineXML = getSearchXmlForfacets(FacetDetail, ref fieldNameValues, ref relNameForfacet);
                        
                    }
                    else if (str_ReltnName.ToUpper() == "YES")
                    {
                        // Registers the relationship name, the per-field value map and the filter
                        // value list under the facet's Name and returns a RELATIONSHIP fragment
                        // with an IN filter.
                        str_InlineXML = getSearchXmlForSubFormfacets(FacetDetail, ref relNameForfacet, ref htfacetValues, ref htfacetFilters);

                    }
                    // The helpers return null for a facet with no FIELD children, which then adds
                    // nothing to the search and is not registered.
                    if (str_InlineXML != null)
                    {
                        str_SearchXML += str_InlineXML;
                    }
                    
                }
            }

            



            // Same comma join as in UpdateEntityInstances: ids 7, 8 and 9 give 7,8,9.
            foreach (string Entityinstance in EntityInstances)
            {
                str_EntityInstanceIDs = str_EntityInstanceIDs + Separator + Entityinstance;

                if (str_EntityInstanceIDs.Length > 0)
                    Separator = ",";
            }



            // Restricts the whole search, including every facet relationship, to the job's
            // instances by primary key.
            str_SearchXML = str_SearchXML + "<FILTERLIST><FILTER>" +
            "<EXPRESSION>" + PrimaryKey + "</EXPRESSION>" +
            "<OPERATOR>IN</OPERATOR>" +
            "<EXPRESSIONVALUE>" + str_EntityInstanceIDs + "</EXPRESSIONVALUE>" +
            "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
            "<FILTERID>999</FILTERID>" +
            "</FILTER></FILTERLIST>" +
            "</TARGETENTITY></SEARCH>";

            

            WelbezaSearchObj = new WelbezaSearch(this.UserID, this.Language, this.TenantName);

            // One search returns every instance with its facet relationships; the per-instance
            // steps below read rows from this output by primary key.
            ErrorXML = WelbezaSearchObj.GetHierarchialData(str_SearchXML, ref str_SearchOutputXML);
            // A search error is recorded once but does not stop the loop: instances can still
            // receive ENTITYDETAILS fields and audit values, and each one gets the search error as
            // its facet error.
            if (!string.IsNullOrEmpty(ErrorXML))
            {
                ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_BATCHUPDATEENTITYFACETINSTANCESINJOB_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(),
                        "UpdateEntityFacetInstances", null, ErrorXML);
            }

            #endregion GetSyntaxOutput

            #region UpdateDataToEntity

            string str_FieldValue = null;
            string str_PrimaryKeyFacet = null;
            string str_FilterField = null;
            string str_FilterFieldHierarchyID = null;
            XPathNodeIterator xpNI_FieldDetailsCollection = null;
            string XML_op = null;
            string str_ALEngineXML = null;


            // Optional on this path; when present, its fields are written to every instance
            // together with the facet changes.
            XPathNavigator xpNav_JobInput_BatchUpdate = xpNav_JobInputXML.SelectSingleNode("BATCHUPDATE/ENTITYDETAILS");

            XPathNavigator xPathDetailField = null;
            StringBuilder strBuilder_EntityDetails = null;
            if (xpNav_JobInput_BatchUpdate != null)
            {
                // Same fragment rule as in UpdateEntityInstances: FIELD nodes need both FIELD_NAME
                // and FIELD_VALUE, and the value's inner XML is kept.
                xpNI_FieldDetailsCollection = xpNav_JobInput_BatchUpdate.Select("FIELDCOLLECTION/FIELD");
                if (xpNI_FieldDetailsCollection.Count > 0)
                {
                     strBuilder_EntityDetails = new StringBuilder();
                    while (xpNI_FieldDetailsCollection.MoveNext())
                    {
                        xPathDetailField = xpNI_FieldDetailsCollection.Current;
                        if (xPathDetailField.SelectSingleNode("FIELD_NAME") != null && xPathDetailField.SelectSingleNode("FIELD_VALUE") != null)
                        {
                           string EntityField = xPathDetailField.SelectSingleNode("FIELD_NAME").Value;
                           strBuilder_EntityDetails.Append("<"+EntityField+">");
                           strBuilder_EntityDetails.Append(xPathDetailField.SelectSingleNode("FIELD_VALUE").InnerXml);
                           strBuilder_EntityDetails.Append("</" + EntityField + ">");
                        }
                    }
                }
            }


            bool isEntityUpdated;
            string errorStringFacets = null;
            // Per instance the input is the entity tag, the key, the audit fields, the entity
            // fields and then one RELATION block for each facet that has records.
            foreach (string Entityinstance in EntityInstances)
            {
                 // Records whether anything beyond the key and audit values is in the input; the
                 // OM call is skipped when it stays false.
                 isEntityUpdated = false;
                XML_op = null;
                // Reset per instance so one instance's facet errors do not affect another's
                // status.
                errorStringFacets = "";
                StringBuilder strBuilder_EntityInputXML = new StringBuilder();
                strBuilder_EntityInputXML.Append("<" + this.EntityType + ">" );
                strBuilder_EntityInputXML.Append( "<" + this.PrimaryKey + ">");
                strBuilder_EntityInputXML.Append( Entityinstance);
                strBuilder_EntityInputXML.Append("</" + this.PrimaryKey + ">" );
                // Audit values alone do not count as an update, so an instance with only these is
                // not sent.
                string xmlFortheAuditEx = GetAuditFieldsForUpdate(Entityinstance, str_SearchOutputXML, ref LastModifiedUserID);
                if (!string.IsNullOrEmpty(xmlFortheAuditEx))
                {
                    strBuilder_EntityInputXML.Append(xmlFortheAuditEx);
                }
                if (strBuilder_EntityDetails != null)
                {
                    strBuilder_EntityInputXML.Append(strBuilder_EntityDetails.ToString());
                    isEntityUpdated = true;
                }


                // Facets are processed only with a successful, non-empty search output; otherwise
                // a search error becomes this instance's facet error below.
                if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(str_SearchOutputXML))
                {
                    // Keys of relNameForfacet are facet names from the Name attribute and values
                    // are relationship names, so str_RelationName holds the facet name and
                    // str_FieldValue the relationship name.
                    foreach (string str_RelationName in relNameForfacet.Keys)
                    {
                        str_FieldValue = relNameForfacet[str_RelationName];

                        // The facet's attributes are looked up again by Name in the job input;
                        // PrimaryKey names the key element of each facet record.
                        str_PrimaryKeyFacet = xpNav_JobInputXML.SelectSingleNode("BATCHUPDATE/FACETDETAILS[@Name='" +
                                                    str_RelationName + "']").GetAttribute("PrimaryKey", "");

                        str_ReltnName = xpNav_JobInputXML.SelectSingleNode("BATCHUPDATE/FACETDETAILS[@Name='" +
                                                    str_RelationName + "']").GetAttribute("IsSubform", "");
                        // FilterField names the subform field that links each existing record to a
                        // job value.
                        str_FilterField = xpNav_JobInputXML.SelectSingleNode("BATCHUPDATE/FACETDETAILS[@Name='" +
                                                    str_RelationName + "']").GetAttribute("FilterField", "");


                        str_FilterFieldHierarchyID = xpNav_JobInputXML.SelectSingleNode("BATCHUPDATE/FACETDETAILS[@Name='" +
                                                    str_RelationName + "']").GetAttribute("FilterFieldNHID", "");



                        // A fresh list per facet, filled by existsFacetRecord with the key element
                        // of each related record it finds.
                        ArrayList existingFacetInstances = new ArrayList();
                        // Plain facet with existing records: each record is rewritten with the
                        // same fields, e.g. records 5 and 6 of facet Owner under relationship
                        // Owners give <Owners TYPE='RELATION'> holding <Owner
                        // MODIFIED='TRUE'><OwnerId>5</OwnerId>fields</Owner> and the same for 6.
                        if ((string.IsNullOrEmpty(str_ReltnName) || str_ReltnName.ToUpper() == "NO")
                            && existsFacetRecord(Entityinstance, str_SearchOutputXML, str_RelationName,
                                            str_FieldValue, str_PrimaryKeyFacet, ref existingFacetInstances))
                        {

                            strBuilder_EntityInputXML.Append("<" + str_FieldValue + " TYPE='RELATION'>");

                            IEnumerator facetEn = existingFacetInstances.GetEnumerator();
                            while (facetEn.MoveNext())
                            {
                                strBuilder_EntityInputXML.Append(	"<" + str_RelationName + " MODIFIED='TRUE'>");

                                strBuilder_EntityInputXML.Append(	(string)facetEn.Current);

                                strBuilder_EntityInputXML.Append(	(string)fieldNameValues[str_RelationName]);

                                strBuilder_EntityInputXML.Append("</" + str_RelationName + ">");
                                
                            }

                            strBuilder_EntityInputXML.Append("</" + str_FieldValue + ">");

                            isEntityUpdated = true;
                            // Skips the error branch below, which is only for facets that matched
                            // no records.
                            continue;
                        }
                        // Subform facet with existing records: existsSubFormFacetRecord builds the
                        // modified record XML into strBuilder_FacetDetailXML and hands back the
                        // filter values that matched no record.
                        if ((!string.IsNullOrEmpty(str_ReltnName)) && str_ReltnName.ToUpper() == "YES" && existsSubFormFacetRecord(Entityinstance, 
                            str_SearchOutputXML, str_RelationName, str_FieldValue, str_PrimaryKeyFacet, ref strBuilder_FacetDetailXML,
                            str_FilterField, htfacetValues, htfacetFilters, out existingFacetInstances))
                        {
                            strBuilder_EntityInputXML.Append("<" + str_FieldValue + " TYPE='RELATION'>");
                            if (strBuilder_FacetDetailXML != null)
                            {
                                strBuilder_EntityInputXML.Append(strBuilder_FacetDetailXML.ToString());
                            }

                            strBuilder_EntityInputXML.Append("</" + str_FieldValue + ">");
                            isEntityUpdated = true;
                            // Job values whose filter matched no subform record are reported while
                            // the instance is still updated: filters North, South and East with
                            // records for North and East leave South, which the error names
                            // together with the facet.
                            if (existingFacetInstances != null && existingFacetInstances.Count > 0)
                            {
                                Separator = "";
                                string newFilterVals = "";
                                foreach (string facetvalue in existingFacetInstances)
                                {
                                    newFilterVals = newFilterVals + Separator + facetvalue;

                                    if (newFilterVals.Length > 0)
                                        Separator = ", ";
                                }

                                newFilterVals = ALSpecialCharHandling.DecodeSpecialCharacters(newFilterVals);

                                StringDictionary keyValue = new StringDictionary();
                                keyValue.Add("FACETNAME",str_RelationName);
                                keyValue.Add("FILTERVAL",newFilterVals);
                                Exception exThr = new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", this.TenantName, this.Language, "ERR_BatchUpdate_NoFacetRecordSubForm", keyValue));
                                errorStringFacets = ALEngineError.PrepareExceptionXML(exThr);
                                // Adds an OPERATION node with this instance's key so the error can
                                // be traced to it.
                                errorStringFacets = prepareExceptionXMLWithDetails(errorStringFacets, Entityinstance);
                                ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_BATCHUPDATEENTITYFACETINSTANCESINJOB_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(),
                                "UpdateEntityFacetInstances", null, errorStringFacets);
                            }
                        }
                        else
                        {
                            // No record was found for the facet on this instance, or IsSubform is
                            // neither NO nor YES: nothing is written for the facet and a
                            // NoFacetRecordPresent error names it.
                            StringDictionary keyValue = new StringDictionary();
                            keyValue.Add("FACETNAME", str_RelationName);
                            Exception exThr = new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", this.TenantName, this.Language, "ERR_BatchUpdate_NoFacetRecordPresent",keyValue));
                            errorStringFacets = ALEngineError.PrepareExceptionXML(exThr);
                            errorStringFacets = prepareExceptionXMLWithDetails(errorStringFacets, Entityinstance);
                            ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_BATCHUPDATEENTITYFACETINSTANCESINJOB_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(),
                            "UpdateEntityFacetInstances", null, errorStringFacets);
                        } 
                    }
                }

                else if (!string.IsNullOrEmpty(ErrorXML))
                {
                    errorStringFacets = ErrorXML;
                }
                #region UPDATE_ENTITY
                strBuilder_EntityInputXML.Append("</" + this.EntityType + ">");
                OperationQueue OQInstance = null;
                Operation OperationInstance = null;

                // The OM call runs only when the input has entity fields or facet changes;
                // otherwise XML_op stays null.
                if (isEntityUpdated)
                {
                    OQInstance = new OperationQueue(false);
                    OperationInstance = new Operation("ENTITY", "UPDATEDATA");
                    OperationInstance.AddParameter("INPUTXML", strBuilder_EntityInputXML.ToString());
                    OQInstance.AddOperation(OperationInstance);
                    XML_op = OQInstance.Xml;
                    OMInterface ObjOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                    XML_op = ObjOMInterface.Execute(ref XML_op);//invoke the om pipe
                }

                // A non-null result is OM error XML; it is recorded and counted as one failure.
                if (XML_op != null)
                {
                    ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_BATCHUPDATEENTITYFACETINSTANCESINJOB_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(),
                            "UpdateEntityFacetInstances", null, XML_op);
                    failureCnt = failureCnt + 1;
                }
                else
                {
                    // Only updates actually sent and accepted raise a change event, built the same
                    // way as in UpdateEntityInstances.
                    if (isEntityUpdated)
                    {
                        string str_OpOutput = OQInstance.Xml;
                        str_OpOutput = ALCommon.GetInnerValue(ref str_OpOutput, "<" + EntityType + ">", "</" + EntityType + ">");
                        str_OpOutput = "<" + EntityType + ">" + str_OpOutput + "</" + EntityType + ">";
                        // If the last modifier already was the current user, the audit fragment
                        // held no relation change, so it is added to the change XML here.
                        if (LastModifiedUserID == this.UserID.ToString())
                        {
                            string str_LastUpdatedBy = "<" + LastUpdatedByRelation + " TYPE='RELATION'>"
                                              + this.UserID + "</" + LastUpdatedByRelation + ">";
                            str_OpOutput = ALCommon.InsertBefore(ref str_OpOutput, "</" + EntityType + ">", ref str_LastUpdatedBy);

                        }
                        InfrastructureEngineClass infraEngine = new InfrastructureEngineClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                        infraEngine.ProcessChangeXMLForRelationship("ENTITY", EntityType, ref str_OpOutput);

                        BusinessEvent.AppendChangeByRelationship(SessionID.ToString(), UserID.ToString(), TenantName, Language, this.SolutionName
                            , null, null, null, UserID.ToString(), DateTime.Now, str_OpOutput, null, "INNERXML", null, true, null);
                    }
                }

                // Status rules: an OM error gives Error; no facet error gives Completed; facet
                // errors with something written give Completed with errors without raising
                // failureCnt; facet errors with nothing written give Error and count as a failure.
                if (!string.IsNullOrEmpty(XML_op))
                {
                    EntityInstancesStatus.Add(Entityinstance, "Error");
                }
                else
                {
                    if(string.IsNullOrEmpty(errorStringFacets))
                        EntityInstancesStatus.Add(Entityinstance, "Completed");
                    else
                    {
                        if (isEntityUpdated) // some records are updated
                            EntityInstancesStatus.Add(Entityinstance, "Completed with errors");
                        else // no entity or facet records updated
                        {
                            EntityInstancesStatus.Add(Entityinstance, "Error");
                            failureCnt = failureCnt + 1;
                        }
                    }
                }
                #endregion
            }



            #endregion UpdateDataToEntity

            // Returns every error appended during the call, including per-facet errors of
            // instances that were otherwise saved.
            str_ALEngineXML = ALEngineErrorObj.ErrorCollectionXML;
            return str_ALEngineXML;
        }

        /// <summary>
        /// Reads one subform FACETDETAILS element and builds a RELATIONSHIP fragment that selects
        /// the filter field and each field named in the job, filtered to the job's filter values;
        /// it also registers under the facet's Name the relationship name, a map of field name to
        /// filter value to replacement XML, and the list of filter values.
        /// </summary>
        private string getSearchXmlForSubFormfacets(XPathNavigator xpNav_Facet,ref Dictionary<string,string> relNameForFacets, ref Hashtable facetValues,ref Hashtable facetFilters)
        {

            XPathNodeIterator xpNI_FieldDetails;
            string SearchXMl = null;
            string relShipName = null;
            string facetName=null;
            string str_subformfilter = null;
            string str_FieldName = null;
            string str_FieldValue = null;
            string StrFilterVals = null;
            string Separator = null;
            XPathNavigator xpNav_JobField=null;
            StringBuilder strBuilder_FacetDetailXML=null;
            ArrayList filtervals =null;
            ArrayList valuesIndex=null;
            Dictionary<string,string> str_FieldValues=null;
            Dictionary<string, Dictionary<string, string>> str_FieldValueInXml=null;

            
            relShipName = xpNav_Facet.GetAttribute("RelationshipName", "");
            facetName = xpNav_Facet.GetAttribute("Name", "");
            str_subformfilter = xpNav_Facet.GetAttribute("FilterField", "");
            SearchXMl = SearchXMl + "<RELATIONSHIP NAME='" + relShipName + "'><SELECTLIST>";
            // The filter field is always selected so each returned record can be matched to a job
            // value.
            SearchXMl = SearchXMl + "<EXPRESSION>" +
                                   @"<FIELDNAME>" + str_subformfilter + @"</FIELDNAME> 
                                       <ALIAS>" + str_subformfilter + @"</ALIAS> 
                                       </EXPRESSION>";


            xpNI_FieldDetails = xpNav_Facet.Select("FIELDCOLLECTION/FIELD");
            if (xpNI_FieldDetails.Count > 0)
            {
                filtervals = new ArrayList();
                valuesIndex=new ArrayList();
                str_FieldValueInXml = new Dictionary<string, Dictionary<string, string>>();
                while (xpNI_FieldDetails.MoveNext())
                {
                    xpNav_JobField = xpNI_FieldDetails.Current;
                    str_FieldName = xpNav_JobField.SelectSingleNode("FIELD_NAME").Value;
                    // FIELD_SUBFORMFILTER names which subform record the FIELD_VALUE is for; inner
                    // XML is taken so it compares with the inner XML read from the records' filter
                    // field.
                    str_FieldValue = xpNav_JobField.SelectSingleNode("FIELD_SUBFORMFILTER").InnerXml;
                    // Distinct filter values form the IN list and the set of values expected to
                    // find a record.
                    if(!filtervals.Contains(str_FieldValue)){
                        filtervals.Add(str_FieldValue);
                    }
                    // Each field name is selected once even when it appears for several filter
                    // values.
                    if (!valuesIndex.Contains(str_FieldName))
                    {

                        if (!string.IsNullOrEmpty(str_FieldName))
                        {
                            SearchXMl = SearchXMl + "<EXPRESSION>" +
                                        @"<FIELDNAME>" + str_FieldName + @"</FIELDNAME> 
                                       <ALIAS>" + str_FieldName + @"</ALIAS> 
                                       </EXPRESSION>";
                        }
                        valuesIndex.Add(str_FieldName);
                        

                    }
                    if (!string.IsNullOrEmpty(str_FieldName) && xpNav_JobField.SelectSingleNode("FIELD_VALUE") != null)
                    {
                        // For QTY North 5 and QTY South 7 the map becomes QTY to {North:
                        // <QTY>5</QTY>, South: <QTY>7</QTY>}; a repeated field and filter pair
                        // makes the inner Add throw.
                        strBuilder_FacetDetailXML = new StringBuilder();
                        strBuilder_FacetDetailXML.Append("<" + str_FieldName + ">");
                        strBuilder_FacetDetailXML.Append(xpNav_JobField.SelectSingleNode("FIELD_VALUE").InnerXml);
                        strBuilder_FacetDetailXML.Append("</" + str_FieldName + ">");

                        if (!str_FieldValueInXml.ContainsKey(str_FieldName))
                        {
                            str_FieldValues = new Dictionary<string, string>();
                            str_FieldValues.Add(str_FieldValue,strBuilder_FacetDetailXML.ToString());
                            str_FieldValueInXml.Add(str_FieldName,str_FieldValues);

                        }
                        else
                        {
                            str_FieldValueInXml[str_FieldName].Add(str_FieldValue,strBuilder_FacetDetailXML.ToString());
                        }


                    }
                }


                //filter condition
                foreach(string filter in filtervals){
                    // Each value is quoted with embedded quotes doubled, so North and O'Neil give
                    // 'North','O''Neil'; the null starting value concatenates as empty.
                    StrFilterVals += Separator + "'" +
                        ReplaceSingleQuote(filter) + "'";
                    if (StrFilterVals.Length > 0)
                        Separator = ",";
                } 


                // Closes the select list and adds an IN filter on the filter field with FILTERID
                // 1999.
                SearchXMl = SearchXMl + "</SELECTLIST>" +
                "<FILTERLIST><FILTER>" +
                "<EXPRESSION>" + str_subformfilter + "</EXPRESSION>" +
                "<OPERATOR>IN</OPERATOR>" +
                "<EXPRESSIONVALUE>" + StrFilterVals + "</EXPRESSIONVALUE>" +
                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                "<FILTERID>1999</FILTERID>" +
                "</FILTER></FILTERLIST>" +
                "</RELATIONSHIP>";
               

                // The map is always created on this branch, so registration depends on a non-empty
                // RelationshipName; a second facet with the same Name makes these Add calls throw.
                if (str_FieldValueInXml != null && !string.IsNullOrEmpty(relShipName))
                {
                    relNameForFacets.Add(facetName, relShipName);
                    facetValues.Add(facetName, str_FieldValueInXml);
                    facetFilters.Add(facetName,filtervals);
                }
                return SearchXMl;

            }

            // Null without FIELD children; such a facet is neither searched nor registered.
            return null;
        }

        /// <summary>
        /// Parses the exception XML, appends an OPERATION element describing an UPDATEDATA call
        /// whose INPUTXML carries only the entity tag and this instance's key, and wraps the result
        /// in ERRORCOLLECTION; for Asset, AssetId and 42 the PARAM holds
        /// &lt;Asset&gt;&lt;AssetId&gt;42&lt;/AssetId&gt;&lt;/Asset&gt;.
        /// </summary>
        private string prepareExceptionXMLWithDetails(string str_facetNorec, string EntityInstanceID)
        {


            XmlDocument xmlDoc = null;
            XmlNode xmlNode_Operation = null;
            

            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(str_facetNorec);
            if (xmlDoc != null)
            {
                xmlNode_Operation = xmlDoc.CreateElement("OPERATION");
                xmlNode_Operation.InnerXml = xmlNode_Operation.InnerXml +
                        "<OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'><" + EntityType + "><" + PrimaryKey + ">" + EntityInstanceID +
                        "</" + PrimaryKey + "></" + EntityType + "></PARAM>";
                // Appended under the root element of the parsed exception XML.
                xmlDoc.DocumentElement.AppendChild(xmlNode_Operation);

            }

            return "<ERRORCOLLECTION>" + xmlDoc.OuterXml + "</ERRORCOLLECTION>";
        }

        /// <summary>
        /// Finds this instance's row in the search output, then its relationship element, and
        /// collects the outer XML of the key element of each related facet record; returns true
        /// only when at least one was found.
        /// </summary>
        private bool existsFacetRecord(string EntityInstanceID, string str_SearchOutput, string facetName,
                                string str_relName, string str_PrimaryKeyFacet, ref ArrayList facetInstances)
        {

            XPathDocument xmldoc = null;
            XPathNavigator xpNav_SearchOutput = null;
            XPathNavigator xpNav_EntInstance = null;
            XPathNavigator xpNavLocal = null;
            XPathNavigator xpNavLocalInner = null;
            XPathNodeIterator xpNI_FacetInstances;

            xmldoc = new XPathDocument(new StringReader(str_SearchOutput));
            xpNav_SearchOutput = xmldoc.CreateNavigator();
            // For Asset and AssetId the path is ASSETCOLLECTION/ASSET[ASSETID=42], so it expects
            // upper-case collection, row and key names in the search output and uses the id
            // unquoted.
            xpNavLocal=xpNav_SearchOutput.SelectSingleNode(EntityType.ToUpper() + "COLLECTION/" + EntityType.ToUpper() +
                                "[" + PrimaryKey.ToUpper() + "=" + EntityInstanceID + "]"); ;

            if (xpNavLocal != null)
            {
                // str_relName receives the relationship name from the caller and facetName the
                // facet record element.
                xpNav_EntInstance = xpNavLocal.SelectSingleNode(str_relName);
                if(xpNav_EntInstance==null){
                    return false;
                }
                else
                {

                    xpNI_FacetInstances = xpNav_EntInstance.Select(facetName + "/" + str_PrimaryKeyFacet);
                    if (xpNI_FacetInstances.Count > 0)
                    {
                        while (xpNI_FacetInstances.MoveNext())
                        {
                            xpNavLocalInner = xpNI_FacetInstances.Current;
                            if (xpNavLocalInner != null)
                            {
                                // Each entry is an element such as <OwnerId>5</OwnerId>, later
                                // placed inside a MODIFIED record by the caller.
                                facetInstances.Add(xpNavLocalInner.OuterXml);
                            }
                        }
                        return true;
                    }
                }
            }


            // Also false when the instance row is absent or the relationship holds no facet keys.
            return false;
        }


        /// <summary>
        /// For one instance and subform facet, rebuilds each related record as a MODIFIED element
        /// holding its key and the job values whose filter value equals the record's filter field,
        /// and returns in filterValues the job filter values that no record matched.
        /// </summary>
        private bool existsSubFormFacetRecord(string EntityInstanceID, string str_SearchOutput, string facetName,
                                string str_relName, string str_PrimaryKeyFacet, ref StringBuilder recsUpdate, string str_SubFormFilter, 
                                Hashtable facetValues, Hashtable facetFilters, out ArrayList filterValues)
        {

            XPathDocument xmldoc = null;
            XPathNavigator xpNav_SearchOutput = null;
            XPathNavigator xpNav_EntInstance = null;
            XPathNavigator xpNavLocal = null;
            XPathNavigator xpNavLocalInner = null;
            XPathNavigator xpNav_FacetId=null;
            XPathNavigator xpNav_Fil = null;
            XPathNavigator xpNav_ClonedFil=null;

            XPathNodeIterator xpNI_FacetInstances;
            XPathNodeIterator xpNI_FacetChildrenInstances;
            xmldoc = new XPathDocument(new StringReader(str_SearchOutput));
            xpNav_SearchOutput = xmldoc.CreateNavigator();
            // The facet's filter list is cloned because it is shared by all instances; removing
            // matched values from the clone leaves the registered list intact for the next
            // instance.
            filterValues = (ArrayList)((ArrayList)facetFilters[facetName]).Clone();
            

            xpNavLocal = xpNav_SearchOutput.SelectSingleNode(EntityType.ToUpper() + "COLLECTION/" + EntityType.ToUpper() +
                                "[" + PrimaryKey.ToUpper() + "=" + EntityInstanceID + "]"); ;
            Dictionary<string, string> htFacetChild=null;
            Dictionary<string, Dictionary<string, string>> htFacetValues = null;
           
            if (xpNavLocal != null)
            {
                xpNav_EntInstance = xpNavLocal.SelectSingleNode(str_relName);
                if (xpNav_EntInstance == null)
                {
                    return false;
                }
                else
                {

                    xpNI_FacetInstances = xpNav_EntInstance.Select(facetName);
                    htFacetValues = (Dictionary<string, Dictionary<string, string>>)facetValues[facetName];
                    if (xpNI_FacetInstances.Count > 0)
                    {
                        // The caller receives a new builder on every call that finds records, so
                        // no content carries over from an earlier facet or instance.
                        recsUpdate = new StringBuilder();
                        while (xpNI_FacetInstances.MoveNext())
                        {
                            xpNavLocalInner = xpNI_FacetInstances.Current;
                            xpNav_FacetId = xpNavLocalInner.SelectSingleNode(str_PrimaryKeyFacet);
                            xpNav_Fil = xpNavLocalInner.SelectSingleNode(str_SubFormFilter);
                            xpNI_FacetChildrenInstances = xpNavLocalInner.Select("*");
                            // A record with no child elements ends the check with false for the
                            // whole facet, and the caller then reports no record present.
                            if (xpNI_FacetChildrenInstances.Count > 0)
                            {
                                recsUpdate.Append("<" + facetName + " MODIFIED='TRUE'>");
                                // The key element goes first so the OM update can identify the
                                // record.
                                recsUpdate.Append(xpNav_FacetId.OuterXml);

                            }
                            else
                                return false;
                            while (xpNI_FacetChildrenInstances.MoveNext())
                            {
                                xpNav_ClonedFil = xpNI_FacetChildrenInstances.Current;
                                // Key and filter fields are compared without case and never
                                // replaced; other child names must match a job field name exactly
                                // to receive a new value.
                                if (!xpNav_ClonedFil.Name.ToUpper().Equals(xpNav_FacetId.Name.ToUpper()) && !xpNav_ClonedFil.Name.ToUpper().Equals(str_SubFormFilter.ToUpper())
                                    && htFacetValues.ContainsKey(xpNav_ClonedFil.Name))
                                {
                                    htFacetChild = htFacetValues[xpNav_ClonedFil.Name];
                                    
                                    // A record whose filter field is North with child QTY gets
                                    // <QTY>5</QTY> from the job, and North is removed from the
                                    // unmatched list.
                                    if (htFacetChild != null && htFacetChild.ContainsKey(xpNav_Fil.InnerXml))
                                    {
                                        filterValues.Remove(xpNav_Fil.InnerXml);
                                        
                                        recsUpdate.Append(htFacetChild[xpNav_Fil.InnerXml]);
                                    }
                                }
                            }

                            // Records that matched nothing are still emitted, holding only their
                            // key.
                            recsUpdate.Append("</" + facetName + ">");
                                
                            
                        }

                        // True whenever the relationship had records, even if none matched a job
                        // value; unmatched values are reported by the caller.
                        return true;
                    }

                    return false;
                }
            }


            // No row for this instance in the search output.
            return false;
        }

        /// <summary>
        /// Builds an unfiltered RELATIONSHIP fragment selecting each field named in the facet, so
        /// all records of that relationship come back, and registers under the facet's Name one XML
        /// fragment of new values that the caller writes into every existing record.
        /// </summary>
        private string getSearchXmlForfacets(XPathNavigator xpNav_Facet, ref Dictionary<string, string> fieldvaluesForFacets,
                                ref Dictionary<string, string> relNameForFacets)
        {
            XPathNodeIterator xpNI_FieldDetails;
            string SearchXMl = null;
            string relShipName = null;
            string facetName=null;
            string str_FieldName = null;
            XPathNavigator xpNav_JobField=null;
            StringBuilder strBuilder_FacetDetailXML=null;
            relShipName = xpNav_Facet.GetAttribute("RelationshipName", "");
            facetName = xpNav_Facet.GetAttribute("Name", "");
            SearchXMl = SearchXMl + "<RELATIONSHIP NAME='" + relShipName + "'><SELECTLIST>";
            
            xpNI_FieldDetails = xpNav_Facet.Select("FIELDCOLLECTION/FIELD");
            if (xpNI_FieldDetails.Count > 0)
            {
                strBuilder_FacetDetailXML = new StringBuilder();
                while (xpNI_FieldDetails.MoveNext())
                {
                    xpNav_JobField = xpNI_FieldDetails.Current;
                    str_FieldName = xpNav_JobField.SelectSingleNode("FIELD_NAME").Value;
                    if (!string.IsNullOrEmpty(str_FieldName))
                    {
                        SearchXMl = SearchXMl + "<EXPRESSION>" +
                                    @"<FIELDNAME>" + str_FieldName + @"</FIELDNAME> 
                                       <ALIAS>" + str_FieldName + @"</ALIAS> 
                                       </EXPRESSION>";
                    }
                    // Fields without FIELD_VALUE are still selected but add no value.
                    if (!string.IsNullOrEmpty(str_FieldName) && xpNav_JobField.SelectSingleNode("FIELD_VALUE") != null)
                    {
                        strBuilder_FacetDetailXML.Append("<" + str_FieldName + ">");
                        strBuilder_FacetDetailXML.Append(xpNav_JobField.SelectSingleNode("FIELD_VALUE").InnerXml);
                        strBuilder_FacetDetailXML.Append("</" + str_FieldName + ">");
                    }
                }

                SearchXMl = SearchXMl + "</SELECTLIST>" +
                "</RELATIONSHIP>";
                // The builder is never null here, so registration depends on RelationshipName; a
                // repeated facet Name makes these Add calls throw.
                if (strBuilder_FacetDetailXML != null && !string.IsNullOrEmpty(relShipName))
                {
                    fieldvaluesForFacets.Add(facetName, strBuilder_FacetDetailXML.ToString());
                    relNameForFacets.Add(facetName, relShipName);
                }
                return SearchXMl;

            }

            // Null without FIELD children, so the facet adds nothing to the search.
            return null;
        }


        /// <summary>
        /// Doubles single quotes for use inside a quoted IN value: O'Neil becomes O''Neil.
        /// </summary>
        private string ReplaceSingleQuote(string FieldValue)
        {
            FieldValue = FieldValue.Replace("'", "''");
            return FieldValue;
        }
        /// <summary>
        /// Builds the audit part of an instance's update: a disassociate-and-associate pair on the
        /// last-updated-by relation when another user last modified the record, and a timestamp for
        /// the last-updated-on field; it also hands the last modifier back through
        /// LastModifiedUserID.
        /// </summary>
        private string GetAuditFieldsForUpdate(string EntityInstanceID, string searchOutputXML, ref string LastModifiedUserID)
        {
            XPathDocument xmldoc = null;
            XPathNavigator xpNav_SearchOutput = null;
            XPathNavigator xpNav_EntInstance = null;
            XPathNavigator xpNavLocal = null;
            StringBuilder strBuilder = new StringBuilder();
            string strInnerXML = null;
            string str_LastModifiedUserResult = null;
            //the last updated by relation is modified only if it is given
            //and the search output is not null - search returns a null if the record doesn't exist 
            if ((!string.IsNullOrEmpty(this.LastUpdatedByRelation)) && (!string.IsNullOrEmpty(searchOutputXML)))
            {
                
                xmldoc = new XPathDocument(new StringReader(searchOutputXML));
                xpNav_SearchOutput = xmldoc.CreateNavigator();
                System.Xml.XPath.XPathNavigator xPathNavigator = xpNav_SearchOutput;
                // Same row lookup as existsFacetRecord, keyed by the unquoted instance id.
                string str = EntityType.ToUpper() + "COLLECTION/" + EntityType.ToUpper() + "[" + this.PrimaryKey.ToUpper() + "=" + EntityInstanceID + "]";
                xpNavLocal = xPathNavigator.SelectSingleNode(str);

                if (xpNavLocal != null)
                {
                    //find the userid of last person to edit the record
                    xpNav_EntInstance = xpNavLocal.SelectSingleNode(this.LastUpdatedByRelation);
                    if (xpNav_EntInstance != null)
                    {
                        //is that userid same as the accessing user
                        strInnerXML = xpNavLocal.OuterXml;
                        // Reads the text between <USERID> and </USERID> in the row's XML, which is
                        // the user selected through the relation by the search.
                        str_LastModifiedUserResult = ALCommon.GetInnerValue(ref strInnerXML, "<USERID>", "</USERID>");
                        LastModifiedUserID = str_LastModifiedUserResult;
                        // An empty user id leaves the relation unchanged.
                        if (!string.IsNullOrEmpty(str_LastModifiedUserResult))
                        {
                            if (str_LastModifiedUserResult != UserID.ToString())
                            {
                                // remove the existing user id and insert accesing userid
                                strBuilder.Append("<" + this.LastUpdatedByRelation + " TYPE='RELATION' DISASSOCIATE='TRUE'>"
                                               + str_LastModifiedUserResult + "</" + this.LastUpdatedByRelation + ">");
                                strBuilder.Append("<" + this.LastUpdatedByRelation + " TYPE='RELATION'>"
                                              + this.UserID + "</" + this.LastUpdatedByRelation + ">");


                            }
                        }
                    }
                }
            }

            // The timestamp is added whenever the field is configured, even when there was no
            // search output or no row.
            if (!string.IsNullOrEmpty(this.LastUpdatedOnField))
            {
                string str_lastModfiedDate = GetDateXML();
                strBuilder.Append("<" + this.LastUpdatedOnField + ">"
                                        + str_lastModfiedDate + "</" + this.LastUpdatedOnField + ">");
            }
            // Empty string when neither part applies; the callers append nothing then.
            return strBuilder.ToString();
        }
        #endregion PRIVATE METHODS
    }
}
