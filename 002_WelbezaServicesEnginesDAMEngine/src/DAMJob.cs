/*
 * Manages DAM jobs stored as ENTITY data. CreateJob, UpdateJob and DeleteJob each wrap their input
 * in an OperationQueue of ENTITY operations, run it through OMInterface, and return null or an
 * error-collection XML. CreateAndProcessJob creates the job and then runs ProcessJobHelper on a
 * new thread that impersonates the calling Windows identity; ProcessJob runs the same helper
 * synchronously. ProcessJobHelper reads the job and its asset process, marks it In-Progress,
 * gathers the requested rendition files into a per-job INPUT folder, enriches the input XML and
 * hands it to the media request router through SendRequestForJobProcessing, marking the job Error
 * when anything failed. Errors accumulate in the shared ALEngineErrorObj field and are also stored
 * as JOBERROR entities by LogError. WriteLog appends trace lines under the tenant's log folder
 * when logging is enabled in the registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Configuration;
using System.Text;
using System.Xml.XPath;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Plugins.PluginManger;
using Welbeza.Services.Engines.DirectoryEngine;



namespace Welbeza.Services.Engines.DAMEngine
{
	/// <summary>
	/// Creates, updates, deletes and processes DAM jobs.
	/// </summary>
	public  class DAMJob : ALBaseEngine
	{
		/// <summary>
		/// Hands the session, user, language and tenant context to ALBaseEngine; the methods below
		/// read it through the base members SessionID, UserID, Language and TenantName.
		/// </summary>
		public DAMJob (ulong SessionID, ulong UserID, string Language, string TenantName)
			: base (SessionID, UserID, Language, TenantName)
		{
		}
			
		#region members declaration
		/// <summary>
		/// These fields are instance state reused across methods rather than locals. Each call
		/// overwrites them, so the background thread started by CreateAndProcessJob works on the
		/// same fields as the caller that started it.
		/// </summary>
		OperationQueue QMQueueObj = null;
		Operation OperObj = null;
		OMInterface OMIObj = null;
		string ErrorXML = null;
		string OperationXML  = null;
		/// <summary>
		/// Collects errors for the current call. CreateJob, UpdateJob and DeleteJob each replace it
		/// with a new instance, so calling one of them discards anything gathered earlier on the
		/// same object.
		/// </summary>
		ALEngineError ALEngineErrorObj = null;
		SearchHelper SearchObj = null;
		/// <summary>
		/// Extra key/value details attached to exception records by ProcessJobHelper; it is
		/// recreated at the start of each helper run.
		/// </summary>
		StringDictionary strdict_AdditionalInfo = null;

		#endregion

		#region Methods

		#region Methods for creating and deletion of DAMJob and starting the DAMJob thread

		/// <summary>
		/// Creates DamJob.
		/// </summary>
		/// <param name="DAMJobXML">
		/// DamJob Xml.
		/// </param>
		/// <returns>
		/// Successfull response returns null.
		/// If failure, Returns Error Xml.
		/// </returns>
		public string CreateJob (ref string DAMJobXML)
		{
			string ReturnXml=null;
			try
			{
				// A fresh collector per call, so the returned XML holds only errors from this
				// creation.
				ALEngineErrorObj = new ALEngineError();

				// A single CREATEDATA operation carries the whole job XML as INPUTXML; the queue's
				// Xml property is the serialized request that OMInterface executes.
				QMQueueObj = new OperationQueue(false);
				OperObj = new Operation("ENTITY","CREATEDATA");
				OperObj.AddParameter("INPUTXML",DAMJobXML);
				QMQueueObj.AddOperation(OperObj);
				OperationXML = QMQueueObj.Xml;
					
				OMIObj = new OMInterface(UserID,Language,TenantName);
				// Execute takes the request by reference. On success OperationXML holds the
				// response that is read below; a non-null return is the error XML from the
				// operation manager.
				ErrorXML = OMIObj.Execute (ref OperationXML);
				if(ErrorXML !=null)
				{					
					ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONFAILED",this.GetType().ToString(),"CreateJob",null,ErrorXML);
					ReturnXml =ALEngineErrorObj.ErrorCollectionXML ;
					return ReturnXml;
				}
				// Overwrites the caller's job XML with what processReturnXML extracts from the
				// CREATEDATA response. CreateAndProcessJob then expects that result to contain
				// DAMJOB/DAMJOBID.
				DAMJobXML = CommonFunctions.processReturnXML(OperationXML,"CREATEDATA");
			}
			catch(Exception e)
			{
				// An exception is written to the tenant exception trace and also added to the
				// error collection, whose XML is what the caller receives.
				ReturnXml=ALEngineError.PrepareExceptionXML(e);
				ExceptionTracing.LogError(TenantName,ReturnXml);	
				ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONFAILED",this.GetType().ToString(),"CreateJob",e,null);
				ReturnXml =ALEngineErrorObj.ErrorCollectionXML;
				return ReturnXml;
			}
			return null;
		}

		/// <summary>
		/// Creates and Start Processes the DamJob.
		/// </summary>
		/// <param name="DAMJobXML">
		/// DamJob Xml.
		/// </param>
		/// <returns>
		/// Successfull response returns null.
		/// If failure, Returns Error Xml.
		/// </returns>
		public string CreateAndProcessJob(ref string DAMJobXML)
		{
			string ReturnXml=null;
			XPathDocument DAMJobXPDocObj =null;
			XPathNavigator DAMJobXPNavObj =null;
			string StrDAMJobID=null;
			ParameterizedThreadStart ProcessJobThreadStart=null;
			Thread ProcessJobThread = null;
 
			try
			{
				// CreateJob also resets ALEngineErrorObj, so the collection returned at the end
				// starts from this call. On failure the creation error is already in it, and the
				// block below adds a second entry that wraps it.
				ErrorXML = CreateJob(ref DAMJobXML);
				
				if(ErrorXML==null)
				{
					DAMJobXPDocObj = new XPathDocument(new StringReader(DAMJobXML));
					DAMJobXPNavObj = DAMJobXPDocObj.CreateNavigator();
					// SelectSingleNode returns null when DAMJOB/DAMJOBID is absent; reading Value
					// then throws, and the catch below reports it as a creation failure.
					StrDAMJobID = DAMJobXPNavObj.SelectSingleNode("DAMJOB/DAMJOBID").Value;
					ProcessJobInput ThreadInputStruct = default(ProcessJobInput);

					ThreadInputStruct.JobID = StrDAMJobID;
					// Captures the caller's Windows identity so that ProcessJob_Thread can
					// impersonate it while it reads, moves and submits the job's files.
					ThreadInputStruct.User = WindowsIdentity.GetCurrent();

					ProcessJobThreadStart = new ParameterizedThreadStart(ProcessJob_Thread);
					ProcessJobThread = new Thread(ProcessJobThreadStart);
					// The worker gets the UI culture mapped from the session language and tenant,
					// so culture-dependent resources on that thread follow the user's language.
					ProcessJobThread.CurrentUICulture= new CultureInfo(Localization.GetCultureName(Language,TenantName));
					// The thread is started and never joined. Processing continues after this
					// method returns, and its outcome shows only in the job's STATUS and in the
					// JOBERROR records it logs.
					ProcessJobThread.Start(ThreadInputStruct); 
				}
				if(ErrorXML!=null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONANDPROCESSINGFAILED",this.GetType().ToString(),"CreateAndProcessJob",null,ErrorXML);
				}
			}
			catch(Exception e)
			{
				ReturnXml=ALEngineError.PrepareExceptionXML(e);
				ExceptionTracing.LogError(TenantName,ReturnXml);
				ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONFAILED",this.GetType().ToString(),"CreateAndProcessJob",e,null);
				ReturnXml =ALEngineErrorObj.ErrorCollectionXML;
				return ReturnXml; 
			}
			// Per the method's contract this is null on success. It reflects only creation and
			// thread start, not whether processing succeeded.
			return ALEngineErrorObj.ErrorCollectionXML;
		}

		/// <summary>
		/// Updates the DamJob.
		/// </summary>
		/// <param name="DAMJobXML">
		/// Damjob Xml.
		/// </param>
		/// <returns>
		/// Successfull response returns null.
		/// If failure, Returns Error Xml.
		/// </returns>
		public string UpdateJob(string DAMJobXML)
		{
			string ReturnXml=null;
			try
			{
				ALEngineErrorObj = new ALEngineError();

				// One UPDATEDATA operation carrying the full job XML. ProcessJobHelper uses this
				// to write its STATUS and JOBPATH changes back.
				QMQueueObj = new OperationQueue(true);
				OperObj= new Operation("ENTITY","UPDATEDATA");
				OperObj.AddParameter("INPUTXML",DAMJobXML);
				QMQueueObj.AddOperation(OperObj);
				OperationXML = QMQueueObj.Xml;
				
				OMIObj = new OMInterface(UserID,Language,TenantName);
				// Unlike CreateJob, the response left in OperationXML is not read; only the
				// returned error matters.
				ErrorXML = OMIObj.Execute (ref OperationXML);
				if(ErrorXML !=null)
				{					
					ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_UPDATEJOBFAILED",this.GetType().ToString(),"UpdateJob",null,ErrorXML);
					ReturnXml =ALEngineErrorObj.ErrorCollectionXML ;
					return ReturnXml;
				}
			}
				
			catch(Exception e)
			{
				ReturnXml=ALEngineError.PrepareExceptionXML(e);
				ExceptionTracing.LogError(TenantName,ReturnXml);
				ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_UPDATEJOBFAILED",this.GetType().ToString(),"UpdateJob",e,null);
				ReturnXml =ALEngineErrorObj.ErrorCollectionXML;
				return ReturnXml;
			}
			return null;
		}

		/// <summary>
		/// Deletes Damjobs.
		/// </summary>
		/// <param name="DAMJobIDListXML">
		/// Damjob to be deleted.
		/// </param>
		/// <returns>
		/// Successfull response returns null.
		/// If failure, Returns Error Xml.
		/// </returns>
		public string DeleteJob(string DAMJobIDListXML)
		{
			string ReturnXml=null;
			XmlDocument IDListXMLDocObj=null;
			XmlNodeList IDListXMLNodeListObj=null;
			string DAMJobID=null;

			try
			{
				ALEngineErrorObj = new ALEngineError();
				QMQueueObj = new OperationQueue(true);
				
				IDListXMLDocObj = new XmlDocument();
				// LoadXml throws on malformed input, which lands in the catch and is reported with
				// the delete-failed code.
				IDListXMLDocObj.LoadXml(DAMJobIDListXML);
				// Each DAMJOB/DAMJOBID under a DAMJOBCOLLECTION root becomes one DELETE operation
				// for entity type DAMJOB. For example, IDs 7 and 8 give two operations in one
				// queue.
				IDListXMLNodeListObj = IDListXMLDocObj.SelectNodes("DAMJOBCOLLECTION/DAMJOB/DAMJOBID");

				foreach(XmlNode DAMJobIDNodeObj in IDListXMLNodeListObj)
				{
					OperObj = new Operation("ENTITY","DELETE");
					DAMJobID = DAMJobIDNodeObj.InnerText;
					OperObj.AddParameter("ENTITYID",DAMJobID);
					OperObj.AddParameter("ENTITYTYPENAME","DAMJOB");
					QMQueueObj.AddOperation(OperObj);
				}

				OperationXML = QMQueueObj.Xml;

				OMIObj= new OMInterface(UserID,Language,TenantName);
				// All deletions go to the operation manager in one request, so a single returned
				// error XML covers the whole list.
				ErrorXML =OMIObj.Execute(ref OperationXML);
				if(ErrorXML!=null)
				{					
					ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_DELETEJOBFAILED",this.GetType().ToString(),"DeleteJob",null,ErrorXML);
					ReturnXml =ALEngineErrorObj.ErrorCollectionXML ;
					return ReturnXml;
				}
			}
				
			catch(Exception e)
			{
				ReturnXml=ALEngineError.PrepareExceptionXML(e);
				ExceptionTracing.LogError(TenantName,ReturnXml);
				ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_DELETEJOBFAILED",this.GetType().ToString(),"DeleteJob",e,null);
				ReturnXml =ALEngineErrorObj.ErrorCollectionXML;
				return ReturnXml;
			}
			return null;
		}
		#endregion
		
		#region Methods and HelperMethods for Processing of Job and its associated Facets
		/// <summary>
		/// Processes the DamJob.
		/// </summary>
		/// <param name="JobID">
		/// Damjob to be Processed.
		/// </param>
		/// <returns>
		/// Successfull response returns null.
		/// If failure, Returns Error Xml.
		/// </returns>
		public string ProcessJob(ulong JobID)
		{
			string ReturnXml=null;
						
			try
			{
				// Keeps an existing collector so errors already gathered by this instance stay in
				// the result; a new one is created only when none exists yet.
				if(ALEngineErrorObj == null)
					ALEngineErrorObj = new ALEngineError();
				// The helper returns the collector's XML itself. On failure the collection
				// therefore gains an extra entry wrapping that XML under the process-job code.
				ErrorXML = ProcessJobHelper(JobID);
				if(ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSJOBFAILED",this.GetType().ToString(),"ProcessJob",null,ErrorXML);
					ReturnXml =ALEngineErrorObj.ErrorCollectionXML;
				}	
			}
			catch(Exception e)
			{
				ReturnXml =ALEngineError.PrepareExceptionXML(e);
				ExceptionTracing.LogError(TenantName,ReturnXml);
				ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSJOBFAILED",this.GetType().ToString(),"ProcessJob",e,null);
				ReturnXml =ALEngineErrorObj.ErrorCollectionXML;
				return ReturnXml;
			}
			return ReturnXml;
		}

		/// <summary>
		/// It is Thread routine for processing Process Job.
		/// </summary>
		/// <param name="ProcessJob">
		/// Structure Contaning Parameters to the thread.
		/// </param>
		private void ProcessJob_Thread(object ProcessJob)
		{
			string StrJobID=null;			
			string ReturnXml=null;
			WindowsIdentity Scope = null;
			WindowsImpersonationContext Context = null;

			try
			{   
				// The argument is the ProcessJobInput value built by CreateAndProcessJob, carrying
				// the job ID as a string and the captured identity.
				ProcessJobInput ThreadInputStruct = (ProcessJobInput) ProcessJob;
				StrJobID = ThreadInputStruct.JobID;	
				Scope = ThreadInputStruct.User;

				// Runs the whole job under the captured identity; the context is undone in finally
				// so the thread does not keep that identity.
				Context = Scope.Impersonate();
				// The helper's result goes only to the shared ErrorXML field. The helper itself
				// logs failures and sets the job status to Error.
				ErrorXML = ProcessJobHelper(Convert.ToUInt64(StrJobID));
			}
			catch(Exception e)
			{
				ReturnXml=ALEngineError.PrepareExceptionXML(e);
				ExceptionTracing.LogError(TenantName,ReturnXml);	
				// This thread has no caller to return to, so an exception is stored as a JOBERROR
				// record linked to the job.
				LogError ("DAMENGINE_DAMJOB_PROCESSJOB_THREADFAILED",StrJobID.ToString(),ReturnXml,null,null,ErrorType.Error);
			}
			finally
			{
				Context.Undo();
			}
		}
		
		/// <summary>
		/// Process Damjob and its associated facets.
		/// </summary>
		/// <param name="JobID">
		/// Damjob to be Processed.
		/// </param>
		/// <returns>
		/// Successfull response returns null.
		/// If failure or applicable errors , Returns Error Xml.
		/// </returns> 
		private string ProcessJobHelper(ulong JobID)
		{
			XmlDocument JobReadOutputXMLDocObj =null;
			XmlNode JobXMLnode = null;
			string StrJob = null;
			XmlDocument InputDocObj= null;
			string Inputxml=null;
			XmlNodeList AssetCollectionNodeListObj=null;
			StringBuilder AssetString = null;
			string AssetRenditionID_String =null;
			string StrAssetRenditionOutput=null;
			XmlDocument AssetRenditionDocObj =null;
			XmlNodeList AssetOutputXMLNodeListObj = null;
			StringBuilder ProcessPathString=null;
			string DefaultPath=null;
			string JobPath=null; 
			StringBuilder OutputPath =null;
			StringBuilder DAMErrorstr = null;
			string ReturnXml=null;
			string Configxml =null;
			XmlNode InputRootNode =null;
			XmlNode JobInfo =null;
			XmlNode JobID_Element =null;
			XmlNode JobName_Element = null;
			XmlNode SubmissionTime_Element = null;
			string BlockingCall=null;		
			XmlNode OutXMLnode = null;
			string RenditionType=null;
			string StrAssetRenditionID=null;
			string AssetName=null;
			string DownloadFileName=null;
			StringBuilder stringbuilderXPath = null;
			HybridDictionary htExtensionCount = null;
			XmlNode AssetNode=null;
			XmlNode DigitalAssetNode=null;
			XmlNode AssetRenditionIDMatchedNode=null;
			XmlNode RenNode = null;
			XmlNode FileSysNode = null;
			int NoOfFiles = 0;
			CommonFunctions CommonFunctionsObj = null;
			DirectoryOperations DirectoryOperationsObj = null;
			MangerPlugns PluginManagerObj = null;
			string JobInputXml = null;
			XmlNodeList BatchDownloadNodeListObj=null;
			List<string> AssetList =null;
			StringBuilder AssetRenditionIDXPath = null;
			string AssetRenditionID=null;			
			string FileName =null;
			bool MediaServerActivated = false;
			bool DoBlockingCall =false;
			XmlNode XMPNode = null;
			string ProcessName=null;
			string XMPDataRequired=null;
			StringBuilder FileNameWOExtn = new StringBuilder();
			string FileExtension = null;
			string FileFormat=null;

			System.Text.StringBuilder SBMetaFacetMappingFilopath= null;
			System.Xml.XPath.XPathDocument metaXPathDocObj =null;
			System.Xml.XPath.XPathNavigator metaXPathNavObj = null;


			try
			{
				#region Variable Initialization

				// Trace entries use the job ID as the page name, so WriteLog appends them to a
				// file named after the job.
				WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Method Start. JobID: " + JobID.ToString());
				AssetString = new StringBuilder();
				ProcessPathString = new StringBuilder();
				OutputPath = new StringBuilder();
				DAMErrorstr = new StringBuilder();
				htExtensionCount = new HybridDictionary();
				strdict_AdditionalInfo = new StringDictionary();

				// The per-job working folder is DefaultPath\Plugins\<JobID>. For example,
				// DefaultPath C:\Data and job 42 give C:\Data\Plugins\42, under which the INPUT
				// folder is created. A missing DefaultPath setting throws here and is handled by
				// the catch.
				DefaultPath = ConfigurationManager.AppSettings["DefaultPath"].ToString();
				ProcessPathString.AppendFormat (@"{0}\Plugins\{1}", DefaultPath, JobID);
				JobPath = ProcessPathString.ToString();

				// Whether the tenant has an active media server is passed to the directory and
				// plugin helpers so their file operations follow that mode.
				MediaServerActivated = Welbeza.ALCommon.IsMediaServerActivated(TenantName);
				CommonFunctionsObj = new CommonFunctions(UserID,Language,TenantName);
				DirectoryOperationsObj = new DirectoryOperations(UserID,Language,TenantName,MediaServerActivated);
				PluginManagerObj = new MangerPlugns(UserID,SessionID,Language,TenantName,MediaServerActivated);
			 	#endregion

				#region Reading DAMJob and its associated Processor
				// Reads the job with this ID (at most one result), together with the related
				// DAMASSETPROCESS entity that names the processor and blocking flag.
				SearchObj = new SearchHelper(UserID,Language,TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "DAMJOBID";
				SearchObj.SortOrder = "ASC";
				SearchObj.MaxResultSize =1;
				SearchObj.Init("DAMJOB","ENTITY");
				SearchObj.AddFilter("DAMJOBID","EQUALTO",JobID.ToString(),false,"DAMJOB");
				SearchObj.AddFields("ENTITY",null,"DAMJOB");
				SearchObj.AddFields("ENTITY",null,"DAMJOB.DAMJOB_DAMASSETPROCESS");

				StrJob = null; 
				WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Start Get Job and its associated Processor");
				ErrorXML = SearchObj.DoSearch(ref StrJob);
				WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper End Get Job and its associated Processor ErrorXML: " + ErrorXML);
					
				if (ErrorXML != null)
				{
					LogError ("DAMENGINE_DAMJOB_JOBREADFAILED",JobID.ToString(),"Getting DAMJOB details have failed.",null,null,ErrorType.Error);
					ALEngineErrorObj.AppendError ("DAMENGINE_DAMJOB_JOBREADFAILED",this.GetType().ToString(),"SetAccessRights",null,ErrorXML);
					ReturnXml = ALEngineErrorObj.ErrorCollectionXML;
					return ReturnXml;
				}

				JobReadOutputXMLDocObj = new XmlDocument();
				JobReadOutputXMLDocObj.LoadXml (StrJob);
				// The job node stays in this document so that edits to STATUS and JOBPATH can be
				// sent back with UpdateJob, and so finally can mark it Error.
				JobXMLnode = JobReadOutputXMLDocObj.SelectSingleNode("DAMJOBCOLLECTION/DAMJOB");
				#endregion

				#region Getting required inputs for Processing the Damjob 

				// A job with no linked asset process cannot run. It is only logged and recorded,
				// and finally then marks it Error.
				if (JobXMLnode.SelectSingleNode("DAMJOB_DAMASSETPROCESS/DAMASSETPROCESS")!= null)
				{  
					// STATUS and JOBPATH are written back before any file work, so the stored job
					// shows In-Progress and its folder while processing runs.
					JobXMLnode.SelectSingleNode("STATUS").InnerText = "In-Progress";
					if (JobXMLnode.SelectSingleNode("JOBPATH") == null)
					{
						OutXMLnode= JobReadOutputXMLDocObj.CreateElement ("JOBPATH");
						OutXMLnode.InnerText = JobPath;
						JobXMLnode.AppendChild (OutXMLnode);
					}
					else
					{
						JobXMLnode.SelectSingleNode("JOBPATH").InnerText = JobPath;
					}
					StrJob = JobXMLnode.OuterXml ;
					// UpdateJob replaces ALEngineErrorObj with a new collector, so from here on
					// the collection holds only errors raised after this update.
					ErrorXML = UpdateJob (StrJob);			
					
					// Only after the status update succeeds are PROCESSNAME (upper-cased for the
					// processor switch), BLOCKING, and the inner XML of INPUTXML and CONFIGXML
					// read. A missing element throws and is handled by the catch.
					if(ErrorXML == null)
					{    		
						//Retrieving ProcessName
						ProcessName = JobXMLnode.SelectSingleNode("DAMJOB_DAMASSETPROCESS/DAMASSETPROCESS/PROCESSNAME").InnerText.ToUpper();

						//Retrieving BlockingCall
						BlockingCall = JobXMLnode.SelectSingleNode("DAMJOB_DAMASSETPROCESS/DAMASSETPROCESS/BLOCKING").InnerText ;

						//Retrieving Inputxml
						Inputxml = JobXMLnode.SelectSingleNode("INPUTXML").InnerXml ;
				
						//Retrieving Configxml
						Configxml = JobXMLnode.SelectSingleNode("CONFIGXML").InnerXml ;
				#endregion

						if (Inputxml != null)
						{
							#region Reading AssetRendition(s)
							InputDocObj = new XmlDocument ();
							InputDocObj.LoadXml (Inputxml);
							// Builds a parenthesized, comma-separated list of the requested
							// rendition IDs for an IN filter. The separator starts null, so
							// nothing precedes the first ID: IDs 5, 9 and 12 give (5,9,12). With
							// no IDs the filter value is an empty string.
							AssetCollectionNodeListObj = InputDocObj.SelectNodes ("BATCHDOWNLOAD/ASSET/ASSETRENDITIONID");

							if(AssetCollectionNodeListObj.Count > 0)
								AssetString.Append("(");
		
							foreach (XmlNode AssetcollectionNode in AssetCollectionNodeListObj)
							{
								AssetString.Append (AssetRenditionID_String + AssetcollectionNode.InnerText);
								AssetRenditionID_String = ",";
							}  
		
							if(AssetCollectionNodeListObj.Count > 0)
								AssetString.Append(")");
		          					
							// Fetches each requested rendition with its ID, name, rendition type,
							// file format and the file-system entry of its actual file. The loop
							// below matches these back to the input by ASSETRENDITIONID.
							SearchObj = new SearchHelper(UserID,Language,TenantName);
							SearchObj.SearchAllFacets = false;
							SearchObj.SortColumnName = "ASSETRENDITIONID";
							SearchObj.SortOrder = "ASC";
							SearchObj.Init("ASSETRENDITION","ENTITY");
							SearchObj.AddFilter("ASSETRENDITIONID","IN",AssetString.ToString(),false,"ASSETRENDITION");
							SearchObj.AddFields("ASSETRENDITIONID","ASSETRENDITION");
							SearchObj.AddFields ("ENTITY","ACTUALFILE","ASSETRENDITION",true,false,true);
							SearchObj.AddFields("NAME","ASSETRENDITION");
							SearchObj.AddFields("RENDITIONTYPE","ASSETRENDITION");
							SearchObj.AddFields("FILEFORMAT","ASSETRENDITION");

							StrAssetRenditionOutput = null;

							WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Start Get AssetRenditions ");
							ErrorXML = SearchObj.DoSearch(ref StrAssetRenditionOutput);
							WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper End Get AssetRenditions ErrorXML: " + ErrorXML);
						
							if (ErrorXML != null)
							{
								LogError ("DAMENGINE_DAMJOB_ASSETRENDITIONREADFAILED",JobID.ToString(),"Getting Asset Rendition details have failed.",null,null,ErrorType.Error);
								ALEngineErrorObj.AppendError ("DAMENGINE_DAMJOB_ASSETRENDITIONREADFAILED",this.GetType().ToString(),"SetAccessRights",null,ErrorXML);
								ReturnXml = ALEngineErrorObj.ErrorCollectionXML;
								return ReturnXml;
							}

							AssetRenditionDocObj = new XmlDocument ();
							AssetRenditionDocObj.LoadXml (StrAssetRenditionOutput);
							AssetOutputXMLNodeListObj = AssetRenditionDocObj.SelectNodes ("ASSETRENDITIONCOLLECTION/ASSETRENDITION");				
							#endregion

							// When none of the requested renditions is found, nothing is copied or
							// submitted and no error is recorded, so the job keeps the In-Progress
							// status written above.
							if (AssetOutputXMLNodeListObj.Count  > 0)
							{
								// ProcessPathString is reused as a scratch buffer because JobPath
								// already holds the job folder; here it is rebuilt as
								// <JobPath>\INPUT.
								ProcessPathString.Remove (0, ProcessPathString.Length);
								ProcessPathString.AppendFormat (@"{0}\INPUT",JobPath);
								if(!DirectoryOperationsObj.IsFolderExists (ProcessPathString.ToString()))
								{
									ErrorXML = DirectoryOperationsObj.CreateFolder(ProcessPathString.ToString());
									if(ErrorXML !=null)
									{
										LogError ("DAMENGINE_DAMJOB_CREATEFOLDER",JobID.ToString(),"Failed to create job folder",null,null,ErrorType.Error);
										ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_CREATEFOLDER",this.GetType().ToString(),"PROCESSJOB",null,ErrorXML);
										ReturnXml =ALEngineErrorObj.ErrorCollectionXML ;
										return ReturnXml ;
									}
								}

								#region Getting AssetRendition Content Path,FileFormat and Creating Directory content path with XMP
								AssetRenditionIDXPath = new StringBuilder ();
								AssetList = new List<string>();
								// Walks the input per digital asset. AssetList keeps each
								// DIGITALASSETID once, so an asset listed with several renditions
								// has its name computed and counted once, and all its renditions
								// are then handled together.
								BatchDownloadNodeListObj = InputDocObj.SelectNodes ("BATCHDOWNLOAD/ASSET/DIGITALASSETID");

								foreach (XmlNode BatchDownloadNode in BatchDownloadNodeListObj)
								{  
									AssetRenditionIDXPath.Remove (0, AssetRenditionIDXPath.Length);
									if (!AssetList.Contains(BatchDownloadNode.InnerText))
									{
										AssetList.Add (BatchDownloadNode.InnerText);
										AssetNode = BatchDownloadNode.ParentNode;      
								
										//Retrieving Original AssetName
										AssetName = AssetNode.SelectSingleNode ("NAME").InnerText;

										//Setting orignal file extension
										FileNameWOExtn = new StringBuilder();
										// The download name starts from the asset NAME, with
										// ORGFILEFORMAT appended when NAME lacks a matching
										// extension.
										FileFormat = AssetNode.SelectSingleNode ("ORGFILEFORMAT").InnerText;
										FileExtension = null;

										// Splits at the last dot, so 'photo.v2.png' gives base
										// 'photo.v2' and extension 'png'. A name without a dot has
										// no extension.
										if(AssetName.IndexOf(".")==-1)
										{
											FileNameWOExtn.Append (AssetName);
										}
										else
										{
											FileNameWOExtn.Append (AssetName.Substring(0, AssetName.LastIndexOf(".")));
											FileExtension = AssetName.Substring(AssetName.LastIndexOf(".")+1);
										}

										// The first branch applies only to names without a dot:
										// 'photo' with format JPEG becomes 'photo.JPEG'. A
										// trailing dot leaves an empty extension, and the name
										// stays unchanged.
										if(string.Compare (AssetName,FileNameWOExtn.ToString(),true)==0 && !string.IsNullOrEmpty (FileFormat))
										{
											AssetName =  AssetName + "." + FileFormat;
										}
										else if(string.Compare (AssetName,FileNameWOExtn.ToString(),true)!=0)
										{
											if(!string.IsNullOrEmpty (FileFormat) && !string.IsNullOrEmpty (FileExtension))
											{
												// The format is matched case-sensitively against
												// JPEG, HTM and TEXT, which accept their usual
												// extension variants; any other format must equal
												// the extension ignoring case. So 'photo.jpg' with
												// JPEG stays as is, while 'photo.png' with JPEG
												// becomes 'photo.png.JPEG'.
												switch (FileFormat)
												{
													case "JPEG" :
														if(string.Compare(FileExtension,"jpg",true) != 0 && string.Compare (FileExtension,"jpeg",true) != 0 && string.Compare (FileExtension,"jpe",true) != 0)
														AssetName =  AssetName + "." + FileFormat;
													break;
													case "HTM":
														if(string.Compare(FileExtension,"htm",true) != 0 && string.Compare (FileExtension,"html",true) != 0)
														AssetName =  AssetName + "." + FileFormat;
													break;
													case "TEXT":
														if(string.Compare(FileExtension,"txt",true) != 0 && string.Compare (FileExtension,"text",true) != 0)
														AssetName =  AssetName + "." + FileFormat;
													break;
													default :
														if(string.Compare (FileExtension,FileFormat,true) != 0)
														AssetName =  AssetName + "." + FileFormat;
													break;
												}
											}
										}
										// Counts how many distinct assets end up with the same
										// name, ignoring case. Two assets both named 'photo.jpg'
										// store 1 and then 2 under PHOTO.JPG.
										if (htExtensionCount.Contains(AssetName.ToUpper()))
										{
											if(htExtensionCount[AssetName.ToUpper()] != null)
												int.TryParse (htExtensionCount[AssetName.ToUpper()].ToString(),out NoOfFiles);
											htExtensionCount[AssetName.ToUpper()]= NoOfFiles + 1;
										}
										else
										{
											htExtensionCount.Add (AssetName.ToUpper(), 1);
										}
										// Selects every input ASSET entry carrying this
										// DIGITALASSETID so that each of its renditions is
										// processed.
										AssetRenditionIDXPath.AppendFormat("BATCHDOWNLOAD/ASSET/DIGITALASSETID[text()='{0}']",BatchDownloadNode.InnerText);
										AssetCollectionNodeListObj=InputDocObj.SelectNodes (AssetRenditionIDXPath.ToString()); 
										foreach(XmlNode AssetCollectionNode in AssetCollectionNodeListObj)
										{
											AssetRenditionIDXPath.Remove (0, AssetRenditionIDXPath.Length);
											AssetRenditionIDMatchedNode = AssetCollectionNode.ParentNode;
											AssetRenditionID = AssetRenditionIDMatchedNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
									
											// Looks the rendition up in the search result. A
											// rendition the search did not return is skipped
											// without an error.
											AssetRenditionIDXPath.AppendFormat ("ASSETRENDITIONCOLLECTION/ASSETRENDITION/ASSETRENDITIONID[text()='{0}']", AssetRenditionID);
											OutXMLnode = AssetRenditionDocObj.SelectSingleNode (AssetRenditionIDXPath.ToString());

											if(OutXMLnode != (XmlNode)null)
											{   
												#region Reading AssetRendition Content Path and Output Path
												OutputPath.Remove(0,OutputPath.Length);
												ProcessPathString.Remove(0,ProcessPathString.Length);
												// The match was the ASSETRENDITIONID element, so its
												// parent ASSETRENDITION holds the other fields.
												OutXMLnode = OutXMLnode.ParentNode;
									
												//Retrieving Renditiontype.
												RenditionType = OutXMLnode.SelectSingleNode ("RENDITIONTYPE").InnerText ;
										
												//Retrieving AssetRenditionID
												StrAssetRenditionID = OutXMLnode.SelectSingleNode ("ASSETRENDITIONID").InnerText ;
												//Retrieving FileFormat 
												FileName = OutXMLnode.SelectSingleNode ("FILEFORMAT").InnerText ;

												// FileName here holds the rendition's FILEFORMAT.
												// CopyFileToMediaServer receives the first FILE
												// under FILESYSTEM by reference, and the PATH
												// checked next is read from whatever node that call
												// leaves there.
												FileSysNode = OutXMLnode.SelectSingleNode ("FILESYSTEM/descendant::FILE");
												WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Start CopyFileToMediaServer ");
												ErrorXML = CommonFunctionsObj.CopyFileToMediaServer(ref FileSysNode);
												WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper End CopyFileToMediaServer ErrorXML: " + ErrorXML);
												if (ErrorXML != null)
												{
													LogError ("DAMENGINE_DAMJOB_COPYFILE",JobID.ToString(),"Failed to Copy files to Media Server",null,null,ErrorType.Error);
													ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_COPYFILE",this.GetType().ToString(),"PROCESSJOB",null,ErrorXML);
													ReturnXml =ALEngineErrorObj.ErrorCollectionXML ;
													return ReturnXml ;
												}
										
												// A missing content file aborts the whole job with
												// the not-found code instead of skipping that
												// rendition.
												if (DirectoryOperationsObj.IsFileExists(FileSysNode.SelectSingleNode("PATH").InnerText))
												{
													//Retrieving Content Path
													OutputPath.Append (FileSysNode.SelectSingleNode("PATH").InnerText);
										
													#region Converting orignal file type to the given file type
													DownloadFileName =string.Empty;
													stringbuilderXPath = new StringBuilder();
													// Finds the first ASSETRENDITIONID with this value
													// anywhere in the input. Its parent ASSET receives a
													// DOWNLOADFILENAME element, so the processor can see
													// the name each rendition was given.
													stringbuilderXPath.AppendFormat ("descendant::ASSETRENDITIONID[text()='{0}']", StrAssetRenditionID);
													AssetRenditionIDMatchedNode = InputDocObj.SelectSingleNode (stringbuilderXPath.ToString());
													DigitalAssetNode = AssetRenditionIDMatchedNode.ParentNode;

													// NoOfFiles is the count stored for this name.
													// GetDigitalAssetDownloadFileName receives it with
													// the name, the rendition's FILEFORMAT and its
													// rendition type to build the file name.
													if (htExtensionCount[AssetName.ToUpper()]!= null)
														int.TryParse (htExtensionCount[AssetName.ToUpper()].ToString(),out NoOfFiles);
									
													DownloadFileName = Welbeza.ALCommon.GetDigitalAssetDownloadFileName (AssetName,FileName,NoOfFiles,RenditionType,TenantName);
													
													RenNode = InputDocObj.CreateElement ("DOWNLOADFILENAME");
													RenNode.InnerText = DownloadFileName;
													DigitalAssetNode.AppendChild (RenNode);
													#endregion
									
													// The content file is moved, not copied, to
													// <JobPath>\INPUT\<download name>.
													ProcessPathString.AppendFormat (@"{0}\INPUT\{1}",JobPath,DownloadFileName) ;
													WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Start MoveFile SourceFile: " + OutputPath.ToString() + " Destination Path: " + ProcessPathString.ToString());
													ErrorXML= DirectoryOperationsObj.MoveFile (OutputPath.ToString(), ProcessPathString.ToString());
													WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper End MoveFile ErrorXML: " + ErrorXML);

													if (ErrorXML != null)
													{
														LogError ("DAMENGINE_DAMJOB_MOVEFILE",JobID.ToString(),"Failed to move files to job folder",null,null,ErrorType.Error);
														ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_MOVEFILE",this.GetType().ToString(),"ProcessJob",null,ErrorXML);
														ReturnXml = ALEngineErrorObj.ErrorCollectionXML;
														return ReturnXml;
													}
												}
												else
												{
													LogError ("DAMENGINE_DAMJOB_ASSETRENDITIONNOTFOUND",JobID.ToString(),"AssetRendition file not found.",null,null,ErrorType.Error);
													ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_ASSETRENDITIONNOTFOUND",this.GetType().ToString(),"ProcessJob",null,null);
													ReturnXml =ALEngineErrorObj.ErrorCollectionXML ;
													return ReturnXml ;
												}
												#endregion
											}
										}
									}
								}
								#endregion

								#region Building ConfigurationInputXML resquired for DA Processors.
								// The input root is enriched in place. SESSIONINFO carries user,
								// language, tenant and session so the processor can act for the
								// same session, and JOBINFO carries the job's ID, name and
								// submission time.
								InputRootNode = InputDocObj.DocumentElement;
									
								// SessionInfo
								XmlNode sessionNode = InputDocObj.CreateElement("SESSIONINFO");
						
								XmlNode useridNode = InputDocObj.CreateElement("USERID");
								useridNode.InnerText = UserID.ToString();
								sessionNode.AppendChild(useridNode);
						
								XmlNode langNode = InputDocObj.CreateElement("LANGUAGE");
								langNode.InnerText = Language;
								sessionNode.AppendChild(langNode);
						
								XmlNode tenantNode = InputDocObj.CreateElement("TENANTNAME");
								tenantNode.InnerText = TenantName;
								sessionNode.AppendChild(tenantNode);

								XmlNode sessionIDNode = InputDocObj.CreateElement("SESSIONID");
								sessionIDNode.InnerText = SessionID.ToString();
								sessionNode.AppendChild(sessionIDNode);

								InputRootNode.AppendChild(sessionNode);

								JobInfo = InputDocObj.CreateElement ("JOBINFO"); 
								JobID_Element = InputDocObj.CreateElement ("DAMJOBID"); 
								JobID_Element.InnerText =  JobXMLnode.SelectSingleNode ("DAMJOBID").InnerText;
								JobInfo.AppendChild (JobID_Element);
								JobName_Element = InputDocObj.CreateElement ("JOBNAME");
								JobName_Element.InnerText =  JobXMLnode.SelectSingleNode ("JOBNAME").InnerText;
								JobInfo.AppendChild (JobName_Element);
								SubmissionTime_Element = InputDocObj.CreateElement ("SUBMISSIONTIME");
								// SUBMISSIONTIME is copied as inner XML, so any child markup in it
								// is kept.
								SubmissionTime_Element.InnerXml =  JobXMLnode.SelectSingleNode ("SUBMISSIONTIME").InnerXml;
								JobInfo.AppendChild (SubmissionTime_Element);
								InputRootNode.AppendChild (JobInfo);

								//For metadata extraction  process
								if((XMPNode = InputRootNode.Attributes.GetNamedItem ("METADATAREQUIRED")) != null)
								{
									// A METADATAREQUIRED attribute on the input root equal to TRUE
									// in any case adds the tenant's DAM mapping below. When the
									// attribute is absent, XMPDataRequired stays null, which
									// SendRequestForJobProcessing treats as not TRUE.
									XMPDataRequired = XMPNode.InnerText.ToUpper();
									if(XMPDataRequired == "TRUE")
									{
										#region 'Insert MetadataFacetMapping' 

										SBMetaFacetMappingFilopath = new System.Text.StringBuilder();

										SBMetaFacetMappingFilopath.Append(Welbeza.ALCommon.GetInstallationDir());
										SBMetaFacetMappingFilopath.Append(TenantName);
										SBMetaFacetMappingFilopath.Append("\\Configuration\\XML\\MetadataFacetMapping.xml");

										// A missing mapping file or a missing DAM Solution node is
										// not an error; the input is then sent without the
										// mapping.
										if(System.IO.File.Exists(SBMetaFacetMappingFilopath.ToString()))
										{
											metaXPathDocObj = new System.Xml.XPath.XPathDocument(SBMetaFacetMappingFilopath.ToString());
											metaXPathNavObj = metaXPathDocObj.CreateNavigator();

											metaXPathNavObj = metaXPathNavObj.SelectSingleNode("MetadataFacetMapping/Solution[@Name='DAM']");
											if(metaXPathNavObj != null)
											{
												XmlNode mappingNode = InputDocObj.CreateElement("MetadataFacetMapping");
												// The selected Solution element is nested in a new
												// MetadataFacetMapping element, so the input carries
												// MetadataFacetMapping/Solution as the file does.
												mappingNode.InnerXml = metaXPathNavObj.OuterXml;
												InputRootNode.AppendChild(mappingNode);
											}
										}

										#endregion 
									}
								}

								JobInputXml = InputDocObj.OuterXml;
								#endregion

								#region Sending DAMJob and its associated facets for processing.
								// Only a BLOCKING value of exactly '1' requests a blocking call;
								// any other value, including empty, is non-blocking.
								if(BlockingCall == "1")
									DoBlockingCall = true ;
								else	
									DoBlockingCall = false ;
							
								WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Start SendRequestForJobProcessing: ProcessName " + ProcessName);
								ErrorXML = SendRequestForJobProcessing (JobID.ToString(),ProcessName,JobPath,ref JobInputXml,ref Configxml,DoBlockingCall,XMPDataRequired);
								WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper End SendRequestForJobProcessing ErrorXML: " + ErrorXML);

								// A processing error is recorded but does not return early. The
								// method falls through to return the collection, and finally marks
								// the job Error.
								if(!string.IsNullOrEmpty(ErrorXML))
								{
									LogError ("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED",JobID.ToString(),"Error in Plugin Manger: InvokePlugin()",ErrorXML,null,ErrorType.Error);
									ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED",this.GetType().ToString(),"ProcessJob",null,ErrorXML);
								}
								#endregion
							}
						}
						else
						{
							LogError ("DAMENGINE_DAMJOB_INPUTXMLDOESNOTEXISTS",JobID.ToString(),"DamJob InputXml doesnot exists.",null,null,ErrorType.Error);
							ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_INPUTXMLDOESNOTEXISTS",this.GetType().ToString(),"ProcessJob",null,null);
						}
					}
					else
					{
						LogError ("DAMENGINE_DAMJOB_DAMJOBUPDATIONFAILED",JobID.ToString(),"DamJob status updation failed.",ErrorXML,null,ErrorType.Error);
						ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_DAMJOBUPDATIONFAILED",this.GetType().ToString(),"ProcessJob",null,ErrorXML);
					}
				}
				else
				{
					LogError ("DAMENGINE_DAMJOB_PROCESSORDOESNOTEXISTS",JobID.ToString(),"DamJob processor doesnot exists.",null,null,ErrorType.Error);
					ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSORDOESNOTEXISTS",this.GetType().ToString(),"ProcessJob",null,null);
				}
				// A return value is evaluated before finally runs, so the UpdateJob call in
				// finally, which replaces ALEngineErrorObj, does not change what is returned.
				return ALEngineErrorObj.ErrorCollectionXML;
			}
			catch(Exception e)
			{ 
				// The exception message goes into the additional info under EXCEPTIONMESSAGE and
				// into the logged text; LogError inserts additional-info values as inner XML.
				strdict_AdditionalInfo.Clear ();
				strdict_AdditionalInfo.Add ("EXCEPTIONMESSAGE",e.Message);
				DAMErrorstr.Remove (0, DAMErrorstr.Length);
				DAMErrorstr.AppendFormat("DamJob processing failed. Message : {0}",e.Message); 
				LogError ("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED",JobID.ToString(),DAMErrorstr.ToString() ,null,strdict_AdditionalInfo,ErrorType.Exception);
				ReturnXml=ALEngineError.PrepareExceptionXML(e);
				ExceptionTracing.LogError(TenantName,ReturnXml);
				ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED",this.GetType().ToString(),"ProcessJob",e,null);
				ReturnXml =ALEngineErrorObj.ErrorCollectionXML;
				WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Exception: " + e.Message);
				WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Exception: " + e.StackTrace);
				return ReturnXml;
			}
			finally
			{
				// Any collected error marks the stored job Error, provided the job was read. The
				// result of this update lands only in the ErrorXML field.
				if(ALEngineErrorObj.ErrorCollectionXML != null) 
				{
					if (JobXMLnode != null)
					{
						JobXMLnode.SelectSingleNode("STATUS").InnerText = "Error";  
						StrJob = JobXMLnode.OuterXml ;
						ErrorXML = UpdateJob (StrJob);
					}
				}
				WriteLog ( TenantName,"DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Method End. JobID: " + JobID.ToString());
			}	
		}
		
		#region Methods for Logerror and getting fileName with extension 

		/// <summary>
		/// Builds a JOBERROR entity and stores it through CommonFunctions.LogError. The entity
		/// holds the application name, error type, an error message with code, text, optional
		/// details and additional info, and a DAMJOB_JOBERROR relation to the job. Returns that
		/// call's error XML, which callers in this class ignore.
		/// </summary>
		private string LogError (string ErrorCode,string DAMJobID,string ErrorMessage,string InnerError,StringDictionary strdict_AdditionalInfo,ErrorType ErrorTypeValue)
		{
			XmlDocument ErrorXmlDocObj = null;
			string StrError =null;
			XmlNode RootNode= null; 
			XmlNode RelationNode = null;
			XmlNode NodeObj =null;
			string ErrorXML=null;
			CommonFunctions CommonFunctionsobj = null;
			XmlNode NodeObj2 =null;
			XmlNode NodeObj3 =null;
			XmlNode innernode=null;
			XmlNode innernode1=null;
			XmlDocument XmlDocTempObj=null;


			
			// Inner errors must be well-formed XML. One whose root is not ERRORCOLLECTION is
			// wrapped in one, so ERRORDETAILS holds an ERRORCOLLECTION.
			if(InnerError != null)
			{
				XmlDocTempObj = new XmlDocument(); 
				XmlDocTempObj.LoadXml (InnerError);
				if(XmlDocTempObj.SelectSingleNode ("ERRORCOLLECTION") == null)
				{
					innernode = XmlDocTempObj.CreateElement ("ERRORCOLLECTION");
					innernode.InnerXml = InnerError ;
					InnerError = innernode.OuterXml;
				}
			}
			ErrorXmlDocObj = new XmlDocument ();
			RootNode = ErrorXmlDocObj.CreateElement ("JOBERROR");  
			NodeObj = ErrorXmlDocObj.CreateElement ("APPLICATIONNAME");
			NodeObj.InnerText = "DAMEngine";
			RootNode.AppendChild (NodeObj);
			NodeObj = ErrorXmlDocObj.CreateElement ("ERRORTYPE");
			if (ErrorTypeValue == ErrorType.Error)
				NodeObj.InnerText = "ERROR";
			else
				NodeObj.InnerText = "EXCEPTION";
			RootNode.AppendChild (NodeObj);
			NodeObj = ErrorXmlDocObj.CreateElement ("ERRORMESSAGE");
			NodeObj2= ErrorXmlDocObj.CreateElement ("ERROR");
			NodeObj3 = ErrorXmlDocObj.CreateElement ("MESSAGE");
			innernode1= ErrorXmlDocObj.CreateElement ("ERRORCODE");
			// Without a code the ERRORCODE element is still written, only empty.
			if(!string.IsNullOrEmpty (ErrorCode)) 
			{
				innernode1.InnerText = ErrorCode;
			}
			NodeObj2.AppendChild (innernode1);
			NodeObj3.InnerText = ErrorMessage;
			NodeObj2.AppendChild (NodeObj3);
			if (InnerError != null)
			{
				RelationNode = ErrorXmlDocObj.CreateElement ("ERRORDETAILS");
				RelationNode.InnerXml =  InnerError;
				NodeObj2.AppendChild (RelationNode);
			}
			// This parameter hides the field of the same name. StringDictionary stores keys in
			// lower case, so a key added as EXCEPTIONMESSAGE comes back lower-cased and is
			// upper-cased again to name its element.
			if(strdict_AdditionalInfo != null)
			{   
				innernode1 = ErrorXmlDocObj.CreateElement("ADDITIONALINFO");	
				foreach (DictionaryEntry MyObject in strdict_AdditionalInfo) 
				{
					innernode = ErrorXmlDocObj.CreateElement(MyObject.Key.ToString().ToUpper());
					if(MyObject.Value != null)
					{
						innernode.InnerXml = MyObject.Value.ToString();
					}
					innernode1.AppendChild(innernode);
				}
				NodeObj2.AppendChild(innernode1);
			}
			NodeObj.AppendChild (NodeObj2);
			RootNode.AppendChild (NodeObj);
			// The TYPE=RELATION and PARENTID=TRUE attributes link the error record to the job
			// whose ID is the element text.
			NodeObj = ErrorXmlDocObj.CreateElement ("DAMJOB_JOBERROR");
			((XmlElement)NodeObj).SetAttribute("TYPE","RELATION");
			((XmlElement)NodeObj).SetAttribute ("PARENTID","TRUE");
			NodeObj.InnerText = DAMJobID;
			RootNode.AppendChild (NodeObj);
			ErrorXmlDocObj.AppendChild (RootNode);
			StrError = ErrorXmlDocObj.InnerXml;
			CommonFunctionsobj = new CommonFunctions (UserID,Language,TenantName);
			ErrorXML= CommonFunctionsobj.LogError(ref StrError);
			return ErrorXML;
		}
	
		/// <summary>
		/// Appends .&lt;format&gt; to a name unless its extension already matches; JPG/JPEG,
		/// HTM/HTML and TXT/TEXT count as the same. The local JobPath holds the extension, taken
		/// only when the last dot is past the first character, so '.jpg' has none. For example,
		/// 'photo.jpg' with JPEG stays as is, 'photo.png' with JPG becomes 'photo.png.JPG', and
		/// 'photo' with PDF becomes 'photo.PDF'.
		/// </summary>
		private string GetOriginalFileName(string str_AssetName,string str_FileFomat)
		{
			string JobPath=null;
			StringBuilder DownloadFileNameStrBuilder = null;
			DownloadFileNameStrBuilder = new StringBuilder();

			if (str_AssetName.LastIndexOf(".")>0)
				JobPath = str_AssetName.Substring(str_AssetName.LastIndexOf(".") + 1);
			else
				JobPath = "";

			DownloadFileNameStrBuilder.Append (str_AssetName);

			if (!string.IsNullOrEmpty(str_FileFomat) && JobPath != null)
			{
				// Case labels are upper case and matched case-sensitively, so a lower-case format
				// such as 'jpeg' falls to the default branch and then needs a case-insensitive
				// exact extension match.
				switch (str_FileFomat)
				{
					case "JPG":
					case "JPEG" :
						if((string.Compare(JobPath,"jpg",true) == 0 && string.Compare (str_FileFomat,"jpeg",true) == 0) || (string.Compare(JobPath,"jpeg",true) == 0 && string.Compare (str_FileFomat,"jpg",true) == 0))
							break;
						else if(string.Compare(JobPath,str_FileFomat,true) != 0)
							DownloadFileNameStrBuilder.AppendFormat(".{0}",str_FileFomat);
					break;
					case "HTM":
					case "HTML":
						if((string.Compare(JobPath,"htm",true) == 0 && string.Compare (str_FileFomat,"html",true) == 0) || (string.Compare(JobPath,"html",true) == 0 && string.Compare (str_FileFomat,"htm",true) == 0))
							break;
						else if(string.Compare(JobPath,str_FileFomat,true) != 0)
							DownloadFileNameStrBuilder.AppendFormat(".{0}",str_FileFomat);
					break;
					case "TXT":
					case "TEXT":
						if((string.Compare(JobPath,"txt",true) == 0 && string.Compare (str_FileFomat,"text",true) == 0) || (string.Compare(JobPath,"text",true) == 0 && string.Compare (str_FileFomat,"txt",true) == 0))
							break;
						else if(string.Compare(JobPath,str_FileFomat,true) != 0)
							DownloadFileNameStrBuilder.AppendFormat(".{0}",str_FileFomat);
					break;
					default :
						if(string.Compare (JobPath,str_FileFomat,true) != 0)
							DownloadFileNameStrBuilder.AppendFormat(".{0}",str_FileFomat);
						break;
				}				
			}
			else if (!string.IsNullOrEmpty (str_FileFomat))
				DownloadFileNameStrBuilder.AppendFormat(".{0}",str_FileFomat);

			return DownloadFileNameStrBuilder.ToString();
		}
		#endregion
		#endregion

		#region  consumer and its helper method

		/// <summary>
		/// Sends the job request to the media processor.
		/// </summary>
		/// <param name="DAMJobID">
		/// DamJob to be processed.
		/// </param>
		/// <param name="ProcessorName">
		/// Name of the processor.
		/// </param>
		/// <param name="JobPath">
		/// Job folder path.
		/// </param>
		/// <param name="InputXml">
		/// Input Xml.
		/// </param>
		/// <param name="ConfigurationXML">
		/// ConfigurationXML.
		/// </param>
		/// <param name="DoBlockingCall">
		/// Whether the processing call is blocking.
		/// </param>
		/// <param name="XMPDataRequired">
		/// "TRUE" when metadata is required.
		/// </param>
		/// <returns>
		/// Successfull response returns null.
		/// If failure, Returns Error Xml.
		/// </returns>
	private string SendRequestForJobProcessing (string DAMJobID,string ProcessorName, string JobPath,ref string InputXml,ref string ConfigurationXML,bool DoBlockingCall,string XMPDataRequired)
		{
			MediaRequestRouter MediaRequestRouterObj = null;
			string MRMResponse = null;
			string RequestReference = null;
			string RequestXml = null;
			string DownloadMode = null;
			bool MediaServerActivated = false;
		try
		{ 
			MediaRequestRouterObj = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");
			MediaServerActivated = Welbeza.ALCommon.IsMediaServerActivated(TenantName);

			// Chooses the router's download mode from the processor. DAMCOMPRESSION is sequential;
			// DAMFTP and DAMCOPY are sequential when metadata is required and simultaneous
			// otherwise. The _APP variants apply when the tenant has no active media server, and
			// any other processor leaves the mode null.
			switch (ProcessorName.ToUpper())
			{
				case "DAMCOMPRESSION":
					if (MediaServerActivated)
						DownloadMode = "SEQUENTIALDOWNLOAD";
					else
						DownloadMode = "SEQUENTIALDOWNLOAD_APP";
					break;
				case "DAMFTP":
				case "DAMCOPY":
					if (MediaServerActivated)
					{
						if (string.Compare(XMPDataRequired,"TRUE",true) == 0)
							DownloadMode = "SEQUENTIALDOWNLOAD";
						else
							DownloadMode = "SIMULTANEOUSDOWNLOAD";
					}
					else
					{
						if (string.Compare(XMPDataRequired,"TRUE",true) == 0)
							DownloadMode = "SEQUENTIALDOWNLOAD_APP";
						else
							DownloadMode = "SIMULTANEOUSDOWNLOAD_APP";
					}
					break;
			}

			// Inserts the enriched input XML and the configuration XML unescaped inside
			// DAMJOBINFO, so both must be well-formed fragments. The job path passes through
			// TrimAndReplaceSpecialChars, and the blocking flag is written as True or False.
			RequestXml = string.Format("<DAMJOBINFO>\r\n                                                {0}{1}\r\n                                                <JOBPATH>{2}</JOBPATH>\r\n                                                <DOBLOCKINGCALL>{3}</DOBLOCKINGCALL>\r\n                                                <PROCESSORNAME>{4}</PROCESSORNAME>\r\n                                             </DAMJOBINFO>",
				InputXml, ConfigurationXML, Welbeza.ALCommon.TrimAndReplaceSpecialChars(JobPath), DoBlockingCall.ToString(), ProcessorName);
			// RequestReference is never assigned, so null is sent. A non-empty reply is returned
			// as error XML; an empty or null reply means success.
			MRMResponse = MediaRequestRouterObj.SendRequestToMediaProcessor(RequestXml, DownloadMode, DAMJobID, RequestReference);

			if (!string.IsNullOrEmpty(MRMResponse))
			{
				return MRMResponse;
			}
		}
		catch(Exception e)
		{
			// Exceptions propagate to ProcessJobHelper, whose catch records them and marks the job
			// Error.
			throw e;

		}
		return null;
	}

	#endregion

		#region For WriteLog

		public void WriteLog ( string TenantName,string SolutionName, string PageName, string SessionID, string ContentToWrite)
		{
			// Logging happens only when the EnableLog registry value under SOFTWARE\WELBEZA is
			// exactly '1'.
			string strLOGSTATUS = RegistrySettings.ReadValue ("SOFTWARE\\WELBEZA","EnableLog");
			if(strLOGSTATUS == "1")
			{
				// Locking the instance serializes writes from threads that share this object.
				lock(this)
				{
					string Path = ALCommon.GetInstallationDir ();
					int LastIndex_Forward = PageName.LastIndexOf ('/');
					int LastIndex_DOT = PageName.LastIndexOf ('.');
					// A page path containing both a slash and a dot is cut to the part between the
					// last slash and the last dot, with spaces turned into underscores:
					// '/Pages/Job List.aspx' gives 'Job_List'. Job IDs passed by this class
					// contain neither character, so each job logs to <JobID>.txt.
					if (LastIndex_Forward >0 && LastIndex_DOT>0)
					{
						PageName = PageName.Substring (LastIndex_Forward + 1 , LastIndex_DOT - (LastIndex_Forward + 1));
						PageName = PageName.Replace (' ','_');
					}
					// The file is <installation dir>\<tenant>\Logs\<solution>\<page>.txt, and its
					// folder is created on first use.
					string DirectoryPath = Path + "\\" + TenantName + "\\Logs\\" + SolutionName;
					string FilePath = Path + "\\" + TenantName + "\\Logs\\" +SolutionName+ "\\" + PageName + ".txt" ;
					FileStream ObjFileStream =null;
					StreamWriter ObjStreamWriter =null;
					try
					{
						DirectoryInfo Directory= new DirectoryInfo(DirectoryPath);
						if(!Directory.Exists)
							Directory.Create(); 
						
						if(File.Exists(FilePath))
							ObjFileStream = new FileStream (FilePath, FileMode.Append);
						else
							ObjFileStream = new FileStream (FilePath, FileMode.Create); 

						ObjStreamWriter =new StreamWriter (ObjFileStream);
						StringBuilder StrbldrDate = new StringBuilder ();
						
							
						// Each entry is a separator line, then the content followed by the local
						// day/month/year and hour:minute:second:millisecond without zero padding,
						// then a blank line.
						StrbldrDate.AppendFormat (" Date: {0}/{1}/{2} Time: {3}:{4}:{5}:{6}", DateTime.Now.Day , DateTime.Now.Month,DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,DateTime.Now.Second,DateTime.Now.Millisecond);
						ObjStreamWriter.WriteLine ("=====================================================================");
						ObjStreamWriter.WriteLine (ContentToWrite + StrbldrDate.ToString());
						ObjStreamWriter.WriteLine ();
					}
			
					finally
					{
						// The streams are closed even when a write fails; the exception itself is
						// not caught and reaches the caller.
						if(ObjStreamWriter!=null)
							ObjStreamWriter.Close();
						if(ObjFileStream!=null)	
							ObjFileStream.Close();
						ObjStreamWriter=null;
						ObjFileStream=null;
					}
				}
			}
		}

		#endregion

		#endregion

	}
}
