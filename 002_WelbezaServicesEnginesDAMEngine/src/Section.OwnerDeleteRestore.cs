/*
 * Changes a section's owner, moves sections into and out of a recycle bin, and answers
 * access-right questions for one section. Each public method first reads section data as XML
 * through SearchHelper. It then checks owner and security policy with the IsAccessAllowed
 * overloads and composes Operation objects into an OperationQueue, whose XML is run through
 * OMInterface. The search helper, queue, operation, OMInterface object and some error holders are
 * instance fields that each method replaces before use, so the methods share them. The public
 * string-returning methods catch exceptions and return error-collection XML instead;
 * ChangeSectionOwner returns null on success.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;
using Welbeza.Framework;
using Welbeza.Diagnostic;
//using Welbeza.Utils;
//using Welbeza.Utils.Common;
//using Welbeza.Utils.Logging;
//using Welbeza.Framework.Error.ErrorStores;
//using Welbeza.Framework.Constants;
//using Welbeza.Framework.Constants.CommonConstants;
//using Welbeza.Common.Data;
//using Welbeza.Common.Data.DataAccess;
//using Welbeza.Services.Engines.Common;
//using Welbeza.Services.Engines.Common.Constants;
//using Welbeza.Services.Engines.DAMEngine.Common;
//using Welbeza.Common.Plugins;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section : ALBaseEngine
	{
		/// <summary>
		/// Replaces the SECTION_OWNER link of SectionID with one to OwnerID. The current owner is
		/// read first, because both the permission check and the REMOVEASSOCIATIONS call need it.
		/// The new link is described by an ASSEMBLY element built from the relationship's type
		/// data. Returns null when the batch succeeds and error-collection XML otherwise; OwnerID
		/// itself is not checked here.
		/// </summary>
		public string ChangeSectionOwner(ulong SectionID, ulong OwnerID)
		{
			string RetVal;
			string SearchOutPutXML;
			string strGetTypeDataOutputXML = null;
			XmlDocument TypeDataDom;
			XmlNode TypeDataNode;
			string RefIntName;

			XmlDocument AssemblyDom;
			XmlNode AssemblyNode;
			string MetaTypeID;
			XmlDocument SectionDoc;
			XmlNode SectionOwnerNode;
			XmlNode PolicyNode;
			string SectionPolicyDetails;
			XmlNode UserIDNode;
			ulong SectionAssemblyID = 0;

			try
			{
				// A fresh error holder for this call, so the collection returned below holds only
				// entries appended during this call.
				ALEngineErrorObj = new ALEngineError();
				SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
				SearchObj.SearchAllFacets = false;
				// An ID filter can match only one section, so the result is capped at one row. The
				// two AddFields calls pull the section's security-policy entity and the owner's
				// USERID through the named relationships.
				SearchObj.MaxResultSize = 1;
				SearchObj.Init("SECTION", "ENTITY");
				SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
				SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
				SearchOutPutXML = null;
				ErrorXML = SearchObj.DoSearch(ref SearchOutPutXML);
				// ErrorXML is an instance field here, not a local; a non-null value means the
				// search failed, and it is passed on as the inner error.
				if (ErrorXML != null)
				{
					SearchOutPutXML = null;
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, ErrorXML);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}
				//Create section xml document
				SectionDoc = new XmlDocument();
				SectionDoc.LoadXml(SearchOutPutXML);
				PolicyNode = SectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
				UserIDNode = SectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
				// A missing policy ends the call with a read-failure error. A missing owner USERID
				// node is not tested: dereferencing it below throws, and the catch turns that into
				// DAMENGINE_SECTION_CHANGESECTIONOWNERFAILED.
				if (PolicyNode == null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, null);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}
				SectionPolicyDetails = PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;

				// The check uses the current owner's user ID and the policy's POLICYDETAILS inner
				// XML, and asks for DW_MODIFY_PERMISSION. On denial nothing has been written yet.
				if (!this.IsAccessAllowed(UserIDNode.InnerText, SectionPolicyDetails, "DW_MODIFY_PERMISSION"))
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "ChangeSectionOwner", null, null);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}

				SectionOwnerNode = UserIDNode;
				// RefIntName keeps the current owner's user ID. It becomes CONTAINSID of the
				// REMOVEASSOCIATIONS operation, so the old owner's link is the one named for
				// removal.
				RefIntName = SectionOwnerNode.InnerText;

				// Get relationship type data for SECTION_OWNER

				// Compose Operation object and Operation Queue(queue to contain the operation) object
				//1. Compose commands
				QMQueueObj = new OperationQueue(false);

				// Compose GetRelationshipByName operation.
				OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");
				// This first queue only reads type data. GetTypeData returns a RELATIONSHIPTYPE
				// document, and its CONTAINERTYPEID, CONTAINSTYPEID, RELATIONSHIPTYPE and
				// RELATIONSHIPTYPEID children are copied into the assembly below.
				OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_OWNER");
				QMQueueObj.AddOperation(OperObj);

				// Compose OperationBatch Xml.
				OperationXML = QMQueueObj.Xml;

				// Create OMIObject and call the execute method.
				OMIObj = new OMInterface(this.UserID, this.Language, TenantName);
				// If the type data cannot be read, the call stops before any ID is drawn or any
				// association is changed.
				ErrorXML = OMIObj.GetTypeData(OperationXML, ref strGetTypeDataOutputXML);
				if (ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETTYPEDATAFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, ErrorXML);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}
				TypeDataDom = new XmlDocument();
				TypeDataDom.LoadXml(strGetTypeDataOutputXML);


				//now Form the dom for Association
				AssemblyDom = new XmlDocument();
				// The ASSEMBLY element is the association record handed to ASSOCIATEINSTANCE. Its
				// children are ASSEMBLYID, CONTAINERID, CONTAINSID, TYPE and the four type-data
				// values, in that order. For SectionID 42 and OwnerID 7 it begins
				// <ASSEMBLY><ASSEMBLYID>n</ASSEMBLYID><CONTAINERID>42</CONTAINERID><CONTAINSID>7</CONTAINSID><TYPE>ENTITY</TYPE>.
				AssemblyNode = AssemblyDom.CreateElement("ASSEMBLY");
				AssemblyDom.AppendChild(AssemblyNode);
				XmlNode ChildAssemblyNode = AssemblyDom.CreateElement("ASSEMBLYID");
				// UniqueID.Read fills SectionAssemblyID through its ref argument, and that value
				// becomes the ASSEMBLYID text.
				UniqueID.Read(ref SectionAssemblyID);
				ChildAssemblyNode.InnerText = SectionAssemblyID.ToString();
				AssemblyNode.AppendChild(ChildAssemblyNode);

				//CONTAINERID=SectionID
				ChildAssemblyNode = AssemblyDom.CreateElement("CONTAINERID");
				ChildAssemblyNode.InnerText = SectionID.ToString();
				AssemblyNode.AppendChild(ChildAssemblyNode);

				// UserID
				ChildAssemblyNode = AssemblyDom.CreateElement("CONTAINSID");
				ChildAssemblyNode.InnerText = OwnerID.ToString();
				AssemblyNode.AppendChild(ChildAssemblyNode);

				// Type
				ChildAssemblyNode = AssemblyDom.CreateElement("TYPE");
				ChildAssemblyNode.InnerText = "ENTITY";
				AssemblyNode.AppendChild(ChildAssemblyNode);

				// CONTAINERTYPEID
				TypeDataNode = TypeDataDom.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
				MetaTypeID = TypeDataNode.InnerText;
				ChildAssemblyNode = AssemblyDom.CreateElement("CONTAINERTYPEID");
				ChildAssemblyNode.InnerText = MetaTypeID;
				AssemblyNode.AppendChild(ChildAssemblyNode);

				//CONTAINSTYPEID
				TypeDataNode = TypeDataDom.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
				MetaTypeID = TypeDataNode.InnerText;
				ChildAssemblyNode = AssemblyDom.CreateElement("CONTAINSTYPEID");
				ChildAssemblyNode.InnerText = MetaTypeID;
				AssemblyNode.AppendChild(ChildAssemblyNode);

				// RELATIONSHIPTYPE
				TypeDataNode = TypeDataDom.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");
				MetaTypeID = TypeDataNode.InnerText;
				ChildAssemblyNode = AssemblyDom.CreateElement("RELATIONSHIPTYPE");
				ChildAssemblyNode.InnerText = MetaTypeID;
				AssemblyNode.AppendChild(ChildAssemblyNode);

				// RELATIONSHIPTYPEID
				TypeDataNode = TypeDataDom.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
				MetaTypeID = TypeDataNode.InnerText;
				ChildAssemblyNode = AssemblyDom.CreateElement("RELATIONSHIPTYPEID");
				ChildAssemblyNode.InnerText = MetaTypeID;
				AssemblyNode.AppendChild(ChildAssemblyNode);

				//2. Compose OperationQueue object
				QMQueueObj = null;
				// A new queue replaces the type-data queue, so the removal and the new association
				// go out together in one Execute call.
				QMQueueObj = new OperationQueue(true);

				// Compose RemoveAssociations operation.
				OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
				OperObj.AddParameter("CONTAINERID", SectionID.ToString());
				OperObj.AddParameter("CONTAINSID", RefIntName);
				OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_OWNER");
				// The removal is queued before the association, so within the batch the old owner
				// link is dropped before the new one is written.
				QMQueueObj.AddOperation(OperObj);

				// Compose AssociateInstance operation
				OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
				// OuterXml serialises the whole ASSEMBLY element, children included, as the
				// operation's INPUTXML.
				OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
				QMQueueObj.AddOperation(OperObj);

				// Compose OperationBatch Xml.
				OperationXML = QMQueueObj.Xml;

				// Create OMIObject and call the execute method.
				OMIObj = new OMInterface(this.UserID, this.Language, TenantName);
				// Execute takes OperationXML by ref; only the returned ErrorXML is inspected here.
				ErrorXML = OMIObj.Execute(ref OperationXML);
				if (ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CHANGESECTIONOWNERFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, ErrorXML);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}
			}
			catch (Exception Ex)
			{
				// The exception is turned into XML and logged for the tenant. A
				// CHANGESECTIONOWNERFAILED entry is then added, so the caller gets an error
				// collection rather than an exception.
				RetVal = ALEngineError.PrepareExceptionXML(Ex);
				ExceptionTracing.LogError(TenantName, RetVal);
				ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CHANGESECTIONOWNERFAILED", this.GetType().ToString(), "ChangeSectionOwner", Ex);
				RetVal = ALEngineErrorObj.ErrorCollectionXML;
				// $$$ dont throw any exception from the DAM server according to the new policy (else error messages wont be passed to client)
				return RetVal;
			}

			// Reaching this line means every step succeeded; null is the success value.
			RetVal = null;
			return RetVal;
		}

		/// <summary>
		/// Moves each listed section into the recycle bin by handing it, together with a
		/// RECYCLEBIN_SECTION association template, to CheckAccessControlAndMarkSectionAsDeleted.
		/// Problems with a single section are recorded and the loop moves on, so one bad section
		/// does not stop the others. A failure to read the sections, the recycle bin or the
		/// relationship type ends the whole call.
		/// </summary>
		public string MarkSectionForDelete(string SectionIDListXML)
		{
			string RetVal;
			string ErrorXML, SearchOutPutXML, SectionIDListAsCommaSeparatedString;
			XmlDocument SectionsCollectionXMLDom;
			XmlNodeList SectionNodes;
			Hashtable RelationshipTypeData;
			string RelationshipOutputXML;
			XmlDocument RecycleBinSearchOutputXMLDom;
			string RecycleBinSearchOutPutXML, RecyclebinID;
			XmlDocument RelationshipOutputXMLDom;
			XmlNode AssemblyNode, RelationshipAssemblyNode = null, ContainerTypeIDNode, ContainsTypeIDNode, RelationshipTypeIDNode, RelationshipTypeNode, RelationshipTypeElementNode, TypeNode, ContainsIDNode, ContainerIDNode, IsRootSectionNode;
			StringBuilder ErrorReportBuilder;
			ALEngineError ObjEngineError = null;
			StringDictionary SectionAccessRightsDictionary;

			try
			{
				// ObjEngineError is local to this call and collects the per-section errors.
				// strdict_AdditionalInfo is an instance field: it is replaced here and cleared
				// before each use.
				ErrorReportBuilder = new StringBuilder();
				ObjEngineError = new ALEngineError();
				strdict_AdditionalInfo = new StringDictionary();
				SectionAccessRightsDictionary = new StringDictionary();
				// The ID list XML is flattened to a comma-separated string for the IN filter
				// below.
				SectionIDListAsCommaSeparatedString = GetCommaSeparatedIDList(SectionIDListXML);
				SearchObj = new SearchHelper(UserID, Language, TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "PATH";
				SearchObj.SortOrder = "DESC";
				// Where a subsection's path starts with its parent's path, descending PATH order
				// lists the subsection ahead of the parent, so deeper sections are reached first
				// in the loop.
				SearchObj.AuthorizationRequired = false;
				SearchObj.Init("SECTION", "ENTITY");
				SearchObj.AddFilter("SECTIONID", "IN", SectionIDListAsCommaSeparatedString, false, "SECTION");
				SearchObj.AddFields("ENTITY", null, "SECTION");
				SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
				// The SECTION_SUBSECTION fields come back nested as SECTION_SUBSECTION/SECTION
				// under each row. RestoreSections reads that nested SECTIONID as the parent's ID.
				SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false);
				SearchObj.AddFields("PATH", "SECTION.SECTION_SUBSECTION", false, false);
				SearchOutPutXML = null;
				ErrorXML = SearchObj.DoSearch(ref SearchOutPutXML);
				if (ErrorXML != null)
				{
					ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "MarkSectionForDelete", null, ErrorXML);
					RetVal = ObjEngineError.ErrorCollectionXML;
					return RetVal; // $$$ dont throw any exception from the DAM server according to the new policy (else error messages wont be passed to client)
				}

				//To get recycle bin ID

				SearchObj = new SearchHelper(UserID, Language, TenantName);
				SearchObj.SearchAllFacets = false;
				// The recycle bin is found by NAME equal to RECYCLEBIN. With ascending
				// RECYCLEBINID and one result, the lowest-ID match is used if several share that
				// name.
				SearchObj.SortColumnName = "RECYCLEBINID";
				SearchObj.SortOrder = "ASC";
				SearchObj.MaxResultSize = 1;
				SearchObj.Init("RECYCLEBIN", "ENTITY");
				SearchObj.AddFilter("NAME", "EQUALTO", "RECYCLEBIN", false, "RECYCLEBIN");
				SearchObj.AddFields("ENTITY", null, "RECYCLEBIN");
				RecycleBinSearchOutPutXML = null;
				ErrorXML = SearchObj.DoSearch(ref RecycleBinSearchOutPutXML);
				if (ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RECYCLEBINREADFAILED", this.GetType().ToString(), "MarkSectionForDelete", null, ErrorXML);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}
				RecycleBinSearchOutputXMLDom = new XmlDocument();
				RecycleBinSearchOutputXMLDom.LoadXml(RecycleBinSearchOutPutXML);
				//Check if Recyvlebinid is Attached to Entity
				if (RecycleBinSearchOutputXMLDom.DocumentElement.SelectSingleNode("RECYCLEBIN/RECYCLEBINID") != null)
				{
					RecyclebinID = (RecycleBinSearchOutputXMLDom.DocumentElement.SelectSingleNode("RECYCLEBIN/RECYCLEBINID")).InnerText;
				}
				else
				{
					ObjEngineError.AppendError("DAMENGINE_SECTION_RECYCLEBINNOTFOUND", this.GetType().ToString(), "MarkSectionForDelete", null, null);
					RetVal = ObjEngineError.ErrorCollectionXML;
					return RetVal;
				}


				//creating xml for recyclebin-section relationship
				RelationshipOutputXML = null;
				// getRelationshipByName returns error XML, or null with the relationship type XML
				// in the out argument. A failed lookup and a result without a RELATIONSHIPTYPE
				// root both end the call with the same error code.
				ErrorXML = CommonFunctionsObj.getRelationshipByName("RECYCLEBIN_SECTION", out RelationshipOutputXML);
				if (ErrorXML == null)
				{
					//relationship data got , now formin xml
					RelationshipOutputXMLDom = new XmlDocument();
					RelationshipOutputXMLDom.LoadXml(RelationshipOutputXML);

					RelationshipTypeNode = RelationshipOutputXMLDom.SelectSingleNode("RELATIONSHIPTYPE");
					if (RelationshipTypeNode != null)
					{
						//creating relationshio type assembley 
						RelationshipAssemblyNode = RelationshipOutputXMLDom.CreateElement("ASSEMBLY");

						AssemblyNode = RelationshipOutputXMLDom.CreateElement("ASSEMBLYID");
						RelationshipAssemblyNode.AppendChild(AssemblyNode);

						ContainsTypeIDNode = RelationshipOutputXMLDom.CreateElement("CONTAINERTYPEID");
						ContainsTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
						RelationshipAssemblyNode.AppendChild(ContainsTypeIDNode);

						ContainerTypeIDNode = RelationshipOutputXMLDom.CreateElement("CONTAINSTYPEID");
						ContainerTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
						RelationshipAssemblyNode.AppendChild(ContainerTypeIDNode);

						RelationshipTypeIDNode = RelationshipOutputXMLDom.CreateElement("RELATIONSHIPTYPEID");
						RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
						RelationshipAssemblyNode.AppendChild(RelationshipTypeIDNode);

						RelationshipTypeElementNode = RelationshipOutputXMLDom.CreateElement("RELATIONSHIPTYPE");
						RelationshipTypeElementNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
						RelationshipAssemblyNode.AppendChild(RelationshipTypeElementNode);

						TypeNode = RelationshipOutputXMLDom.CreateElement("TYPE");
						TypeNode.InnerText = "ENTITY";
						RelationshipAssemblyNode.AppendChild(TypeNode);

						ContainsIDNode = RelationshipOutputXMLDom.CreateElement("CONTAINSID");
						RelationshipAssemblyNode.AppendChild(ContainsIDNode);

						ContainerIDNode = RelationshipOutputXMLDom.CreateElement("CONTAINERID");
						ContainerIDNode.InnerText = RecyclebinID;
						RelationshipAssemblyNode.AppendChild(ContainerIDNode);
					}
					else
					{
						//issue error
						ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONRECYCLEBINRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MarkSectionForDelete", null, null);
						RetVal = ObjEngineError.ErrorCollectionXML;
						return RetVal;
					}
				}
				else
				{
					ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONRECYCLEBINRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MarkSectionForDelete", null, ErrorXML);
					RetVal = ObjEngineError.ErrorCollectionXML;
					return RetVal;
				}
				// The section search result is parsed only after the recycle bin and the template
				// are ready, so an early failure skips this work.
				SectionsCollectionXMLDom = new XmlDocument();
				SectionsCollectionXMLDom.LoadXml(SearchOutPutXML);
				SectionNodes = SectionsCollectionXMLDom.SelectNodes("SECTIONCOLLECTION/SECTION");
				RelationshipTypeData = new Hashtable();
				//Parse the section 
				foreach (XmlNode SectionNode1 in SectionNodes)
				{
					// A section counts as root only when ISROOTSECTION holds exactly "1"; a
					// missing node or any other text lets it through. A root section gets an error
					// naming it and its path, and is skipped.
					IsRootSectionNode = SectionNode1.SelectSingleNode("ISROOTSECTION");
					if (IsRootSectionNode != null)
					{
						if (IsRootSectionNode.InnerText == "1")
						{
							// The builder is reused across iterations, so it is emptied before
							// each message. The message becomes the third argument of
							// FormExtraInformationNode, whose result is then read through
							// ExtraInformationNode in the AppendError call.
							ErrorReportBuilder.Remove(0, ErrorReportBuilder.Length);
							ErrorReportBuilder.AppendFormat("Root Section deletion not allowed. Section : {0}", SectionNode1.SelectSingleNode("NAME").InnerText);
							CommonFunctionsObj.FormExtraInformationNode(SectionNode1.SelectSingleNode("SECTIONID").InnerText, SectionNode1.SelectSingleNode("NAME").InnerText, ErrorReportBuilder.ToString());
							strdict_AdditionalInfo.Clear();
							strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode1.SelectSingleNode("NAME").InnerText);
							strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode1.SelectSingleNode("PATH").InnerText);
							ObjEngineError.AppendError("DAMENGINE_SECTION_CANNOTDELETEROOTSECTION", this.GetType().ToString(), "MarkSectionsForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
							continue;
						}

					}
					// The same SectionAccessRightsDictionary is passed by ref to every call in the
					// loop, and the same detached RelationshipAssemblyNode template is reused for
					// each section.
					ErrorXML = CheckAccessControlAndMarkSectionAsDeleted(SectionNode1, RelationshipAssemblyNode, ref SectionAccessRightsDictionary);
					if (ErrorXML != null)
					{
						CommonFunctionsObj.FormExtraInformationNode(SectionNode1.SelectSingleNode("SECTIONID").InnerText, SectionNode1.SelectSingleNode("NAME").InnerText, SectionNode1.SelectSingleNode("PATH").InnerText);
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode1.SelectSingleNode("NAME").InnerText);
						strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode1.SelectSingleNode("PATH").InnerText);
						// On failure the inner ErrorXML is kept as the cause, with the section's
						// ID, name and path attached, and processing continues with the next
						// section.
						ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONMARKASDELETEDFAILED", this.GetType().ToString(), "MarkSectionsForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
						continue;
					}
				}
			}
			catch (Exception Ex)
			{
				RetVal = ALEngineError.PrepareExceptionXML(Ex);
				ExceptionTracing.LogError(TenantName, RetVal);
				ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONMARKASDELETEDFAILED", this.GetType().ToString(), "MarkSectionsForDelete", Ex);
				RetVal = ObjEngineError.ErrorCollectionXML;
				return RetVal; // $$$ dont throw any exception from the DAM server according to the new policy (else error messages wont be passed to client)
			}
			// Returned whether or not anything failed; callers must inspect its content, because
			// per-section errors do not end the loop early.
			return ObjEngineError.ErrorCollectionXML; // might contain error details
		}

		/// <summary>
		/// Brings the listed sections back from deleted state, for administrators or members of the
		/// administrator group only. Each eligible section contributes a DISASSOCIATEINSTANCEEX
		/// operation and an entity fragment. The fragments are merged into one ENTITY BATCHUPDATE
		/// queued after all of those operations, and the whole queue runs in a single Execute.
		/// Sections that fail a check are reported and skipped.
		/// </summary>
		public string RestoreSections(string SectionIDListXML)
		{
			string RetVal;
			string ErrorXML, SearchOutPutXML, SectionIDListAsCommaSeparatedString;
			string SectionID, ParentSectionID;
			short IsMarkedAsDeleted;
			XmlDocument SectionsCollectionXMLDom;
			XmlNodeList SectionNodes;
			StringCollection ErrorXMLsCollection, OperationXMLsCollection, SectionXMLsCollection;
			ALEngineError ObjEngineError = null;
			StringDictionary SectionAccessRightsDictionary;
			List<string> listOfSectionIdsRestored;
			StringBuilder sectionEntityStringBuilder;
			bool bAdminUser = false;
			string operationXML = null;
			Operation restoreSectionOperation = null;

			try
			{
				ErrorXMLsCollection = new StringCollection();
				OperationXMLsCollection = new StringCollection();
				SectionXMLsCollection = new StringCollection();
				ObjEngineError = new ALEngineError();
				strdict_AdditionalInfo = new StringDictionary();
				SectionAccessRightsDictionary = new StringDictionary();
				listOfSectionIdsRestored = new List<string>();
				// One queue serves the whole call: per-section operations are added in loop order,
				// and the batch update goes last.
				QMQueueObj = new OperationQueue(true);
				sectionEntityStringBuilder = new StringBuilder(1200);
				OMIObj = new OMInterface(UserID, Language, TenantName);
				string pathListInRestoreOrder;

				// RetVal holds the check's error output. Null means the check ran, and bAdminUser
				// then decides; a non-null value is wrapped as a
				// CHECK_WHETHER_USER_IS_ADMIN_FAILED error.
				if ((RetVal = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref bAdminUser)) == null)
				{
					if (!bAdminUser)
					{
						ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORESECTIONS_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", this.GetType().ToString(), "RestoreSections", null, null);
						return ALEngineErrorObj.ErrorCollectionXML;
					}
				}
				else
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORESECTIONS_CHECK_WHETHER_USER_IS_ADMIN_FAILED", this.GetType().ToString(), "RestoreSections", null, RetVal);
					return ALEngineErrorObj.ErrorCollectionXML;
				}

				// The ID list is read only after the admin check passes, so a rejected user causes
				// no search at all.
				SectionIDListAsCommaSeparatedString = GetCommaSeparatedIDList(SectionIDListXML);
				SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "PATH";
				// Where a subsection's path starts with its parent's path, ascending PATH order
				// puts the parent first. This lets a parent restored earlier in this call be found
				// by the parent check in the loop.
				SearchObj.SortOrder = "ASC";
				SearchObj.AuthorizationRequired = false;
				SearchObj.Init("SECTION", "ENTITY");
				SearchObj.AddFilter("SECTIONID", "IN", SectionIDListAsCommaSeparatedString, false, "SECTION");
				SearchObj.AddFields("ENTITY", null, "SECTION");
				SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
				SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false);
				SearchObj.AddFields("PATH", "SECTION.SECTION_SUBSECTION", false, false);
				SearchObj.AddFields("MARKEDASDELETED", "SECTION.SECTION_SUBSECTION", false, false);
				// Owner and policy fields are fetched only for non-administrators, because only
				// they go through the modify-permission check in the loop. IsUserAdministrator is
				// a separate flag from bAdminUser above.
				if (!this.IsUserAdministrator)
				{
					// $$$ when user is not admin we need some access right checks so
					// Add these fields while search for section if user is not admin
					SearchObj.AddFields("SECURITYPOLICYID", "SECTION.SECTION_SECURITYPOLICY", false, true);
					SearchObj.AddFields("POLICYDETAILS", "SECTION.SECTION_SECURITYPOLICY", false, true);
					SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER", false, true);
				}
				SearchOutPutXML = null;
				ErrorXML = SearchObj.DoSearch(ref SearchOutPutXML);
				if (ErrorXML != null)
				{
					ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "RestoreSections", null, ErrorXML);
					RetVal = ObjEngineError.ErrorCollectionXML;
					return RetVal; // $$$ dont throw any exception from the DAM server according to the new policy (else error messages wont be passed to client)
				}
				SectionsCollectionXMLDom = new XmlDocument();
				SectionsCollectionXMLDom.LoadXml(SearchOutPutXML);
				SectionNodes = SectionsCollectionXMLDom.SelectNodes("SECTIONCOLLECTION/SECTION");
				foreach (XmlNode SectionNode in SectionNodes)
				{
					SectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
					ParentSectionID = SectionNode.SelectSingleNode("SECTION_SUBSECTION/SECTION/SECTIONID").InnerText;
					// TryParse leaves 0 when the text is not a number, so such a parent counts as
					// not deleted. The parent lookups expect every listed section to have a
					// SECTION_SUBSECTION entry; a missing one makes InnerText throw into the
					// catch, which ends the whole call.
					short.TryParse(SectionNode.SelectSingleNode("SECTION_SUBSECTION/SECTION/MARKEDASDELETED").InnerText, out IsMarkedAsDeleted);
					//A section whose parent section is still marked as deleted can only be
					//restored together with that parent, otherwise an error is reported
					//together with the paths in the order they have to be restored
					if (IsMarkedAsDeleted > 0 && !listOfSectionIdsRestored.Contains(ParentSectionID))
					{
						CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
						// GetSectionPathsInRestoreOrder builds the path list from this section's
						// PATH and hands it back through the out argument. That list becomes the
						// SECTIONPATHLISTINRESTOREORDER entry of the error.
						GetSectionPathsInRestoreOrder(SectionNode.SelectSingleNode("PATH").InnerText, out pathListInRestoreOrder);
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
						strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
						strdict_AdditionalInfo.Add("SECTIONPATHLISTINRESTOREORDER", pathListInRestoreOrder);
						ObjEngineError.AppendError("DAMENGINE_SECTION_RESTORE_SECTIONMARKEDASDELETED", this.GetType().ToString(), "RestoreSections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
					}
					else
					{
						// $$$ perform some access right checks only if user is not administrator
						if (!IsUserAdministrator)
						{
							// verify that the user is allowed to modify the section
							// check if the user, section owner is modify access enabled
							string errorMsg = "";
							// Both nodes come from the fields added only for non-administrators.
							// The checks run owner first, then policy, then permission, and the
							// first missing piece sets errorMsg. An empty errorMsg means the
							// section may be modified.
							XmlNode securityPolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY"), sectionOwnerIdNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
							if (sectionOwnerIdNode != null)
							{
								if (securityPolicyNode != null)
								{
									// As in ChangeSectionOwner, the permission is evaluated
									// against the section owner's ID and the policy's
									// POLICYDETAILS. A policy without POLICYDETAILS throws into
									// the catch.
									if (!IsAccessAllowed(sectionOwnerIdNode.InnerText, securityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
										errorMsg = "DAMENGINE_SECTION_MODIFICATION_ACCESSDENIED";
								}
								else
									errorMsg = "DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND";
							}
							else
								errorMsg = "DAMENGINE_SECTION_SECTIONOWNERNOTFOUND";

							if (!string.IsNullOrEmpty(errorMsg))
							{
								CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
								strdict_AdditionalInfo.Clear();
								strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
								strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
								ObjEngineError.AppendError(errorMsg, this.GetType().ToString(), "RestoreSections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
								continue;
							}
						}
						// A new operation object is built for each section.
						// GetOperationXMLForSectionRestore receives it together with the shared
						// dictionary and the restored-ID list, and passes the section's entity XML
						// back through operationXML.
						restoreSectionOperation = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");
						ErrorXML = GetOperationXMLForSectionRestore(SectionNode, SectionAccessRightsDictionary, listOfSectionIdsRestored, ref operationXML, restoreSectionOperation);
						if (ErrorXML != null)
						{
							CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
							strdict_AdditionalInfo.Clear();
							strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
							strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
							ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONMARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreSections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
							continue;
						}
						else
						{
							// Any ENTITYCOLLECTION tags are stripped so fragments can be
							// concatenated and wrapped once after the loop. For two sections,
							// <ENTITYCOLLECTION><SECTION>a</SECTION></ENTITYCOLLECTION> and the
							// same for b become
							// <ENTITYCOLLECTION><SECTION>a</SECTION><SECTION>b</SECTION></ENTITYCOLLECTION>.
							operationXML = operationXML.Replace("<ENTITYCOLLECTION>", "");
							operationXML = operationXML.Replace("</ENTITYCOLLECTION>", "");
							sectionEntityStringBuilder.Append(operationXML);
							// Reset so the next section's call starts from null rather than from
							// this fragment.
							operationXML = null;
							// The operation is queued only after its fragment was accepted, which
							// keeps queued operations and fragments in step.
							QMQueueObj.AddOperation(restoreSectionOperation);
						}
					}
				}
				// If no section passed, the builder is empty and nothing is executed; the
				// collected per-section errors are still returned below.
				if (!string.IsNullOrEmpty(sectionEntityStringBuilder.ToString()))
				{
					sectionEntityStringBuilder.Insert(0, "<ENTITYCOLLECTION>");
					sectionEntityStringBuilder.Append("</ENTITYCOLLECTION>");
					// The BATCHUPDATE follows every DISASSOCIATEINSTANCEEX operation in the same
					// queue, so one Execute carries the whole restore.
					OperObj = new Operation("ENTITY", "BATCHUPDATE");
					OperObj.AddParameter("INPUTXML", sectionEntityStringBuilder.ToString());
					QMQueueObj.AddOperation(OperObj);
					OperationXML = QMQueueObj.Xml;
					OMIObj = new OMInterface(UserID, Language, TenantName);
					ErrorXML = OMIObj.Execute(ref OperationXML);
					if (ErrorXML != null)
					{
						ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, ErrorXML);
						RetVal = ALEngineErrorObj.ErrorCollectionXML;
						return RetVal;
					}
				}
			}
			catch (Exception Ex)
			{
				RetVal = ALEngineError.PrepareExceptionXML(Ex);
				ExceptionTracing.LogError(TenantName, RetVal);
				ObjEngineError.AppendError("DAMENGINE_SECTION_SECTIONMARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreSections", Ex);
				RetVal = ObjEngineError.ErrorCollectionXML;
				return RetVal; // $$$ dont throw any exception from the DAM server according to the new policy (else error messages wont be passed to client)
			}
			return ObjEngineError.ErrorCollectionXML; // might contain error details
		}

		/// <summary>
		/// gets the max access right the implicit user and role has for the section
		/// </summary>
		/// <param name="SectionID">the section ID</param>
		/// <param name="AccessRight"></param>
		/// <returns></returns>
		public string GetMaxAccessRight(ulong SectionID, out string AccessRight)
		{
			string RetVal = null;
			string ErrorXML;
			StringBuilder targetSectionBuilder = null;

			try
			{
				// C# requires the out argument to be assigned on every return path. The catch sets
				// it again, because an exception may come before this line or from the overload.
				AccessRight = null;
				targetSectionBuilder = new StringBuilder();
				// The single ID is wrapped in a one-section SECTIONCOLLECTION document; the line
				// breaks and spaces in the format string are only layout.
				targetSectionBuilder.AppendFormat("<SECTIONCOLLECTION> \r\n                                                    <SECTION>\r\n                                                        <SECTIONID>{0}</SECTIONID>\r\n                                                    </SECTION>\r\n                                                </SECTIONCOLLECTION>", SectionID.ToString());
				// The string overload fills AccessRight and returns error XML, which is what the
				// caller receives. The ref RetVal it is given is not read afterwards.
				ErrorXML = GetMaxAccessRight(targetSectionBuilder.ToString(), out AccessRight, ref RetVal);
			}
			catch (Exception Ex)
			{
				// On an exception AccessRight is reset to null, so the caller gets no access value
				// alongside the error XML.
				ErrorXML = ALEngineError.PrepareExceptionXML(Ex);
				ExceptionTracing.LogError(TenantName, ErrorXML);
				ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETMAXACCESSDFAILED", this.GetType().ToString(), "GetMaxAccessRight", Ex);
				ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
				AccessRight = null;
				return ErrorXML;
			}

			return ErrorXML;
		}

		/// <summary>
		/// Looks up one section's owner and security policy and sets RequestedAccessRightGranted to
		/// whether the owner-based policy check grants RequestedAccessRight. A missing section,
		/// owner or policy returns an error and leaves the flag false.
		/// </summary>
		public string IsAccessAllowed(ulong SectionID, string RequestedAccessRight, out bool RequestedAccessRightGranted)
		{
			string RetVal, TargetSectionOutputXML;
			XmlDocument TargetSectionOutputXMLDom;
			XmlNode SectionNode, SectionOwnerUserIDNode, SectionPolicyNode;

			try
			{
				// Starts false, so every error return leaves access denied.
				RequestedAccessRightGranted = false;
				SearchObj = new SearchHelper(UserID, Language, TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "SECTIONID";
				SearchObj.SortOrder = "ASC";
				SearchObj.MaxResultSize = 1;
				// Authorization is off, so the lookup is not filtered by the caller's rights;
				// within this method the decision comes from the policy check below.
				SearchObj.AuthorizationRequired = false;
				SearchObj.Init("SECTION", "ENTITY");
				SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
				SearchObj.AddFields("SECTIONID", "SECTION");
				SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
				TargetSectionOutputXML = null;
				// ErrorXML is the instance field, not a local, as in ChangeSectionOwner.
				ErrorXML = SearchObj.DoSearch(ref TargetSectionOutputXML);
				if (ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "IsAccessAllowed", null, ErrorXML);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}

				TargetSectionOutputXMLDom = new XmlDocument();
				TargetSectionOutputXMLDom.LoadXml(TargetSectionOutputXML);
				SectionNode = TargetSectionOutputXMLDom.SelectSingleNode("SECTIONCOLLECTION/SECTION");
				if (SectionNode != null)
				{
					SectionPolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
					SectionOwnerUserIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
					if (SectionOwnerUserIDNode != null)
					{
						if (SectionPolicyNode != null)
						{
							// The granted flag is the direct result of the bool overload, called
							// with the owner's ID, the policy's POLICYDETAILS inner XML and the
							// requested right.
							if (!IsAccessAllowed(SectionOwnerUserIDNode.InnerText, SectionPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, RequestedAccessRight))
							{
								RequestedAccessRightGranted = false;
							}
							else
							{
								RequestedAccessRightGranted = true;
							}
						}
						else
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "IsAccessAllowed", null, null);
							RetVal = ALEngineErrorObj.ErrorCollectionXML;
							return RetVal;
						}
					}
					else
					{
						ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "IsAccessAllowed", null, null);
						RetVal = ALEngineErrorObj.ErrorCollectionXML;
						return RetVal;
					}
				}
				else
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", this.GetType().ToString(), "IsAccessAllowed", null, null);
					RetVal = ALEngineErrorObj.ErrorCollectionXML;
					return RetVal;
				}
			}
			catch (Exception Ex)
			{
				RequestedAccessRightGranted = false;
				RetVal = ALEngineError.PrepareExceptionXML(Ex);
				ExceptionTracing.LogError(TenantName, RetVal);
				ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ISACCESSALLOWEDFAILED", this.GetType().ToString(), "IsAccessAllowed", Ex);
				RetVal = ALEngineErrorObj.ErrorCollectionXML;
				// $$$ dont throw any exception from the DAM server according to the new policy (else error messages wont be passed to client)
				return RetVal;
			}
			// This method appends to the ALEngineErrorObj field without creating a new one, so the
			// value returned here is that field's current collection.
			return ALEngineErrorObj.ErrorCollectionXML;
		}

		/// <summary>
		/// Thin wrapper over the four-argument overload: it passes a local false as the ref value
		/// and returns that overload's result. Exceptions from the overload reach the caller, and
		/// the string-returning methods here call it inside their own try blocks.
		/// </summary>
		internal bool IsAccessAllowed(string OwnerID, string SecurityPolicyXML, string RequestedAccessRight)
		{
			bool RetVal = false;

			try
			{
				return IsAccessAllowed(OwnerID, SecurityPolicyXML, RequestedAccessRight, ref RetVal);
			}
			catch (Exception Ex)
			{
				throw Ex;
			}
		}
	}
}
