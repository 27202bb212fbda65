/*
 * Turns an XML description of a digital asset with nested child assets into queued entity
 * operations, and moves an asset's child assets from one section association to another.
 * CreateDigitalAssetHierarchy fills missing IDs, dates, owner and relation elements into the
 * caller's XML document in place. It then queues renditions, the content revision and the asset as
 * separate CREATEDATA records, creates a message-board topic for assets lacking one, and finally
 * calls itself for every child so grandchildren are related to their parent's content revision.
 * MoveChildAssets reads stored content revisions to find child assets and queues association
 * changes for each, recursing down the tree. Both reuse the class fields OperObj, SearchObj and
 * the error objects as scratch state, and return error-collection XML that callers treat as
 * failure when non-null.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
//using Welbeza.Services.PluginInterfaces;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
//using Welbeza.Services.ObjectManger;
//using Welbeza.Services.Facet;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.TMSEngine;
using System.Collections.Generic;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class DigitalAsset : ALBaseEngine
	{
		#region Private Methods
		/// <summary>
		/// This method is used for recursively create the Digital Asset Hierarchy.
		/// </summary>
		/// <param name="DigitalAssetNode">Specifies the Droot parent digital asset</param>
		/// <param name="ContentRevisionIDOfParentAsset">Specifies the content revision ref value for groot parent digitalasset </param>
		private String CreateDigitalAssetHierarchy(XmlNode DigitalAssetNode,
			String ContentRevisionIDOfParentAsset,
			XmlNode VaultNode, bool IsRootParent,
			OperationQueue QMQueueObjWithTransaction,OperationQueue QMQueueObjWithOutTransaction)
		{
			string strRetVal = null;
			string strReturn = null;
			XmlDocument XmlDocObj = null;
			XmlNode DigitalAssetIDNode = null;
			XmlNode ContentRevisionNode = null;
			XmlNode ContentRevisionNodeClone = null;
			XmlNode ContentRevisionIDNode = null;
			XmlNode RenditionIDNode = null;
			XmlNode FileSizeNode = null;
			ulong DigitalAssetIdentifier = 0;
			ulong RenditionIdentifier = 0;
			ulong ContentRevisionIdentifier = 0;
			ulong dFileSize = 0;
			XmlNodeList XmlNodeListObj = null;
			XmlNode DCRelation;
			XmlNode link;
			XmlNode DTRelation;
			XmlNode DORRelation;
			XmlNode DPRelation;
			bool IsOwner = false;
			bool DiskFull = false;
			string strFilePath = null;
			XmlNode NameNode;
			XmlNode ActualFileNode;
			StringBuilder sb_new_rendition = null;
			MessageBoard objMessageBoard = null;
			string strXMLDoc;
			string strAssetName = null;
			string strSubType;
			string s_previewrenditionFileName;
			string strRendType;
			string strAssetRenditionID;
			XmlNodeList XmlNodeListObj1;
			string s_SearchResult = null;
			ALEngineError DAMError = null;
			XmlNode RenditionFileNode = null;
			DirectoryOperations DirOpsObj = null;
			bool usingMediaServer;
			Operation opMountPointOperation = null;
			string param = null;
			string scalarOutput=null;
			AssetRendition assetRendition = null;
			
			try
			{
				// assetRendition is only used to derive a rendition's file format, objMessageBoard
				// creates topics, and DAMError collects this call's own errors, which are returned
				// at the end.
				assetRendition = new AssetRendition(this.UserID, this.Language, this.TenantName);
				sb_new_rendition = new StringBuilder();
				objMessageBoard = new MessageBoard(this.UserID, this.Language, this.TenantName);
				DAMError = new ALEngineError();
				// New elements are created from the node's own document so they can be appended to
				// it and to its children without importing.
				XmlDocObj = DigitalAssetNode.OwnerDocument;
				// Children are taken from the original node before any cloning; these nodes are
				// filled with IDs in place, so the recursion at the end sees those IDs.
				XmlNodeListObj = DigitalAssetNode.SelectNodes("PARENT_CHILDASSET/DIGITALASSET");
				strdict_AdditionalInfo = new StringDictionary();
				// The loop runs Count + 1 times: pass 0 handles the node itself and each later
				// pass i handles child i - 1, because DigitalAssetNode is advanced to
				// XmlNodeListObj[i] at the end of the previous pass. With two children, pass 0
				// handles the parent, pass 1 child 0 and pass 2 child 1, and pass 2 sets IsOwner
				// so XmlNodeListObj[2] is never read.
				for (int i = 0; i <= XmlNodeListObj.Count; i++)
				{
					// A non-null ContentRevisionIDOfParentAsset, as the recursion below passes,
					// means the node was already queued as a child by the parent's call, so here
					// only a HASCHILDS update is queued, and nothing at all if it has no children.
					if (i == 0 && (ContentRevisionIDOfParentAsset != null))
					{
						if (XmlNodeListObj.Count > 0)
						{
							// The clone is cut down to DIGITALASSETID plus HASCHILDS set to 1, so
							// the UPDATEDATA touches only that flag while the original node and
							// its child list stay intact.
							DigitalAssetNode = DigitalAssetNode.CloneNode(true);
							var value = DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
							DigitalAssetNode.RemoveAll();
							DigitalAssetIDNode = XmlDocObj.CreateElement("DIGITALASSETID");
							DigitalAssetIDNode.InnerText = value;
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
							DigitalAssetIDNode = XmlDocObj.CreateElement("HASCHILDS");
							DigitalAssetIDNode.InnerText = "1";
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);

							OperObj = new Operation("ENTITY", "UPDATEDATA");
							OperObj.AddParameter("INPUTXML", DigitalAssetNode.OuterXml);
							QMQueueObjWithTransaction.AddOperation(OperObj);

							// Advance to the first child so pass 1 processes it.
							DigitalAssetNode = XmlNodeListObj[i];
						}
					}
					else
					{

						// On the final pass there is no next child, so IsOwner blocks the advance
						// at the end of the pass.
						if (i == XmlNodeListObj.Count)
							IsOwner = true;
						// A missing DIGITALASSETID gets a new value from UniqueID.Read, appended
						// in place; for children this is the node that the recursive call later
						// reads at its top.
						if (DigitalAssetNode.SelectSingleNode("DIGITALASSETID") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("DIGITALASSETID");
							UniqueID.Read(ref DigitalAssetIdentifier);
							DigitalAssetIDNode.InnerText = DigitalAssetIdentifier.ToString();
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}
						else
						{
							DigitalAssetIdentifier = Convert.ToUInt64(DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
						}
						// Pass 0 is the top asset of this call; every child gets a
						// CONTENTREVISION_CHILDASSET relation carrying the parent revision ID,
						// which in a root call is set on pass 0 below.
						if (i != 0)
						{
							// Assigning Content revision id reference to parent so that digital asset knows in which section it belongs to
							if (DigitalAssetNode.SelectSingleNode("CONTENTREVISION_CHILDASSET") == null)
							{
								DCRelation = XmlDocObj.CreateElement("CONTENTREVISION_CHILDASSET");
								((XmlElement)DCRelation).SetAttribute("TYPE", "RELATION");
								((XmlElement)DCRelation).SetAttribute("PARENTID", "TRUE");
								DCRelation.InnerText = ContentRevisionIDOfParentAsset;
								DigitalAssetNode.AppendChild(DCRelation);
							}
						}
						// Defaults apply only where the element is missing: NEXTVERSIONNUMBER 2
						// pairs with the VERSIONNUMBER 1 given to a new revision below, and the
						// owner relation defaults to the calling user.
						if (DigitalAssetNode.SelectSingleNode("NEXTVERSIONNUMBER") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("NEXTVERSIONNUMBER");
							DigitalAssetIDNode.InnerText = "2";
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}
						if (DigitalAssetNode.SelectSingleNode("DIGITALASSET_OWNER") == null)
						{
							link = XmlDocObj.CreateElement("DIGITALASSET_OWNER");
							((XmlElement)link).SetAttribute("TYPE", "RELATION");
							link.InnerText = UserID.ToString();
							DigitalAssetNode.AppendChild(link);
						}
						// Date elements take the fragment from CommonFunctions.GetCurrentDateNode
						// as InnerXml, not as text.
						if (DigitalAssetNode.SelectSingleNode("DATECATALOGED") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("DATECATALOGED");
							DigitalAssetIDNode.InnerXml = CommonFunctions.GetCurrentDateNode();
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}
						// ISCHILD is 0 only on pass 0 of a call with IsRootParent set; every
						// child, and a top node passed with IsRootParent false, gets 1.
						if (DigitalAssetNode.SelectSingleNode("ISCHILD") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("ISCHILD");
							//If root asset moving
							if ((i == 0) && IsRootParent)
								DigitalAssetIDNode.InnerText = "0";
							else
								DigitalAssetIDNode.InnerText = "1";
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}

						// HASCHILDS is judged from the node's own PARENT_CHILDASSET/DIGITALASSET
						// elements, so a child that has children already gets 1 before its
						// recursive call.
						if (DigitalAssetNode.SelectSingleNode("HASCHILDS") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("HASCHILDS");
							if (DigitalAssetNode.SelectSingleNode("PARENT_CHILDASSET/DIGITALASSET") != null)
								DigitalAssetIDNode.InnerText = "1";
							else
								DigitalAssetIDNode.InnerText = "0";
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}
						if (DigitalAssetNode.SelectSingleNode("CREATEDON") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("CREATEDON");
							DigitalAssetIDNode.InnerXml = CommonFunctions.GetCurrentDateNode();
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}
						if (DigitalAssetNode.SelectSingleNode("LASTUPDATEDON") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("LASTUPDATEDON");
							DigitalAssetIDNode.InnerXml = CommonFunctions.GetCurrentDateNode();
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}
						if (DigitalAssetNode.SelectSingleNode("DOWNLOADCOUNT") == null)
						{
							DigitalAssetIDNode = XmlDocObj.CreateElement("DOWNLOADCOUNT");
							DigitalAssetIDNode.InnerText = "0";
							DigitalAssetNode.AppendChild(DigitalAssetIDNode);
						}

						// A present revision gets its ID, dates, version, creator and rendition
						// IDs here, all on the original nodes before the clone below, and the
						// asset gets DIGITALASSET_CURRENTREVISION pointing at that revision.
						ContentRevisionNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
						//Content reision node is there
						if (ContentRevisionNode != null)
						{
							ContentRevisionIDNode = ContentRevisionNode.SelectSingleNode("CONTENTREVISION");
							if (ContentRevisionIDNode.SelectSingleNode("CONTENTREVISIONID") == null)
							{
								DigitalAssetIDNode = XmlDocObj.CreateElement("CONTENTREVISIONID");
								UniqueID.Read(ref ContentRevisionIdentifier);
								DigitalAssetIDNode.InnerText = ContentRevisionIdentifier.ToString();
								ContentRevisionIDNode.AppendChild(DigitalAssetIDNode);
							}
							else
							{
								ContentRevisionIdentifier = Convert.ToUInt64(ContentRevisionIDNode.SelectSingleNode("CONTENTREVISIONID").InnerText);
							}
							//Assigning content rev id to parameter. We are using during traverse.
							if ((i == 0) && (ContentRevisionIDOfParentAsset == null))
								ContentRevisionIDOfParentAsset = ContentRevisionIdentifier.ToString();

							if (ContentRevisionIDNode.SelectSingleNode("MODIFIEDON") == null)
							{
								DigitalAssetIDNode = XmlDocObj.CreateElement("MODIFIEDON");
								DigitalAssetIDNode.InnerXml = CommonFunctions.GetCurrentDateNode();
								ContentRevisionIDNode.AppendChild(DigitalAssetIDNode);
							}
							if (ContentRevisionIDNode.SelectSingleNode("DATECREATED") == null)
							{
								DigitalAssetIDNode = XmlDocObj.CreateElement("DATECREATED");
								DigitalAssetIDNode.InnerXml = CommonFunctions.GetCurrentDateNode();
								ContentRevisionIDNode.AppendChild(DigitalAssetIDNode);
							}
							if (ContentRevisionIDNode.SelectSingleNode("VERSIONNUMBER") == null)
							{
								DigitalAssetIDNode = XmlDocObj.CreateElement("VERSIONNUMBER");
								DigitalAssetIDNode.InnerText = "1";
								ContentRevisionIDNode.AppendChild(DigitalAssetIDNode);
							}
							if (DigitalAssetNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION") == null)
							{
								DCRelation = XmlDocObj.CreateElement("DIGITALASSET_CURRENTREVISION");
								((XmlElement)DCRelation).SetAttribute("TYPE", "RELATION");
								DCRelation.InnerText = ContentRevisionIdentifier.ToString();
								DigitalAssetNode.AppendChild(DCRelation);
							}
							if (ContentRevisionIDNode.SelectSingleNode("CONTENTREVISION_CREATOR") == null)
							{
								link = XmlDocObj.CreateElement("CONTENTREVISION_CREATOR");
								((XmlElement)link).SetAttribute("TYPE", "RELATION");
								link.InnerText = UserID.ToString();
								ContentRevisionIDNode.AppendChild(link);
							}
							XmlNodeListObj1 = ContentRevisionIDNode.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION");
							// Each rendition gets an ID and, by RENDITIONTYPE compared in upper
							// case, a relation marking it as the asset's current THUMBNAIL,
							// ORIGINAL or PREVIEW rendition; other types get no such relation.
							foreach (XmlNode AssetRenditionNode in XmlNodeListObj1)
							{
								if (AssetRenditionNode.SelectSingleNode("ASSETRENDITIONID") == null)
								{
									DigitalAssetIDNode = XmlDocObj.CreateElement("ASSETRENDITIONID");
									UniqueID.Read(ref RenditionIdentifier);
									DigitalAssetIDNode.InnerText = RenditionIdentifier.ToString();
									AssetRenditionNode.AppendChild(DigitalAssetIDNode);
								}
								if (AssetRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "THUMBNAIL") {
									DTRelation = XmlDocObj.CreateElement("DIGITALASSET_CURRENTTHUMBNAILRENDITION");										
									((XmlElement)DTRelation).SetAttribute("TYPE", "RELATION");
									((XmlElement)DTRelation).SetAttribute("PARENTID", "TRUE");
									DTRelation.InnerText = DigitalAssetIdentifier.ToString();
									AssetRenditionNode.AppendChild(DTRelation);
								}

								if (AssetRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL") {
									DORRelation = XmlDocObj.CreateElement("DIGITALASSET_CURRENTORIGINALRENDITION");
									((XmlElement)DORRelation).SetAttribute("TYPE", "RELATION");
									((XmlElement)DORRelation).SetAttribute("PARENTID", "TRUE");
									DORRelation.InnerText = DigitalAssetIdentifier.ToString();
									AssetRenditionNode.AppendChild(DORRelation);
								}
								if (AssetRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "PREVIEW") {
									DPRelation = XmlDocObj.CreateElement("DIGITALASSET_CURRENTPREVIEWRENDITION");
									((XmlElement)DPRelation).SetAttribute("TYPE", "RELATION");
									((XmlElement)DPRelation).SetAttribute("PARENTID", "TRUE");
									DPRelation.InnerText = DigitalAssetIdentifier.ToString();
									AssetRenditionNode.AppendChild(DPRelation);
								}
							}
						}
						//Point to the content revision CONTENTREVISION_RENDITION/ASSETRENDITION node
						if (ContentRevisionIDNode != null)
						{
							// Rendition work runs on a clone of the revision so the queued
							// revision record can drop its renditions while the caller's document
							// keeps them.
							ContentRevisionIDNode = ContentRevisionIDNode.CloneNode(true);
							ContentRevisionNodeClone = ContentRevisionIDNode.SelectSingleNode("CONTENTREVISION_RENDITION");
							// Each pass takes the first remaining ASSETRENDITION and removes it at
							// the end, so the loop walks every rendition and leaves through the
							// break once none remain.
							while (ContentRevisionNodeClone != null)
							{
								if (ContentRevisionIDNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION") != null)
								{
									NameNode = ContentRevisionIDNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION");
									// Once one rendition fails the space check, DiskFull stays set
									// for the rest of this call, including later children, and
									// each further rendition is only reported as disk full,
									// without size check or queueing.
									if (DiskFull == false)
									{
										// CheckforUsingMediaServer may replace RenditionFileNode
										// by ref; its PATH then names the file whose size drives
										// the space check.
										RenditionFileNode = NameNode.SelectSingleNode("FILESYSTEM/FILE");
										usingMediaServer = CommonFunctionsObj.CheckforUsingMediaServer(VaultNode, ref RenditionFileNode);
										strFilePath = RenditionFileNode.SelectSingleNode("PATH").InnerText;
										DirOpsObj = new DirectoryOperations(this.UserID, this.Language, this.TenantName, usingMediaServer);
										strReturn = DirOpsObj.GetFileSize(strFilePath,
											ref dFileSize);
										// A size lookup failure is reported through the shared
										// ALEngineErrorObj rather than DAMError and ends the whole
										// call.
										if (strReturn != null)
										{
											ALEngineErrorObj.AppendError
												("DAMENGINE_DIGITALASSET_GETFILESIZE",
												this.GetType().ToString(), "CreateAssetRendition", null, strReturn);
											strRetVal = ALEngineErrorObj.ErrorCollectionXML;
											return strRetVal;
										}
										//If Disk is not full, Move file to new location
										if (Vault.CheckIfDiskSpaceAvailable(dFileSize, ref VaultNode))
										{
											// The rendition record points back to its revision
											// through a CONTENTREVISION_RENDITION relation holding
											// the revision ID, and records the measured FILESIZE
											// unless one was already given.
											RenditionIDNode = XmlDocObj.CreateElement("CONTENTREVISION_RENDITION");
											((XmlElement)RenditionIDNode).SetAttribute("TYPE", "RELATION");
											RenditionIDNode.InnerText = ContentRevisionIdentifier.ToString();
											NameNode.AppendChild(RenditionIDNode);
											if (NameNode.SelectSingleNode("FILESIZE") == null)
											{
												FileSizeNode = XmlDocObj.CreateElement("FILESIZE");
												FileSizeNode.InnerText = dFileSize.ToString();
												NameNode.AppendChild(FileSizeNode);
											}
											// The builder is reused for every rendition, so it is
											// emptied before the new name is built.
											sb_new_rendition.Remove(0, sb_new_rendition.Length);

											strSubType = NameNode.SelectSingleNode("NAME").InnerText;

											strRendType = NameNode.SelectSingleNode("RENDITIONTYPE").InnerText;

											// The new name is NAME.RENDITIONTYPE.ASSETRENDITIONID
											// plus a format suffix: GetFileFormat's result, JPEG
											// for thumbnails, else the extension of NAME. For NAME
											// photo.png, type Preview, ID 1234 and an empty
											// format, GetExtension gives .png, the Substring keeps
											// png, and the name becomes
											// photo.png.Preview.1234.png; for NAME photo it is
											// photo.Preview.1234.
											s_previewrenditionFileName = assetRendition.GetFileFormat(ref NameNode, strFilePath);
											if (strRendType.ToUpper() == "THUMBNAIL")
												s_previewrenditionFileName = "JPEG";
											if (s_previewrenditionFileName == "")
											{
												strAssetRenditionID = string.Empty;
												if (strSubType.Contains("."))
												{
													strAssetRenditionID = System.IO.Path.GetExtension(strSubType);
													strAssetRenditionID = strAssetRenditionID.Substring(strAssetRenditionID.LastIndexOf('.') + 1);
												}
												if (string.IsNullOrEmpty(strAssetRenditionID))
													sb_new_rendition.AppendFormat("{0}.{1}.{2}"
													, strSubType, strRendType,
													NameNode.SelectSingleNode("ASSETRENDITIONID").InnerText);
												else
													sb_new_rendition.AppendFormat("{0}.{1}.{2}.{3}"
													, strSubType, strRendType,
													NameNode.SelectSingleNode("ASSETRENDITIONID").InnerText, strAssetRenditionID);
											}
											else
												sb_new_rendition.AppendFormat("{0}.{1}.{2}.{3}"
												, strSubType, strRendType,
												NameNode.SelectSingleNode("ASSETRENDITIONID").InnerText, s_previewrenditionFileName);

											NameNode.SelectSingleNode("NAME").InnerText = sb_new_rendition.ToString();

											// Only the FILE entry whose FIELDNAME is ACTUALFILE is
											// tied to the vault: it gets the vault's MOUNTPOINT as
											// an attribute, goes through UpdateFileNode, and only
											// after that succeeds takes the new rendition name.
											ActualFileNode = NameNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");
											if (ActualFileNode != null)
											{
												((XmlElement)ActualFileNode).SetAttribute("MountPoint",
													VaultNode.SelectSingleNode("MOUNTPOINT").InnerText);
												strReturn = CommonFunctionsObj.UpdateFileNode(ref ActualFileNode, VaultNode);
												if (strReturn != null)
												{
													ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MOVEFILE", this.GetType().ToString(),
														"CreateDigitalAssetHierarchy", null, strReturn);
													strRetVal = ALEngineErrorObj.ErrorCollectionXML;
													return strRetVal;
												}
												ActualFileNode.SelectSingleNode("NAME").InnerText = sb_new_rendition.ToString();

											}

											// OuterXml hands the operation a string snapshot of
											// NameNode, so later edits to the node do not change
											// what is queued.
											OperObj = new Operation("ENTITY", "CREATEDATA");
											OperObj.AddParameter("INPUTXML", NameNode.OuterXml);
											//Update vault disk space
											param = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(VaultNode.SelectSingleNode("VAULTID").InnerText,
													dFileSize, "ADD", ref scalarOutput);
											if (string.IsNullOrEmpty(param) && (!string.IsNullOrEmpty(scalarOutput)))
											{

												opMountPointOperation = new Operation("ENTITY", "UPDATE");
												opMountPointOperation.AddParameter("INPUTXML", scalarOutput);
											}
											// ORIGINAL renditions go to QMQueueObjWithTransaction,
											// with the revision and asset records; every other
											// type, with its vault update, goes to
											// QMQueueObjWithOutTransaction.
											if (NameNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
											{
												QMQueueObjWithTransaction.AddOperation(OperObj);
												QMQueueObjWithTransaction.AddOperation(opMountPointOperation);
											}
											else
											{
												QMQueueObjWithOutTransaction.AddOperation(OperObj);
												QMQueueObjWithOutTransaction.AddOperation(opMountPointOperation);
											}
										}
										else // Raise an Error
										{
											// FormExtraInformationNode fills
											// CommonFunctionsObj.ExtraInformationNode, which the
											// following AppendError reads, so the order matters;
											// the shared dictionary is cleared so it carries only
											// this rendition's name.
											CommonFunctionsObj.FormExtraInformationNode(NameNode.SelectSingleNode("ASSETRENDITIONID").InnerText, NameNode.SelectSingleNode("NAME").InnerText, "");
											strdict_AdditionalInfo.Clear();
											strdict_AdditionalInfo.Add("ASSETRENDITIONNAME",
												NameNode.SelectSingleNode("NAME").InnerText);
											DAMError.AppendError("DAMENGINE_DIGITALASSET_DISKISFULL", this.GetType().ToString(),
												 "CreateDigitalAssetHierarchy", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
											DiskFull = true;
											// A rendition of type ORIGINAL that does not fit ends
											// the call with both errors, while other types are
											// only reported and the asset is still queued.
											if (NameNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
											{
												CommonFunctionsObj.FormExtraInformationNode(NameNode.SelectSingleNode("ASSETRENDITIONID").InnerText, NameNode.SelectSingleNode("NAME").InnerText, "");
												strdict_AdditionalInfo.Clear();
												strdict_AdditionalInfo.Add("ASSETRENDITIONNAME",
													NameNode.SelectSingleNode("NAME").InnerText);
												DAMError.AppendError("DAMENGINE_DIGITALASSET_ORIGINALRENDITIONCREATIONFAILED", this.GetType().ToString(),
													 "CreateDigitalAssetHierarchy", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
												return DAMError.ErrorCollectionXML;
											}
										}
									}
									else
									{
										CommonFunctionsObj.FormExtraInformationNode(NameNode.SelectSingleNode("ASSETRENDITIONID").InnerText, NameNode.SelectSingleNode("NAME").InnerText, "");
										strdict_AdditionalInfo.Clear();
										strdict_AdditionalInfo.Add("ASSETRENDITIONNAME",
												NameNode.SelectSingleNode("NAME").InnerText);
										DAMError.AppendError("DAMENGINE_DIGITALASSET_DISKISFULL", this.GetType().ToString(),
											"CreateDigitalAssetHierarchy", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
									}
									ContentRevisionNodeClone.RemoveChild(NameNode);
								}
								else
									break;
								// scalarOutput is cleared for each rendition so an earlier vault
								// update cannot satisfy the check for the next one.
								scalarOutput=null;
								
							}
							//Traversing is done and remove the repersation node
							if (ContentRevisionNodeClone != null)
								ContentRevisionIDNode.RemoveChild(ContentRevisionNodeClone);
							// Relate content revision to digital asset
							DORRelation = XmlDocObj.CreateElement("DIGITALASSET_CONTENTREVISION");
							((XmlElement)DORRelation).SetAttribute("TYPE", "RELATION");
							((XmlElement)DORRelation).SetAttribute("PARENTID", "TRUE");
							DORRelation.InnerText = DigitalAssetIdentifier.ToString();
							ContentRevisionIDNode.AppendChild(DORRelation);
							// The revision record is queued after its renditions and carries a
							// DIGITALASSET_CONTENTREVISION relation to the asset instead of its
							// rendition elements.
							OperObj = new Operation("ENTITY", "CREATEDATA");
							OperObj.AddParameter("INPUTXML", ContentRevisionIDNode.OuterXml);
							QMQueueObjWithTransaction.AddOperation(OperObj);
					
							// The asset is cloned before dropping DIGITALASSET_CONTENTREVISION, so
							// the queued asset record excludes the revision while the original
							// child node keeps the CONTENTREVISIONID that the recursion at the end
							// reads.
							DigitalAssetNode = DigitalAssetNode.CloneNode(true);
							ContentRevisionNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
							if (ContentRevisionNode != null)
								DigitalAssetNode.RemoveChild(ContentRevisionNode);
						}
						// Adding topics associativity with DA
						if (DigitalAssetNode.SelectSingleNode("DIGITALASSET_TOPIC") == null)
						{
							// The search returns at most one forum, the one with the lowest
							// FORUMID among forums titled DAM_FORUM on the board titled
							// DAM_MESSAGEBOARD.
							SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
							SearchObj.SearchAllFacets = false;
							SearchObj.SortColumnName = "FORUMID";
							SearchObj.SortOrder = "ASC";
							SearchObj.MaxResultSize = 1;
							SearchObj.Init("FORUM", "ENTITY");
							SearchObj.AddFilter("MESSAGEBOARDTITLE", "EQUALTO", "DAM_MESSAGEBOARD", false, "FORUM.MESSAGEBOARDFORUM");
							SearchObj.AddFilter("FORUMTITLE", "EQUALTO", "DAM_FORUM", false, "FORUM");
							SearchObj.AddFields("FORUMID", null, "FORUM");
							s_SearchResult = null;
							strRetVal = SearchObj.DoSearch(ref s_SearchResult);
							if (strRetVal != null)
							{
								DAMError.AppendError("DAMENGINE_DIGITALASSET_FORUMEADFAILED",
									this.GetType().ToString(), "CreateDigitalAssetHierarchy", null, strRetVal);
								strRetVal = DAMError.ErrorCollectionXML;
								return strRetVal;
							}

							// The topic is built in a separate document and sent directly through
							// CreateTopic rather than through either queue; a result without
							// FORUMCOLLECTION/FORUM/FORUMID makes InnerText on null throw into the
							// catch block.
							XmlDocument xetXMLDocument = new XmlDocument();
							StringBuilder sbTitle = new StringBuilder();
							xetXMLDocument.LoadXml(s_SearchResult);

							DigitalAssetIDNode = DigitalAssetNode.SelectSingleNode("NAME");
							if (DigitalAssetIDNode != null)
							{
								strAssetName = DigitalAssetIDNode.InnerText;
							}

							string strForumID = xetXMLDocument.SelectSingleNode("FORUMCOLLECTION/FORUM/FORUMID").InnerText;
							XmlNode nodTopic = xetXMLDocument.CreateElement("TOPIC");
							// The title joins NAME and the asset ID with an underscore, so Logo
							// and 90071 give Logo_90071.
							sbTitle.AppendFormat("{0}_{1}", strAssetName, DigitalAssetIdentifier);

							DigitalAssetIDNode = xetXMLDocument.CreateElement("TOPICTITLE");
							DigitalAssetIDNode.InnerText = sbTitle.ToString();
							nodTopic.AppendChild(DigitalAssetIDNode);

							DigitalAssetIDNode = xetXMLDocument.CreateElement("TOPICSTATUS");
							DigitalAssetIDNode.InnerText = "Active";
							nodTopic.AppendChild(DigitalAssetIDNode);

							DigitalAssetIDNode = xetXMLDocument.CreateElement("TOPICOWNER");
							((XmlElement)DigitalAssetIDNode).SetAttribute("TYPE", "RELATION");
							DigitalAssetIDNode.InnerText = UserID.ToString();
							nodTopic.AppendChild(DigitalAssetIDNode);

							DigitalAssetIDNode = xetXMLDocument.CreateElement("FORUMTOPIC");
							((XmlElement)DigitalAssetIDNode).SetAttribute("TYPE", "RELATION");
							DigitalAssetIDNode.InnerText = strForumID;
							nodTopic.AppendChild(DigitalAssetIDNode);

							DigitalAssetIDNode = xetXMLDocument.CreateElement("DIGITALASSET_TOPIC");
							((XmlElement)DigitalAssetIDNode).SetAttribute("TYPE", "RELATION");
							DigitalAssetIDNode.InnerText = DigitalAssetIdentifier.ToString();
							nodTopic.AppendChild(DigitalAssetIDNode);

							strXMLDoc = nodTopic.OuterXml;
							strRetVal = objMessageBoard.CreateTopic(ref strXMLDoc);
							if (strRetVal != null)
							{
								DAMError.AppendError("DAMENGINE_DIGITALASSET_TOPICCREATIONFAILED",
									this.GetType().ToString(), "CreateDigitalAssetHierarchy", null, strRetVal);
								strRetVal = DAMError.ErrorCollectionXML;
								return strRetVal;
							}
						}

						// Each record is queued without its children, because each child is
						// queued as its own record.
						if (DigitalAssetNode.SelectSingleNode("PARENT_CHILDASSET") != null)
						{
							// Removing from a clone keeps PARENT_CHILDASSET in the original
							// document, where XmlNodeListObj and the recursion below still need
							// it.
							DigitalAssetNode = DigitalAssetNode.CloneNode(true);
							DigitalAssetNode.RemoveChild(DigitalAssetNode.SelectSingleNode("PARENT_CHILDASSET"));

						}


						// The asset record is queued after its renditions and revision, and it
						// always goes to the transactional queue.
						OperObj = new Operation("ENTITY", "CREATEDATA");
						OperObj.AddParameter("INPUTXML", DigitalAssetNode.OuterXml);
						QMQueueObjWithTransaction.AddOperation(OperObj);
				
						if (!IsOwner)
						{
							// Advance to child i, which the next pass processes.
							DigitalAssetNode = XmlNodeListObj[i];
						}
					}

				}

				// Recursion starts only after every direct child has received IDs in place, so
				// each child's CONTENTREVISIONID can be read here and passed as the parent
				// revision for its own children; a child without that path throws into the catch
				// block.
				for (int i = 0; i < XmlNodeListObj.Count; i++)
				{
					ContentRevisionIDOfParentAsset = XmlNodeListObj[i].SelectSingleNode("DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
					// IsRootParent is false below the top level, and the first non-null result
					// from a subtree stops the remaining siblings.
					strRetVal = CreateDigitalAssetHierarchy(XmlNodeListObj[i], ContentRevisionIDOfParentAsset, VaultNode, false, QMQueueObjWithTransaction,QMQueueObjWithOutTransaction);
					if (strRetVal != null)
						return strRetVal;
				}	

			}
			catch (Exception E)
			{
				// The exception XML is logged for the tenant, but the value returned is DAMError's
				// collection, which now includes this failure.
				DAMError.AppendError("DAMENGINE_DIGITALASSET_CREATEDIGITALASSETFAILED",
					this.GetType().ToString(), "CreateDigitalAssetHierarchy", E);
				strRetVal = ALEngineError.PrepareExceptionXML(E);
				
				Diagnostic.ExceptionTracing.LogError(this.TenantName,strRetVal);
				strRetVal = DAMError.ErrorCollectionXML;
				return strRetVal;
			}
			// Disk-full errors for renditions other than ORIGINAL gathered in DAMError come back
			// here, so callers see them even though records were queued.
			return DAMError.ErrorCollectionXML;
		}

		/// <summary>
		/// Move all child assets along with associations in recursively manner
		/// </summary>
		private String MoveChildAssets(String ParentDigitalAssetID,
			String CurrentSectionID, String TargetSectionID, String TargetSectionPath,
			XmlNode AssemblyNode, OperationQueue QMQueueObj)
		{
			string strRetVal = null;
			XmlDocument xmlDocObj = null;
			
			XmlNodeList xmlsDigitalAssetNodeList = null;
			ulong hashcodeChildToMove = 0;
			string strMessage = null;
			XmlNodeList xmlCRNodeList = null;
			try
			{
				xmlDocObj = new XmlDocument();
				// The search finds every content revision related to ParentDigitalAssetID, sorted
				// by CONTENTREVISIONID, and for each returns the IDs of child assets tied to it
				// through CONTENTREVISION_CHILDASSET.
				SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "CONTENTREVISIONID";
				SearchObj.SortOrder = "ASC";
				SearchObj.Init("CONTENTREVISION", "ENTITY");
				SearchObj.AddFilter("DIGITALASSETID","EQUALTO",ParentDigitalAssetID,false,"CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
				SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
				SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");

				strRetVal = null;
				// Search errors arrive in the class field ErrorXML while the result XML comes back
				// through strRetVal.
				ErrorXML = SearchObj.DoSearch(ref strRetVal);
				if (ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CONTENTREVISIONREADFAILED",
						this.GetType().ToString(), "Move", null, ErrorXML);
					strMessage = ALEngineErrorObj.ErrorCollectionXML;
					return strMessage;
				}


				xmlDocObj.LoadXml(strRetVal);
				xmlCRNodeList = xmlDocObj.SelectNodes("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
				// A child listed under several revisions is handled once per listing.
				foreach (XmlNode node in xmlCRNodeList)
				{
					xmlsDigitalAssetNodeList = node.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID");
					foreach (XmlNode childNode in xmlsDigitalAssetNodeList)
					{
						// AssemblyNode is one shared node rewritten for each child, and its other
						// fields come from the caller; OuterXml copies it to a string when queued,
						// so later rewrites do not alter operations already queued.
						AssemblyNode.SelectSingleNode("CONTAINSID").InnerText = childNode.InnerText;
						// The child's SECTION_DIGITALASSET association with CurrentSectionID is
						// removed before the new association is queued.
						OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
						OperObj.AddParameter("CONTAINERID", CurrentSectionID);
						OperObj.AddParameter("CONTAINSID", childNode.InnerText);
						OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_DIGITALASSET");
						QMQueueObj.AddOperation(OperObj);

						//Associate child asset with target section
						UniqueID.Read(ref hashcodeChildToMove);
						AssemblyNode.SelectSingleNode("ASSEMBLYID").InnerText = hashcodeChildToMove.ToString();

						OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
						OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
						QMQueueObj.AddOperation(OperObj);

						// Errors from the nested call reach the caller through the shared
						// ALEngineErrorObj, not through its return value, which is not read here.
						MoveChildAssets(childNode.InnerText, CurrentSectionID,
							TargetSectionID, TargetSectionPath, AssemblyNode, QMQueueObj);
					}
				}
			}
			catch (Exception E)
			{
				// This call and nested calls share ALEngineErrorObj, so the returned collection
				// holds every failure appended so far.
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED",
					this.GetType().ToString(), "MoveChildAssets", E);

				strMessage = ALEngineError.PrepareExceptionXML(E);
				Diagnostic.ExceptionTracing.LogError(this.TenantName,strMessage);
				strMessage = ALEngineErrorObj.ErrorCollectionXML;
				return strMessage;
			}
			return ALEngineErrorObj.ErrorCollectionXML;
		}		
		#endregion
	}
}
