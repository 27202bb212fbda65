/*
 * Copies collections and digital assets named by catalog job detail nodes into a target section.
 * CopyCollections joins every collection ID into one "IN" filter and runs a single search. It
 * strips facet nodes from the results, re-points each collection's section and asset relations at
 * the target, and creates a new collection for each result. CopyDigitalAssets reads the tenant
 * versioning setting and the digital asset facet hierarchy once, then passes each job detail's
 * asset to CopyDigitalAssetAlongWithChildAsset. Both methods share the instance members ErrorXML,
 * strdict_AdditionalInfo and CommonFunctionsObj, and each returns the error collection XML built
 * up in its own ALEngineError. Per-item failures are appended and the loop goes on, while a failed
 * facet or search read returns at once.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section : ALBaseEngine
	{
		#region SectionEngine CopyCollections Method
		/// <summary>
		/// This method will deep copy the Collections along with all the child entities. 
		/// </summary>
		/// <param name="TargetSectionID">TargetSectionID</param>
		/// <param name="TargetSectionPath">TargetSectionPath</param>
		/// <param name="CatalogJobDetailNodes">CatalogJobDetailNodes</param>
		/// <param name="FromCopySection">FromCopySection</param>
		/// <param name="SectionPath">SectionPath</param>
		/// <param name="CatalogJobDetailsXMLDoc">CatalogJobDetailsXMLDoc</param>
		/// <returns>XMLDocument containing the error details if any errors have occured.</returns>
		private string CopyCollections(string TargetSectionID, string TargetSectionPath, XmlNodeList CatalogJobDetailNodes, bool FromCopySection, string SectionPath, ref XmlDocument CatalogJobDetailsXMLDoc)
		{
			string strRetVal = null;
			TMSEngine.TMEngine objTMEngine = null;
			string FacetTypesString = null;
			XmlDocument CollectionOutputDoc = null;
			StringBuilder CollectionIdList = null;
			XmlNodeList FacetTypesNodes = null;
			StringBuilder XPath = null;
			string CollectionXMLString = null;
			XmlDocument CollectionDetailsOutputDoc = null;
			XmlNodeList CollectionNodeList = null;
			XmlNode RootSectionRel = null;
			StringBuilder DataString = null;
			string RootCollectionId = null;
			XmlNode CollectionIDParentNode = null;
			Collection objCollection = null;
			Cataloger objCataloger = null;
			string TempString = null;
			XmlNode CollectionIDNode = null;
			string PrimaryKey = null;
			StringBuilder LogMessageString = null;
			StringCollection listSearchResults = null;
			XmlNode CollectionSectionPathNode = null;
			ALEngineError objALError = null;
			XmlNodeList DigitalAssetNodes = null;
			XmlNode CollectionDigitalAssetsNode = null;
			XmlNode CollectionSectionRel = null;
			string RelationshipName = null;
			XmlNodeList BinderFileNodes = null;
			XmlNodeList AttachmentNodes = null;
			string sourceSectionPath = null;
			string JobDetailsId = null;
			StringBuilder debugMessage = null;
			// Maps each collection ID to its job details ID. The search at the end of the setup
			// returns collection nodes, not job detail nodes, so each created copy's status must
			// be looked up through this map.
			HybridDictionary dictCollectionJobDetails = null;
			try
			{
				//Initialize objects
				objCataloger = new Cataloger(UserID, Language, TenantName);
				objCollection = new Collection(UserID, Language, TenantName);
				CollectionOutputDoc = new System.Xml.XmlDocument();
				DataString = new StringBuilder();
				XPath = new StringBuilder();
				CollectionIdList = new StringBuilder();
				LogMessageString = new StringBuilder();
				listSearchResults = new StringCollection();
				objALError = new ALEngineError();
				strdict_AdditionalInfo = new StringDictionary();
				debugMessage = new StringBuilder(50);

				// A duplicate ENTITYID among the job detail nodes makes HybridDictionary.Add throw
				// ArgumentException. That lands in the catch block and fails the whole copy, not
				// just the duplicate.
				dictCollectionJobDetails = new HybridDictionary(CatalogJobDetailNodes.Count);

				// With no job detail nodes nothing is searched, and the method returns the error
				// collection with no errors appended.
				if (CatalogJobDetailNodes.Count > 0)
				{
					//Build collection ids list
					CollectionIdList.Append("(");
					// TempString starts as null, so the first ID gets no prefix and every later
					// one gets a comma. For example, entity IDs 5 and 9 give "(5,9)" for the IN
					// filter. debugMessage collects the job details IDs the same way, for logging
					// before any single job detail is known.
					foreach (XmlNode CatalogJobDetail in CatalogJobDetailNodes)
					{
						JobDetailsId = CatalogJobDetail.SelectSingleNode("JOBDETAILSID").InnerText;
						RootCollectionId = CatalogJobDetail.SelectSingleNode("ENTITYID").InnerText;
						dictCollectionJobDetails.Add(RootCollectionId, JobDetailsId);
						debugMessage.AppendFormat("{0}{1}", TempString, JobDetailsId);
						CollectionIdList.AppendFormat("{0}{1}", TempString, RootCollectionId);
						if (TempString == null) TempString = ",";
					}
					CollectionIdList.Append(")");
					// Cleared so that an exception before the per-collection loop is logged by the
					// catch block against the whole debugMessage list, not the last job detail
					// read above.
					JobDetailsId = null;
					//Get the facet type hiearachy for Collections.
					objTMEngine = new TMSEngine.TMEngine(UserID, Language, TenantName);
					// A non-null ErrorXML means the hierarchy read failed. The failure is logged
					// against all job details and returned without any collection being copied.
					ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("COLLECTION", "ENTITY", ref FacetTypesString);
					if (ErrorXML != null)
					{
						LogMessageString.Remove(0, LogMessageString.Length);
						LogMessageString.Append("Failed to retrieve Associated Facet Type Hierarchy.");
						CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", debugMessage.ToString(), LogMessageString.ToString(), ErrorXML, null, ErrorType.Error);
						objALError.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", this.GetType().ToString(), "CopyCollections", null, ErrorXML);
						strRetVal = objALError.ErrorCollectionXML;
						return strRetVal;
					}
					CollectionOutputDoc.LoadXml(FacetTypesString);
					// Each TYPE element carries a RelationshipName attribute and a PRIMARYKEY
					// child, both read later to strip facet data from the search results.
					FacetTypesNodes = CollectionOutputDoc.SelectNodes("descendant::RELATEDFACETTYPECOLLECTION/TYPE");
					//Do a Collection search to get all the details of the Collections.
					SearchObj = new SearchHelper(UserID, Language, TenantName);
					SearchObj.SearchAllFacets = false;
					SearchObj.GetAllFacets = true;
					SearchObj.Init("COLLECTION", "ENTITY");
					// The search is limited to the collected IDs and returns the chosen fields
					// plus each collection's digital asset IDs.
					SearchObj.AddFilter("COLLECTIONID", "IN", CollectionIdList.ToString(), false, "COLLECTION");
					SearchObj.AddFields("COLLECTIONID", "COLLECTION");
					SearchObj.AddFields("NAME", "COLLECTION");
					SearchObj.AddFields("DESCRIPTION", "COLLECTION");
					SearchObj.AddFields("MARKEDASDELETED", "COLLECTION");
					SearchObj.AddFields("ENTITY", "THUMBNAILFILE", "COLLECTION", true, false, false, OMFileTransferMode.ASPOINTER);
					SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");
					// The source section PATH is requested only when the caller supplied no
					// SectionPath.
					if (SectionPath == null) SearchObj.AddFields("PATH", "COLLECTION.SECTION_COLLECTION");
					// Reset because the string is filled through the ref parameter of DoSearch.
					CollectionXMLString = null;
					ErrorXML = SearchObj.DoSearch(ref CollectionXMLString);
					if (ErrorXML != null)
					{
						LogMessageString.Remove(0, LogMessageString.Length);
						LogMessageString.Append("Failed to retrieve the Collection(s).");
						CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COLLECTIONREADFAILED", debugMessage.ToString(), LogMessageString.ToString(), null, null, ErrorType.Error);
						objALError.AppendError("DAMENGINE_SECTION_COLLECTIONREADFAILED", this.GetType().ToString(), "CopyCollections", null, ErrorXML);
						strRetVal = objALError.ErrorCollectionXML;
						return strRetVal;
					}
					CollectionDetailsOutputDoc = new XmlDocument();
					CollectionDetailsOutputDoc.LoadXml(CollectionXMLString);
					//The Collection search results will have all the facets' nodes also, hence these have to be removed.
					foreach (XmlNode FacetTypeNode in FacetTypesNodes)
					{
						RelationshipName = FacetTypeNode.Attributes.GetNamedItem("RelationshipName").Value;
						PrimaryKey = FacetTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;
						CommonFunctions.RemovePrimaryKeyNodes(PrimaryKey, RelationshipName, CollectionDetailsOutputDoc);
					}
					//For each item node insert a node to maintain section reln
					CollectionNodeList = CollectionDetailsOutputDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION");
					XmlNode ThumbNode;
					foreach (XmlNode CollectionNode in CollectionNodeList)
					{
						CollectionIDNode = CollectionNode.SelectSingleNode("COLLECTIONID");
						RootCollectionId = CollectionIDNode.InnerText;
						// The HybridDictionary indexer gives null for an ID that is not a key. In
						// that case the status update or error log below runs with a null job
						// details ID.
						JobDetailsId = (string)dictCollectionJobDetails[RootCollectionId];
						//Remove the section relationship. But get the section path first.
						CollectionSectionPathNode = CollectionNode.SelectSingleNode("SECTION_COLLECTION/SECTION");
						if (CollectionSectionPathNode != null)
						{
							sourceSectionPath = CollectionSectionPathNode.SelectSingleNode("SECTIONID").InnerText;
							SectionPath = CollectionSectionPathNode.SelectSingleNode("PATH").InnerText;
							CollectionSectionRel = CollectionNode.SelectSingleNode("SECTION_COLLECTION");
							if (CollectionSectionRel != null) CollectionNode.RemoveChild(CollectionSectionRel);
						}

						//Build the target section relation for this item
						RootSectionRel = CollectionDetailsOutputDoc.CreateElement("SECTION_COLLECTION");
						((XmlElement)RootSectionRel).SetAttribute("TYPE", "RELATION");
						RootSectionRel.InnerText = TargetSectionID;
						CollectionNode.AppendChild(RootSectionRel);

						//If DigitalAssets exist under the COLLECTION_DIGITALASSETS then build relation information for them
						if (CollectionNode.SelectSingleNode("COLLECTION_DIGITALASSETS") != null)
						{
							CollectionDigitalAssetsNode = CollectionNode.SelectSingleNode("COLLECTION_DIGITALASSETS");
							DigitalAssetNodes = CollectionDigitalAssetsNode.SelectNodes("DIGITALASSET/DIGITALASSETID");
							foreach (XmlNode DigitalAssetNode in DigitalAssetNodes)
							{
								//Build the COLLECTION_DIGITALASSETS relation for the COLLECTION
								RootSectionRel = CollectionDetailsOutputDoc.CreateElement("COLLECTION_DIGITALASSETS");
								((XmlElement)RootSectionRel).SetAttribute("TYPE", "RELATION");
								RootSectionRel.InnerText = DigitalAssetNode.InnerText;
								CollectionNode.AppendChild(RootSectionRel);
							}
							CollectionNode.RemoveChild(CollectionDigitalAssetsNode);
						}

						//Get the file path of thumbnail
						ThumbNode = CollectionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='THUMBNAILFILE']");
						if (ThumbNode != null)
						{
							if (ThumbNode.SelectSingleNode("FILEID") != null)
								ThumbNode.SelectSingleNode("PATH").InnerText = ThumbNode.SelectSingleNode("PATH").InnerText + "\\" + ThumbNode.SelectSingleNode("FILEID").InnerText;
						}

						///Get the file path for the binder file nodes
						BinderFileNodes = CollectionNode.SelectNodes("*/*/FILESYSTEM/BINDER/FILE");
						foreach (XmlNode BinderNode in BinderFileNodes)
						{
							if (BinderNode.SelectSingleNode("FILEID") != null)
								BinderNode.SelectSingleNode("PATH").InnerText = BinderNode.SelectSingleNode("PATH").InnerText + "\\" + BinderNode.SelectSingleNode("FILEID").InnerText;
						}

						///Get the file path for the attachment node
						AttachmentNodes = CollectionNode.SelectNodes("*/*/FILESYSTEM/FILE");
						foreach (XmlNode AttachmentNode in AttachmentNodes)
						{
							if (AttachmentNode.SelectSingleNode("FILEID") != null)
								AttachmentNode.SelectSingleNode("PATH").InnerText = AttachmentNode.SelectSingleNode("PATH").InnerText + "\\" + AttachmentNode.SelectSingleNode("FILEID").InnerText;
						}

						// Runs after the dictionary lookup that reads COLLECTIONID. The XML handed
						// to CreateCollection therefore carries no source collection ID.
						CollectionIDParentNode = CollectionIDNode.ParentNode;
						CollectionIDParentNode.RemoveChild(CollectionIDNode);

						// Serialized only after all relation and path edits, so the creation call
						// sees the rewritten node.
						CollectionXMLString = CollectionNode.OuterXml;
						ErrorXML = objCollection.CreateCollection(ref CollectionXMLString);
						if (ErrorXML == null)
						{
							// Success marks only this collection's job detail as Done. Other job
							// details keep their state.
							CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsId, "Done");
						}
						else
						{
							if (ErrorXML != null)
							{
								// strdict_AdditionalInfo is an instance member shared across
								// calls, so it is cleared before this failure's details are added.
								strdict_AdditionalInfo.Clear();
								strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
								strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
								strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);
								LogMessageString.Remove(0, LogMessageString.Length);
								LogMessageString.AppendFormat("Source Section: {0} Target Section: {1}.", SectionPath, TargetSectionPath);
								CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED", JobDetailsId, LogMessageString.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Error);
								// FormExtraInformationNode fills
								// CommonFunctionsObj.ExtraInformationNode, which the next call
								// reads. These two calls must stay in this order. The loop then
								// goes on to the next collection.
								CommonFunctionsObj.FormExtraInformationNode(RootCollectionId, CollectionNode.SelectSingleNode("NAME").InnerText, LogMessageString.ToString());
								objALError.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED", this.GetType().ToString(), "CopyCollections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
							}
						}
					} // End foreach CollectionNode in CollectionNodeList
				}//end if
				// Returns every error appended during the loop. A failed collection does not stop
				// the remaining ones.
				return objALError.ErrorCollectionXML;
			}
			catch(Exception e)
			{
				strdict_AdditionalInfo.Clear();
				strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", e.Message);
				LogMessageString.Remove(0, LogMessageString.Length);
				LogMessageString.AppendFormat("Exception thrown while copying Collections. Message : {0}", e.Message);
				// Logs against the current job detail if the loop had reached one. Otherwise it
				// logs against the comma list of all job detail IDs. If neither is set, the
				// exception is only appended to the returned error collection.
				if (!string.IsNullOrEmpty(JobDetailsId))
				{
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsId, LogMessageString.ToString(), null, strdict_AdditionalInfo, Welbeza.ErrorType.Error);
				}
				else if (!string.IsNullOrEmpty(debugMessage.ToString()))
				{
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", debugMessage.ToString(), LogMessageString.ToString(), null, strdict_AdditionalInfo, Welbeza.ErrorType.Error);
				}
				objALError.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONFAILED", this.GetType().ToString(), "CopyCollections", e, null);
				return objALError.ErrorCollectionXML;
			}
		}
		#endregion

		#region SectionEngine CopyDigitalAssets Method
		/// <summary>
		/// This method will deep copy the DigitalAsset along with all the child entities or proxies. 
		/// </summary>
		/// <param name="TargetSectionID">TargetSectionID</param>
		/// <param name="TargetSectionPath">TargetSectionPath</param>
		/// <param name="TargetVaultNode">TargetVaultNode</param>
		/// <param name="CatalogJobDetailNodes">CatalogJobDetailNodes</param>
		/// <param name="FromCopySection">FromCopySection</param>
		/// <param name="SectionPath">SectionPath</param>
		/// <param name="CopyXMLDoc">CopyXMLDoc</param>
		/// <param name="CatalogJobDetailsXMLDoc">CatalogJobDetailsXMLDoc</param>
		/// <returns>XMLDocument containing the error details if any errors have occured.</returns>
		private string CopyDigitalAssets(string TargetSectionID, string TargetSectionPath, XmlNode TargetVaultNode, XmlNodeList CatalogJobDetailNodes, bool FromCopySection, string SectionPath, ref XmlDocument CopyXMLDoc, ref XmlDocument CatalogJobDetailsXMLDoc)
		{
			string strRetVal = null;
			string FacetTypesString = null;
			XmlDocument FacetTypesDoc = null;
			XmlNodeList FacetTypesNodes = null;
			StringBuilder LogMessageString = null;
			TMSEngine.TMEngine objTMEngine = null;
			ALEngineError objALError = null;
			bool isVersioningEnabled = false;
			string debugMessage = null;
			StringBuilder sbJobDetailsIDList = null;
			string strIDSeparator = null;
			string DigitalAssetId = null;
			XmlDocument CatalogJobDetailNodeXMLDoc = null;
			Welbeza.ALCommon objALCommon = null;
			string sVersioning = null;
			try
			{
				objALError = new ALEngineError();
				objALCommon = new Welbeza.ALCommon(TenantName, UserID.ToString(), SessionID.ToString(), Language);
				strdict_AdditionalInfo = new StringDictionary();
				sbJobDetailsIDList = new StringBuilder(50);

				// With no job detail nodes, the method returns the error collection with no errors
				// appended.
				if (CatalogJobDetailNodes.Count > 0)
				{
					//Build the job details ids list to retrace causes for any failures.
					XmlNode DigitalAssetNodeFromCatalogJobDetails;
					// This first pass only builds the comma-separated job details ID list, using
					// the same null-then-comma separator pattern as CopyCollections.
					foreach (object DigitalAssetNodeObject in CatalogJobDetailNodes)
					{
						DigitalAssetNodeFromCatalogJobDetails = (XmlNode)DigitalAssetNodeObject;
						debugMessage = DigitalAssetNodeFromCatalogJobDetails.SelectSingleNode("JOBDETAILSID").InnerText;
						sbJobDetailsIDList.Append(strIDSeparator + debugMessage);
						if (strIDSeparator == null) strIDSeparator = ",";
					}
					// Cleared so that a failure before the per-asset loop is logged in the catch
					// block against the full ID list.
					debugMessage = null;
					//Get the facet type hiearachy for Digital Assets.
					objTMEngine = new TMSEngine.TMEngine(UserID, Language, TenantName);
					LogMessageString = new StringBuilder();
					CatalogJobDetailNodeXMLDoc = new XmlDocument();
					// Versioning is on only when the setting equals "TRUE" ignoring case. "true"
					// or "True" enable it, while a missing value or any other text disables it.
					objALCommon.GetTenantSetting(TenantName, "*/CATALOGER/ENABLEVERSONING", out sVersioning);
					if (!string.IsNullOrEmpty(sVersioning) && string.Compare(sVersioning, "TRUE", true) == 0)
					{
						isVersioningEnabled = true;
					}
					else
					{
						isVersioningEnabled = false;
					}
	
					// Unlike CopyCollections, a failed hierarchy read here is returned without a
					// job details log entry.
					ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("DIGITALASSET", "ENTITY", ref FacetTypesString);
					if (ErrorXML != null)
					{
						objALError.AppendError("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", this.GetType().ToString(), "CopyDigitalAssets", null, ErrorXML);
						strRetVal = objALError.ErrorCollectionXML;
						return strRetVal;
					}
					FacetTypesDoc = new XmlDocument();
					FacetTypesDoc.LoadXml(FacetTypesString);
					FacetTypesNodes = FacetTypesDoc.SelectNodes("descendant::RELATEDFACETTYPECOLLECTION/TYPE");

					// This second pass copies the assets. debugMessage now holds the current job
					// details ID, so an exception is logged against that single job detail.
					foreach (object DigitalAssetNodeObject in CatalogJobDetailNodes)
					{
						DigitalAssetNodeFromCatalogJobDetails = (XmlNode)DigitalAssetNodeObject;
						debugMessage = DigitalAssetNodeFromCatalogJobDetails.SelectSingleNode("JOBDETAILSID").InnerText;
						DigitalAssetId = DigitalAssetNodeFromCatalogJobDetails.SelectSingleNode("ENTITYID").InnerText;

                        // Copies one asset with the shared facet nodes, target section, vault node
                        // and versioning flag. CopyXMLDoc and CatalogJobDetailsXMLDoc are passed
                        // by ref, so changes the callee makes to them reach the caller.
                        ErrorXML = CopyDigitalAssetAlongWithChildAsset(isVersioningEnabled, DigitalAssetId, null, DigitalAssetId, true, null, TargetSectionID, TargetSectionPath, TargetVaultNode, SectionPath, debugMessage, FromCopySection, FacetTypesNodes, ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
						// A failed asset is appended to the error collection and the loop
						// continues. Only successful assets have their job detail marked Done.
						if (ErrorXML != null)
						{
							objALError.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETFAILED", this.GetType().ToString(), "CopyDigitalAssets", null, ErrorXML);
						}
						else
						{
							CommonFunctionsObj.UpdateJobDetailsStatus(debugMessage, "Done");
						}
					}
				}

				return objALError.ErrorCollectionXML;
			}
			catch (Exception e)
			{
				strdict_AdditionalInfo.Clear();
				strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", e.Message);
				// LogMessageString is created only inside the non-empty branch, so an exception
				// before that point would leave it null here.
				if (LogMessageString == null) LogMessageString = new StringBuilder();
				LogMessageString.Remove(0, LogMessageString.Length);
				LogMessageString.AppendFormat("Exception thrown while copying DigitalAssets. Message : {0}", e.Message);
				// Logs against the current job detail when known, else against the full ID list.
				// If both are empty, only the returned error collection records the exception.
				if (!string.IsNullOrEmpty(debugMessage))
				{
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", debugMessage, LogMessageString.ToString(), null, strdict_AdditionalInfo, Welbeza.ErrorType.Error);
				}
				else if (!string.IsNullOrEmpty(sbJobDetailsIDList.ToString()))
				{
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", sbJobDetailsIDList.ToString(), LogMessageString.ToString(), null, strdict_AdditionalInfo, Welbeza.ErrorType.Error);
				}
				objALError.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETFAILED", this.GetType().ToString(), "CopyDigitalAssets", e, null);
				return objALError.ErrorCollectionXML;
			}
		}
		#endregion
	}
} 
