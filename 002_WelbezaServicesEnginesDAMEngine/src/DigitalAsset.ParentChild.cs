/*
 * Removes a set of child assets from a parent digital asset and returns the engine's accumulated
 * error collection XML. It first searches for the section linked to the parent and stops unless
 * the current user has modify permission under that section's security policy. It then reads the
 * parent's current content revision and its child assets. Next it queues, for each requested
 * child, an update that clears the child's ISCHILD flag and a removal of the revision-to-child
 * relation. It runs the whole queue in a single Execute call. The queue, search helper, operation
 * and error objects are instance fields that this method replaces as it goes.
 */
#region Using

using System;
using System.Xml;
//using MessageBoardEngine.Util;
//using Welbeza.OM.SchemaGeneratorService;
//using Welbeza.OM.SchemaGeneratorService.Proxy;

using Welbeza;
using Welbeza.Diagnostic;
using Welbeza.Framework;
//using Welbeza.DirectoryEngine.Proxy;
//using Welbeza.SubscriptionEngine.Proxy;
//using Welbeza.InfrastructureEngine.Proxy;
//using Welbeza.UGMEngine.Proxy;
//using Welbeza.TMSEngine.Proxy;
//using Welbeza.DAMEngine.Proxy;
//using Welbeza.ALCommon;
//using Welbeza.Services.Plugin;
//using Welbeza.AuditsEngine.Proxy;
using Welbeza.Services.Engines.MessageBoardEngine;
using System.Configuration.Provider;
//using Interop.MEDIAPROCESSORWRAPPERLib;
//using Welbeza.InfrastructureEngine.XMLRenderer;
using System.Linq;
//using Welbeza.ALCommonExtension;
//using Welbeza.NotificationEngine.Proxy;

