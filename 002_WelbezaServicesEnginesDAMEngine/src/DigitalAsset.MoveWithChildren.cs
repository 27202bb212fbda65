/*
 * Re-creates a digital asset under a new ID in a target section, one content revision at a time,
 * and recurses into the child assets linked from each revision. Failures are collected in an error
 * collection rather than stopping at the first one. The asset and its revisions are fetched
 * through SearchHelper and reshaped into relation-only XML: expanded related entities are
 * collapsed to their IDs and old IDs are stripped. That XML is handed to CreateDigitalAsset, whose
 * returned XML supplies the new revision ID that each recursive call links its child to.
 * CheckAccessForDigitalAsset evaluates section security policies for the current user, caching
 * each policy outcome in caller-owned string collections that persist across calls.
 * PrepareErrorNodeForDigitalAsset wraps one asset's error collection, tagged with its ID, into a
 * larger error document.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Security.Cryptography;
using System.Text;

//using ALEngine.ALException;
//using Welbeza.UMS;
using Welbeza;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class DigitalAsset : ALBaseEngine
	{
		/// <summary>
		/// Returns the accumulated error collection XML. ParentDigitalAssetID and
		/// ParentDigitalAssetName only label errors, and IsParentDigitalAsset decides whether a
		/// failure is reported as the asset's own or as a child's. DigitalAssetXMLDoc is reloaded
		/// here and by every nested call, so afterwards it holds the XML of the most recent
		/// successful create, not necessarily the top asset's.
		/// </summary>
		internal string MoveDigitalAssetAlongWithChildAsset(string ParentDigitalAssetID, string ParentDigitalAssetName, 
			string DigitalAssetID, bool IsParentDigitalAsset, string ParentContentRevisionID, XmlDocument DigitalAssetXMLDoc, 
			string TargetSectionID, string TargetSectionPath, string SectionPath, XmlNodeList RelationshipTypeNodes,
			bool IsAssetDeleted, string RecycleBinID)
		{
			string xmlOutput;
			string MainXMLOuput;
			XmlNode digitalAssetNode;
			StringBuilder strBld_PropertyXPath;
			Cataloger CafObj;
			XmlNode childDigitalAssetIDNode;
			XmlNode newCurrentRevisionNode;
			string CurrentRevisionID; 
			XmlNodeList childAssetNodeList = null;
			XmlNode relshipNameNode;
			DigitalAsset digitalAssetEngine;
			// Filled by UniqueID.Read with the ID given to the re-created asset at this level of
			// the recursion.
			ulong nextNumber = 0;
			bool bool_IfChildAssetMoved;
			string contentRevisionsXML;
			XmlDocument xmlDoc_ChildAssetRevisions;
			XmlNodeList childAssetRevisionNodeList;
			StringBuilder strBld_XPath;
			StringBuilder strBld_ExtraInfomation = null;
			XmlNode currentChildAssetRevisionNode;
			string primaryKey;
			// Every failure at this level, including errors returned by nested calls, is appended
			// here, and its ErrorCollectionXML is what every exit path returns.
			ALEngineError obj_ALEngineError = null;
			string OwnerID;
			string TopicID;
			XmlNode ownerNode, ownerUserIDNode;
			XmlNode topicNode, topicIDNode;
			string linkedAssetsXML = null;
			XPathDocument xpDoc_Recipients;
			XPathNavigator xpnav_Recipients = null;
            string relShipName;
             XmlNode lockedByNode;
             XmlNode lockedByUserIDNode;
             XmlNode relNode;

			try
			{
				// A separate engine instance does the creates, so this instance's own members are
				// not touched by CreateDigitalAsset.
				digitalAssetEngine = new DigitalAsset(base.UserID, base.Language, base.TenantName);
				CafObj = new Cataloger(UserID,Language,TenantName);
				strBld_ExtraInfomation = new StringBuilder();
												
				strBld_XPath = new StringBuilder();
				strBld_PropertyXPath = new StringBuilder();
				obj_ALEngineError = new ALEngineError();

				// SearchObj and strdict_AdditionalInfo are instance members that recursive calls
				// reassign, so each search at this level completes before any recursion starts.
				strdict_AdditionalInfo = new StringDictionary();
				SearchObj = new SearchHelper(UserID, Language, TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.GetAllFacets = true;
				// The filter matches one exact asset ID, so a single result is enough.
				SearchObj.MaxResultSize = 1;
				SearchObj.Init("DIGITALASSET","ENTITY");
				SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "DIGITALASSET");
				SearchObj.AddFields("ENTITY", null, "DIGITALASSET");
				SearchObj.AddFields("ENTITY", null, "DIGITALASSET.DIGITALASSET_CURRENTREVISION");
				// For the owner, topic and the four audit relations, only the related user or
				// topic ID is requested; those IDs are lifted out and rewritten as flat relation
				// elements below.
				SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_OWNER");
				SearchObj.AddFields("TOPICID", "DIGITALASSET.DIGITALASSET_TOPIC");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_LOCKEDBY");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_FROZENBY");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_EXPIREDBY");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_REVIVEDBY");

				xmlOutput = null;
				// ErrorXML is an instance member; any non-null value means the search failed, and
				// the method returns at once without creating anything.
				ErrorXML= SearchObj.DoSearch(ref xmlOutput);				
				
				if(ErrorXML != null)
				{
					obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", this.GetType().ToString(),
						"CopyDigitalAssets", null, ErrorXML);
                    return obj_ALEngineError.ErrorCollectionXML;
				}
				// Replaces whatever the caller's document held with the freshly read asset.
				DigitalAssetXMLDoc.LoadXml(xmlOutput);

				// The name is read only at the top level; nested calls receive it unchanged, so
				// every error message names the top asset.
				if(IsParentDigitalAsset)
					ParentDigitalAssetName = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").InnerText;

				//Remove old relations
				foreach(XmlNode node in RelationshipTypeNodes)
				{
					// Each relationship node must carry a RelationshipName attribute and a
					// PRIMARYKEY child; if either is missing, the resulting exception is caught
					// below and ends this level.
					relShipName = node.Attributes.GetNamedItem("RelationshipName").Value;
					primaryKey = node.SelectSingleNode("PRIMARYKEY").InnerText;
					CommonFunctions.RemovePrimaryKeyNodes(primaryKey, relShipName, DigitalAssetXMLDoc);
				}
				

				// All following edits are made on this node, which is later serialized and passed
				// to CreateDigitalAsset.
				digitalAssetNode = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
				bool_IfChildAssetMoved = false;

				//Get existing ID to be set for OldDigitalAssetID Element
				childDigitalAssetIDNode = digitalAssetNode.SelectSingleNode("DIGITALASSETID");
				
				
				// Get the Current revision node for the digital asset
				newCurrentRevisionNode = digitalAssetNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION");

				//Get Current revision ID to prepare the XML for Child Revisions
				CurrentRevisionID = newCurrentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
 
				//Remove Current revision node for the digital asset
				digitalAssetNode.RemoveChild(newCurrentRevisionNode.ParentNode);

				// The owner is required, with no null check. For example,
				// DIGITALASSET_OWNER/USER/USERID holding 7 becomes DIGITALASSET_OWNER with
				// TYPE="RELATION" and text 7. A missing owner throws and is reported by the catch
				// block.
				ownerNode = digitalAssetNode.SelectSingleNode("DIGITALASSET_OWNER");
				ownerUserIDNode = ownerNode.SelectSingleNode("USER/USERID");
				OwnerID = ownerUserIDNode.InnerText; 
				digitalAssetNode.RemoveChild(ownerNode);
				
				ownerNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_OWNER");
				((XmlElement)ownerNode).SetAttribute("TYPE", "RELATION");
				ownerNode.InnerText = OwnerID;
				digitalAssetNode.AppendChild(ownerNode);

				// The topic is optional: with an ID it is collapsed the same way as the owner, and
				// without an ID it is dropped entirely.
				topicNode = digitalAssetNode.SelectSingleNode("DIGITALASSET_TOPIC");
                if (topicNode != null)
                {
                    topicIDNode = topicNode.SelectSingleNode("TOPIC/TOPICID");

                    if (topicIDNode != null)
                    {
                        TopicID = topicIDNode.InnerText;
                        digitalAssetNode.RemoveChild(topicNode);
                        topicNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_TOPIC");
                        ((XmlElement)topicNode).SetAttribute("TYPE", "RELATION");
                        topicNode.InnerText = TopicID;
                        digitalAssetNode.AppendChild(topicNode);
                    }
                    else
                    {
                       digitalAssetNode.RemoveChild(topicNode);
                    }
                }

				// Links the new asset to TargetSectionID as its parent section; this is what
				// places the copy in the target section.
				childDigitalAssetIDNode = DigitalAssetXMLDoc.CreateElement("SECTION_DIGITALASSET");
				((XmlElement)childDigitalAssetIDNode).SetAttribute("TYPE", "RELATION");
				((XmlElement)childDigitalAssetIDNode).SetAttribute("PARENTID", "TRUE");
				childDigitalAssetIDNode.InnerText = TargetSectionID;
				digitalAssetNode.AppendChild(childDigitalAssetIDNode);

                // The locked-by, frozen-by, expired-by and revived-by blocks share the same
                // locals. Each appends the flattened element before removing the expanded one. A
                // present element without USER/USERID throws, and the catch block reports it.
                lockedByNode = digitalAssetNode.SelectSingleNode("DIGITALASSET_LOCKEDBY");
                if (lockedByNode != null)
                {
                    lockedByUserIDNode = lockedByNode.SelectSingleNode("USER/USERID");

                    relNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_LOCKEDBY");
                    ((XmlElement)relNode).SetAttribute("TYPE", "RELATION");
                    relNode.InnerText = lockedByUserIDNode.InnerText;
                    digitalAssetNode.AppendChild(relNode);
                    digitalAssetNode.RemoveChild(lockedByNode);

                    lockedByNode = null;
                    relNode = null;
                    lockedByUserIDNode = null;
                }

                lockedByNode = digitalAssetNode.SelectSingleNode("DIGITALASSET_FROZENBY");
                if (lockedByNode != null)
                {
                    lockedByUserIDNode = lockedByNode.SelectSingleNode("USER/USERID");

                    relNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_FROZENBY");
                    ((XmlElement)relNode).SetAttribute("TYPE", "RELATION");
                    relNode.InnerText = lockedByUserIDNode.InnerText;
                    digitalAssetNode.AppendChild(relNode);
                    digitalAssetNode.RemoveChild(lockedByNode);

                    lockedByNode = null;
                    relNode = null;
                    lockedByUserIDNode = null;
                }

                lockedByNode = digitalAssetNode.SelectSingleNode("DIGITALASSET_EXPIREDBY");
                if (lockedByNode != null)
                {
                    lockedByUserIDNode = lockedByNode.SelectSingleNode("USER/USERID");

                    relNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_EXPIREDBY");
                    ((XmlElement)relNode).SetAttribute("TYPE", "RELATION");
                    relNode.InnerText = lockedByUserIDNode.InnerText;
                    digitalAssetNode.AppendChild(relNode);
                    digitalAssetNode.RemoveChild(lockedByNode);
                }

                lockedByNode = digitalAssetNode.SelectSingleNode("DIGITALASSET_REVIVEDBY");
                if (lockedByNode != null)
                {
                    lockedByUserIDNode = lockedByNode.SelectSingleNode("USER/USERID");

                    relNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_REVIVEDBY");
                    ((XmlElement)relNode).SetAttribute("TYPE", "RELATION");
                    relNode.InnerText = lockedByUserIDNode.InnerText;
                    digitalAssetNode.AppendChild(relNode);
                    digitalAssetNode.RemoveChild(lockedByNode);
                }

				// Only when the asset is flagged deleted is it also attached to RecycleBinID;
				// recursive calls always pass false here.
				if(IsAssetDeleted)
				{
					childDigitalAssetIDNode = DigitalAssetXMLDoc.CreateElement("RECYCLEBIN_DIGITALASSET");
					((XmlElement)childDigitalAssetIDNode).SetAttribute("TYPE", "RELATION");
					((XmlElement)childDigitalAssetIDNode).SetAttribute("PARENTID", "TRUE");
					childDigitalAssetIDNode.InnerText = RecycleBinID;
					digitalAssetNode.AppendChild(childDigitalAssetIDNode);
				}

				// Set only for child assets, linking the new child to the parent's newly created
				// revision; a null value skips this relation.
				if(ParentContentRevisionID != null)
				{
					childDigitalAssetIDNode = DigitalAssetXMLDoc.CreateElement("CONTENTREVISION_CHILDASSET");
					((XmlElement)childDigitalAssetIDNode).SetAttribute("TYPE", "RELATION");
					((XmlElement)childDigitalAssetIDNode).SetAttribute("PARENTID", "TRUE");
					childDigitalAssetIDNode.InnerText = ParentContentRevisionID;
					digitalAssetNode.AppendChild(childDigitalAssetIDNode);
				}

				// This container is reused for every create at this level; its InnerXml is
				// replaced with one revision before each CreateDigitalAsset call.
				relshipNameNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_CONTENTREVISION");
				((XmlElement)relshipNameNode).SetAttribute("TYPE", "RELATION");
				digitalAssetNode.AppendChild(relshipNameNode);

				// Update the path for the filesystem of the asset's own (facet) files here; the revisions are
				// read into their own document below, and their files' paths are updated there.
				foreach(XmlNode file in DigitalAssetXMLDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/BINDER/FILE"))
				{
					// Appends the file ID to the stored path. For example, PATH root\bin with
					// FILEID 17 becomes root\bin\17. Files without a FILEID are left unchanged.
					if(file.SelectSingleNode("FILEID") != null)
						file.SelectSingleNode("PATH").InnerText += "\\" + file.SelectSingleNode("FILEID").InnerText;
				}
				// The same path rewrite, applied to files that sit directly under FILESYSTEM
				// rather than inside a BINDER.
				foreach (XmlNode file in DigitalAssetXMLDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/FILE"))
				{
					if(file.SelectSingleNode("FILEID") != null)
						file.SelectSingleNode("PATH").InnerText += "\\" + file.SelectSingleNode("FILEID").InnerText;
				}

				// Second search: every content revision of the source asset, including all of
				// them, with rendition fields and the IDs of child assets attached to each
				// revision.
				SearchObj  = new SearchHelper(UserID, Language, TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.Init("CONTENTREVISION","ENTITY");
				SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
				SearchObj.AddFields("ENTITY", null, "CONTENTREVISION");
				SearchObj.AddFields("ENTITY", "ASSETRENDITIONID", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "NAME", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "RENDITIONTYPE", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "FILENAME", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "FILEFORMAT", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "FILESIZE", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "DPI", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "HEIGHT", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "WIDTH", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "DEPTH", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "MEDIACREATEDIN", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "ACTUALFILE", "CONTENTREVISION.CONTENTREVISION_RENDITION", true, false, true, default(OMFileTransferMode));
				SearchObj.AddFields("ENTITY", "DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");				
				
				contentRevisionsXML = null;
				ErrorXML= SearchObj.DoSearch(ref contentRevisionsXML);				
				
				if(ErrorXML != null)
				{
					obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_CONTENTREVISIONREADFAILED", this.GetType().ToString(),
						"CopyDigitalAssets", null, ErrorXML);
                    return obj_ALEngineError.ErrorCollectionXML;
				}
				xmlDoc_ChildAssetRevisions = new XmlDocument();
				xmlDoc_ChildAssetRevisions.LoadXml(contentRevisionsXML);
				// Here only files directly under FILESYSTEM are rewritten; binder files in
				// revisions keep their paths.
				foreach(XmlNode file in xmlDoc_ChildAssetRevisions.SelectNodes("CONTENTREVISIONCOLLECTION/CONTENTREVISION/*/*/FILESYSTEM/FILE"))
				{
					if(file.SelectSingleNode("FILEID") != null)
						file.SelectSingleNode("PATH").InnerText += "\\" + file.SelectSingleNode("FILEID").InnerText;
				}

				// Linked assets are looked up from the raw search output, which still holds the
				// original asset ID, not from the reshaped document.
				ErrorXML = GetLinkedAssets(xmlOutput, "DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID", ref linkedAssetsXML);
				if(ErrorXML != null)
				{
					obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKEDASSETSREADFAILED", this.GetType().ToString(),
						"MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
					return obj_ALEngineError.ErrorCollectionXML;
				}
				// The navigator stays null when there are no linked assets, which skips the
				// linked-asset relation step before the final create.
				if(!string.IsNullOrEmpty(linkedAssetsXML))
				{
					xpDoc_Recipients = new XPathDocument(new StringReader(linkedAssetsXML));
					xpnav_Recipients = xpDoc_Recipients.CreateNavigator();
				}

				// Find the primary key for the asset itself, and convert the revisions accordingly.
				UniqueID.Read(ref nextNumber);
				// This value stays on digitalAssetNode for every create at this level: the
				// non-current revisions first, then the current one last.
				digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText = nextNumber.ToString();
				strBld_PropertyXPath.Remove(0,strBld_PropertyXPath.Length);
				// CurrentRevisionID is inserted unquoted and so compared as a number. For example,
				// with ID 105 this selects every revision whose CONTENTREVISIONID is not 105.
				strBld_PropertyXPath.AppendFormat("CONTENTREVISIONCOLLECTION/CONTENTREVISION[CONTENTREVISIONID!={0}]", CurrentRevisionID);
				childAssetRevisionNodeList = xmlDoc_ChildAssetRevisions.SelectNodes(strBld_PropertyXPath.ToString());

				foreach(XmlNode childRevisionNode in childAssetRevisionNodeList)
				{
					// Renumber and remove ID mappings from the node
					childRevisionNode.RemoveChild(childRevisionNode.SelectSingleNode("CONTENTREVISIONID"));

					
					// Rendition IDs are removed so the renditions are created afresh with the
					// revision.
					foreach(XmlNode rendition in childRevisionNode.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION"))
						rendition.RemoveChild(rendition.SelectSingleNode("ASSETRENDITIONID"));
				
					// Put in the digitalasset nodes where needed
					if(childRevisionNode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID").Count > 0)
					{
						childAssetNodeList = childRevisionNode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID");
						childRevisionNode.RemoveChild(childRevisionNode.SelectSingleNode("CONTENTREVISION_CHILDASSET"));
					}

					// Copies this revision into the container, replacing the revision used by the
					// previous create.
					relshipNameNode.InnerXml = childRevisionNode.OuterXml;
					
					MainXMLOuput = digitalAssetNode.OuterXml;

					// MainXMLOuput goes in as the asset XML and comes back as the created asset's
					// XML, which is then read for the new revision ID.
					ErrorXML = digitalAssetEngine.CreateDigitalAsset(true, ref MainXMLOuput); // assign the new ID
					if(ErrorXML != null)
					{
						// A failed create is recorded and the loop continues with the next
						// revision; children of the failed revision are not moved.
						strBld_ExtraInfomation.Remove(0,strBld_ExtraInfomation.Length);
                        if (IsParentDigitalAsset)
                        {
                            strBld_ExtraInfomation.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1}", SectionPath, ParentDigitalAssetName);
                            CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, strBld_ExtraInfomation.ToString());

                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);

                            obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_MOVINGDIGITALASSETSFAILED", this.GetType().ToString(), 
                                "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }
                        else
                        {
                            // The child's own name comes from the NAME element of the asset being
                            // re-created at this level.
                            strBld_ExtraInfomation.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1} ChildAsset: {2}", SectionPath, ParentDigitalAssetName, digitalAssetNode.SelectSingleNode("NAME").InnerText);
                            CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, strBld_ExtraInfomation.ToString());

                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                            strdict_AdditionalInfo.Add("CHILDDIGITALASSETNAME", digitalAssetNode.SelectSingleNode("NAME").InnerText);

                            obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", this.GetType().ToString(),
                                "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }
					}
					else
					{
						// Reloads the document from the created asset's XML. The locals
						// digitalAssetNode and relshipNameNode still hold the nodes built earlier,
						// so later creates keep working from them.
						DigitalAssetXMLDoc.LoadXml(MainXMLOuput);
						// The returned XML is rooted at DIGITALASSET, not at a collection. Its new
						// revision ID becomes the parent revision for the children moved next.
						ParentContentRevisionID = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSET/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;

						if(childAssetNodeList != null)
						{
							foreach(XmlNode childAssetID in childAssetNodeList)
							{
								// Each child is moved as a non-parent, non-deleted asset under the
								// same target section. The nested call reloads DigitalAssetXMLDoc
								// in turn.
								ErrorXML = this.MoveDigitalAssetAlongWithChildAsset(ParentDigitalAssetID, ParentDigitalAssetName, 
									childAssetID.InnerText, false, ParentContentRevisionID, DigitalAssetXMLDoc, TargetSectionID, 
									TargetSectionPath, SectionPath, RelationshipTypeNodes, false, null);
								
								if(ErrorXML != null && !bool_IfChildAssetMoved)
									bool_IfChildAssetMoved = true;
								// A child's failure is folded into this level's errors, and the
								// remaining children are still attempted.
								if(ErrorXML != null)
									obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", this.GetType().ToString(),
										"MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
							}
						}
					}
				}
								
				strBld_PropertyXPath.Remove(0,strBld_PropertyXPath.Length);
				// The current revision, matched numerically like the filter above, is created
				// last. If no revision matches, the null node throws and the catch block reports
				// it.
				strBld_PropertyXPath.AppendFormat("CONTENTREVISIONCOLLECTION/CONTENTREVISION[CONTENTREVISIONID={0}]", CurrentRevisionID);
				currentChildAssetRevisionNode = xmlDoc_ChildAssetRevisions.SelectSingleNode(strBld_PropertyXPath.ToString());
	
				currentChildAssetRevisionNode.RemoveChild(currentChildAssetRevisionNode.SelectSingleNode("CONTENTREVISIONID"));

				// As with the other revisions, rendition IDs are stripped so new ones are created.
				foreach(XmlNode rendition in currentChildAssetRevisionNode.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION"))
					rendition.RemoveChild(rendition.SelectSingleNode("ASSETRENDITIONID"));

				relshipNameNode.InnerXml = currentChildAssetRevisionNode.OuterXml;
				// The child relation is removed only from the copy inside the container. The
				// source revision node keeps it so its child IDs can be read after the create.
				relNode = relshipNameNode.SelectSingleNode("CONTENTREVISION/CONTENTREVISION_CHILDASSET");
				if(relNode != null)
					relNode.ParentNode.RemoveChild(relNode);

				MainXMLOuput = digitalAssetNode.OuterXml;
				if(xpnav_Recipients != null)
				{
					// Runs before digitalAssetNode is serialized for the final create, so anything
					// it adds to the node is included. Unlike a create failure, a failure here
					// returns at once.
					ErrorXML = GetRelshipNodeForDigitalAsset_LinkAsset(DigitalAssetXMLDoc, digitalAssetNode, DigitalAssetID, xpnav_Recipients);
					if(ErrorXML != null)
					{
						obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKEDASSETSRELSHIPNODECREATIONFAILED", this.GetType().ToString(),
							"MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
                        return obj_ALEngineError.ErrorCollectionXML;
					}
				}
				MainXMLOuput = digitalAssetNode.OuterXml;
				// This create carries the current revision. Its result decides whether the
				// children of the current revision are moved at all.
				ErrorXML = digitalAssetEngine.CreateDigitalAsset(true, ref MainXMLOuput); // assign the new ID
				if(ErrorXML == null)
				{
					DigitalAssetXMLDoc.LoadXml(MainXMLOuput);
					ParentContentRevisionID = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSET/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                    // The child IDs are read from the source revision node, which still holds
                    // CONTENTREVISION_CHILDASSET.
                    childAssetNodeList = currentChildAssetRevisionNode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID");
					foreach(XmlNode childAssetID in childAssetNodeList)
					{
						ErrorXML = this.MoveDigitalAssetAlongWithChildAsset(ParentDigitalAssetID, ParentDigitalAssetName, 
							childAssetID.InnerText, false, ParentContentRevisionID, DigitalAssetXMLDoc, TargetSectionID, 
							TargetSectionPath, SectionPath, RelationshipTypeNodes, false, null);
								
						if(ErrorXML != null && !bool_IfChildAssetMoved)
							bool_IfChildAssetMoved = true;
						if(ErrorXML != null)
							obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", this.GetType().ToString(),
								"MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
					}
				}
				else
				{
					// The same two-way reporting as for the non-current revisions: the asset's own
					// failure, or a child failure naming both parent and child.
					strBld_ExtraInfomation.Remove(0,strBld_ExtraInfomation.Length);
                    if (IsParentDigitalAsset)
                    {
                        strBld_ExtraInfomation.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1}", SectionPath, ParentDigitalAssetName);
                        CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, strBld_ExtraInfomation.ToString());

                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);

                        obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_MOVINGDIGITALASSETSFAILED", this.GetType().ToString(), 
                                "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                    else
                    {
                        strBld_ExtraInfomation.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1} ChildAsset: {2}", SectionPath, ParentDigitalAssetName, digitalAssetNode.SelectSingleNode("NAME").InnerText);
                        CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, strBld_ExtraInfomation.ToString());

                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                        strdict_AdditionalInfo.Add("CHILDDIGITALASSETNAME", digitalAssetNode.SelectSingleNode("NAME").InnerText);

                        obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", this.GetType().ToString(),
                             "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
				}
			}
			catch(Exception e)
			{
				// Any exception, including a null reference from a missing node, ends this level.
				// It returns what has been collected plus the exception; a nested call's result is
				// then appended by its parent.
				strBld_ExtraInfomation.Remove(0,strBld_ExtraInfomation.Length);
				strBld_ExtraInfomation.AppendFormat("Exception thrown while moving DigitalAssets. Message : {0}" , e.Message);
                obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_MOVINGDIGITALASSETSFAILED", this.GetType().ToString(),
                    "MoveDigitalAssetAlongWithChildAsset", e, null);
				return obj_ALEngineError.ErrorCollectionXML;
			}
            // The recursive call sites treat any non-null result as a failure.
            return obj_ALEngineError.ErrorCollectionXML;
		}

		/// <summary>
		/// Checks AccessRightToCheck on each section in xpNav_SectionDetails. Outcomes are cached
		/// per security policy ID in the caller's collections, so repeated policies are not
		/// re-evaluated. The ID of every asset under a denied section is added to
		/// strColl_AccessDeniedIDList. Sections lacking an owner or a policy produce errors
		/// instead. Returns the error collection XML.
		/// </summary>
		internal string CheckAccessForDigitalAsset(XPathNavigator xpNav_SectionDetails, string AccessRightToCheck, StringCollection strColl_SPIDCollectionForAnyUser, 
			StringCollection strColl_SPIDCollectionForOwner, StringCollection strColl_SPIDCollectionForAccessDenied, StringCollection strColl_AccessDeniedIDList)
		{
			string xmlOutput;
			string sectionSecurityPolicyID;
			bool isOwner = false;

			XPathNavigator xpNav_SecurityPolicy;
			XPathNavigator xpNav_OwnerUserID;
			XPathNodeIterator xpNodeItr_Sections;
			XPathNodeIterator xpNodeItr_DigitalAssetIDs;
			CommonFunctions CafObj;
			ALEngineError obj_ALEngineError = null;

			try
			{
				CafObj = new CommonFunctions(UserID, Language, TenantName);
				SectionObj = new Section(UserID, Language, TenantName);
				obj_ALEngineError = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();

				// Each section is handled independently, and a missing owner or policy does not
				// stop the loop.
				xpNodeItr_Sections = xpNav_SectionDetails.Select("SECTIONCOLLECTION/SECTION");
				foreach(XPathNavigator xpNav_SectionDetail in xpNodeItr_Sections)
				{
					xpNav_SecurityPolicy = xpNav_SectionDetail.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
					xpNav_OwnerUserID = xpNav_SectionDetail.SelectSingleNode("SECTION_OWNER/USER/USERID");

					if(xpNav_OwnerUserID != null)
					{
						if(xpNav_SecurityPolicy != null)
						{
							// descendant:: gathers asset IDs at any depth under the section's
							// asset relation; these are what get marked denied.
							xpNodeItr_DigitalAssetIDs = xpNav_SectionDetail.Select("SECTION_DIGITALASSET/descendant::DIGITALASSET/DIGITALASSETID");
						
							sectionSecurityPolicyID = xpNav_SecurityPolicy.SelectSingleNode("SECURITYPOLICYID").Value;
							// A policy already known to allow any user means the section needs no
							// check.
							if(!(strColl_SPIDCollectionForAnyUser.Contains(sectionSecurityPolicyID)))
							{
								// Compares the section owner with the current user; the owner
								// branch consults the owner cache, the other branch the denied
								// cache.
								if(xpNav_OwnerUserID.Value == UserID.ToString())
								{
									// An owner cache hit means this user, as owner, already passed
									// under this policy.
									if(!strColl_SPIDCollectionForOwner.Contains(sectionSecurityPolicyID))
									{
										// isOwner is set by IsAccessAllowed and decides which
										// cache an allowed outcome goes into.
										if(!SectionObj.IsAccessAllowed(xpNav_OwnerUserID.Value, xpNav_SecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, 
											AccessRightToCheck, ref isOwner))
										{
											// Denial caches the policy and marks every asset in
											// the section. Contains checks keep both collections
											// free of duplicates.
											if(!strColl_SPIDCollectionForAccessDenied.Contains(sectionSecurityPolicyID))
												strColl_SPIDCollectionForAccessDenied.Add(sectionSecurityPolicyID);

											foreach(XPathNavigator digitalAssetID in xpNodeItr_DigitalAssetIDs)
											{
												if(!strColl_AccessDeniedIDList.Contains(digitalAssetID.Value))
													strColl_AccessDeniedIDList.Add(digitalAssetID.Value);
											}
										}
										else
										{
											// An allowance that depends on ownership is cached
											// only for owners; otherwise it is cached as valid for
											// any user, and later sections with that policy are
											// skipped.
											if(isOwner)
											{
												if(!strColl_SPIDCollectionForOwner.Contains(sectionSecurityPolicyID))
													strColl_SPIDCollectionForOwner.Add(sectionSecurityPolicyID);
											}
											else
											{
												if(!strColl_SPIDCollectionForAnyUser.Contains(sectionSecurityPolicyID))
													strColl_SPIDCollectionForAnyUser.Add(sectionSecurityPolicyID);
											}
										}
									}
								}
								else 
								{
									// For non-owners, a policy already denied short-circuits
									// straight to marking this section's assets denied. For
									// example, a second section under the same denied policy is
									// never re-checked.
									if(!strColl_SPIDCollectionForAccessDenied.Contains(sectionSecurityPolicyID))
									{
										// The owner ID is taken here as InnerXml of the USERID
										// node, where the owner branch uses Value.
										if(!SectionObj.IsAccessAllowed(xpNav_OwnerUserID.InnerXml, xpNav_SecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, 
											AccessRightToCheck, ref isOwner))
										{
											if(!strColl_SPIDCollectionForAccessDenied.Contains(sectionSecurityPolicyID))
												strColl_SPIDCollectionForAccessDenied.Add(sectionSecurityPolicyID);

											foreach(XPathNavigator digitalAssetID in xpNodeItr_DigitalAssetIDs)
											{
												if(!strColl_AccessDeniedIDList.Contains(digitalAssetID.Value))
													strColl_AccessDeniedIDList.Add(digitalAssetID.Value);
											}
										}
										else
										{
											if(isOwner)
											{
												if(!strColl_SPIDCollectionForOwner.Contains(sectionSecurityPolicyID))
													strColl_SPIDCollectionForOwner.Add(sectionSecurityPolicyID);
											}
											else
											{
												if(!strColl_SPIDCollectionForAnyUser.Contains(sectionSecurityPolicyID))
													strColl_SPIDCollectionForAnyUser.Add(sectionSecurityPolicyID);
											}
										}
									}
									else
									{
										// The cached denial is applied to this section's assets
										// without calling IsAccessAllowed.
										foreach(XPathNavigator digitalAssetID in xpNodeItr_DigitalAssetIDs)
										{
											if(!strColl_AccessDeniedIDList.Contains(digitalAssetID.Value))
												strColl_AccessDeniedIDList.Add(digitalAssetID.Value);
										}
									}
								}
							}
						}
						else
						{
							// A section with an owner but no security policy is reported with its
							// ID, name and path, and its assets are left unmarked.
							CafObj.FormExtraInformationNode(xpNav_SectionDetail.SelectSingleNode("SECTIONID").Value, 
								xpNav_SectionDetail.SelectSingleNode("NAME").Value, xpNav_SectionDetail.SelectSingleNode("PATH").Value);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_SectionDetail.SelectSingleNode("PATH").Value);
                            strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_SectionDetail.SelectSingleNode("NAME").Value);

							obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), 
								"CheckAccessForDigitalAsset", CafObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
						}
					}
					else
					{
						// A section with no owner is reported the same way, whether or not it has
						// a policy.
						CafObj.FormExtraInformationNode(xpNav_SectionDetail.SelectSingleNode("SECTIONID").Value, 
							xpNav_SectionDetail.SelectSingleNode("NAME").Value, xpNav_SectionDetail.SelectSingleNode("PATH").Value);

                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_SectionDetail.SelectSingleNode("PATH").Value);
                        strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_SectionDetail.SelectSingleNode("NAME").Value);

						obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", this.GetType().ToString(), 
							"CheckAccessForDigitalAsset", CafObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
					}
				}
			}
			catch(Exception e)
			{
				// Any exception ends the whole check and returns the errors collected so far plus
				// this one.
				obj_ALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETFAILED", this.GetType().ToString(),
					"LinkAssets", e, null);
				xmlOutput = obj_ALEngineError.ErrorCollectionXML;
                return xmlOutput;
			}
            return obj_ALEngineError.ErrorCollectionXML;
		}

		/// <summary>
		/// Adds one DIGITALASSET element to xmlEle_ErrorColl holding the given asset's error
		/// collection, followed by a DIGITALASSETID child.
		/// </summary>
		internal void PrepareErrorNodeForDigitalAsset(XmlDocument xmlDoc_ErrorCollection, XmlElement xmlEle_ErrorColl,
			string str_DigitalAssetID, ALEngineError obj_ALEngineError)
		{
			XmlElement xmlEle_DigitalAssetErrors;
			XmlElement xmlEle_DigitalAssetID;

			xmlEle_DigitalAssetErrors = xmlDoc_ErrorCollection.CreateElement("DIGITALASSET");
			xmlEle_DigitalAssetID = xmlDoc_ErrorCollection.CreateElement("DIGITALASSETID");

			xmlEle_ErrorColl.AppendChild(xmlEle_DigitalAssetErrors);
			xmlEle_DigitalAssetID.InnerText = str_DigitalAssetID;
			// InnerXml replaces all children, so it has to be set before the ID is appended; the
			// reverse order would erase the ID.
			xmlEle_DigitalAssetErrors.InnerXml = obj_ALEngineError.ErrorCollectionXML;
			xmlEle_DigitalAssetErrors.AppendChild(xmlEle_DigitalAssetID);
		}
	}
}
