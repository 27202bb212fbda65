/*
 * Copies one digital asset into a target section and then, by calling itself, copies each child
 * asset linked to the source's current content revision. The asset is read through XML search
 * requests, with facet relationship queries sent five types at a time and merged into one
 * DIGITALASSET element. Identifiers, counters, timestamps and expanded relation nodes are then
 * stripped or flattened so the XML can be submitted as a new asset under the target section. The
 * current revision and its renditions are fetched separately, and their file nodes are marked with
 * a copy operation and the target vault's mount point. Elements of the caller's COPY document
 * decide whether topics are carried over, which relations are dropped and which extra XML is
 * appended. Failures go into an error collection, most of them also logged against the job details
 * ID, and an exception in the body is reported the same way, so the caller always gets the
 * collection's XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Welbeza.Framework;
//using Welbeza.Services.ApplicationBlocks.Data;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
      /// <summary>
      /// Creates a new DigitalAsset under a specified section
      /// </summary>
      /// <param name="IsVersoningEnabled">Value specifying whether Version feature is enabled or not for the tenant being used</param>
      /// <param name="ParentDigitalAssetID">DigitalAsset ID of the DigitalAsset being created. Required to formulate error message if any error occurs while performing other operations on the same DigitalAsset(like : create thumbnail, version number increment, indexing)</param>
      /// <param name="ParentDigitalAssetName">Name of the DigitalAsset being created. Required to formulate error message if any error occurs while performing other operations on the same DigitalAsset(like : create thumbnail, version number increment, indexing)</param>
      /// <param name="DigitalAssetID">DigitalAsset Id to be copied.</param>
      /// <param name="IsParentDigitalAsset">Indicates whether the copied DigitalAsset is a child digitalasset or not. It helps to determine which error codes to be used in case of exception and error.</param>
      /// <param name="ParentContentRevisionID">ContentRevisionID of the ParentDigitalAsset. Passed only for ChildAsset copy operation. (Here, ParentDigitalAsset refers to the DigitalAsset which has child assets linked in it)</param>
      /// <param name="TargetSectionID">Section ID of the target section to which the DigitalAsset is to be copied</param>
      /// <param name="TargetSectionPath">Path of the target section to which the DigitalAsset is to be copied</param>
      /// <param name="TargetVaultNode">Vault node of the target section to which the DigitalAsset is to be copied</param>
      /// <param name="SectionPath">Path of the session from where the DigitalAsset is to be copied.Passed only when the copy operation is for Section</param>
      /// <param name="JobDetailsID">Job Details Id under which log entries will be done during copy process.</param>
      /// <param name="FromCopySection">Indicates whether the copy operation is belongs to copy of a Section or a DigitalAsset</param>
      /// <param name="RelationshipTypeNodes">Facet's Relationship Type Node</param>
      /// <param name="CopyXMLDoc">Copy XML document</param>
      /// <param name="CatalogJobDetailsXMLDoc">Catalog IDs modified values for each individual file will be appended to this Catalog Job Details XML document object</param>
      private string CopyDigitalAssetAlongWithChildAsset(bool IsVersoningEnabled, string ParentDigitalAssetID, string ParentDigitalAssetName, string DigitalAssetID, bool IsParentDigitalAsset, string ParentContentRevisionID, string TargetSectionID, string TargetSectionPath, XmlNode TargetVaultNode, string SectionPath, string JobDetailsID, bool FromCopySection, XmlNodeList RelationshipTypeNodes, ref XmlDocument CopyXMLDoc, ref XmlDocument CatalogJobDetailsXMLDoc)
      {
          // Every exit path, including the early failure returns and the catch block, sets this to
          // the error collection's XML just before returning it.
          string rootXml = null;
          #region "Variable[s] decleration"
          string copydigitalassetsXml;
          string linkedassetsXml = null;
          XmlNode tempChildNode;
          Cataloger CatalogerObj = null;
          XmlNode DigitalAssetIDNode;
          XmlNode CurrentContentRevisionNode;
          string currentContentRevisionID;
          XmlNodeList moreattributeNodes;
          XmlNode moreattributeNode;
          DigitalAsset DigitalAssetObj = null;
          DigitalAsset LinkDigitalAssetObj = null;
          XmlDocument copydigitalassetsXMLDoc;
          StringBuilder sb_SearchXML;
          XmlNode childAssetParentNode;
          XmlNodeList ChildAssetIDNodes = null;
          StringBuilder sb_tempXML;
          StringBuilder sb_TempXML = null;
          XmlNode attributeNode;
          ALEngineError ErrorXmlCollectionObj = null;
          // Separator for splitting the comma-separated EXCLUDERELATION text further down.
          string[] anotherArray = new string[] { "," };
          string[] strExcludeRelationships = null;
          XmlNode filesystemnode;
          XmlNodeList filenodes;
          XmlNodeList nodesrenditionList;
          StringBuilder sb_Node = null;
          XmlDocument digitalassetsXMLDoc;
          XmlNode DigitalAssetNode;
          XmlNode Section_DigitalAssetNode;
          string SectionId;
          XmlNode relationnode;
          string markPath;
          System.Xml.XPath.XPathDocument linkDocument;
          // Stays null unless GetLinkedAssets returns non-empty XML, and the link rewrite step
          // runs only when it is set.
          System.Xml.XPath.XPathNavigator linkDocumentNavigator = null;
          string Facet_RelationshipTypeName;
          string RelationPrimaryKey;
          bool OnMediaServer;
          XmlNode VaultOnMediaServerNode;
          #endregion

          try
          {
              // OMIObj, SearchObj, ErrorXML and strdict_AdditionalInfo are members of the
              // instance, not locals. The recursive child copies near the end reassign them on the
              // same object, and strdict_AdditionalInfo in particular is replaced with a new
              // dictionary at the start of every call.
              DigitalAssetObj = new DigitalAsset(UserID, Language, TenantName);
              CatalogerObj = new Cataloger(UserID, Language, TenantName);
              sb_Node = new StringBuilder(NodeCountForOperation);
              sb_tempXML = new StringBuilder();
              sb_SearchXML = new StringBuilder();
              sb_TempXML = new StringBuilder();
              // Collects every error raised in this call, including the collections returned by
              // recursive child copies. Its XML is what each exit path hands back.
              ErrorXmlCollectionObj = new ALEngineError();
              strdict_AdditionalInfo = new StringDictionary();

              copydigitalassetsXMLDoc = new XmlDocument();
              // Runs the hand-built XML search requests below through GetHierarchialData.
              OMIObj = new OMInterface(UserID, Language, TenantName);

              // The target vault's MOUNTPOINT text is later stamped onto every copied rendition
              // file. A vault node without MOUNTPOINT throws here and ends in the catch block.
              markPath = TargetVaultNode.SelectSingleNode("MOUNTPOINT").InnerText;

              VaultOnMediaServerNode = TargetVaultNode.SelectSingleNode("ONMEDIASERVER");
              // A missing or empty ONMEDIASERVER element means false. Any other text goes through
              // bool.Parse, which accepts true or false in any letter case and throws
              // FormatException otherwise, which the catch block then reports.
              if (VaultOnMediaServerNode != null && string.IsNullOrEmpty(VaultOnMediaServerNode.InnerText) == false) OnMediaServer = bool.Parse(VaultOnMediaServerNode.InnerText); else OnMediaServer = false;

              #region "Form the DigitalAsset information select clause"
              // First query: reads the asset by ID together with its current revision relation,
              // the user relations, and optionally the section and the topic. Its result becomes
              // the base XML that is edited into the copy.
              sb_Node.Append("<SEARCH>\r\n\t                                                <SESSIONINFO TenantName='" + this.TenantName + "' Language='" + this.Language + "' UserID='" + this.UserID + "' SessionID='" + this.SessionID + "'/>\r\n\t                                                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>\r\n\t                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                                <TARGETENTITY>\r\n\t\t                                                <FILTERLIST>\r\n\t\t\t                                                <FILTER>\r\n\t\t\t\t                                                <FILTERID>1</FILTERID>\r\n\t\t\t\t                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>\r\n\t\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                                <EXPRESSIONVALUE>" + DigitalAssetID + "</EXPRESSIONVALUE>\r\n\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t                                                </FILTER>\r\n\t\t                                                </FILTERLIST>\t\t                                               \r\n\t\t                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>\r\n\t\t                                                </RELATIONSHIP>");
              // Recursive child copies receive the SectionPath this call holds by then, so
              // normally only an outer call that got no path asks for the section relation.
              if (string.IsNullOrEmpty(SectionPath))
              {
                  sb_Node.AppendFormat("<RELATIONSHIP NAME='SECTION_DIGITALASSET'>\r\n\t\t\t                                                <SELECTLIST>\t\t\t\t                                                                                                                \r\n                                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>PATH</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>PATH</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t                                                </SELECTLIST>\r\n\t\t                                                </RELATIONSHIP>");
              }
              // These four relations are fetched only for their user ID, because each expanded
              // USER element is later swapped for a flat relation node holding just that ID.
              sb_Node.AppendFormat("<RELATIONSHIP NAME='DIGITALASSET_LOCKEDBY'>\r\n\t\t\t                                                <SELECTLIST>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>USERID</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>USERID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t                                                </SELECTLIST>\r\n\t\t                                                </RELATIONSHIP>\r\n\t                                                    <RELATIONSHIP NAME='DIGITALASSET_FROZENBY'>\r\n\t\t\t                                                <SELECTLIST>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>USERID</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>USERID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t                                                </SELECTLIST>\r\n\t\t                                                </RELATIONSHIP>\r\n\t                                                    <RELATIONSHIP NAME='DIGITALASSET_EXPIREDBY'>\r\n\t\t\t                                                <SELECTLIST>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>USERID</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>USERID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t                                                </SELECTLIST>\r\n\t\t                                                </RELATIONSHIP>\r\n\t                                                    <RELATIONSHIP NAME='DIGITALASSET_REVIVEDBY'>\r\n\t\t\t                                                <SELECTLIST>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>USERID</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>USERID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t                                                </SELECTLIST>\r\n\t\t                                                </RELATIONSHIP>");
              //>>Subscriber

              if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET" + "[DIGITALASSETID='" + DigitalAssetID + "']/ISCOPYCOMMENT") != null || CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/ISCOPYCOMMENT") != null)
              {
                  // Topic data is requested only when ISCOPYCOMMENT appears either in this asset's
                  // own entry of the COPY document or directly under DIGITALASSETLIST. The same
                  // test later decides whether the topic is rebuilt for the copy.
                  sb_Node.Append("<RELATIONSHIP NAME='DIGITALASSET_TOPIC'>\r\n\t                                                        <RELATIONSHIP NAME='FORUMTOPIC'>\r\n                                                                <SELECTLIST>\r\n\t\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t\t                                                    <FIELDNAME>FORUMID</FIELDNAME>\r\n\t\t\t\t\t                                                    <ALIAS>FORUMID</ALIAS>\r\n\t\t\t\t                                                    </EXPRESSION>\r\n\t\t\t                                                    </SELECTLIST>\r\n                                                            </RELATIONSHIP>\r\n\t                                                        <RELATIONSHIP NAME='TOPICPOST'></RELATIONSHIP>\r\n\t\t                                                </RELATIONSHIP>");
              }
              //<<Subscriber

              sb_Node.Append("</TARGETENTITY></SEARCH>");
              #endregion

              #region "Fetch requested DigitalAsset details"
              // Cleared before the call because it is passed by ref and receives the result XML.
              copydigitalassetsXml = null;
              // Here only a non-null ErrorXML counts as failure. The facet batch searches below
              // also treat an empty result as a failure.
              ErrorXML = OMIObj.GetHierarchialData(sb_Node.ToString(), ref copydigitalassetsXml);

              if (ErrorXML != null)
              {
                  // On failure the error is both appended to the returned collection and logged
                  // against JobDetailsID with the source and target paths, before anything has
                  // been created.
                  ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_DIGITALASSETREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);
                  sb_TempXML.Remove(0, sb_TempXML.Length);
                  sb_TempXML.AppendFormat("DigitalAsset read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);
                  CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_DIGITALASSETREADFAILED", JobDetailsID, sb_TempXML.ToString(), null, null, Welbeza.ErrorType.ErrorDescription);
                  rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
                  return (rootXml);
              }

              // Second query template: selects only DIGITALASSETID and keeps the
              // $AL$FACETRELATIONS$AL$ token. Each batch search replaces that token with a set of
              // facet relation fragments, so no single request carries every relation.
              sb_Node = new StringBuilder();
              sb_Node.Append("<SEARCH>\r\n\t                                        <SESSIONINFO TenantName='" + this.TenantName + "' Language='" + this.Language + "' UserID='" + this.UserID + "' SessionID='" + this.SessionID + "'/>\r\n\t                                        <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>\r\n\t                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                        <TARGETENTITY>\r\n\t\t                                        <FILTERLIST>\r\n\t\t\t                                        <FILTER>\r\n\t\t\t\t                                        <FILTERID>1</FILTERID>\r\n\t\t\t\t                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>\r\n\t\t\t\t                                        <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                        <EXPRESSIONVALUE>" + DigitalAssetID + "</EXPRESSIONVALUE>\r\n\t\t\t\t                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t                                        </FILTER>\r\n\t\t                                        </FILTERLIST>\r\n                                                <SELECTLIST>\r\n\t                                                <EXPRESSION>\r\n\t\t                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>\r\n\t\t                                                <ALIAS>DIGITALASSETID</ALIAS>\r\n\t                                                </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                                $AL$FACETRELATIONS$AL$\r\n\t                                        </TARGETENTITY>\r\n                                        </SEARCH>");


              #region "Added new for searchtimeout issue"

              string strSearchXML = sb_Node.ToString();
              int searchCounter = 0;
              string strRelations = null;
              string strAdditionalInfo = null;
              string searchStrXML = null;
              string searchOutXML = null;
              string aggdigitalassetsXml = null;
              XDocument searchDoc = null;
              XDocument searchDoc1 = null;
              XElement searchRoot1 = null;
              XElement searchNode = null;
              XmlNodeList tempNodes = null;

              // When relationship types are passed, the list actually iterated is every
              // RELATEDFACETTYPECOLLECTION/TYPE under the root of the document those nodes belong
              // to, not the passed list. When none are passed, the empty list is iterated and no
              // facet search runs.
              if (RelationshipTypeNodes.Count > 0)
              {
                  XmlElement firstElem = RelationshipTypeNodes[0].OwnerDocument.DocumentElement;
                  if (firstElem != null)
                      tempNodes = firstElem.SelectNodes("RELATEDFACETTYPECOLLECTION/TYPE");
              }
              else
                  tempNodes = RelationshipTypeNodes;

              // Relation fragments are collected per type and searched in batches of five.
              // Example: with 12 types, searches run after the 5th and 10th types and once more
              // after the loop for the remaining 2, three searches in all.
              foreach (XmlNode relationShipType in tempNodes)
              {
                  searchCounter++;
                  strRelations = null;
                  // strRelations is reset to null first, so a type for which GetRelationsForType
                  // writes nothing adds nothing to the batch.
                  GetRelationsForType(relationShipType, ref strRelations);

                  // Concatenating with null yields an empty string, so after the first type the
                  // accumulator is non-null even when no fragment was produced.
                  strAdditionalInfo += strRelations;

                  // At the 5th, 10th and every later multiple-of-five type, the collected
                  // fragments replace the token and the batch is searched.
                  if (searchCounter % 5 == 0)
                  {
                      searchStrXML = strSearchXML.Replace("$AL$FACETRELATIONS$AL$", strAdditionalInfo);
                      ErrorXML = OMIObj.GetHierarchialData(searchStrXML, ref searchOutXML);
                      // A batch counts as read only when ErrorXML is null or empty and the result
                      // has text. Otherwise the whole copy stops with a read failure.
                      if (String.IsNullOrEmpty(ErrorXML) && !String.IsNullOrEmpty(searchOutXML))
                      {
                          if (String.IsNullOrEmpty(aggdigitalassetsXml))
                          {
                              // The first successful batch is kept as-is, including its
                              // DIGITALASSETCOLLECTION/DIGITALASSET wrapper and its
                              // DIGITALASSETID.
                              aggdigitalassetsXml = searchOutXML;
                          }
                          else
                          {
                              //Adding to 2nd time results element to first time results
                              searchDoc = XDocument.Load(XmlReader.Create(new System.IO.StringReader(searchOutXML)));

                              // The aggregate is reparsed for every later batch and serialized
                              // again afterwards, so its text is rebuilt once per batch.
                              searchDoc1 = XDocument.Load(XmlReader.Create(new System.IO.StringReader(aggdigitalassetsXml)));

                              // Both documents must have a DIGITALASSETCOLLECTION root with a
                              // DIGITALASSET child. Otherwise Element returns null, the chained
                              // call throws, and the catch block takes over.
                              searchRoot1 = searchDoc1.Element("DIGITALASSETCOLLECTION").Element("DIGITALASSET");

                              // Every child of the batch's DIGITALASSET except DIGITALASSETID goes
                              // into the aggregate's DIGITALASSET, so the aggregate keeps one ID
                              // plus the relations of all batches. Each element still has a parent
                              // in searchDoc, so XElement.Add attaches a copy and leaves the
                              // enumerated source untouched.
                              foreach (XElement nd in from i in searchDoc.Element("DIGITALASSETCOLLECTION").Element("DIGITALASSET").Elements() where (i.Name != "DIGITALASSETID") select i)
                              {
                                  searchNode = nd;
                                  searchRoot1.Add(searchNode);
                              }
                              // Written without formatting, which keeps the wrapper tags adjacent,
                              // as the literal text replacements after the loop expect.
                              aggdigitalassetsXml = searchDoc1.ToString(SaveOptions.DisableFormatting);

                          }
                      }
                      else
                      {
                          // A failed batch ends the copy before any create call has been made in
                          // this invocation.
                          ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_DIGITALASSETREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);
                          sb_TempXML.Remove(0, sb_TempXML.Length);
                          sb_TempXML.AppendFormat("DigitalAsset read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);
                          CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_DIGITALASSETREADFAILED", JobDetailsID, sb_TempXML.ToString(), null, null, Welbeza.ErrorType.ErrorDescription);
                          rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
                          return (rootXml);
                      }
                      // Resetting to null rather than to empty lets the check after the loop skip
                      // an extra search when the type count is an exact multiple of five. Example:
                      // 10 types give two searches and no third.
                      searchCounter = 0;
                      strAdditionalInfo = null;
                  }

              }

                  // Searches the last partial batch. It also runs when the final types produced no
                  // fragments, because the accumulator is then an empty string rather than null,
                  // and the token is replaced with nothing.
                  if (strAdditionalInfo != null)
                  {
                      searchStrXML = strSearchXML.Replace("$AL$FACETRELATIONS$AL$", strAdditionalInfo);
                      ErrorXML = OMIObj.GetHierarchialData(searchStrXML, ref searchOutXML);
                      if (String.IsNullOrEmpty(ErrorXML) && !String.IsNullOrEmpty(searchOutXML))
                      {
                          if (String.IsNullOrEmpty(aggdigitalassetsXml))
                          {
                              aggdigitalassetsXml = searchOutXML;
                          }
                          else
                          {
                              //Adding to 2nd time results element to first time results
                              searchDoc = XDocument.Load(XmlReader.Create(new System.IO.StringReader(searchOutXML)));

                              searchDoc1 = XDocument.Load(XmlReader.Create(new System.IO.StringReader(aggdigitalassetsXml)));

                              searchRoot1 = searchDoc1.Element("DIGITALASSETCOLLECTION").Element("DIGITALASSET");

                              foreach (XElement nd in from i in searchDoc.Element("DIGITALASSETCOLLECTION").Element("DIGITALASSET").Elements() where (i.Name != "DIGITALASSETID") select i)
                              {
                                  searchNode = nd;
                                  searchRoot1.Add(searchNode);
                              }
                              aggdigitalassetsXml = searchDoc1.ToString(SaveOptions.DisableFormatting);

                          }
                      }
                      else
                      {
                          ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_DIGITALASSETREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);
                          sb_TempXML.Remove(0, sb_TempXML.Length);
                          sb_TempXML.AppendFormat("DigitalAsset read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);
                          CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_DIGITALASSETREADFAILED", JobDetailsID, sb_TempXML.ToString(), null, null, Welbeza.ErrorType.ErrorDescription);
                          rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
                          return (rootXml);
                      }
                  }


              #endregion


              // Null when there were no relationship types; nothing is then added to the base XML
              // below.
              string childrels = aggdigitalassetsXml;

              #endregion

              #region "Load the DigitalAsset's XML in xml document"
              // Base asset XML from the first query. The facet relations from the batches are
              // grafted into its DIGITALASSET element next.
              copydigitalassetsXMLDoc.LoadXml(copydigitalassetsXml);
              // These three replacements strip the duplicate ID and the collection wrappers so
              // that only relation elements remain as a fragment. They match exact text only, and
              // each removes every occurrence of that text.
              if (string.IsNullOrEmpty(childrels) == false) childrels = childrels.Replace("<DIGITALASSETID>" + DigitalAssetID + "</DIGITALASSETID>", "");
              if (string.IsNullOrEmpty(childrels) == false) childrels = childrels.Replace("<DIGITALASSETCOLLECTION><DIGITALASSET>", "");
              if (string.IsNullOrEmpty(childrels) == false) childrels = childrels.Replace("</DIGITALASSET></DIGITALASSETCOLLECTION>", "");
              // Assigning InnerXml re-parses the combined text, so the fragment must be
              // well-formed as child content of DIGITALASSET.
              copydigitalassetsXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET").InnerXml = copydigitalassetsXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET").InnerXml + childrels;
              // File PATH values under the asset's relations gain a backslash and their FILEID.
              // Example: PATH a\b with FILEID 7 becomes a\b\7. A FILE with a FILEID but no PATH
              // throws into the catch block.
              moreattributeNodes = copydigitalassetsXMLDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/BINDER/FILE");
              foreach (XmlNode file in moreattributeNodes)
              {
                  if (file.SelectSingleNode("FILEID") != null)
                      file.SelectSingleNode("PATH").InnerText = file.SelectSingleNode("PATH").InnerText + "\\" + file.SelectSingleNode("FILEID").InnerText;
              }
              // Same PATH rewrite for files directly under FILESYSTEM. The two patterns match
              // different depths, so no file is extended twice.
              filenodes = copydigitalassetsXMLDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/FILE");
              foreach (XmlNode file in filenodes)
              {
                  if (file.SelectSingleNode("FILEID") != null)
                      file.SelectSingleNode("PATH").InnerText = file.SelectSingleNode("PATH").InnerText + "\\" + file.SelectSingleNode("FILEID").InnerText;
              }

              // The top-level call takes the display name from the fetched asset. Child calls keep
              // the name they were given and pass it on unchanged, so messages at every depth name
              // the top-level asset. Example: copying A, whose child B has child C, the calls for
              // B and C both report A.
              if (IsParentDigitalAsset)
                  ParentDigitalAssetName = copydigitalassetsXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").InnerText;
              #endregion

              #region "Remove unwanted nodes"
              //> 1. Primary key related nodes

              foreach (XmlNode typenode in RelationshipTypeNodes)
              {
                // Each passed relationship type must carry a RelationshipName attribute and a
                // PRIMARYKEY child, or this throws into the catch block. This loop uses the passed
                // list itself, not the TYPE list the facet search iterated.
                Facet_RelationshipTypeName = typenode.Attributes.GetNamedItem("RelationshipName").Value;
                RelationPrimaryKey = typenode.SelectSingleNode("PRIMARYKEY").InnerText;
                CommonFunctions.RemovePrimaryKeyNodes(RelationPrimaryKey, Facet_RelationshipTypeName, copydigitalassetsXMLDoc);
              }

              //< 1. Primary key related nodes

              DigitalAssetNode = copydigitalassetsXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
              // SectionPath is only null or empty here when the section relation was requested above. The
              // relation is read for messages and then dropped, because the target section is
              // added below instead.
              if (string.IsNullOrEmpty(SectionPath))
              {
                  // A missing SECTION_DIGITALASSET, SECTIONID or PATH makes these reads throw,
                  // which ends in the catch block.
                  Section_DigitalAssetNode = DigitalAssetNode.SelectSingleNode("SECTION_DIGITALASSET");
                  SectionId = Section_DigitalAssetNode.SelectSingleNode("SECTION/SECTIONID").InnerText;
                  SectionPath = Section_DigitalAssetNode.SelectSingleNode("SECTION/PATH").InnerText;
                  DigitalAssetNode.RemoveChild(Section_DigitalAssetNode);
              }
              #endregion

              #region "Fetch child asset details"
              // A separate DigitalAsset instance serves links: it reads the linked assets here and
              // rewrites link relations after the revision is nested.
              LinkDigitalAssetObj = new DigitalAsset(UserID, Language, TenantName);

              // Must run while DIGITALASSETID is still in the node, because the ID is read through
              // the given DIGITALASSET/DIGITALASSETID path. The ID element is removed only
              // afterwards.
              ErrorXML = LinkDigitalAssetObj.GetLinkedAssets(DigitalAssetNode.OuterXml, "DIGITALASSET/DIGITALASSETID", ref linkedassetsXml);

              // Unlike the query failures above, this failure also logs ErrorXML and the source
              // and target paths as additional info.
              if (ErrorXML != null)
              {
                  strdict_AdditionalInfo.Clear();
                  strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                  strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

                  ErrorXmlCollectionObj.AppendError("DAMENGINE_DIGITALASSET_LINKEDASSETSREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);
                  sb_TempXML.Remove(0, sb_TempXML.Length);
                  sb_TempXML.AppendFormat("DigitalAsset's link read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);
                  CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_COPY_LINKEDASSETSREADFAILED", JobDetailsID, sb_TempXML.ToString(), ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.ErrorDescription);
                  rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
                  return (rootXml);
              }


              // A null or empty result leaves the navigator null, which skips the link rewrite.
              if (!string.IsNullOrEmpty(linkedassetsXml))
              {

                  // Read-only XPath view of the linked assets, handed to the link rewrite step
                  // further down.
                  linkDocument = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(linkedassetsXml));
                  linkDocumentNavigator = linkDocument.CreateNavigator();
              }

              #endregion

              #region "Remove un-necessary metadata/attributes"

              //Removing other nodes
              DigitalAssetIDNode = DigitalAssetNode.SelectSingleNode("DIGITALASSETID");
              // The current revision ID is read before its relation is removed, because it selects
              // the revision fetched by the search further down. An asset without a current
              // revision throws here.
              CurrentContentRevisionNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION");
              currentContentRevisionID = CurrentContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
              // After this, the submitted XML carries neither the source ID nor the source
              // revision relation. Revision data comes back later inside
              // DIGITALASSET_CONTENTREVISION.
              DigitalAssetNode.RemoveChild(CurrentContentRevisionNode.ParentNode);
              DigitalAssetNode.RemoveChild(DigitalAssetIDNode);
              
              // Usage counters are reset on the copy: the download count and the three rating
              // fields become 0 and NEXTVERSIONNUMBER is removed. Each is handled only if present.
              moreattributeNode = DigitalAssetNode.SelectSingleNode("DOWNLOADCOUNT");
              if (moreattributeNode != null) { moreattributeNode.InnerText = "0";  }
              
              moreattributeNode = DigitalAssetNode.SelectSingleNode("NEXTVERSIONNUMBER");              
              if (moreattributeNode != null) { DigitalAssetNode.RemoveChild(moreattributeNode); }

              attributeNode = DigitalAssetNode.SelectSingleNode("AVERAGERATING");
              if (attributeNode != null) { attributeNode.InnerText = "0"; }

              attributeNode = DigitalAssetNode.SelectSingleNode("TOTALRATING");
              if (attributeNode != null) { attributeNode.InnerText = "0"; }

              attributeNode = DigitalAssetNode.SelectSingleNode("NOOFUSERRATEDTHISASSET");
              if (attributeNode != null) { attributeNode.InnerText = "0"; }

              // Places the copy under the target section through a relation element marked
              // PARENTID=TRUE whose text is TargetSectionID.
              tempChildNode = copydigitalassetsXMLDoc.CreateElement("SECTION_DIGITALASSET");
              ((XmlElement)tempChildNode).SetAttribute("TYPE", "RELATION");
              ((XmlElement)tempChildNode).SetAttribute("PARENTID", "TRUE");
              tempChildNode.InnerText = TargetSectionID;
              DigitalAssetNode.AppendChild(tempChildNode);

              // Each of the four user relations is flattened the same way: read USER/USERID,
              // append a new relation node holding only that ID, then remove the expanded node. A
              // relation without USER/USERID throws into the catch block.
              tempChildNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_LOCKEDBY");
              if (tempChildNode != null)
              {
                  XmlNode innernode1;
                  innernode1 = tempChildNode.SelectSingleNode("USER/USERID");
                  XmlNode tempChildNode2;
                  tempChildNode2 = copydigitalassetsXMLDoc.CreateElement("DIGITALASSET_LOCKEDBY");
                  ((XmlElement)tempChildNode2).SetAttribute("TYPE", "RELATION");
                  tempChildNode2.InnerText = innernode1.InnerText;
                  DigitalAssetNode.AppendChild(tempChildNode2);
                  DigitalAssetNode.RemoveChild(tempChildNode);
                  tempChildNode2 = null;
                  innernode1 = null;
              }

              tempChildNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_FROZENBY");
              if (tempChildNode != null)
              {
                  XmlNode innernode;
                  innernode = tempChildNode.SelectSingleNode("USER/USERID");
                  XmlNode tempChildNode2;
                  tempChildNode2 = copydigitalassetsXMLDoc.CreateElement("DIGITALASSET_FROZENBY");
                  ((XmlElement)tempChildNode2).SetAttribute("TYPE", "RELATION");
                  tempChildNode2.InnerText = innernode.InnerText;
                  DigitalAssetNode.AppendChild(tempChildNode2);
                  DigitalAssetNode.RemoveChild(tempChildNode);
                  tempChildNode2 = null;
                  innernode = null;
              }

              tempChildNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_EXPIREDBY");
              if (tempChildNode != null)
              {
                  XmlNode innernode;
                  innernode = tempChildNode.SelectSingleNode("USER/USERID");
                  XmlNode tempChildNode2;
                  tempChildNode2 = copydigitalassetsXMLDoc.CreateElement("DIGITALASSET_EXPIREDBY");
                  ((XmlElement)tempChildNode2).SetAttribute("TYPE", "RELATION");
                  tempChildNode2.InnerText = innernode.InnerText;
                  DigitalAssetNode.AppendChild(tempChildNode2);
                  DigitalAssetNode.RemoveChild(tempChildNode);
              }

              tempChildNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_REVIVEDBY");
              if (tempChildNode != null)
              {
                  XmlNode innernode;
                  innernode = tempChildNode.SelectSingleNode("USER/USERID");
                  XmlNode tempChildNode2;
                  tempChildNode2 = copydigitalassetsXMLDoc.CreateElement("DIGITALASSET_REVIVEDBY");
                  ((XmlElement)tempChildNode2).SetAttribute("TYPE", "RELATION");
                  tempChildNode2.InnerText = innernode.InnerText;
                  DigitalAssetNode.AppendChild(tempChildNode2);
                  DigitalAssetNode.RemoveChild(tempChildNode);
              }


              //Adding content revision master 
              if (ParentContentRevisionID != null)
              {
                  // Set only when a child asset is being copied. It links the copy to the new
                  // revision the parent read from its own create result before recursing.
                  tempChildNode = copydigitalassetsXMLDoc.CreateElement("CONTENTREVISION_CHILDASSET");
                  ((XmlElement)tempChildNode).SetAttribute("TYPE", "RELATION");
                  ((XmlElement)tempChildNode).SetAttribute("PARENTID", "TRUE");
                  tempChildNode.InnerText = ParentContentRevisionID;
                  DigitalAssetNode.AppendChild(tempChildNode);
              }

              // Empty relation that receives the fetched revision XML further down. It is already
              // appended, so it sits in the node before the link rewrite runs.
              relationnode = copydigitalassetsXMLDoc.CreateElement("DIGITALASSET_CONTENTREVISION");
              ((XmlElement)relationnode).SetAttribute("TYPE", "RELATION");
              DigitalAssetNode.AppendChild(relationnode);

              // Reads at most one source revision, matching both this asset and the current
              // revision ID, with all its fields, the listed rendition fields and the IDs of child
              // assets linked to it.
              SearchObj = new SearchHelper(UserID, Language, TenantName);
              SearchObj.SearchAllFacets = false;
              SearchObj.MaxResultSize = 1;
              SearchObj.Init("CONTENTREVISION", "ENTITY");
              SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
              SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", currentContentRevisionID, false, "CONTENTREVISION");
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
              SearchObj.AddFields("ENTITY", "ACTUALFILE", "CONTENTREVISION.CONTENTREVISION_RENDITION");
              SearchObj.AddFields("ENTITY", "DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
              searchOutXML = null;
              ErrorXML = SearchObj.DoSearch(ref searchOutXML);

              if (ErrorXML != null)
              {
                  ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);
                  strdict_AdditionalInfo.Clear();
                  strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                  strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                  sb_TempXML.Remove(0, sb_TempXML.Length);
                  sb_TempXML.AppendFormat("Content Revision read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);
                  CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_CONTENTREVISIONREADFAILED", JobDetailsID, sb_TempXML.ToString(), null, strdict_AdditionalInfo, Welbeza.ErrorType.ErrorDescription);
                  rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
                  return (rootXml);
              }

              // The revision result lives in a separate document, so it is moved into the copy
              // document later as text. XmlDocument nodes cannot be appended across documents
              // without importing them.
              digitalassetsXMLDoc = new XmlDocument();

              digitalassetsXMLDoc.LoadXml(searchOutXML);
              sb_SearchXML.Remove(0, sb_SearchXML.Length);
              // The ID is inserted unquoted, so for a numeric ID the predicate compares as a
              // number. If nothing matches, contentrevisionnode is null and the next line throws
              // into the catch block.
              sb_SearchXML.AppendFormat("CONTENTREVISIONCOLLECTION/CONTENTREVISION[CONTENTREVISIONID={0}]", currentContentRevisionID);
              XmlNode contentrevisionnode = digitalassetsXMLDoc.SelectSingleNode(sb_SearchXML.ToString());			  

              // The copied revision keeps neither its ID nor its VERSIONNUMBER.
              contentrevisionnode.RemoveChild(contentrevisionnode.SelectSingleNode("CONTENTREVISIONID"));
              
              moreattributeNode = contentrevisionnode.SelectSingleNode("VERSIONNUMBER");
              if (moreattributeNode != null) contentrevisionnode.RemoveChild(moreattributeNode);

              // Each rendition loses its ASSETRENDITIONID. Its file node gets Operation=Copy,
              // MountPoint set to the target MOUNTPOINT, OnMediaServer TRUE or FALSE from the
              // vault, and the same PATH plus FILEID rewrite as the asset files.
              nodesrenditionList = contentrevisionnode.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION");
              foreach (XmlNode rendition in nodesrenditionList)
              {
                  rendition.RemoveChild(rendition.SelectSingleNode("ASSETRENDITIONID"));
                  filesystemnode = rendition.SelectSingleNode("FILESYSTEM/FILE");
                  if (filesystemnode != null)
                  {
                      ((XmlElement)filesystemnode).SetAttribute("Operation", "Copy");
                      ((XmlElement)filesystemnode).SetAttribute("MountPoint", markPath);
                      if (OnMediaServer) ((XmlElement)filesystemnode).SetAttribute("OnMediaServer", "TRUE"); else ((XmlElement)filesystemnode).SetAttribute("OnMediaServer", "FALSE");

                      if (filesystemnode.SelectSingleNode("FILEID") != null)
                          filesystemnode.SelectSingleNode("PATH").InnerText = filesystemnode.SelectSingleNode("PATH").InnerText + "\\" + filesystemnode.SelectSingleNode("FILEID").InnerText;
                  }
              }

              // Child IDs are taken from a deep clone of CONTENTREVISION_CHILDASSET, and the
              // original is removed, so the submitted revision has no links to the source's
              // children. Each child is copied after the parent exists and is linked to the new
              // revision through ParentContentRevisionID.
              if (contentrevisionnode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID").Count > 0)
              {
                  childAssetParentNode = contentrevisionnode.SelectSingleNode("CONTENTREVISION_CHILDASSET").CloneNode(true);
                  ChildAssetIDNodes = childAssetParentNode.SelectNodes("DIGITALASSET/DIGITALASSETID");
                  contentrevisionnode.RemoveChild(contentrevisionnode.SelectSingleNode("CONTENTREVISION_CHILDASSET"));
              }
              //Earlier Search/alias-Name was given as Name of Master. So changes happened at Service level to relationship name as Name rather than actual Relationsip name. ie., DIGITALASSET_CURRENTREVISION as Name.
              //For Digital Assets having >55 Contenthistory Service gave searchtimeout requirements issues
              relationnode.InnerXml = contentrevisionnode.OuterXml;
              #endregion

              #region "Update Links for Copy"

              //> 7. Update links for the DigitalAsset
              if (linkDocumentNavigator != null)
              {
                  // Rewrites the copy's link relations from the linked-asset data read earlier,
                  // given the source asset ID. A failure stops the copy before creation.
                  ErrorXML = LinkDigitalAssetObj.GetRelshipNodeForDigitalAsset_LinkAsset(copydigitalassetsXMLDoc, DigitalAssetNode, DigitalAssetID, linkDocumentNavigator);
                  if (ErrorXML != null)
                  {
                      strdict_AdditionalInfo.Clear();
                      strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                      strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                      sb_TempXML.Remove(0, sb_TempXML.Length);
                      sb_TempXML.AppendFormat("Failed to link the DigitalAsset(s).Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);
                      CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_LINKEDASSETSRELSHIPNODECREATIONFAILED", JobDetailsID, sb_TempXML.ToString(), null, strdict_AdditionalInfo, Welbeza.ErrorType.ErrorDescription);

                      ErrorXmlCollectionObj.AppendError("DAMENGINE_DIGITALASSET_COPY_LINKEDASSETSRELSHIPNODECREATIONFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);
                      rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
                      return (rootXml);
                  }
              }
              //< 7. Update links for the DigitalAsset

              #endregion


              #region "Create the copy XML for exisiting DigitalAsset"
              copydigitalassetsXml = DigitalAssetNode.OuterXml;

              // Timestamps are removed from the asset and from its nested revision, so the copy is
              // not submitted with the source's catalog, creation, update or modification dates.
              XmlNode DateNode;
              DateNode = DigitalAssetNode.SelectSingleNode("DATECATALOGED");
              if (DateNode != null) { DateNode.ParentNode.RemoveChild(DateNode); }

              DateNode = DigitalAssetNode.SelectSingleNode("CREATEDON");
              if (DateNode != null) { DateNode.ParentNode.RemoveChild(DateNode); }

              DateNode = DigitalAssetNode.SelectSingleNode("LASTUPDATEDON");
              if (DateNode != null) { DateNode.ParentNode.RemoveChild(DateNode); }            


              DateNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/CONTENTREVISION/DATECREATED");
              if (DateNode != null) { DateNode.ParentNode.RemoveChild(DateNode);  }


              DateNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/CONTENTREVISION/MODIFIEDON");
              if (DateNode != null) { DateNode.ParentNode.RemoveChild(DateNode); }


              

              //>Topic-Subscriber
              if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET" + "[DIGITALASSETID='" + DigitalAssetID + "']/ISCOPYCOMMENT") != null || CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/ISCOPYCOMMENT") != null)                                                 
              {
                  // TopicID stays 0 unless a topic relation exists; in that case UniqueID.Read
                  // fills it with the ID given to the copied topic.
                  ulong TopicID = 0;
                  string TopicForumID = null;

                  // Builds a replacement topic. TOPIC is copied as text into a new
                  // DIGITALASSET_TOPIC relation and its TOPICID is replaced. The expanded
                  // FORUMTOPIC becomes a flat relation holding the forum ID, and each post loses
                  // POSTID. A topic without FORUM/FORUMID or TOPICID throws into the catch block.
                  tempChildNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_TOPIC");
                  if (tempChildNode != null)
                  {
                     Welbeza.UniqueID.Read(ref  TopicID);

                     TopicForumID = tempChildNode.SelectSingleNode("TOPIC/FORUMTOPIC/FORUM/FORUMID").InnerText;

                      XmlNode tempChildNode2;
                      tempChildNode2 = copydigitalassetsXMLDoc.CreateElement("DIGITALASSET_TOPIC"); 
                      ((XmlElement)tempChildNode2).SetAttribute("TYPE", "RELATION");                      
                      // Copying through OuterXml puts the TOPIC subtree into the new element while
                      // the original node stays where it is until it is removed at the end.
                      tempChildNode2.InnerXml = tempChildNode.SelectSingleNode("TOPIC").OuterXml;
                      tempChildNode2.SelectSingleNode("TOPIC/TOPICID").InnerText = TopicID.ToString();

                      //Release - Not required further
                      tempChildNode2.SelectSingleNode("TOPIC/FORUMTOPIC").ParentNode.RemoveChild(tempChildNode2.SelectSingleNode("TOPIC/FORUMTOPIC"));
                      // The flat FORUMTOPIC is written as markup text with TYPE=RELATION.
                      // Assigning InnerXml re-parses the whole TOPIC content.
                      tempChildNode2.SelectSingleNode("TOPIC").InnerXml = tempChildNode2.SelectSingleNode("TOPIC").InnerXml + "<FORUMTOPIC TYPE=\"RELATION\">" + TopicForumID + "</FORUMTOPIC>";

                      // TOPICPOST is marked as a relation only when it actually contains posts.
                      if (tempChildNode2.SelectNodes("TOPIC/TOPICPOST/POST").Count > 0) ((XmlElement)tempChildNode2.SelectSingleNode("TOPIC/TOPICPOST")).SetAttribute("TYPE", "RELATION");

                      foreach (XmlNode licensenode in tempChildNode2.SelectNodes("TOPIC/TOPICPOST/POST"))
                      {
                          licensenode.SelectSingleNode("POSTID").ParentNode.RemoveChild(licensenode.SelectSingleNode("POSTID"));                        
                      }  

                    // Post file PATH values get their FILEID appended, as was done for the asset's
                    // files.
                    moreattributeNodes = tempChildNode2.SelectNodes("TOPIC/TOPICPOST/POST/FILESYSTEM/BINDER/FILE");
                      foreach (XmlNode file in moreattributeNodes)
                      {
                          if (file.SelectSingleNode("FILEID") != null)
                              file.SelectSingleNode("PATH").InnerText = file.SelectSingleNode("PATH").InnerText + "\\"+file.SelectSingleNode("FILEID").InnerText;
                      }
                      DigitalAssetNode.AppendChild(tempChildNode2);

                      DigitalAssetNode.RemoveChild(tempChildNode);
                  }
                   
              }
              //<Topic-Subscriber            
              if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET" + "[DIGITALASSETID='" + DigitalAssetID + "']/EXCLUDERELATION") != null)
                  strExcludeRelationships = CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET" + "[DIGITALASSETID='" + DigitalAssetID + "']/EXCLUDERELATION").InnerText.Split(anotherArray, StringSplitOptions.RemoveEmptyEntries);
              else if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/EXCLUDERELATION") != null)
                  strExcludeRelationships = CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/EXCLUDERELATION").InnerText.Split(anotherArray, StringSplitOptions.RemoveEmptyEntries);
              // The asset's own EXCLUDERELATION entry takes precedence over the list-wide one, and
              // empty entries are dropped by the split. Each name is evaluated as an XPath
              // relative to the asset node, and its first match is removed. Example: "A,,B"
              // removes the first A and the first B child.
              if (strExcludeRelationships != null && strExcludeRelationships.Length > 0)
              {
                  foreach (string s in strExcludeRelationships)
                  {
                      if (DigitalAssetNode.SelectSingleNode(s) != null)
                          DigitalAssetNode.RemoveChild(DigitalAssetNode.SelectSingleNode(s));
                  }
              }

              // Extra XML from the COPY document is appended to the asset. A matching per-asset
              // entry adds its inner XML minus the text of its DIGITALASSETID element. Otherwise
              // the inner XML of the first DIGITALASSET entry in the list, if any, is added
              // unchanged.
              if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET" + "[DIGITALASSETID='" + DigitalAssetID + "']/DIGITALASSETID") != null)
                  DigitalAssetNode.InnerXml = DigitalAssetNode.InnerXml + CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET" + "[DIGITALASSETID='" + DigitalAssetID + "']").InnerXml.Replace(CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET" + "[DIGITALASSETID='" + DigitalAssetID + "']/DIGITALASSETID").OuterXml, "");
              else
              {
                  if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET") != null)
                      DigitalAssetNode.InnerXml = DigitalAssetNode.InnerXml + CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET").InnerXml;
              }

              // The final XML is taken only now, after topics, exclusions and extras are applied,
              // and it replaces the value captured before the date removal.
              copydigitalassetsXml = DigitalAssetNode.OuterXml;
              // On success the code reads the new revision ID from the XML returned through the
              // ref argument.
              ErrorXML = DigitalAssetObj.CreateDigitalAsset(IsVersoningEnabled, ref copydigitalassetsXml);

              if (ErrorXML == null)
              {
                  copydigitalassetsXMLDoc.LoadXml(copydigitalassetsXml);
                  //> Recall child asset copy if any child exist
                  ParentContentRevisionID = copydigitalassetsXMLDoc.SelectSingleNode("*/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                  // Children are copied only after the parent is created. Each recursive call runs
                  // with versioning off, IsParentDigitalAsset false and the new revision ID as
                  // ParentContentRevisionID. That call fetches its own revision's children, so
                  // grandchildren are copied as well.
                  if (ChildAssetIDNodes!=null)
                  {
                      foreach (XmlNode ChildAssetIDNode in ChildAssetIDNodes)
                      {
                          // A failing child neither stops the loop nor undoes the parent. Its
                          // error collection is appended here, and the remaining children are
                          // still attempted.
                          ErrorXML = CopyDigitalAssetAlongWithChildAsset(false, ParentDigitalAssetID, ParentDigitalAssetName, ChildAssetIDNode.InnerText, false, ParentContentRevisionID, TargetSectionID, TargetSectionPath, TargetVaultNode, SectionPath, JobDetailsID, FromCopySection, RelationshipTypeNodes, ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
                          if (ErrorXML != null)
                          {
                              ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETSFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);
                              //No need to log it. As it just flow the exception in sent one, it will get logged in the current method level in the last else
                          }
                      }
                  }
              }
              else
              {
                  sb_TempXML.Remove(0, sb_TempXML.Length);
                  // A top-level failure reports the asset name. A child failure also names the
                  // child and uses the child-specific error code.
                  if (IsParentDigitalAsset)
                  {
                      //Source Section: ABCD Target Section: ABCD/parentsection/childsection DigitalAsset: ABC.PNG

                      sb_TempXML.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}", SectionPath, TargetSectionPath, ParentDigitalAssetName);
                      // FormExtraInformationNode fills CommonFunctionsObj.ExtraInformationNode,
                      // which the AppendError call reads next, so the two calls must stay in this
                      // order.
                      CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetName, DigitalAssetNode.SelectSingleNode("NAME").InnerText, (sb_TempXML.ToString()));
                      strdict_AdditionalInfo.Clear();
                      strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                      strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                      strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                      ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETSFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                      CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYDIGITALASSETSFAILED", JobDetailsID, sb_TempXML.ToString(), ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.ErrorDescription);
                  }
                  else
                  {
                      // Reads the first NAME child of the node that was submitted. A node without
                      // NAME throws into the catch block.
                      sb_TempXML.AppendFormat("Error occured while copying child DigitalAsset.Source Section: {0} Target Section: {1} DigitalAsset: {2} ChildAsset: {3}", SectionPath, TargetSectionPath, ParentDigitalAssetName, DigitalAssetNode.SelectSingleNode("NAME").InnerText);
                      CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetName, DigitalAssetNode.SelectSingleNode("NAME").InnerText, (sb_TempXML.ToString()));
                      strdict_AdditionalInfo.Clear();
                      strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                      strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                      strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                      strdict_AdditionalInfo.Add("CHILDDIGITALASSETNAME", DigitalAssetNode.SelectSingleNode("NAME").InnerText);
                      ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_COPYCHILDDIGITALASSETSFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                      CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYCHILDDIGITALASSETSFAILED", JobDetailsID, sb_TempXML.ToString(), ErrorXML, strdict_AdditionalInfo, Welbeza.ErrorType.ErrorDescription);
                  }
              }
              #endregion
          }
          catch (Exception e)
          {
              // Any exception in the body, such as a null node where an expected element is
              // missing, a bad ONMEDIASERVER value or malformed XML, is logged as a system
              // exception and returned as an error collection instead of propagating.
              strdict_AdditionalInfo.Clear();
              strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", e.Message);
              sb_TempXML.Remove(0, sb_TempXML.Length);
              sb_TempXML.AppendFormat("Exception thrown while copying DigitalAssets. Message : {0}", e.Message);
              CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, sb_TempXML.ToString(), null, strdict_AdditionalInfo, Welbeza.ErrorType.SystemException);
              ErrorXmlCollectionObj.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", e, null);
              rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
              return (rootXml);
          }
          // Reached after a create attempt, whether it succeeded or not. The collection holds any
          // create or child-copy errors appended above.
          rootXml = ErrorXmlCollectionObj.ErrorCollectionXML;
          return (rootXml);
      }
    }
}
