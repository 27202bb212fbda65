/*
 * Marks a section and every section beneath it in the path hierarchy as deleted, together with the
 * collections and digital assets linked to them, after checking delete permission on each section
 * found. CheckAccessControlAndMarkSectionAsDeleted runs one hierarchical search for the section
 * and its sub-sections and walks the results to check ownership and security policies. It then
 * queues an association operation and a batch update on the class-level OperationQueue and runs
 * both through a single OMInterface.Execute call. The parent path's asset-count roll-up, built by
 * CalculateCount and PrepareXmlForAssetCountRollUp, becomes the base XML into which the
 * batch-update entity nodes are merged. Errors accumulate on ALEngineErrorObj and come back as
 * XML, while null means success; SectionAlreadyExists is a separate single-row lookup by exact
 * path.
 */
#region Namespaces
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using Welbeza.Framework;
using Welbeza.Diagnostic;
#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section : ALBaseEngine
	{	        
        /// <summary>
        /// Returns null on success, or the error-collection XML from the first failure it meets, in
        /// which case nothing has been executed. SectionNode must have a PATH child and, when a
        /// count roll-up is needed, a SECTION_SUBSECTION/SECTION/PATH descendant. AssemblyNode must
        /// have CONTAINSID and ASSEMBLYID children, which this method overwrites in place.
        /// strDict_SectionAssetCountInPath is only passed through to CalculateCount. A missing node
        /// causes a NullReferenceException, which the catch below turns into an error response.
        /// </summary>
        private string CheckAccessControlAndMarkSectionAsDeleted(XmlNode SectionNode, XmlNode AssemblyNode, ref StringDictionary strDict_SectionAssetCountInPath)
		{
			#region Variable Declarations
			string strXmlRequestForOperationToUpadteSection = null;
			string strXmlResponseForOperationToUpadteSection;
			string strPolicyDetails = null;
			string strSectionPath;
			string strErrorMessage = null;
			string strSectionIDs;
			string strCalculateSectionAssetCountResultXml = null;
			XmlDocument SectionSearchResultXmlDoc = null;
			XmlDocument XmlDocUserAccessResult = null;
			XmlNodeList xmlnodelstSection;
			XmlNode xmlnodeSecurityPolicy = null;
			XmlDocument XmlDocExtInfo = null;
			XmlNode xmlnodeSectionRootNode = null;
			XmlNode xmlnodeEntityNode = null;
			XmlNode xmlnodeFilterNode = null;
			XmlNode xmlnodeValueNode = null;
			XmlDocument xmldocumentwithnodes = null;
			XmlDocument XmlDocUpdateResult = null;
			XmlNodeList xmlnodelstCollection = null;
			XmlNodeList xmlnodelstDigitalAsset = null;
			// Used twice: first it receives the identifier that UniqueID.Read produces for
			// ASSEMBLYID, then the count returned by CalculateCount.
			ulong u64SectionAssetCount = 0;
			XmlNode xmlnodeSectionOwner = null;
			StringBuilder strSBuilderSectionPathWithTrailingBackSlash = null;
			StringBuilder strSBuilderSectionIDs = null;
			string strSeparator = null;
			// Despite the name, this holds security policy IDs. For a policy listed here, the
			// owner branch skips IsAccessAllowed, but the non-owner branch still calls it.
			StringCollection strcol_SectionIDs = null;
			// Holds security policy IDs that passed a non-role-based check. Any later section
			// under one of these policies skips every access check.
			StringCollection strcol_PolicyIDs = null;
			// Only IsAccessAllowed writes this, through ref, and it is not reset between sections,
			// so it keeps the value from the last check made.
			bool blnBlockOperation = false;
			string strUserIDByAccessControl = null;
			StringBuilder strSBuilderAdditionalInformation = null;
			StringBuilder strSBuilderOwnerAdditionalInformation = null;
			XmlNode xmlnodeSectionPath;
			XmlNode xmlnodeValueNode1;
			XmlNode xmlnodeFilter1;
			XmlNode xmlnodeFilter2;
			XmlNode xmlnodeCollectionNodeForUpdate;
			XmlNode xmlnodeMarkedAsDeleted1;
			XmlNode xmlnodeEntityNodeForUpdate;
			XmlNode xmlnodeMarkedAsDeleted2;
			XmlNode xmlnodeMarkedAsDeleted3;
			StringBuilder strSBuilderAssetIDs;
			StringBuilder strSBuilderCollectionIDs;
			string separator1;
			string separator2;
			string xmlInputForSectionCountUpadation;
			// Stays null if no section in the search result has a PATH exactly equal to
			// strSectionPath.
			string strValueToDecrement = null;
			StringBuilder strSBuilderExpressionValues;
			StringBuilder strSBuilderInClause;
			#endregion

			try
			{
				// A fresh queue on each call, so only the operations added below are sent to
				// Execute at the end.
				QMQueueObj = new OperationQueue(true);
				strcol_PolicyIDs = new StringCollection();
				strcol_SectionIDs = new StringCollection();
				strSBuilderSectionIDs = new StringBuilder();
				strSBuilderSectionPathWithTrailingBackSlash = new StringBuilder();
				// A class-level dictionary reused for the SECTIONNAME/SECTIONPATH values attached
				// to each error.
				strdict_AdditionalInfo = new StringDictionary();
				strSBuilderAdditionalInformation = new StringBuilder();

				OMIObj = new OMInterface(UserID, Language, TenantName);

				// Comma-separated ID lists and a scratch buffer for the "(...)" IN-clause value,
				// all filled after the access checks.
				strSBuilderAssetIDs = new StringBuilder(1000);
				strSBuilderCollectionIDs = new StringBuilder(1000);
				strSBuilderExpressionValues = new StringBuilder(1000);
				strSBuilderInClause = new StringBuilder(1000);

				/*GET SECTION PATH FROM SECTIONNODE*/
				strSectionPath = SectionNode.SelectSingleNode("PATH").InnerText;

				/*APPEND A TRAILING BACK SLASH TO SECTIONPATH. IT MAY BE USED TO RETRIVE ALL SUB-SECTIONS UNDER THE CURRENT SECTION*/
				strSBuilderSectionPathWithTrailingBackSlash.AppendFormat("{0}\\",strSectionPath);

				/*PREPARE THE XML FOR THE OperationTarget TYPE 'HIERARCHYDATA'*/
				strSBuilderAdditionalInformation.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>PATH</EXPRESSION>
				                                                <OPERATOR>STARTSWITH</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
				                                                <FILTER>
				                                                <FILTERID>2</FILTERID>
				                                                <EXPRESSION>PATH</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>
		                                                <RELATIONSHIP NAME='SECTION_OWNER'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>POLICYDETAILS</FIELDNAME>
					                                                <ALIAS>POLICYDETAILS</ALIAS>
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
	                                                    <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                <ALIAS>DIGITALASSETID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECTIONID</FIELDNAME>
				                                                <ALIAS>SECTIONID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>NAME</FIELDNAME>
				                                                <ALIAS>NAME</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>PATH</FIELDNAME>
				                                                <ALIAS>PATH</ALIAS>
			                                                </EXPRESSION>
                                                            <EXPRESSION>
				                                                <FIELDNAME>ASSETCOUNTINPATH</FIELDNAME>
				                                                <ALIAS>ASSETCOUNTINPATH</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", TenantName, Language, UserID.ToString(), 
		                                                   SessionID.ToString(), 
		                                                   Welbeza.ALCommon.TrimAndReplaceSpecialChars(strSBuilderSectionPathWithTrailingBackSlash.ToString()), 
		                                                   Welbeza.ALCommon.TrimAndReplaceSpecialChars(strSectionPath));

				// The search above matches sections whose PATH equals the given path or starts
				// with it plus a backslash. For "Root\A" the prefix is "Root\A\", so "Root\A\B" is
				// found but a sibling "Root\AB" is not. Both comparisons are case-insensitive, and
				// each hit comes with its owner, its policy, its linked collection and asset IDs,
				// and ASSETCOUNTINPATH. The result XML is returned through strPolicyDetails, while
				// the return value is an error message.
				strErrorMessage = OMIObj.GetHierarchialData(strSBuilderAdditionalInformation.ToString(), ref strPolicyDetails);
				if (!string.IsNullOrEmpty(strErrorMessage))
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, strErrorMessage);
					strXmlResponseForOperationToUpadteSection = ALEngineErrorObj.ErrorCollectionXML;
					return strXmlResponseForOperationToUpadteSection;
				}
				SectionSearchResultXmlDoc = new XmlDocument();
				XmlDocUserAccessResult = new XmlDocument();
				SectionSearchResultXmlDoc.LoadXml(strPolicyDetails);
				// The list holds the target section and all its descendants. If it is empty, both
				// loops do nothing, the update block is skipped and the method returns null.
				xmlnodelstSection = SectionSearchResultXmlDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
				strSBuilderOwnerAdditionalInformation = new StringBuilder();

				// Append the Opening Brace for the WHERE condition 'SECTIONID IN ( 1,2,3 ...) }'
				strSBuilderSectionIDs.Append("(");

				// Check delete access on the section and on every sub-section found under its path.
				foreach (XmlNode xmlnodeTemp in xmlnodelstSection)
				{
					// Cleared for each section so that a policy ID from the previous section is
					// never reused.
					strUserIDByAccessControl = null;
					strSectionIDs = xmlnodeTemp.SelectSingleNode("SECTIONID").InnerText; // get the sectionID
					xmlnodeSecurityPolicy = xmlnodeTemp.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY"); // get ref to SECURITYPOLICY node
					// A section with no owner stops the whole operation (see the else branch),
					// even when its policy would allow the delete.
					xmlnodeSectionOwner = xmlnodeTemp.SelectSingleNode("SECTION_OWNER/USER/USERID");
					if (xmlnodeSectionOwner != null)
					{
						if (xmlnodeSecurityPolicy != null)
						{
							strUserIDByAccessControl = xmlnodeSecurityPolicy.SelectSingleNode("SECURITYPOLICYID").InnerText; // get the policyID present in PolicyDetails
							// A policy ID already in strcol_PolicyIDs skips every check below and
							// goes straight to appending the section ID.
							if (!strcol_PolicyIDs.Contains(strUserIDByAccessControl)) // policies already found to allow access need not be checked again
							{
								// if this condition goes true, it means user is owning this section. Else it mean user has reached here via cascading i.e he has access to parent or one of the ancestor section 
								if (xmlnodeSectionOwner.InnerText == UserID.ToString())
								{
									// In the owner branch, a policy already recorded as role-based
									// is not checked again.
									if (!strcol_SectionIDs.Contains(strUserIDByAccessControl))
									{
										// Checks DW_DELETE_PERMISSION against this section's
										// POLICYDETAILS, passing the owner's user ID. A false
										// result ends the whole operation for every section, not
										// only this one.
										if (!IsAccessAllowed(xmlnodeSectionOwner.InnerText, xmlnodeSecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref blnBlockOperation)) 
										{

											// The same StringBuilder is reused for each denial, so
											// it is emptied before the message is formatted.
											strSBuilderOwnerAdditionalInformation.Remove(0, strSBuilderOwnerAdditionalInformation.Length);
											strSBuilderOwnerAdditionalInformation.AppendFormat("User does not have delete access on Section : {0} Path : {1}",
												xmlnodeTemp.SelectSingleNode("NAME").InnerText, xmlnodeTemp.SelectSingleNode("PATH").InnerText);
											// Builds the extra-information node that the
											// AppendError call below passes as
											// CommonFunctionsObj.ExtraInformationNode.
											CommonFunctionsObj.FormExtraInformationNode(strSectionIDs, xmlnodeTemp.SelectSingleNode("NAME").InnerText, strSBuilderOwnerAdditionalInformation.ToString());

											// Cleared before use because the dictionary is a class
											// field and Add would throw on a key that is already
											// there.
											strdict_AdditionalInfo.Clear();
											strdict_AdditionalInfo.Add("SECTIONNAME", xmlnodeTemp.SelectSingleNode("NAME").InnerText);
											strdict_AdditionalInfo.Add("SECTIONPATH", xmlnodeTemp.SelectSingleNode("PATH").InnerText);
											ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeleted", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
											strXmlResponseForOperationToUpadteSection = ALEngineErrorObj.ErrorCollectionXML;
											return strXmlResponseForOperationToUpadteSection;
										}
										else // end if is access allowed
										{
											// When IsAccessAllowed reports a role-based result,
											// the policy goes into strcol_SectionIDs. This skips
											// only the owner-branch recheck, so sections under the
											// same policy with other owners are still checked.
											if (blnBlockOperation) // the user's access is role based
											{
												if (!strcol_SectionIDs.Contains(strUserIDByAccessControl)) strcol_SectionIDs.Add(strUserIDByAccessControl);
											}
											else
											{ // no need to check IsAccessAllowed again for sections under the same policy
												// A non-role-based grant is cached per policy, so
												// later sections sharing it skip the check entirely.
												if (!strcol_PolicyIDs.Contains(strUserIDByAccessControl)) strcol_PolicyIDs.Add(strUserIDByAccessControl);
											}
										} // end if not is access allowed
									}
								} // if (xmlnodeSectionOwner.InnerText == UserID)
								else
								{ // if (xmlnodeSectionOwner.InnerText == UserID) is false; IsAccessAllowed has to be invoked
									// A section reached through an ancestor and owned by someone
									// else is always checked, unless its policy is already in
									// strcol_PolicyIDs.
									if (!IsAccessAllowed(xmlnodeSectionOwner.InnerText, xmlnodeSecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref blnBlockOperation))
									{
										strSBuilderOwnerAdditionalInformation.Remove(0, strSBuilderOwnerAdditionalInformation.Length);
										strSBuilderOwnerAdditionalInformation.AppendFormat("User does not have delete access on Section : {0} Path : {1}",
											xmlnodeTemp.SelectSingleNode("NAME").InnerText, xmlnodeTemp.SelectSingleNode("PATH").InnerText);
										CommonFunctionsObj.FormExtraInformationNode(strSectionIDs, xmlnodeTemp.SelectSingleNode("NAME").InnerText, strSBuilderOwnerAdditionalInformation.ToString());

										strdict_AdditionalInfo.Clear();
										strdict_AdditionalInfo.Add("SECTIONNAME", xmlnodeTemp.SelectSingleNode("NAME").InnerText);
										strdict_AdditionalInfo.Add("SECTIONPATH", xmlnodeTemp.SelectSingleNode("PATH").InnerText);
										ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeleted", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
										strXmlResponseForOperationToUpadteSection = ALEngineErrorObj.ErrorCollectionXML;
										return strXmlResponseForOperationToUpadteSection;
									} // if not IsaccessAllowed

									// Records the granted policy in the same way as the owner
									// branch, so later sections under it can skip checks.
									if (blnBlockOperation) // the user's access is role based
									{
										if (!strcol_SectionIDs.Contains(strUserIDByAccessControl)) strcol_SectionIDs.Add(strUserIDByAccessControl);
									}
									else
									{// no need to check IsAccessAllowed again for sections under the same policy
										if (!strcol_PolicyIDs.Contains(strUserIDByAccessControl)) strcol_PolicyIDs.Add(strUserIDByAccessControl);
									}
								} // ends else of if (xmlnodeSectionOwner.InnerText == UserID) is false; IsAccessAllowed has to be invoked
							} // ends if of !strcol_PolicyIDs.Contains(strUserIDByAccessControl)

							// strSeparator starts as null, so the first ID gets no leading comma.
							// Sections 12 and 15 give "(12,15" here and "(12,15)" after the
							// closing brace is added.
							strSBuilderSectionIDs.AppendFormat("{0}{1}",strSeparator,strSectionIDs); // append SECTIONID
							if (strSeparator == null) strSeparator = ",";
						}
						else
						{
							// A section with an owner but no security policy also aborts the
							// operation; no section is marked as deleted.
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, null);
							strXmlResponseForOperationToUpadteSection = ALEngineErrorObj.ErrorCollectionXML;
							return strXmlResponseForOperationToUpadteSection;
						}
					} //end of section owner is not null check
					else // xmlNodeSectionOwner is null
					{
						// The Section owner is null!  Prepare the error!
						CommonFunctionsObj.FormExtraInformationNode(xmlnodeTemp.SelectSingleNode("SECTIONID").InnerText, xmlnodeTemp.SelectSingleNode("PATH").InnerText, "Section owner not found");
						// Cleared again because the dictionary may still hold keys from an earlier
						// error in this or a previous call.
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONNAME", xmlnodeTemp.SelectSingleNode("NAME").InnerText);
						strdict_AdditionalInfo.Add("SECTIONPATH", xmlnodeTemp.SelectSingleNode("PATH").InnerText);
						ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeleted", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
						return ALEngineErrorObj.ErrorCollectionXML;

					} // ends else of xmlNodeSectionOwner is null
				} // ends foreach

				strSBuilderSectionIDs.Append(")");

				// Everything below runs only after every section in the result has passed its
				// access check.
				if (xmlnodelstSection.Count > 0)
				{
					xmldocumentwithnodes = new XmlDocument();
					XmlDocUpdateResult = new XmlDocument();
					// Update node for the SECTION entity. It carries the same two PATH filters as
					// the search (equal to the path, or starting with the path plus a backslash)
					// and sets MARKEDASDELETED to 1.
					xmlnodeSectionRootNode = xmldocumentwithnodes.CreateElement("SECTION");
					((XmlElement)xmlnodeSectionRootNode).SetAttribute("AuthorizationRequired", "TRUE"); 
					xmlnodeFilterNode = xmldocumentwithnodes.CreateElement("FILTERLIST");
					xmlnodeSectionRootNode.AppendChild(xmlnodeFilterNode);
					xmlnodeEntityNode = xmldocumentwithnodes.CreateElement("FILTER");
					xmlnodeFilterNode.AppendChild(xmlnodeEntityNode);

					xmlnodeSectionPath = xmldocumentwithnodes.CreateElement("EXPRESSION");
					xmlnodeSectionPath.InnerText = "PATH";
					xmlnodeEntityNode.AppendChild(xmlnodeSectionPath);

					xmlnodeFilter1 = xmldocumentwithnodes.CreateElement("OPERATOR");
					xmlnodeFilter1.InnerText = "EQUALTO";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter1);

					xmlnodeFilter2 = xmldocumentwithnodes.CreateElement("ISCASESENSITIVE");
					xmlnodeFilter2.InnerText = "NO";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter2);

					xmlnodeValueNode = xmldocumentwithnodes.CreateElement("EXPRESSIONVALUE");
					xmlnodeValueNode.InnerText = strSectionPath;
					xmlnodeEntityNode.AppendChild(xmlnodeValueNode);

					// Second filter, which covers all sub-sections through the trailing-backslash
					// prefix.
					xmlnodeEntityNode = xmldocumentwithnodes.CreateElement("FILTER");
					xmlnodeFilterNode.AppendChild(xmlnodeEntityNode);

					xmlnodeSectionPath = xmldocumentwithnodes.CreateElement("EXPRESSION");
					xmlnodeSectionPath.InnerText = "PATH";
					xmlnodeEntityNode.AppendChild(xmlnodeSectionPath);

					xmlnodeFilter1 = xmldocumentwithnodes.CreateElement("OPERATOR");
					xmlnodeFilter1.InnerText = "STARTSWITH";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter1);

					xmlnodeFilter2 = xmldocumentwithnodes.CreateElement("ISCASESENSITIVE");
					xmlnodeFilter2.InnerText = "NO";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter2);

					xmlnodeValueNode = xmldocumentwithnodes.CreateElement("EXPRESSIONVALUE");
					xmlnodeValueNode.InnerText = strSBuilderSectionPathWithTrailingBackSlash.ToString();
					xmlnodeEntityNode.AppendChild(xmlnodeValueNode);

					xmlnodeMarkedAsDeleted1 = xmldocumentwithnodes.CreateElement("MARKEDASDELETED");
					xmlnodeMarkedAsDeleted1.InnerText = "1";
					xmlnodeSectionRootNode.AppendChild(xmlnodeMarkedAsDeleted1);

					// Update node for COLLECTION, filtered by COLLECTIONID IN a list. The list
					// value is written into xmlnodeValueNode1 after the IDs are gathered.
					xmlnodeCollectionNodeForUpdate = xmldocumentwithnodes.CreateElement("COLLECTION");
					((XmlElement)xmlnodeCollectionNodeForUpdate).SetAttribute("AuthorizationRequired", "TRUE");

					xmlnodeFilterNode = xmldocumentwithnodes.CreateElement("FILTERLIST");
					xmlnodeCollectionNodeForUpdate.AppendChild(xmlnodeFilterNode);
					xmlnodeEntityNode = xmldocumentwithnodes.CreateElement("FILTER");
					xmlnodeFilterNode.AppendChild(xmlnodeEntityNode);

					xmlnodeSectionPath = xmldocumentwithnodes.CreateElement("EXPRESSION");
					xmlnodeSectionPath.InnerText = "COLLECTIONID";
					xmlnodeEntityNode.AppendChild(xmlnodeSectionPath);

					xmlnodeFilter1 = xmldocumentwithnodes.CreateElement("OPERATOR");
					xmlnodeFilter1.InnerText = "IN";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter1);

					xmlnodeFilter2 = xmldocumentwithnodes.CreateElement("ISCASESENSITIVE");
					xmlnodeFilter2.InnerText = "NO";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter2);

					// Left empty for now; filled with "(id,id,...)" only when at least one
					// collection ID is found.
					xmlnodeValueNode1 = xmldocumentwithnodes.CreateElement("EXPRESSIONVALUE");
					xmlnodeEntityNode.AppendChild(xmlnodeValueNode1);

					xmlnodeMarkedAsDeleted2 = xmldocumentwithnodes.CreateElement("MARKEDASDELETED");
					xmlnodeMarkedAsDeleted2.InnerText="1";
					xmlnodeCollectionNodeForUpdate.AppendChild(xmlnodeMarkedAsDeleted2);

					// Update node for DIGITALASSET, filtered by DIGITALASSETID IN a list, and also
					// marked as deleted.
					xmlnodeEntityNodeForUpdate = xmldocumentwithnodes.CreateElement("DIGITALASSET");
					((XmlElement)xmlnodeEntityNodeForUpdate).SetAttribute("AuthorizationRequired", "TRUE");

					xmlnodeFilterNode = xmldocumentwithnodes.CreateElement("FILTERLIST");
					xmlnodeEntityNodeForUpdate.AppendChild(xmlnodeFilterNode);
					xmlnodeEntityNode = xmldocumentwithnodes.CreateElement("FILTER");
					xmlnodeFilterNode.AppendChild(xmlnodeEntityNode);

					xmlnodeSectionPath = xmldocumentwithnodes.CreateElement("EXPRESSION");
					xmlnodeSectionPath.InnerText = "DIGITALASSETID";
					xmlnodeEntityNode.AppendChild(xmlnodeSectionPath);

					xmlnodeFilter1 = xmldocumentwithnodes.CreateElement("OPERATOR");
					xmlnodeFilter1.InnerText = "IN";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter1);

					xmlnodeFilter2 = xmldocumentwithnodes.CreateElement("ISCASESENSITIVE");
					xmlnodeFilter2.InnerText = "NO";
					xmlnodeEntityNode.AppendChild(xmlnodeFilter2);

					xmlnodeValueNode = xmldocumentwithnodes.CreateElement("EXPRESSIONVALUE");
					xmlnodeEntityNode.AppendChild(xmlnodeValueNode);

					xmlnodeMarkedAsDeleted3 = xmldocumentwithnodes.CreateElement("MARKEDASDELETED");
					xmlnodeMarkedAsDeleted3.InnerText="1";
					xmlnodeEntityNodeForUpdate.AppendChild(xmlnodeMarkedAsDeleted3);

					// The separators start empty rather than null, but they behave the same way:
					// the first ID gets no comma and later ones get ",".
					separator1="";
					separator2 = "";
					strSeparator = "";

					foreach (XmlNode xmlnodeTemp in xmlnodelstSection)
					{
						// Get a node list of digitalassets - descendants of SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID
						xmlnodelstDigitalAsset = xmlnodeTemp.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSETID");
						// Asset IDs from all sections go into one comma-separated list, for
						// example "7,9,21". The IDs are not de-duplicated.
						foreach (XmlNode xmlnodeDigitalAsset in xmlnodelstDigitalAsset) // append DIGITALASSETID
						{
							strSBuilderAssetIDs.AppendFormat("{0}{1}", separator1, xmlnodeDigitalAsset.InnerText);
							separator1 = ",";
						}

						// Get a node list of collections - descendants of SECTION_COLLECTION/COLLECTION/COLLECTIONID
						xmlnodelstCollection = xmlnodeTemp.SelectNodes("SECTION_COLLECTION/descendant::COLLECTIONID");
						// Collection IDs are gathered the same way into one list across all
						// sections.
						foreach (XmlNode xmlnodeCollection in xmlnodelstCollection)
						{
							strSBuilderCollectionIDs.AppendFormat("{0}{1}", separator2, xmlnodeCollection.InnerText);
							separator2 = ",";
						}

						strSectionIDs = xmlnodeTemp.SelectSingleNode("SECTIONID").InnerText;
						// This is an ordinal, case-sensitive string comparison, so it picks out
						// the target section among its sub-sections only when the stored PATH
						// matches exactly.
						if (xmlnodeTemp.SelectSingleNode("PATH").InnerText == strSectionPath)
						{
							// Points the assembly at the section being deleted. AssemblyNode is
							// changed in place, so the caller sees these values too.
							AssemblyNode.SelectSingleNode("CONTAINSID").InnerText = strSectionIDs; 
							// The value that UniqueID.Read writes into u64SectionAssetCount
							// becomes the new ASSEMBLYID.
							UniqueID.Read(ref u64SectionAssetCount);
							AssemblyNode.SelectSingleNode("ASSEMBLYID").InnerText = u64SectionAssetCount.ToString();

							// Queued before the batch update, so OMInterface receives the
							// ASSOCIATEINSTANCE operation first.
							OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
							OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
							QMQueueObj.AddOperation(OperObj);
							// The target section's own ASSETCOUNTINPATH is the amount to take off
							// the counts above it.
							strValueToDecrement = xmlnodeTemp.SelectSingleNode("ASSETCOUNTINPATH").InnerText;
						} // ends if
					}// ends foreach

					// A result of 0 skips the roll-up, and strCalculateSectionAssetCountResultXml
					// then stays null going into the batch-update merges below.
					u64SectionAssetCount = CalculateCount(strSectionPath, strValueToDecrement, "PARENTSECTION", ref strDict_SectionAssetCountInPath);

					if (u64SectionAssetCount != 0)
					{
						// A DECREMENT entry for the path under SECTION_SUBSECTION/SECTION/PATH of
						// SectionNode. For example, a count of 5 gives VALUE 5 and OPERATIONTYPE
						// DECREMENT.
						strSBuilderExpressionValues.AppendFormat(@"<SECTIONCOLLECTION>
                                                       <SECTION>                                                            
                                                            <PATH>{0}</PATH>
                                                            <VALUE>{1}</VALUE>
                                                            <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                       </SECTION>
                                                   </SECTIONCOLLECTION>",
						                       Welbeza.ALCommon.TrimAndReplaceSpecialChars(SectionNode.SelectSingleNode("SECTION_SUBSECTION/SECTION/PATH").InnerText), 
						                       u64SectionAssetCount.ToString());
						
						// Turns the decrement request into batch-update input XML in
						// strCalculateSectionAssetCountResultXml. The entity nodes below are
						// merged into that same string.
						strErrorMessage = PrepareXmlForAssetCountRollUp(strSBuilderExpressionValues.ToString(), ref strCalculateSectionAssetCountResultXml);
						if (!string.IsNullOrEmpty(strErrorMessage))
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, strErrorMessage);
							strXmlResponseForOperationToUpadteSection = ALEngineErrorObj.ErrorCollectionXML;
							return strXmlResponseForOperationToUpadteSection;
						}
					}

					/*AFTER PREPARING THE 3 XMLS WITH THE 3 TAGS <SECTION>,<COLLECTION>,<DIGITALASSET>, WE ARE FORMING THE BULK INPUT XML FOR THE BATCHUPDATE.CHANGE*/

					if (!string.IsNullOrEmpty(strSBuilderAssetIDs.ToString()))
					{
						// The scratch builder is emptied before each use because it is shared
						// between the asset list and the collection list.
						strSBuilderInClause.Remove(0,strSBuilderInClause.Length);
						strSBuilderInClause.AppendFormat("({0})",strSBuilderAssetIDs.ToString());
						xmlnodeValueNode.InnerText = strSBuilderInClause.ToString();
						CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref strCalculateSectionAssetCountResultXml, xmlnodeEntityNodeForUpdate.OuterXml);
					}
					// COLLECTION is added to the batch only when some section had linked
					// collections.
					if (!string.IsNullOrEmpty(strSBuilderCollectionIDs.ToString()))
					{
						strSBuilderInClause.Remove(0,strSBuilderInClause.Length);
						strSBuilderInClause.AppendFormat("({0})",strSBuilderCollectionIDs.ToString());
						xmlnodeValueNode1.InnerText = strSBuilderInClause.ToString();
						CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref strCalculateSectionAssetCountResultXml, xmlnodeCollectionNodeForUpdate.OuterXml);
					}
					// The SECTION node is always added, so the sections are marked as deleted even
					// when no collections or assets are linked.
					CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref strCalculateSectionAssetCountResultXml, xmlnodeSectionRootNode.OuterXml);
					// One BATCHUPDATE operation carries the count decrement and all the
					// mark-as-deleted updates together.
					OperObj = new Operation("ENTITY","BATCHUPDATE");
					OperObj.AddParameter("INPUTXML", strCalculateSectionAssetCountResultXml);
					QMQueueObj.AddOperation(OperObj);
					// The queue's XML holds both queued operations in the order they were added.
					xmlInputForSectionCountUpadation = QMQueueObj.Xml; // generate the xml to be passed for SECTION UPDATION and QUEUE it.
					// A new OMInterface is created for the execute step instead of reusing the one
					// used for the search.
					OMIObj = new OMInterface(UserID, Language,TenantName);
					strErrorMessage = OMIObj.Execute(ref xmlInputForSectionCountUpadation);

					// Any non-null message, including an empty string, is treated as a failure
					// here, unlike the IsNullOrEmpty checks above.
					if (strErrorMessage != null)
					{
						ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, strErrorMessage);
						strXmlResponseForOperationToUpadteSection = ALEngineErrorObj.ErrorCollectionXML;
						return strXmlResponseForOperationToUpadteSection;
					}
				} // ends if xmlnodelstSection.Count >0
			} // ends try
			catch (Exception ex)
			{
				// strErrorMessage here is whatever the last call set, which may be null. The
				// exception details go only to ExceptionTracing.LogError.
				ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, strErrorMessage);
				strXmlResponseForOperationToUpadteSection = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(TenantName, strXmlResponseForOperationToUpadteSection);
				// The logged exception XML is replaced by the error collection, so the caller gets
				// the same format as on other failures.
				strXmlResponseForOperationToUpadteSection = ALEngineErrorObj.ErrorCollectionXML;
				return strXmlResponseForOperationToUpadteSection;
			}
			// Reached on success, and also when the search found no sections.
			return null;
		}

        /// <summary>
        /// Returns true if any section has exactly this PATH. It also returns true when the search
        /// itself fails, after logging SECTIONREADNOTDONE, so callers treat a read failure as
        /// "already exists".
        /// </summary>
        private bool SectionAlreadyExists(string SectionPath)
        {
			string strIsSectionFoundXML = null;
			string strErrorMessage;
			XmlDocument xmldocResultDoc;
			XmlNode xmlnodePath;
            try
            {
				// SearchObj is a class field and is replaced on each call, without authorization
				// and limited to one row sorted by SECTIONID, since only existence matters.
				SearchObj = new SearchHelper(UserID, Language, TenantName);
				SearchObj.AuthorizationRequired = false;
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "SECTIONID";
				SearchObj.SortOrder = "ASC";
				SearchObj.MaxResultSize = 1;
				SearchObj.Init(TargetObjects.SECTION, TargetObjectTypes.ENTITY);
				// A single exact-match filter on PATH. The true/false result depends only on
				// whether any SECTION row comes back.
				SearchObj.AddFilter("PATH", "EQUALTO", SectionPath, false, TargetObjects.SECTION);
				SearchObj.AddFields("SECTIONID", TargetObjects.SECTION);
				strIsSectionFoundXML = null;
				strErrorMessage = SearchObj.DoSearch(ref strIsSectionFoundXML);
				if (strErrorMessage != null)
				{
					ALEngineErrorObj.AppendError(SectionErrors.SECTIONREADNOTDONE, this.GetType().ToString(), "SectionAlreadyExists", null, strErrorMessage);
					return true;
				}
				xmldocResultDoc = new XmlDocument();
				xmldocResultDoc.LoadXml(strIsSectionFoundXML);

                // A present SECTION node means at least one match. The SECTIONID value itself is
                // never read.
                xmlnodePath = xmldocResultDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
				if (xmlnodePath != null)
                    return true;
                else
                    return false;
            }
			catch (Exception exc)
			{
				// Exceptions are not turned into error XML here; they go back to the caller.
				throw exc;
			}


        }
 
	}
}