#endregion
namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class deals with Asset functionalities at welbeza.
    /// </summary>
    public partial class DigitalAsset : ALBaseEngine
    {
        #region Methods

        #region Internal Methods

        #region DisAssociateParentChild

        /// <summary>
        /// This method is used to disassociate the given child assets from the parent asset
        /// </summary>
        public string DisAssociateParentChild(ulong ParentAssetID,string ChildAssetIDListXML)
        {
            string strErrors = null;
            XmlDocument ChildAssetIdListXMLDoc = null;
            XmlNodeList childAssetIdNodeList = null;
            XmlDocument sectionOutputXmlDoc = null;
            string sectionXML = null;
            XmlNode sectionSecurityPolicyNode = null;
            XmlNode sectionOwnerNode = null;
            XmlDocument operationOutputXMLDoc = null;
            XmlNode entityNode = null;
            XmlNode digitalAssetIDNode = null;
            XmlNode isChildNode = null;
            XmlDocument currentContentRevisionOutputXMLDoc = null;
            string currentContentRevisionXML = null;
            XmlNode currentContentRevisionNode = null;
            string currentContentRevisionID = null;
            XmlNodeList childAssetNodeList = null;

            try
            {
                // A fresh queue is created on every call, so no operations are left over from
                // earlier calls; everything added below runs together in one Execute.
                QMQueueObj = new OperationQueue(true);
                operationOutputXMLDoc = new XmlDocument();

                #region Read the security

                // MaxResultSize of 1 with an ascending SECTIONID sort means only the
                // lowest-numbered section linked to the parent is used for the permission check.
                SearchObj = new SearchHelper(UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ParentAssetID.ToString(), false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("USERID","SECTION.SECTION_OWNER");
              
                sectionXML = null;
                // DoSearch fills sectionXML through the ref argument and returns non-null error
                // XML on failure; that error is wrapped as a section read failure and returned at
                // once.
                ErrorXML = SearchObj.DoSearch(ref sectionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "DisAssociateParentChild", null, ErrorXML);
                    strErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrors;
                }

                sectionOutputXmlDoc = new XmlDocument();
                sectionOutputXmlDoc.LoadXml(sectionXML);
                // Both paths read the first SECTION in the result, matching the single-row search
                // above.
                sectionSecurityPolicyNode = sectionOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                sectionOwnerNode = sectionOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
              
                // A missing owner or a missing security policy is reported as its own error, and
                // both stop the method before any change is queued.
                if (sectionOwnerNode != null)
                {
                    if (sectionSecurityPolicyNode != null)
                    {
                        //Check whether current user is having the required permission
                        if (!SectionObj.IsAccessAllowed(sectionOwnerNode.InnerText, sectionSecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                        {
                            // The modify permission is checked against the section owner and the
                            // policy's POLICYDETAILS inner XML; a refusal returns before any
                            // change is queued.
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", this.GetType().ToString(), "DisAssociateParentChild", null, null);
                            strErrors = ALEngineErrorObj.ErrorCollectionXML;
                            return strErrors;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "DisAssociateParentChild", null, null);
                        strErrors = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrors;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "DisAssociateParentChild", null, null);
                    strErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrors;
                }
                #endregion  Read the security

                #region Read current content revision
                // A new SearchHelper replaces the section search, so no filters or fields carry
                // over from the security read.
                SearchObj = new SearchHelper(UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                // The filter follows the parent's current-revision relation, so only the revision
                // that is current now is read, together with its linked child assets.
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ParentAssetID.ToString(), false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
				SearchObj.AddFields("CONTENTREVISIONID","CONTENTREVISION");
				SearchObj.AddFields("DIGITALASSETID","CONTENTREVISION.CONTENTREVISION_CHILDASSET");

                currentContentRevisionXML = null;
                ErrorXML = SearchObj.DoSearch(ref currentContentRevisionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CURRENTCONTENTREVISIONREADFAILED", this.GetType().ToString(), "DisAssociateParentChild", null, ErrorXML);
                    strErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrors;
                }

                currentContentRevisionOutputXMLDoc = new XmlDocument();
                currentContentRevisionOutputXMLDoc.LoadXml(currentContentRevisionXML);
                currentContentRevisionNode = currentContentRevisionOutputXMLDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");

                if (currentContentRevisionNode != null)
                {
                    // This revision ID is the container passed to every REMOVEASSOCIATIONS
                    // operation below.
                    currentContentRevisionID = currentContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    // The parent's existing children are kept only for the count comparison after
                    // the loop.
                    childAssetNodeList = currentContentRevisionNode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET");
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "DisAssociateParentChild", null, null);
                    strErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrors;
                }
                #endregion Read current content revision

                ChildAssetIdListXMLDoc = new XmlDocument();
                // A malformed input string throws here and ends in the catch block;
                // "//DIGITALASSETID" matches those elements at any depth in the input.
                ChildAssetIdListXMLDoc.LoadXml(ChildAssetIDListXML);
                childAssetIdNodeList = ChildAssetIdListXMLDoc.SelectNodes("//DIGITALASSETID");
                // One element is built once and reused. Each operation stores OuterXml as a string
                // when it is added, so changing the ID text on the next pass does not alter
                // operations already queued. Example payload:
                // <DIGITALASSET><DIGITALASSETID>42</DIGITALASSETID><ISCHILD>0</ISCHILD></DIGITALASSET>.
                entityNode = operationOutputXMLDoc.CreateElement("DIGITALASSET");
                digitalAssetIDNode = operationOutputXMLDoc.CreateElement("DIGITALASSETID");
                entityNode.AppendChild(digitalAssetIDNode);
                isChildNode = operationOutputXMLDoc.CreateElement("ISCHILD");
                isChildNode.InnerText = "0" ;
                entityNode.AppendChild(isChildNode);
                foreach (XmlNode childAssetIDNode in  childAssetIdNodeList)
                {
                    digitalAssetIDNode.InnerText = childAssetIDNode.InnerText;
                    // Two operations are queued per child, in this order: clear the child's
                    // ISCHILD flag, then remove its link from the current revision.
                    OperObj = new Operation("ENTITY", "UPDATEDATA");
                    OperObj.AddParameter("INPUTXML", entityNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);

                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID",currentContentRevisionID);
                    OperObj.AddParameter("CONTAINSID", childAssetIDNode.InnerText);
                    OperObj.AddParameter("RELATIONSHIPNAME","CONTENTREVISION_CHILDASSET");
                    QMQueueObj.AddOperation(OperObj);
                }

                // Only the counts are compared, not the IDs. If the parent has 3 children and 3
                // IDs are passed, the parent's HASCHILDS flag is cleared. If 2 IDs are passed, the
                // parent is left unchanged.
                if (childAssetNodeList.Count == childAssetIdNodeList.Count)
                {
                    // The same element is reshaped for the parent: ISCHILD is swapped for
                    // HASCHILDS=0 and the ID is set to ParentAssetID.
                    entityNode.RemoveChild(entityNode.SelectSingleNode("ISCHILD"));
                    isChildNode = operationOutputXMLDoc.CreateElement("HASCHILDS");
                    isChildNode.InnerText = "0";
                    entityNode.AppendChild(isChildNode);
                    digitalAssetIDNode.InnerText = ParentAssetID.ToString();
                    OperObj = new Operation("ENTITY", "UPDATEDATA");
                    OperObj.AddParameter("INPUTXML", entityNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }

                // With an empty input list nothing is executed. This holds even when the parent
                // also has no children and a HASCHILDS update was queued above, since 0 equals 0.
                if (childAssetIdNodeList.Count > 0)
                {
                    OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                    OperationXML = QMQueueObj.Xml;
                    // The queue's XML is passed by ref. A non-null return is added to the
                    // collection as a disassociation failure, and control still reaches the final
                    // return.
                    ErrorXML = OMIObj.Execute(ref OperationXML);
                    if (ErrorXML != null)
                    {
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_FAILEDTODISASSOCIATEPARENTCHILD", this.GetType().ToString(), "DisAssociateParentChild", null, ErrorXML);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, including an XML parse error from the LoadXml calls, is recorded
                // in the collection. Its exception XML is logged for the tenant, and the method
                // then returns the collection rather than the logged text.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_FAILEDTODISASSOCIATEPARENTCHILD", this.GetType().ToString(), "DisAssociateParentChild", ex, null);
                strErrors = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, strErrors);
                strErrors = ALEngineErrorObj.ErrorCollectionXML;
                return strErrors;
            }


            // On the normal path the caller gets whatever the error collection holds, including
            // any Execute failure appended above.
            return ALEngineErrorObj.ErrorCollectionXML ;
        }
        #endregion DisAssociateParentChild

        #endregion Internal Methods

        #endregion
    }
}
