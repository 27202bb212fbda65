/*
 * Creates sections along a backslash-separated path, checks a user's right against a section's
 * security policy XML, and copies the current cart's contents into a target section.
 * IsAccessAllowed compares the level of a requested right with the levels held by the owner, the
 * user's groups and everyone, in that order. CreateSectionsOnPath walks up the path to the nearest
 * existing section, checks create permission on it, then queues one CREATEDATA operation and
 * access rights for each missing section and runs the whole queue in one OMInterface.Execute call.
 * PasteFromCart checks create permission on the target, reads the cart, and hands a COPY document
 * to the media processor as a catalog job. Errors are collected in ALEngineErrorObj, and its error
 * collection XML is what the public methods return.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.TMSEngine;
//using Welbeza.Services.Plugins.PluginManager;
using Welbeza.Services.Engines.NotificationEngine;
namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section : ALBaseEngine
	{
		//* Internal Functions
		// Returns true if access is allowed, false otherwise
		internal bool IsAccessAllowed(string OwnerID, string SecurityPolicyXML, string RequestedAccessRight, ref bool AccessAllowedBecOfOwnerRight)
		{
			XmlDocument XMLDocObj = null;
			string GroupCollectionXML = null;
			StringBuilder XPathBuilder = null;
			string GroupIDFilter = null;
			GroupEngine GroupEngineObj = null;
			XmlDocument GroupCollection = null;
			XmlNodeList GroupCollectionList = null;
			XmlNode NodeObj = null;
			string BussinessAccessRightValue = null;
			bool OwnerHasGroupPermission = false;
			StringBuilder GroupXPathBuilder = null;


			try
			{
				XMLDocObj = new XmlDocument();
				// The out flag is cleared first, so callers see true only when the owner rule
				// alone granted access.
				AccessAllowedBecOfOwnerRight = false;
				// Administrators get true without the policy XML being parsed or looked at.
				if (!IsUserAdministrator)		// User is Administrator, hence this should be a NOP
				{
					XPathBuilder = new StringBuilder();
					GroupXPathBuilder = new StringBuilder();
					// The requested right is upper-cased because it is used as a child element
					// name of SECURITYPOLICY, so "dw_create_permission" and "DW_CREATE_PERMISSION"
					// select the same element.
					XPathBuilder.AppendFormat("SECURITYPOLICY/{0}", RequestedAccessRight.ToUpper());

					XMLDocObj.LoadXml(SecurityPolicyXML);
					NodeObj = XMLDocObj.SelectSingleNode(XPathBuilder.ToString());
					// When the policy has no element for the requested right, nothing is checked
					// and the method falls through to return false.
					if (NodeObj != null)
					{
						// This level is the number that owner, group and everyone levels must
						// reach. A missing attribute throws here, and the catch block passes the
						// exception on.
						BussinessAccessRightValue = NodeObj.Attributes.GetNamedItem("BussinessAccessRightValue").Value;

						// Owner identity is a string comparison between the stored owner ID and
						// the current user ID.
						if (OwnerID == base.UserID.ToString())
						{
							// Setting this for the owner means the EVERYONE_PERMISSION fallback
							// further down is never used for the owner, even when the owner rule
							// fails.
							OwnerHasGroupPermission = true;
							// Now Check if the owner has OWNER_PERMISSION for that AccessRight
							XPathBuilder.Remove(0, XPathBuilder.Length);
							XPathBuilder.Append("SECURITYPOLICY/OWNER_PERMISSION");
							NodeObj = XMLDocObj.SelectSingleNode(XPathBuilder.ToString());
							if (NodeObj != null)
							{
								// Access is granted when the owner level is at least the requested
								// level. For example, a requested level of 4 and an
								// OWNER_PERMISSION level of 8 give 4 <= 8, so the method returns
								// true.
								if (Convert.ToInt64(BussinessAccessRightValue) <= Convert.ToInt64(NodeObj.Attributes.GetNamedItem("BussinessAccessRightValue").Value))
								{
									AccessAllowedBecOfOwnerRight = true;
									return true;
								}
							}
						}

						GroupEngineObj = new GroupEngine(base.UserID, base.Language, base.TenantName);
						// The user's group hierarchy is loaded as GROUPCOLLECTION XML. If the load
						// fails, the error is recorded and access is denied.
						ErrorXML = GroupEngineObj.GetHierarchyForUser(base.UserID.ToString(), ref GroupCollectionXML);
						if (ErrorXML != null)
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", base.GetType().ToString(), "IsAccessAllowed", null, ErrorXML);
							return false;
						}
						GroupCollection = new XmlDocument();
						GroupCollection.LoadXml(GroupCollectionXML);
						GroupCollectionList = GroupCollection.SelectNodes("GROUPCOLLECTION/GROUP/GROUPID");
						// With no groups, both group checks are skipped, and only the everyone
						// rule can still grant access.
						if (GroupCollectionList.Count > 0)
						{
							XPathBuilder.Remove(0, XPathBuilder.Length);
							XPathBuilder.AppendFormat("SECURITYPOLICY/*[@BussinessAccessRightValue>={0}]/GROUPID[", BussinessAccessRightValue);
							GroupXPathBuilder.Remove(0, GroupXPathBuilder.Length);
							GroupXPathBuilder.Append("SECURITYPOLICY/*/GROUPID[");
							foreach (XmlNode GroupNodeObj in GroupCollectionList)
							{
								// GroupIDFilter is null on the first pass, so the first term gets
								// no separator. It is " or " from then on.
								XPathBuilder.AppendFormat("{0}text()={1}", GroupIDFilter, GroupNodeObj.InnerText);
								GroupXPathBuilder.AppendFormat("{0}text()={1}", GroupIDFilter, GroupNodeObj.InnerText);
								if (GroupIDFilter == null)
									GroupIDFilter = " or ";
							}
							XPathBuilder.Append("]");
							GroupXPathBuilder.Append("]");
							// The user counts as covered by the policy if any listed group is
							// theirs under any right, at any level.
							if (!OwnerHasGroupPermission && XMLDocObj.SelectSingleNode(GroupXPathBuilder.ToString()) != null)
								OwnerHasGroupPermission = true;


							// Access is granted when some right whose level reaches the requested
							// one lists one of the user's groups.
							if (XMLDocObj.SelectSingleNode(XPathBuilder.ToString()) != null)
							{
								return true;
							}
						}

						// The everyone level is consulted only for users who are neither the owner
						// nor in any group named by the policy. Such a member is denied even if
						// EVERYONE_PERMISSION would allow it.
						if (!OwnerHasGroupPermission)				// user is not part of this group
						{
							XPathBuilder.Remove(0, XPathBuilder.Length);
							XPathBuilder.Append("SECURITYPOLICY/EVERYONE_PERMISSION");
							NodeObj = XMLDocObj.SelectSingleNode(XPathBuilder.ToString());
							if (NodeObj != null)
							{
								// This uses the same numeric rule as the owner check: the
								// requested level must not exceed the EVERYONE_PERMISSION level.
								if (Convert.ToInt64(BussinessAccessRightValue) <= Convert.ToInt64(NodeObj.Attributes.GetNamedItem("BussinessAccessRightValue").Value))
								{
									return true;
								}
							}
						}
					}
					return false;
				}
				else
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/*<FunctionInfo>
		  <Comment>
		  <Summary>
		  <br>This function creates a Section with the specified Path and with the specified SectionID if that doesnt already exists.</br> 
		  <br>This function creates all the sections in the specified path, that do not already exist.</br>  
		  <br>For the sections in the path which already exists, the SectionID & the Securitypolicy is retrived and assigned to the new sections created, 
		  if it matches with one of the already existing sections.</br>
		  </Summary>
		  
		  <code>
		  <Input>
		   </Input>
		  </code>
		  
		  <code>
		  <Output>
		  </Output>
		  </code>
		
		  <code>
		  <ExceptionList>
		  </ExceptionList>
		  </code>
		</Comment>
		</FunctionInfo>*/

		public string CreateSectionsOnPath(string SectionPath, out ulong SectionID)
		{
			// This overload calls the full version and discards the media-server flag.
			bool MasterOnMediaServer;
			return CreateSectionsOnPath(SectionPath, out SectionID, out MasterOnMediaServer);
		}

		public string CreateSectionsOnPath(string SectionPath, out ulong SectionID, out bool OnMediaServer)
		{
			//Local Fields
			string strOperationErrorXML = null;
			XmlNode ParentNodeObj = null;
			string ReturnXML = null;
			string CurrentSectionPath = null;
			XmlNode SectionIDObj = null;
			XmlDocument SectionDocumentObj = null;
			StringCollection SectionsPathForCreate = null;
			XmlNode SectionRelationSectionIDObj = null;
			XmlNode SectionRelationPathObj = null;
			XmlNode NameObj = null;
			string VaultType = null;
			string SecurityPolicyID = null;
			XmlNode SecurityPolicyObj;
			string VaultID = null;
			string OutNewSectionsDefXML;
			XmlNode OwnerObj;
			XmlNode SectionRelationOwnerObj;
			XmlNode SectionRelationVaultObj;
			XmlNode IsRootSectionObj;
			XmlNode MarkedAsDelete;
			XmlNode ParentIDObj = null;
			XmlNode IsSystemVaultObj;
			XmlNode AssetCountInPathObj;
			XmlNode AssetCountInSectionObj;
			// This is the separator for Split. The C# literal is a single backslash.
			string[] SectionPathNode = new string[] { "\\" };
			StringCollection BasePathCollection;
			StringBuilder BasePathBuilder;
			try
			{
				// A fresh operation queue per call collects every create and access-rights
				// operation, and they run together at the end.
				QMQueueObj = new OperationQueue(true);
				SectionDocumentObj = new XmlDocument();
				SectionsPathForCreate = new StringCollection();
				strdict_AdditionalInfo = new StringDictionary();
				// The out values start at defaults, so early error returns report 0 and false.
				SectionID = 0;
				OnMediaServer = false;
				SectionPath = SectionPath.Trim();
				// The path is rebuilt only when it has a space next to a backslash, a doubled
				// backslash or a trailing one. The rebuild splits on backslash, drops empty parts,
				// trims each part and rejoins them, so "Vault \ Photos\" becomes "Vault\Photos".
				if (SectionPath.Contains(" \\") || SectionPath.Contains("\\ ") || SectionPath.Contains("\\\\") || SectionPath.EndsWith("\\"))
				{
					BasePathCollection = new StringCollection();
					BasePathBuilder = new StringBuilder();
					BasePathCollection.AddRange(SectionPath.Split(SectionPathNode, System.StringSplitOptions.RemoveEmptyEntries));
					for (var i = 0; i < BasePathCollection.Count; i++)
					 {
						if(i ==0)
							BasePathBuilder.AppendFormat("{0}", BasePathCollection[i].Trim());
						else
							BasePathBuilder.AppendFormat("\\{0}", BasePathCollection[i].Trim());
					}
					SectionPath = BasePathBuilder.ToString();
				} 
				CurrentSectionPath = SectionPath;
				// This loop walks from the full path toward the top, one segment per pass, until
				// it finds a section that exists.
				while (CurrentSectionPath.Length > 0)
				{
					// A new search is built for every level. It asks for at most one section whose
					// PATH equals the current path, along with its vault, policy, owner and parent
					// fields.
					SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
					SearchObj.SearchAllFacets = false;

					SearchObj.SortColumnName = "SECTIONID";
					SearchObj.SortOrder = "ASC";
					SearchObj.MaxResultSize = 1;
					// Authorization is off for this lookup so any ancestor can be found. Create
					// permission on the ancestor that is found is then checked explicitly below.
					SearchObj.AuthorizationRequired = false;
					SearchObj.Init("SECTION", "ENTITY");
					SearchObj.AddFilter("PATH", "EQUALTO", CurrentSectionPath.ToString(), false, "SECTION");
					SearchObj.AddFields("SECTIONID", "SECTION");
					SearchObj.AddFields("PATH", "SECTION");
					SearchObj.AddFields("NAME", "SECTION");
					SearchObj.AddFields("MARKEDASDELETED", "SECTION");
					SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false);
					SearchObj.AddFields("SECURITYPOLICYID", "SECTION.SECTION_SECURITYPOLICY");
					SearchObj.AddFields("POLICYDETAILS", "SECTION.SECTION_SECURITYPOLICY");
					SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
					SearchObj.AddFields("VAULTTYPE", "SECTION.SECTION_VAULT");
					SearchObj.AddFields("ONMEDIASERVER", "SECTION.SECTION_VAULT");
					SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
					ReturnXML = null;
					// A search error stops the whole operation before anything is queued.
					ErrorXML = SearchObj.DoSearch(ref ReturnXML);

					if (ErrorXML != null)
					{
						ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", base.GetType().ToString(), "CreateSectionsOnPath", null, ErrorXML);
						strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
						return strOperationErrorXML;
					}

					SectionDocumentObj = new XmlDocument();
					SectionDocumentObj.LoadXml(ReturnXML);

					// A SECTION node in the result means the section at the current path exists.
					ParentNodeObj = SectionDocumentObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
					if (ParentNodeObj != null)		//Section Exists
					{
						// Vault type and media-server flag come from the nearest existing section.
						// OnMediaServer keeps this value as the method's out result.
						VaultType = ParentNodeObj.SelectSingleNode("SECTION_VAULT/VAULT/VAULTTYPE").InnerText;
						OnMediaServer = Convert.ToBoolean(ParentNodeObj.SelectSingleNode("SECTION_VAULT/VAULT/ONMEDIASERVER").InnerText);
						MarkedAsDelete = ParentNodeObj.SelectSingleNode("MARKEDASDELETED");
						// A MARKEDASDELETED value of "1" (deleted) or "2" (marked for permanent
						// delete) stops creation, with the section's name and path attached to the
						// error.
						if (MarkedAsDelete != null)
						{
							if (MarkedAsDelete.InnerText == "1")
							{

								this.CommonFunctionsObj.FormExtraInformationNode(ParentNodeObj.SelectSingleNode("NAME").InnerText, ParentNodeObj.SelectSingleNode("PATH").InnerText, "Section is marked as deleted");
								strdict_AdditionalInfo.Clear();
								strdict_AdditionalInfo.Add("SECTIONNAME", ParentNodeObj.SelectSingleNode("NAME").InnerText);
								strdict_AdditionalInfo.Add("SECTIONPATH", ParentNodeObj.SelectSingleNode("PATH").InnerText);
								this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMARKEDASDELETED", base.GetType().ToString(), "CreateSectionsOnPath", this.CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
								return this.ALEngineErrorObj.ErrorCollectionXML;
							}
							else if (MarkedAsDelete.InnerText == "2")
							{
								this.CommonFunctionsObj.FormExtraInformationNode(ParentNodeObj.SelectSingleNode("NAME").InnerText, ParentNodeObj.SelectSingleNode("PATH").InnerText, "Section is marked for permanent delete");
								strdict_AdditionalInfo.Clear();
								strdict_AdditionalInfo.Add("SECTIONNAME", ParentNodeObj.SelectSingleNode("NAME").InnerText);
								strdict_AdditionalInfo.Add("SECTIONPATH", ParentNodeObj.SelectSingleNode("PATH").InnerText);
								this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMARKEDASPERMANENTDELETED", base.GetType().ToString(), "CreateSectionsOnPath", this.CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
								return this.ALEngineErrorObj.ErrorCollectionXML;
							}
						}
						// When the full requested path already exists, its ID is returned with a
						// null error and nothing is created.
						if (SectionPath == CurrentSectionPath)
						{
							SectionID = Convert.ToUInt64(ParentNodeObj.SelectSingleNode("SECTIONID").InnerText);
							return null;
						}
						SecurityPolicyObj = ParentNodeObj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
						// The parent must have both an owner and a security policy. Either one
						// missing is a distinct error.
						OwnerObj = ParentNodeObj.SelectSingleNode("SECTION_OWNER/USER/USERID");
						////ECM check that the user has write permission on this section before creating a sub-section-----------------
						if (OwnerObj != null)
						{
							if (SecurityPolicyObj != null)
							{
								// The user needs DW_CREATE_PERMISSION on the nearest existing
								// ancestor to create anything under it.
								if (!this.IsAccessAllowed(OwnerObj.InnerText, SecurityPolicyObj.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
								{
									ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", base.GetType().ToString(), "CreateSectionsOnPath", null, null);
									strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
									return strOperationErrorXML;
								}
							}
							else
							{
								ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONSECURITYPOLICYDOESNOTEXISTS", base.GetType().ToString(), "CreateSectionsOnPath", null, null);
								strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
								return strOperationErrorXML;
							}
						}
						else
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERDOESNOTEXISTS", base.GetType().ToString(), "CreateSectionsOnPath", null, null);
							strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
							return strOperationErrorXML;
						}

						// New sections inherit the ancestor's security policy ID and vault ID.
						SecurityPolicyID = SecurityPolicyObj.SelectSingleNode("SECURITYPOLICYID").InnerText;
						if (ParentNodeObj.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID") != null)
						{
							VaultID = ParentNodeObj.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
						}
						else
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONVAULTDOESNOTEXISTS", base.GetType().ToString(), "CreateSectionsOnPath", null, null);
							strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
							return strOperationErrorXML;
						}
						// This node holds the ancestor's SECTIONID and is later overwritten in
						// memory to chain parents for the new sections.
						ParentIDObj = ParentNodeObj.SelectSingleNode("SECTIONID");
						break;
					}
					else
					{
						// Missing paths are collected deepest first.
						SectionsPathForCreate.Add(CurrentSectionPath);
						if (CurrentSectionPath.Contains("\\"))
						{
							// The last segment is cut off, so "V\A\B" becomes "V\A" for the next
							// lookup.
							CurrentSectionPath = CurrentSectionPath.Remove(CurrentSectionPath.LastIndexOf('\\'), CurrentSectionPath.Length - CurrentSectionPath.LastIndexOf('\\'));
						}
						else		// Vault Doesnt Exist
						{
							// Reaching a top-level path with no backslash that does not exist
							// means the vault itself is missing.
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_VAULTDOESNOTEXISTS", base.GetType().ToString(), "CreateSectionsOnPath", null, null);
							strOperationErrorXML = ALEngineErrorObj.ErrorCollectionXML;
							return strOperationErrorXML;
						}
					}
				}

				// A single SECTION element is built once as a template. Each loop pass below
				// overwrites its values and snapshots it.
				ParentNodeObj = SectionDocumentObj.CreateElement("SECTION");

				SectionIDObj = SectionDocumentObj.CreateElement("SECTIONID");
				ParentNodeObj.AppendChild(SectionIDObj);

				NameObj = SectionDocumentObj.CreateElement("NAME");
				ParentNodeObj.AppendChild(NameObj);

				MarkedAsDelete = SectionDocumentObj.CreateElement("MARKEDASDELETED");
				MarkedAsDelete.InnerText = "0";
				ParentNodeObj.AppendChild(MarkedAsDelete);

				IsRootSectionObj = SectionDocumentObj.CreateElement("ISROOTSECTION");
				IsRootSectionObj.InnerText = "0";
				ParentNodeObj.AppendChild(IsRootSectionObj);

				SectionRelationPathObj = SectionDocumentObj.CreateElement("PATH");
				ParentNodeObj.AppendChild(SectionRelationPathObj);

				////ISSYSTEMVAULT
				IsSystemVaultObj = SectionDocumentObj.CreateElement("ISSYSTEMVAULT");
				// ISSYSTEMVAULT is derived from the vault type of the ancestor that was found.
				IsSystemVaultObj.InnerText = CommonFunctionsObj.GetVaultTypeEnum(VaultType);
				ParentNodeObj.AppendChild(IsSystemVaultObj);
				
				////ECM Implement ASSETCOUNT---------------------------------------------
				AssetCountInPathObj = SectionDocumentObj.CreateElement("ASSETCOUNTINPATH");
				AssetCountInPathObj.InnerText = "0";
				ParentNodeObj.AppendChild(AssetCountInPathObj);

				AssetCountInSectionObj = SectionDocumentObj.CreateElement("ASSETCOUNTINSECTION");
				AssetCountInSectionObj.InnerText = "0";
				ParentNodeObj.AppendChild(AssetCountInSectionObj);

				SectionRelationOwnerObj = SectionDocumentObj.CreateElement("SECTION_OWNER");
				((XmlElement)SectionRelationOwnerObj).SetAttribute("TYPE", "RELATION");
				// The creating user becomes the owner of every new section.
				SectionRelationOwnerObj.InnerText = base.UserID.ToString();
				ParentNodeObj.AppendChild(SectionRelationOwnerObj);

				SectionRelationVaultObj = SectionDocumentObj.CreateElement("SECTION_VAULT");
				((XmlElement)SectionRelationVaultObj).SetAttribute("TYPE", "RELATION");
				SectionRelationVaultObj.InnerText = VaultID;
				ParentNodeObj.AppendChild(SectionRelationVaultObj);


				SectionRelationSectionIDObj = SectionDocumentObj.CreateElement("SECTION_SUBSECTION");
				((XmlElement)SectionRelationSectionIDObj).SetAttribute("TYPE", "RELATION");
				((XmlElement)SectionRelationSectionIDObj).SetAttribute("PARENTID", "TRUE");
				ParentNodeObj.AppendChild(SectionRelationSectionIDObj);
				if (SectionsPathForCreate.Count > 0)
				{
					// Creation runs from the shallowest missing path to the deepest. For "V\A\B\C"
					// with only "V\A" existing, the list is ["V\A\B\C", "V\A\B"]: B is created
					// under A, then C under B, and SectionID ends as C's ID.
					for (int i = SectionsPathForCreate.Count - 1; i >= 0; i--)
					{
						// Each new section gets its ID from Welbeza.UniqueID before the template
						// is filled.
						Welbeza.UniqueID.Read(ref SectionID);

						SectionIDObj.InnerText = SectionID.ToString();
						SectionRelationSectionIDObj.InnerText = ParentIDObj.InnerText;

						SectionRelationPathObj.InnerText = SectionsPathForCreate[i];
						// The section name is the text after the last backslash, so "V\A\B" gives
						// "B".
						if (SectionsPathForCreate[i].Contains("\\"))
							NameObj.InnerText = SectionsPathForCreate[i].Remove(0, SectionsPathForCreate[i].LastIndexOf("\\") + 1);
						else
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_INVALIDSECTIONPATH", base.GetType().ToString(), "CreateSectionsOnPath", null, null);
							strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
							return strOperationErrorXML;
						}

						// The parent node's text is replaced with the ID just created, so the
						// next, deeper section uses it as its parent.
						ParentIDObj.InnerText = SectionID.ToString();
						OperObj = new Operation("ENTITY", "CREATEDATA");
						// OuterXml takes a string snapshot now, so later changes to the template
						// do not affect operations already queued.
						OperObj.AddParameter("INPUTXML", ParentNodeObj.OuterXml);
						QMQueueObj.AddOperation(OperObj);

						// Access-rights operations for the new section are added to the same queue
						// at container level, using the inherited policy.
						ErrorXML = SetAccessRights(SectionID, base.UserID.ToString(), Convert.ToUInt64(SecurityPolicyID), DAM_SecurityPolicyLevel.Container, ref QMQueueObj, false);
						if (ErrorXML != null)
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", base.GetType().ToString(), "CreateSectionsOnPath", null, ErrorXML);
							strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
							return strOperationErrorXML;
						}
					} // end loop for section path - Actual Paths
				}
				OutNewSectionsDefXML = QMQueueObj.Xml;
				
				OMIObj = new Framework.OMInterface(base.UserID, base.Language, base.TenantName);
				// One Execute call runs every queued create and access-rights operation.
				ErrorXML = OMIObj.Execute(ref OutNewSectionsDefXML);
				if (ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", base.GetType().ToString(), "CreateSectionsOnPath", null, ErrorXML);
					strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
					return strOperationErrorXML;
				}
			}
			catch (Exception ex)
			{
				
				// On an exception the out values are reset and the exception details are logged.
				SectionID = 0;
				OnMediaServer = false;

				ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", base.GetType().ToString(), "CreateSectionsOnPath", null, ErrorXML);
				strOperationErrorXML = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(base.TenantName, strOperationErrorXML);
				strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
				return strOperationErrorXML;
			}
			// On success the method returns the engine's error collection XML rather than a
			// literal null.
			return this.ALEngineErrorObj.ErrorCollectionXML;
		}
		public string PasteFromCart(ulong SectionID)
		{
			string strOperationErrorXML = null;
			XmlDocument sourceDoc = null;
			XmlNode MetadataXMLElement = null;
			XmlNode DigitalAssetIDObj = null;
			XmlNode CollectionIDObj = null;
			XmlNode SectionIDObj = null;
			StringBuilder SBuilder = null;
			string CartContent = null;
			string XML = null;
			string ReturnXML = null;
			Engines.Cart CartObj = null;
			XmlDocument DOM = null;
			XmlNode RootElement = null;
			XmlNode DigitalAssetListObj = null;
			XmlNode DigitalAssetObj = null;
			XmlNode CollectionObj = null;
			XmlNode CollectionListObj = null;
			XmlNode SectionObj = null;
			XmlNode SectionListObj = null;
			string CartSearchXML = null;
			XmlDocument CartDocObj = null;
			XmlNode SectionCollectionObj = null;
			XmlNode SectionSecurityPolicyObj = null;
			XmlNode SectionOwnerObj = null;
			XmlNodeList CartDigitalAssetList = null;
			XmlNodeList CartCollectionList = null;
			XmlNodeList CartSectionList = null;
			try
			{
				DOM = new XmlDocument();
				SBuilder = new StringBuilder();

				//<COPY>
				//    TARGET SECTION and other info
				//</COPY>
				RootElement = DOM.CreateElement("COPY");
				// The COPY document starts with the target section ID. Collection, section and
				// asset lists are appended to it later.
				MetadataXMLElement = DOM.CreateElement("TARGETSECTIONID");
				RootElement.AppendChild(MetadataXMLElement);
				MetadataXMLElement.InnerText = SectionID.ToString();
				RootElement.AppendChild(MetadataXMLElement);

				////---------Check whether user has permission on target section---------------
				SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
				SearchObj.SearchAllFacets = false;

				SearchObj.SortColumnName = "SECTIONID";
				SearchObj.SortOrder = "ASC";
				SearchObj.MaxResultSize = 1;
				SearchObj.Init("SECTION", "ENTITY");
				SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
				SearchObj.AddFields("SECTIONID", "SECTION");
				SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

				CartSearchXML = null;
				XML = SearchObj.DoSearch(ref CartSearchXML);
				if (XML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", base.GetType().ToString(), "PasteFromCart", null, XML);
					strOperationErrorXML = ALEngineErrorObj.ErrorCollectionXML;
					return strOperationErrorXML;
				}
				CartDocObj = new XmlDocument();
				CartDocObj.LoadXml(CartSearchXML);
				// A missing target section, a missing owner or a missing policy each give their
				// own error.
				SectionCollectionObj = CartDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
				if (SectionCollectionObj != null)
				{
					SectionSecurityPolicyObj = SectionCollectionObj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
					SectionOwnerObj = SectionCollectionObj.SelectSingleNode("SECTION_OWNER/USER/USERID");
					if (SectionOwnerObj != null)
					{
						if (SectionSecurityPolicyObj != null)
						{
							// Pasting needs the same DW_CREATE_PERMISSION on the target as
							// creating a subsection does.
							if (!this.IsAccessAllowed(SectionOwnerObj.InnerText, SectionSecurityPolicyObj.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
							{
								ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", base.GetType().ToString(), "PasteFromCart", null, null);
								strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
								return strOperationErrorXML;
							}
						}
						else
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", base.GetType().ToString(), "PasteFromCart", null, null);
							strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
							return strOperationErrorXML;
						}
					}
					else
					{
						ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "PasteFromCart", null, null);
						strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
						return strOperationErrorXML;
					}
				}
				else
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", base.GetType().ToString(), "PasteFromCart", null, null);
					strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
					return strOperationErrorXML;
				}

				//<CARTCONTENTS>
				//   all assets in cart
				//</CARTCONTENTS>
				sourceDoc = new XmlDocument();
				// This request document names the fields wanted from the cart: an ID and
				// MARKEDASDELETED for each of assets, collections and sections.
				MetadataXMLElement = sourceDoc.CreateElement("CARTCONTENTS");
				sourceDoc.AppendChild(MetadataXMLElement);

				DigitalAssetListObj = sourceDoc.CreateElement("CART_DIGITALASSET");
				MetadataXMLElement.AppendChild(DigitalAssetListObj);
				DigitalAssetObj = sourceDoc.CreateElement("DIGITALASSET");
				DigitalAssetListObj.AppendChild(DigitalAssetObj);
				DigitalAssetIDObj = sourceDoc.CreateElement("DIGITALASSETID");
				DigitalAssetObj.AppendChild(DigitalAssetIDObj);
				DigitalAssetIDObj = sourceDoc.CreateElement("MARKEDASDELETED");
				DigitalAssetObj.AppendChild(DigitalAssetIDObj);

				CollectionListObj = sourceDoc.CreateElement("CART_COLLECTIONS");
				MetadataXMLElement.AppendChild(CollectionListObj);
				CollectionObj = sourceDoc.CreateElement("COLLECTION");
				CollectionListObj.AppendChild(CollectionObj);
				CollectionIDObj = sourceDoc.CreateElement("COLLECTIONID");
				CollectionObj.AppendChild(CollectionIDObj);
				CollectionIDObj = sourceDoc.CreateElement("MARKEDASDELETED");
				CollectionObj.AppendChild(CollectionIDObj);
				CollectionListObj.AppendChild(CollectionObj);

				SectionListObj = sourceDoc.CreateElement("CART_SECTIONS");
				MetadataXMLElement.AppendChild(SectionListObj);
				SectionObj = sourceDoc.CreateElement("SECTION");
				SectionListObj.AppendChild(SectionObj);
				SectionIDObj = sourceDoc.CreateElement("SECTIONID");
				SectionObj.AppendChild(SectionIDObj);
				SectionIDObj = sourceDoc.CreateElement("MARKEDASDELETED");
				SectionObj.AppendChild(SectionIDObj);
				SectionListObj.AppendChild(SectionObj);

				CartContent = sourceDoc.InnerXml;

				CartObj = new Engines.Cart(base.UserID, base.Language, base.TenantName);
				// Cart.PasteFromCart returns an error in XML and the cart contents in ReturnXML.
				XML = CartObj.PasteFromCart(CartContent, ref ReturnXML);
				if (XML == null)
				{
					// If the cart call succeeds but returns no content, nothing is copied and the
					// method returns null.
					if (ReturnXML != null)
					{
						SBuilder = new StringBuilder();

						// The cart result replaces the request content held in sourceDoc.
						sourceDoc.LoadXml(ReturnXML);

						// Only collections with MARKEDASDELETED equal to '0' are copied.
						// COLLECTIONLIST is added only when at least one collection remains.
						CartCollectionList = sourceDoc.SelectNodes("CARTCOLLECTION/CART/CART_COLLECTIONS/COLLECTION[MARKEDASDELETED='0']");
						if (CartCollectionList.Count > 0)
						{
							CollectionListObj = DOM.CreateElement("COLLECTIONLIST");
							RootElement.AppendChild(CollectionListObj);
							foreach (XmlNode colNodeObj in CartCollectionList)
							{
								CollectionObj = DOM.CreateElement("COLLECTION");
								CollectionIDObj = DOM.CreateElement("COLLECTIONID");
								CollectionIDObj.InnerText = colNodeObj.SelectSingleNode("COLLECTIONID").InnerText;

								CollectionObj.AppendChild(CollectionIDObj);
								CollectionListObj.AppendChild(CollectionObj);
							}
						}

						// Sections are filtered the same way and go into SECTIONLIST.
						CartSectionList = sourceDoc.SelectNodes("CARTCOLLECTION/CART/CART_SECTIONS/SECTION[MARKEDASDELETED='0']");
						if (CartSectionList.Count > 0)
						{
							SectionListObj = DOM.CreateElement("SECTIONLIST");
							RootElement.AppendChild(SectionListObj);
							foreach (XmlNode secNodeObj in CartSectionList)
							{
								SectionObj = DOM.CreateElement("SECTION");
								SectionIDObj = DOM.CreateElement("SECTIONID");
								SectionIDObj.InnerText = secNodeObj.SelectSingleNode("SECTIONID").InnerText;

								SectionObj.AppendChild(SectionIDObj);
								SectionListObj.AppendChild(SectionObj);
							}
						}

						// Digital assets are filtered the same way and go into DIGITALASSETLIST.
						CartDigitalAssetList = sourceDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET[MARKEDASDELETED='0']");
						if (CartDigitalAssetList.Count > 0)
						{
							DigitalAssetListObj = DOM.CreateElement("DIGITALASSETLIST");
							RootElement.AppendChild(DigitalAssetListObj);
							foreach (XmlNode daNodeObj in CartDigitalAssetList)
							{
								DigitalAssetObj = DOM.CreateElement("DIGITALASSET");
								DigitalAssetIDObj = DOM.CreateElement("DIGITALASSETID");
								DigitalAssetIDObj.InnerText = daNodeObj.SelectSingleNode("DIGITALASSETID").InnerText;

								DigitalAssetObj.AppendChild(DigitalAssetIDObj);
								DigitalAssetListObj.AppendChild(DigitalAssetObj);
							}
						}
						// A cart whose entries are all deleted, or which has no entries at all,
						// counts as empty and is reported as an error.
						if (CartDigitalAssetList.Count == 0 && CartSectionList.Count == 0 && CartCollectionList.Count == 0)
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CARTISEMPTY", base.GetType().ToString(), "PasteFromCart", null, null);
							strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
							return strOperationErrorXML;
						}

						// The COPY document is stamped as a catalog job and sent to the media
						// processor, which runs the copy, as Copy does.
						ulong CatalogJobID = 0;
						// A new unique ID identifies the catalog job that stores the COPY
						// document.
						Welbeza.UniqueID.Read(ref CatalogJobID);
						XML = CreateCatalogJob(CatalogJobID, RootElement.OuterXml, JobType.COPY, null);
						if (String.IsNullOrEmpty(XML))
						{
							// The media processor request carries only the user, session, tenant,
							// language, job ID and type, so the copy details are read from the
							// stored catalog job.
							XML = new MediaRequestRouter(base.TenantName, base.UserID.ToString(), base.SessionID.ToString(), base.Language, "DAM").SendRequestToMediaProcessor(
								"<INPUT><USERID>" + base.UserID + "</USERID><SESSIONID>" + base.SessionID + "</SESSIONID><TENANTNAME>" + base.TenantName + "</TENANTNAME><LANGUAGE>"
								+ base.Language + "</LANGUAGE><CATALOGJOBID>" + CatalogJobID + "</CATALOGJOBID><JOBTYPE>COPY</JOBTYPE></INPUT>", "COPY_MOVE", "1", null);
							// A non-empty reply from the media processor is treated as a failure
							// to queue the request.
							if (!String.IsNullOrEmpty(XML))
							{
								ALEngineErrorObj.AppendError("DAMENGINE_SECTION_STAMPING_MSMQREQUEST_FAILED", base.GetType().ToString(), "PasteFromCart", null, XML);
								return this.ALEngineErrorObj.ErrorCollectionXML;
							}
						}
					}
				}
				// A non-empty result from the cart call or from recording the job is returned as
				// the method's error. Otherwise the method returns null.
				if (!String.IsNullOrEmpty(XML))
				{
					return XML;
				}
			}
			catch (Exception ex)
			{
				// Unexpected exceptions are logged for the tenant and returned as a
				// PASTEFROMCARTFAILED error collection.
				strOperationErrorXML = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(base.TenantName, strOperationErrorXML);
				ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED", base.GetType().ToString(), "PasteFromCart", ex, null);
				strOperationErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
				return strOperationErrorXML;
			}
			return null;
		}
	} // End of Section class
} // End of namespace Welbeza.Services.Engines.DAMEngine
