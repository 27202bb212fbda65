/*
 * Builds the batch-update input that clears the deleted mark on a section, everything below it and
 * the items they hold. One hierarchical search fetches the section at the given PATH and every
 * section under it, with their collections, digital assets and RECYCLEBINID links. The results are
 * walked in PATH order to separate sections that come back from sections that sit in another
 * recycle-bin container, whose whole subtrees are skipped. Section, collection, digital-asset and
 * asset-count XML is then appended to the caller's batch string, and the root's container link
 * goes onto the Operation. Returns null on success and error collection XML on any failure.
 */
using System;
using System.Data;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.DAMEngine;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section : ALBaseEngine
	{
		/// <summary>
		/// SectionNode must have a PATH child and a SECTION_SUBSECTION/SECTION/PATH node.
		/// strList_RestoredSection and str_BatchUpdateInputXML are filled for the caller and only
		/// grow. obj_Operation receives the root's container link. If the roll-up step fails,
		/// obj_Operation already holds those parameters when the error XML comes back.
		/// </summary>
		private string GetOperationXMLForSectionRestore(XmlNode SectionNode, StringDictionary strDict_SectionAssetCountInPath,List<string> strList_RestoredSection, ref string str_BatchUpdateInputXML, Operation obj_Operation)
		{
			string str = null;
			string strResult = null;
			string sectionPath = null;
			string errorXML = null;
			string sectionId = null;
			XmlDocument sectionDoc = null;
			XmlNode SectionNodeOfBatchUpdate = null;
			XmlNode FilterListNode = null;
			XmlNode filterNode = null;
			XmlNode expressionNode = null;
			XmlNode operatorNode = null;
			XmlNode isCaseSensitiveNode = null;
			XmlNode expressionValueNode = null;
			XmlNode markedAsDeletedNode = null;
			XmlNode CollectionNode = null;
			XmlNode DAssetNode = null;
			StringBuilder strBuilderRestoredSectionIdList = null;
			string strInList = null;
			StringBuilder strBuilderCollectionList = null;
			StringBuilder probBuildUpdateDigitalAssetNodeInput = null;
			string sectionCollectionInList = null;
			string DasInList = null;
			StringBuilder strEntityOperationNode = null, probRestoredSectionPath = null;
			StringBuilder probBuildChildSectionPath = null;
			ulong restoredAssetCountInSectionPath = 0;
			string strCount = null;
			StringBuilder strCountText = null;
			StringBuilder SearchExpressionForAllSections = null;
			List<string> strList_AllSectionIDs = null;
			List<string> strList_AllParentRestoredSubSectionID = null;
			List<string> strList_RestoredSectionID = null;
			XPathDocument doc = null;
			XPathNavigator nav = null, probRecycleBinNavigator = null;
			XPathNodeIterator sectionNodeItr = null, subsectionNodeItr = null;
			XPathNodeIterator DAssetNode1 = null;
			XPathNodeIterator CollecionNode = null;
			StringBuilder _strSearchExpressionForAssetCountInSection = null;
			XmlNode DAssetNode2 = null;
			string parentRecycleBinId = string.Empty;

			try
			{
				probRestoredSectionPath = new StringBuilder();
				// Both are instance fields, so they are replaced on every call. OMIObj is the
				// object the search below goes through, built for the current user, language and
				// tenant.
				strdict_AdditionalInfo = new StringDictionary();
				strCountText = new StringBuilder(1000);
				OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
				strBuilderRestoredSectionIdList = new StringBuilder(1000);
				strBuilderCollectionList = new StringBuilder(1000);
				probBuildUpdateDigitalAssetNodeInput = new StringBuilder(1000);
				strEntityOperationNode = new StringBuilder(1000);
				probBuildChildSectionPath = new StringBuilder(1000);
				SearchExpressionForAllSections = new StringBuilder(NodeCountForOperation);
				strList_AllSectionIDs = new List<string>();
				strList_AllParentRestoredSubSectionID = new List<string>();
				strList_RestoredSectionID = new List<string>();
				_strSearchExpressionForAssetCountInSection = new StringBuilder(NodeCountForOperation);

				// This is the root of the restore. The trailing backslash added next makes the
				// STARTSWITH filter match only descendants: for "A\B" the prefix is "A\B\", so a
				// sibling "A\BX" is not picked up.
				sectionPath = SectionNode.SelectSingleNode("PATH").InnerText;
                probRestoredSectionPath.AppendFormat("{0}\\", sectionPath);

				// The search asks for the root (PATH EQUALTO {5}) and its descendants (PATH
				// STARTSWITH {4}), sorted by PATH ascending. The ascending sort puts a parent
				// ahead of its children, which the skip logic in the loop depends on. For each
				// section it reads the RECYCLEBINID, plus each collection and digital asset with
				// their own RECYCLEBINID. ASSETCOUNTINPATH is fetched for the count roll-up.
				strCountText.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
                                                        <SORTLIST>
			                                                <SORTEXPRESSION>
				                                                <SORTORDER>ASC</SORTORDER>
				                                                <COLUMNNAME>PATH</COLUMNNAME>
			                                                </SORTEXPRESSION>
		                                                </SORTLIST>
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
		                                                <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
					                                                <ALIAS>RECYCLEBINID</ALIAS>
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
                                                             <RELATIONSHIP NAME='RECYCLEBIN_COLLECTION'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>RECYCLEBINID</FIELDNAME>
					                                                    <ALIAS>RECYCLEBINID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
		                                                </RELATIONSHIP>
	                                                    <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                <ALIAS>DIGITALASSETID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>RECYCLEBINID</FIELDNAME>
					                                                    <ALIAS>RECYCLEBINID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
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
                                                </SEARCH>",
				                                        base.TenantName, base.Language, base.UserID.ToString(), base.SessionID.ToString(),
				                                        ALCommon.TrimAndReplaceSpecialChars(probRestoredSectionPath.ToString()), ALCommon.TrimAndReplaceSpecialChars(sectionPath));
				
				// A non-empty return string means the read failed. In that case strResult is not
				// parsed and nothing has been added to the batch XML yet.
				str = OMIObj.GetHierarchialData(strCountText.ToString(), ref strResult);
				if (!string.IsNullOrEmpty(str))
				{
					ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, str);
					errorXML = ALEngineErrorObj.ErrorCollectionXML;
					return errorXML;
				}

				// An XPathDocument is read-only, which is all the walk below needs. The same
				// navigator is used both for the main loop and for the descendant lookups.
				doc = new XPathDocument(new System.IO.StringReader(strResult));
				nav = doc.CreateNavigator();

				sectionNodeItr = nav.Select("SECTIONCOLLECTION/SECTION");
				strBuilderRestoredSectionIdList = new StringBuilder();
				// Checking whether the initial folder and its subfolder are in same container
				// which is going to be restore
				strBuilderRestoredSectionIdList.Append("(");
				// Example with root "A\B": the rows come back as A\B (in bin R1), A\B\C (no bin),
				// A\B\D (in bin R2) and A\B\D\E. A\B and A\B\C land in the else branch and are
				// restored. A\B\D has its own bin, so its path is recorded and A\B\D\E's ID goes
				// into the skip list. When A\B\D\E's turn comes, it is skipped.
				foreach (XPathNavigator sectionNodeNavigator in sectionNodeItr)
				{
					// The skip list holds sections under a sub-container found earlier. They must
					// keep their deleted state, so none of their assets or collections are
					// gathered.
					sectionId = sectionNodeNavigator.SelectSingleNode("SECTIONID").Value;
					// ignoring if sectionid is already prsent in strList_AllParentRestoredSubSectionID
					if (strList_AllParentRestoredSubSectionID.Contains(sectionId))
					{
						continue;
					}
					probRecycleBinNavigator = sectionNodeNavigator.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID");
					// The root itself always has a bin link, so the PATH comparison keeps it out
					// of this branch. Only a descendant with its own RECYCLEBINID counts as a
					// separate container.
					if (probRecycleBinNavigator != null&&sectionNodeNavigator.SelectSingleNode("PATH").Value!=sectionPath)
					{
						// Despite the list's name, it stores the container's PATH, not its ID. The
						// section XML later uses it to build a MARKEDASDELETED 1 entry for that
						// subtree.
						strList_RestoredSectionID.Add(sectionNodeNavigator.SelectSingleNode("PATH").Value);
						strList_AllParentRestoredSubSectionID.Add(sectionId);
						// builidng the subfolders of restored folder so that
						// the subfolder and asset count can be addedto the original section
						SearchExpressionForAllSections.Remove(0, SearchExpressionForAllSections.Length);
						// The builder is cleared before each use because it is reused for every
						// sub-container. The path plus "\" becomes the XPath string argument, so
						// only true descendants of this section match.
						SearchExpressionForAllSections.AppendFormat("SECTIONCOLLECTION/SECTION/PATH[starts-with(text(),{0})]", ALXmlUtil.GetXpathValueString((sectionNodeNavigator.SelectSingleNode("PATH").Value) + "\\"));
						subsectionNodeItr = nav.Select(SearchExpressionForAllSections.ToString());

						foreach (XPathNavigator SubsectionNodeNavigator in subsectionNodeItr)
						{
							// The XPath selects PATH elements, so moving up to the enclosing
							// SECTION is needed to read its SECTIONID.
							SubsectionNodeNavigator.MoveToParent();
							strList_AllParentRestoredSubSectionID.Add(SubsectionNodeNavigator.SelectSingleNode("SECTIONID").Value);
						}
					}
					else
					{
						// These IDs are handed to the caller at the end, and only if the search
						// returned rows.
						strList_AllSectionIDs.Add(sectionId);
						strBuilderRestoredSectionIdList.AppendFormat("{0}{1}",strInList,sectionId);
						if (strInList == null) strInList = ",";

						// A digital asset is picked only when it has no RECYCLEBINID of its own.
						// Assets that sit in a separate bin container are left deleted. DasInList
						// starts as null, so the first ID gets no leading comma, e.g. "12,15".
						DAssetNode1 = sectionNodeNavigator.Select("SECTION_DIGITALASSET/DIGITALASSET");
						foreach(XPathNavigator DAssetNavigator in DAssetNode1)
						{
							probRecycleBinNavigator = DAssetNavigator.SelectSingleNode("RECYCLEBIN_DIGITALASSET/RECYCLEBIN/RECYCLEBINID");
							// adding those digitalassets to be restore which are not present in any container
							if (probRecycleBinNavigator == null)
							{
								probBuildUpdateDigitalAssetNodeInput.AppendFormat("{0}{1}", DasInList, DAssetNavigator.SelectSingleNode("DIGITALASSETID").Value);
								DasInList = ",";
							}
						}
						// Collections follow the same rule as assets: only those without their own
						// RECYCLEBINID are listed, comma-separated, in strBuilderCollectionList.
						CollecionNode = sectionNodeNavigator.Select("SECTION_COLLECTION/COLLECTION");
						foreach (XPathNavigator CollectionNavigator in CollecionNode)
						{
							probRecycleBinNavigator = CollectionNavigator.SelectSingleNode("RECYCLEBIN_COLLECTION/RECYCLEBIN/RECYCLEBINID");

							// adding those collection to be restore which are not present in any container
							if (probRecycleBinNavigator == null)
							{
								strBuilderCollectionList.AppendFormat("{0}{1}", sectionCollectionInList, CollectionNavigator.SelectSingleNode("COLLECTIONID").Value);
								sectionCollectionInList = ",";
							}
						}

						// Only the root row supplies the Operation parameters and the asset count.
						if (sectionNodeNavigator.SelectSingleNode("PATH").Value == sectionPath)
						{
							// .Value is read without a null check. A root with no
							// RECYCLEBIN_SECTION link therefore throws and ends in the catch
							// block's error XML.
							parentRecycleBinId = sectionNodeNavigator.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID").Value;
							obj_Operation.AddParameter("CONTAINERID", parentRecycleBinId);
							obj_Operation.AddParameter("CONTAINSID", sectionId);
							obj_Operation.AddParameter("RELATIONSHIPNAME", "RECYCLEBIN_SECTION");
							// strCount stays null if no row matches the root PATH exactly. It is
							// then passed as null to CalculateCount.
							strCount = sectionNodeNavigator.SelectSingleNode("ASSETCOUNTINPATH").Value;
						}
					}
				}
				strBuilderRestoredSectionIdList.Append(")");
				// if search has result then complete XML creation
				if (sectionNodeItr.Count > 0)
				{
					// creating sections with MarkedAsDeleted=0 for the folder hierarchy being restored
					// and MarkedAsDeleted=1 for folders under it which are still in another container
					sectionDoc = new XmlDocument();
					// rootNode is never attached to sectionDoc. Only its InnerXml, the SECTION
					// elements without the ENTITYCOLLECTION wrapper, is added to the batch.
					XmlNode rootNode = sectionDoc.CreateElement("ENTITYCOLLECTION");
					// The first SECTION entry uses the search's own filter pair, the root PATH and
					// the root PATH plus backslash. It sets MARKEDASDELETED to 0 for that whole
					// tree.
					SectionNodeOfBatchUpdate = sectionDoc.CreateElement("SECTION");
					((XmlElement)SectionNodeOfBatchUpdate).SetAttribute("AuthorizationRequired", "FALSE");
					rootNode.AppendChild(SectionNodeOfBatchUpdate);

					FilterListNode = sectionDoc.CreateElement("FILTERLIST");
					SectionNodeOfBatchUpdate.AppendChild(FilterListNode);

					filterNode = sectionDoc.CreateElement("FILTER");
					FilterListNode.AppendChild(filterNode);

					expressionNode = sectionDoc.CreateElement("EXPRESSION");
					expressionNode.InnerText = "PATH";
					filterNode.AppendChild(expressionNode);

					operatorNode = sectionDoc.CreateElement("OPERATOR");
					operatorNode.InnerText = "EQUALTO";
					filterNode.AppendChild(operatorNode);

					isCaseSensitiveNode = sectionDoc.CreateElement("ISCASESENSITIVE");
					isCaseSensitiveNode.InnerText = "NO";
					filterNode.AppendChild(isCaseSensitiveNode);

					expressionValueNode = sectionDoc.CreateElement("EXPRESSIONVALUE");
					expressionValueNode.InnerText = sectionPath;
					filterNode.AppendChild(expressionValueNode);

					filterNode = sectionDoc.CreateElement("FILTER");
					FilterListNode.AppendChild(filterNode);

					expressionNode = sectionDoc.CreateElement("EXPRESSION");
					expressionNode.InnerText = "PATH";
					filterNode.AppendChild(expressionNode);

					operatorNode = sectionDoc.CreateElement("OPERATOR");
					operatorNode.InnerText = "STARTSWITH";
					filterNode.AppendChild(operatorNode);

					isCaseSensitiveNode = sectionDoc.CreateElement("ISCASESENSITIVE");
					isCaseSensitiveNode.InnerText = "NO";
					filterNode.AppendChild(isCaseSensitiveNode);

					expressionValueNode = sectionDoc.CreateElement("EXPRESSIONVALUE");
					expressionValueNode.InnerText = probRestoredSectionPath.ToString();
					filterNode.AppendChild(expressionValueNode);

					// MARKEDASDELETED is a sibling of FILTERLIST inside the entity node. It is the
					// value written to every section the filters select.
					markedAsDeletedNode = sectionDoc.CreateElement("MARKEDASDELETED");
					markedAsDeletedNode.InnerText = "0";
					SectionNodeOfBatchUpdate.AppendChild(markedAsDeletedNode);

					// Each sub-container found in the loop gets an entry with the same filter
					// shape, for its own PATH and everything under it, but with MARKEDASDELETED 1.
					// These entries follow the root's entry inside rootNode, and their paths also
					// fall under the root's STARTSWITH filter.
					foreach (string value in strList_RestoredSectionID)
					{
						_strSearchExpressionForAssetCountInSection.Remove(0, _strSearchExpressionForAssetCountInSection.Length);
						_strSearchExpressionForAssetCountInSection.AppendFormat("{0}\\", value);
						// Each pass appends a fresh SECTION element. SectionNodeOfBatchUpdate,
						// FilterListNode and filterNode are simply re-pointed, and earlier entries
						// stay in rootNode.
						SectionNodeOfBatchUpdate = sectionDoc.CreateElement("SECTION");
						((XmlElement)SectionNodeOfBatchUpdate).SetAttribute("AuthorizationRequired", "FALSE");
						rootNode.AppendChild(SectionNodeOfBatchUpdate);

						FilterListNode = sectionDoc.CreateElement("FILTERLIST");
						SectionNodeOfBatchUpdate.AppendChild(FilterListNode);

						filterNode = sectionDoc.CreateElement("FILTER");
						FilterListNode.AppendChild(filterNode);

						expressionNode = sectionDoc.CreateElement("EXPRESSION");
						expressionNode.InnerText = "PATH";
						filterNode.AppendChild(expressionNode);

						operatorNode = sectionDoc.CreateElement("OPERATOR");
						operatorNode.InnerText = "EQUALTO";
						filterNode.AppendChild(operatorNode);

						isCaseSensitiveNode = sectionDoc.CreateElement("ISCASESENSITIVE");
						isCaseSensitiveNode.InnerText = "NO";
						filterNode.AppendChild(isCaseSensitiveNode);

						expressionValueNode = sectionDoc.CreateElement("EXPRESSIONVALUE");
						expressionValueNode.InnerText = value;
						filterNode.AppendChild(expressionValueNode);

						filterNode = sectionDoc.CreateElement("FILTER");
						FilterListNode.AppendChild(filterNode);

						expressionNode = sectionDoc.CreateElement("EXPRESSION");
						expressionNode.InnerText = "PATH";
						filterNode.AppendChild(expressionNode);

						operatorNode = sectionDoc.CreateElement("OPERATOR");
						operatorNode.InnerText = "STARTSWITH";
						filterNode.AppendChild(operatorNode);

						isCaseSensitiveNode = sectionDoc.CreateElement("ISCASESENSITIVE");
						isCaseSensitiveNode.InnerText = "NO";
						filterNode.AppendChild(isCaseSensitiveNode);

						expressionValueNode = sectionDoc.CreateElement("EXPRESSIONVALUE");
						expressionValueNode.InnerText = _strSearchExpressionForAssetCountInSection.ToString();
						filterNode.AppendChild(expressionValueNode);

						// A value of 1 keeps this sub-container and its descendants marked as
						// deleted while the rest of the tree is restored.
						markedAsDeletedNode = sectionDoc.CreateElement("MARKEDASDELETED");
						markedAsDeletedNode.InnerText = "1";
						SectionNodeOfBatchUpdate.AppendChild(markedAsDeletedNode);
					}

					//Creating collection XML for collection present in restore section hierarchy

					CollectionNode = sectionDoc.CreateElement("COLLECTION");
					((XmlElement)CollectionNode).SetAttribute("AuthorizationRequired", "TRUE");

					// Unlike the section and digital-asset entries, the collection entry is marked
					// AuthorizationRequired TRUE. Its IN filter value is left empty here and
					// filled only if there are collection IDs.
					FilterListNode = sectionDoc.CreateElement("FILTERLIST");
					CollectionNode.AppendChild(FilterListNode);

					filterNode = sectionDoc.CreateElement("FILTER");
					FilterListNode.AppendChild(filterNode);

					expressionNode = sectionDoc.CreateElement("EXPRESSION");
					expressionNode.InnerText = "COLLECTIONID";
					filterNode.AppendChild(expressionNode);

					operatorNode = sectionDoc.CreateElement("OPERATOR");
					operatorNode.InnerText = "IN";
					filterNode.AppendChild(operatorNode);

					isCaseSensitiveNode = sectionDoc.CreateElement("ISCASESENSITIVE");
					isCaseSensitiveNode.InnerText = "NO";
					filterNode.AppendChild(isCaseSensitiveNode);

					// From here on, expressionValueNode refers to this collection EXPRESSIONVALUE
					// element, and the code near the end writes the ID list into it. Creating
					// another element into this variable before then would send the collection IDs
					// to the wrong node.
					expressionValueNode = sectionDoc.CreateElement("EXPRESSIONVALUE");
					filterNode.AppendChild(expressionValueNode);

					markedAsDeletedNode = sectionDoc.CreateElement("MARKEDASDELETED");
					markedAsDeletedNode.InnerText = "0";
					CollectionNode.AppendChild(markedAsDeletedNode);

					// Creating Digital asset XMl for updating digitalasset present in section hierarchy

					DAssetNode = sectionDoc.CreateElement("DIGITALASSET");
					((XmlElement)DAssetNode).SetAttribute("AuthorizationRequired", "FALSE");

					FilterListNode = sectionDoc.CreateElement("FILTERLIST");
					DAssetNode.AppendChild(FilterListNode);

					filterNode = sectionDoc.CreateElement("FILTER");
					FilterListNode.AppendChild(filterNode);

					expressionNode = sectionDoc.CreateElement("EXPRESSION");
					expressionNode.InnerText = "DIGITALASSETID";
					filterNode.AppendChild(expressionNode);

					operatorNode = sectionDoc.CreateElement("OPERATOR");
					operatorNode.InnerText = "IN";
					filterNode.AppendChild(operatorNode);

					isCaseSensitiveNode = sectionDoc.CreateElement("ISCASESENSITIVE");
					isCaseSensitiveNode.InnerText = "NO";
					filterNode.AppendChild(isCaseSensitiveNode);

					 // A separate variable keeps a handle on the digital asset's EXPRESSIONVALUE,
					 // so its ID list can be filled in later.
					 DAssetNode2 = sectionDoc.CreateElement("EXPRESSIONVALUE");
					filterNode.AppendChild(DAssetNode2);

					markedAsDeletedNode = sectionDoc.CreateElement("MARKEDASDELETED");
					markedAsDeletedNode.InnerText = "0";
					DAssetNode.AppendChild(markedAsDeletedNode);

					DasInList = "";
					sectionCollectionInList = "";
					strInList = "";
					// CalculateCount takes the root PATH, its ASSETCOUNTINPATH string and the
					// caller's dictionary by reference. A zero result adds no roll-up XML.
					restoredAssetCountInSectionPath = CalculateCount(sectionPath, strCount, "SUBSECTION", ref strDict_SectionAssetCountInPath);
					if (restoredAssetCountInSectionPath != 0)
					{
						// The INCREMENT targets the PATH under SectionNode's
						// SECTION_SUBSECTION/SECTION, not the restored root. Its VALUE is the
						// computed count, e.g. <VALUE>7</VALUE> for a result of 7.
						strEntityOperationNode.AppendFormat(@"<SECTIONCOLLECTION>
                                                       <SECTION>                                                           
                                                            <PATH>{0}</PATH>
                                                            <VALUE>{1}</VALUE>
                                                            <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                       </SECTION>
                                                   </SECTIONCOLLECTION>", ALCommon.TrimAndReplaceSpecialChars(SectionNode.SelectSingleNode("SECTION_SUBSECTION/SECTION/PATH").InnerText),
																restoredAssetCountInSectionPath.ToString());
						// PrepareXmlForAssetCountRollUp returns a non-empty string on failure. In
						// that case no section, collection or asset entries are appended.
						str = PrepareXmlForAssetCountRollUp(strEntityOperationNode.ToString(), ref str_BatchUpdateInputXML);
						if (!string.IsNullOrEmpty(str))
						{
							ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, str);

							errorXML = ALEngineErrorObj.ErrorCollectionXML;
							return errorXML;
						}
					}

					// The ID list is wrapped in parentheses to form the IN value, so "12,15"
					// becomes "(12,15)". The entity is added only when at least one asset was
					// picked, so an empty IN filter is never sent.
					if (!string.IsNullOrEmpty(probBuildUpdateDigitalAssetNodeInput.ToString()))
					{
						probBuildChildSectionPath.Remove(0, probBuildChildSectionPath.Length);
						// probBuildChildSectionPath is a shared scratch buffer. It is cleared
						// before each use because the collection block reuses it.
						probBuildChildSectionPath.AppendFormat("({0})", probBuildUpdateDigitalAssetNodeInput.ToString());

						DAssetNode2.InnerText = probBuildChildSectionPath.ToString();
						// updating digital asset entity xml with mark as deleted 0 for restored digital assets
						CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref str_BatchUpdateInputXML, DAssetNode.OuterXml);
					}
					// Collections are handled the same way. With no collection IDs the COLLECTION
					// entity is left out of the batch entirely.
					if (!string.IsNullOrEmpty(strBuilderCollectionList.ToString()))
					{
						probBuildChildSectionPath.Remove(0, probBuildChildSectionPath.Length);
						probBuildChildSectionPath.AppendFormat("({0})", strBuilderCollectionList.ToString());

						// expressionValueNode still refers to the collection's EXPRESSIONVALUE,
						// set up when the collection entity was built.
						expressionValueNode.InnerText = probBuildChildSectionPath.ToString();
						// updating collection entitycode xml with mark as deleted 0 for restored collection
						CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref str_BatchUpdateInputXML, CollectionNode.OuterXml);
					}
					// updating section entity xml for the restored section hierarchy
					CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref str_BatchUpdateInputXML, rootNode.InnerXml);

					// Adding the ids of the restored folder and its subfolders

					strList_RestoredSection.AddRange(strList_AllSectionIDs);
				}
			}
			catch (Exception exp)
			{
				// str holds the last OM or roll-up result, which may be null here. The exception
				// itself is turned into XML and logged under the tenant before the error
				// collection is returned.
				ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, str);
				errorXML = ALEngineError.PrepareExceptionXML(exp);
				ExceptionTracing.LogError(base.TenantName, errorXML);

				// The caller receives the accumulated error collection rather than the raw
				// exception XML that was just logged.
				errorXML = ALEngineErrorObj.ErrorCollectionXML;
				return errorXML;
			}

			// Null also comes back when the search found no rows. In that case nothing is added to
			// the batch string or the caller's list.
			return null;
		}
	}
}
