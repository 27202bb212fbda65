/*
 * Two operations on digital assets, each reporting failures as an error-collection XML string.
 * UnMarkAsSourceAssetForLink searches for the current user's cart, then queues and executes one
 * RELATION REMOVEASSOCIATIONS operation that drops an asset from that cart's
 * CART_ASSETMARKEDFORLINK relationship. MarkDigitalAssetAsExpired checks tenant settings, collects
 * the input asset IDs and finds their sections. Unless the user is an admin, it keeps only
 * sections the user may edit, then passes each kept section to processAssetExpired. The values
 * that call returns feed a single BATCHUPDATE setting ASSETEXPIRED, and any audit XML gathered is
 * wrapped and stamped afterwards. Both methods reassign instance fields such as OMIObj, ErrorXML
 * and the operation queue, so those fields hold the latest call's values.
 */
#region USING DIRECTIVES

using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections.Specialized;
//using ALMediaProcessorProxy;
//using ALBinHexProxy;
//using Microsoft.Interop.WSWrapper;

//Welbeza Custom Namespaces
//using Welbeza.Contracts.Engines.TMSEngine;
//using Welbeza.AccessControlToken;
using Welbeza.Framework;
//using Welbeza.Framework.OMInterface.M.DS;
//using Welbeza.Framework.OMInterface;
//using Welbeza.ObjectManager.DataManager;
//using Welbeza.ObjectManager.M.DS;
using Welbeza.Services.Common.ALCommon;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.DirectoryEngine;
//using Welbeza.Services.Engines.INFRAEngine;
//using Welbeza.Services.Engines.ShoppingCartEngine;
using Welbeza.Services.Engines.TMSEngine;
//using Welbeza.Services.Engines.UWLEngine;
//using Welbeza.Services.Engines.WrapperEngine;
using Welbeza.Services.Engines.SubscriptionEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
//using Welbeza.Services.Engines.ALCommonExtension.MDS;
using Welbeza.Services.Engines.NotificationEngine;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {

        #region UnMarkAsSourceAssetForLink

        /// <summary>
        /// Removes the given asset from the CART_ASSETMARKEDFORLINK relationship of the calling
        /// user's cart. An error collection is returned when the cart search fails, the user has no
        /// cart, the removal fails or anything throws. Otherwise the result is the
        /// ErrorCollectionXML of a collector with nothing appended.
        /// </summary>
        public string UnMarkAsSourceAssetForLink(string str_DigitalAssetID)
        {
            string str_SearchResultXML = null;
            string UserCartCollectionXML = null;
            string str_UserCartID = null;
            string str_CartDetailOpXML = null;
            StringBuilder strSearchXML = null;
            XPathDocument xmldoc_CartInfo = null;
            XPathNavigator nav_CartInfo = null;
            XPathNavigator usercartid = null;
            OperationQueue objQMQueue = null;
            ALEngineError objAlEngineError = null;

            try
            {
                objQMQueue = new OperationQueue(true);
                // A local collector is used here, unlike MarkDigitalAssetAsExpired, which appends
                // to the instance's ALEngineErrorObj. This method's result therefore holds only
                // errors raised during this call.
                objAlEngineError = new ALEngineError();
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);

                obj_WelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                strSearchXML = new StringBuilder();

                // Searches CART entities whose USER_CART relationship matches the current user.
                // {1}, the user ID, fills both the session info and the filter value. Results are
                // sorted by CARTID ascending and also list each cart's CART_ASSETMARKEDFORLINK
                // asset IDs, though only CARTID is read below.
                strSearchXML.AppendFormat(@"<SEARCH>
	                                <TARGETOBJECT>CART</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}'/>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <TARGETENTITY>
		                                <SORTLIST>
			                                <SORTEXPRESSION>
				                                <SORTORDER>ASC</SORTORDER>
				                                <COLUMNNAME>CARTID</COLUMNNAME>
			                                </SORTEXPRESSION>
		                                </SORTLIST>
		                                <SELECTLIST>
			                                <EXPRESSION>
				                                <FIELDNAME>CARTID</FIELDNAME>
			                                </EXPRESSION>
		                                </SELECTLIST>
                                        <RELATIONSHIP NAME=""CART_ASSETMARKEDFORLINK"">
		                                <SELECTLIST>
			                                <EXPRESSION>
    			                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
			                                    </EXPRESSION>
		                                 </SELECTLIST>
	                                     </RELATIONSHIP>
                                         <FILTERLIST>
			                                <FILTER>
				                                <EXPRESSION>USERID</EXPRESSION>
				                                <OPERATOR>EQUALTO</OPERATOR>
				                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <RELATIONSHIPNAME>USER_CART</RELATIONSHIPNAME>
			                                </FILTER>
		                                </FILTERLIST>
	                                </TARGETENTITY>
                                    </SEARCH>", this.Language, this.UserID.ToString(), this.TenantName);


                // The result XML comes back through str_SearchResultXML. Any non-null return is
                // treated as failure and nested as the inner error of a cart-read error.
                this.ErrorXML = obj_WelbezaSearch.GetHierarchialData(strSearchXML.ToString(), ref str_SearchResultXML);
                if (this.ErrorXML != null)
                {
                    objAlEngineError.AppendError("DAMENGINE_DIGITALASSET_CARTREADFAILED", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", null, ErrorXML);
                    UserCartCollectionXML = objAlEngineError.ErrorCollectionXML;
                    return UserCartCollectionXML;
                }

                xmldoc_CartInfo = new XPathDocument(new StringReader(str_SearchResultXML));
                nav_CartInfo = xmldoc_CartInfo.CreateNavigator();
                // SelectSingleNode takes the first CARTID in the result, which is the first in the
                // requested ascending order when the user has more than one cart.
                usercartid = nav_CartInfo.SelectSingleNode("CARTCOLLECTION/CART/CARTID");

                if ((usercartid != null))
                {
                    str_UserCartID = usercartid.Value;
                }

                else 
                {
                        // With no cart there is nothing to remove the asset from, so the method
                        // stops with a not-exists error instead of executing a removal.
                        objAlEngineError.AppendError("DAMENGINE_DIGITALASSET_CARTFORUSERDOESNOTEXISTS", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", null, null);
                        UserCartCollectionXML = objAlEngineError.ErrorCollectionXML;
                        return UserCartCollectionXML;
                }

                // CONTAINERID is the cart and CONTAINSID the asset; together with RELATIONSHIPNAME
                // they name the single association to drop.
                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                OperObj.AddParameter("CONTAINERID", str_UserCartID);
                OperObj.AddParameter("CONTAINSID", str_DigitalAssetID);
                OperObj.AddParameter("RELATIONSHIPNAME", "CART_ASSETMARKEDFORLINK");
                objQMQueue.AddOperation(OperObj);

                // Execute takes the queue XML by reference. As with the search, a non-null
                // ErrorXML means failure and is nested in the unmark-failed error.
                str_CartDetailOpXML = objQMQueue.Xml;
                ErrorXML = OMIObj.Execute(ref str_CartDetailOpXML);
                if (this.ErrorXML != null)
                {
                    objAlEngineError.AppendError("DAMENGINE_DIGITALASSET_UNMARKASSOURCEASSETFORLINKFAILED", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", null, ErrorXML);
                    UserCartCollectionXML = objAlEngineError.ErrorCollectionXML;
                    return UserCartCollectionXML;
                }
             
            }
            catch (Exception e)
            {
                // Exceptions are recorded with the exception object and returned the same way as
                // the handled failures. These include a malformed search result failing to parse.
                objAlEngineError.AppendError("DAMENGINE_DIGITALASSET_UNMARKASSOURCEASSETFORLINKFAILED", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", e, null);
                UserCartCollectionXML = objAlEngineError.ErrorCollectionXML;
                return UserCartCollectionXML;
            }
            // Reached only after a successful Execute, with nothing appended to the local
            // collector.
            return objAlEngineError.ErrorCollectionXML;
        }

        #endregion
     
        #region "MarkDigitalAssetAsExpired"

        /// <summary>
        /// Marks the assets listed under ENTITYCOLLECTION/DIGITALASSET/DIGITALASSETID as expired,
        /// using one reason taken from the input. It may return null (expiry disabled), raw
        /// ErrorXML from the section or policy lookups, or the instance error collection. That
        /// collection can hold access-denied entries for skipped sections even when other assets
        /// were updated.
        /// </summary>
        public string MarkDigitalAssetAsExpired(string IDListXML)
        {
            XPathDocument xmldoc_Asset = null;
            XPathNavigator nav_Asset = null;
            StringBuilder sbAssetIDList = null;
            string sSectionXML = null;
            StringBuilder sbAssetFilter = null;
            XPathDocument xmldoc_Section = null;
            XPathNavigator nav_Section = null;
            XPathNodeIterator it_Sec = null;
            XPathDocument xmldoc_SecAccess = null;
            XPathNavigator nav_SecAccess = null;
            string sSectionID = null;
            XPathNavigator nav_SecPolicy = null;
            XPathNavigator nav_SecOwner = null;
            // These four collections are passed to every IsAccessAllowed call in the section loop,
            // so anything stored in them carries over from one section to the next.
            StringCollection sc_CachedUserGrp = null;
            StringCollection sc_CachedUsrGrpUsr = null;
            StringCollection sc_CachedSystemACL = null;
            StringCollection sc_CachedSecPolicy = null;
            StringBuilder sbField1 = null;
            Section objSection = null;
            string strUpdatedXML = null;
            string strSecPolicyDetails = null;
            string strExpiredByRelDetails = null;
            StringBuilder sbRelPlaceHolder = null;
            Audits objAudits = null;
            StringBuilder sbAuditsXml = null;
            string strAuditsXml = null;
            bool bEnableAudits = false;
            string sResult = null;
            string strEnableAssetExpiry = null;
            // Separator written before each processAssetExpired result. It is null for the first
            // section, so StringBuilder.Append adds nothing, and "," afterwards.
            string sField1 = null;
            string strReasonForAssetExpired = null;

            try
            {
                xmldoc_Asset = new XPathDocument(new StringReader(IDListXML));
                nav_Asset = xmldoc_Asset.CreateNavigator();
                sbAssetIDList = new StringBuilder(100);
                sbAssetFilter = new StringBuilder(200);
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);

                sc_CachedUserGrp = new StringCollection();
                sc_CachedSystemACL = new StringCollection();
                sc_CachedUsrGrpUsr = new StringCollection();

                sc_CachedSecPolicy = new StringCollection();

                sbField1 = new StringBuilder(50);
                objSection = new Section(this.UserID, this.Language, this.TenantName);

                // This queue is passed by reference to processAssetExpired for each section and
                // later receives the BATCHUPDATE. Anything queued per section is therefore
                // executed in the same Execute call, ahead of the update.
                QMQueueObj = new OperationQueue(true);
                sbRelPlaceHolder = new StringBuilder(50);
                strdict_AdditionalInfo = new StringDictionary();
                sbAssetFilter = new StringBuilder(50);
                sbAuditsXml = new StringBuilder(200);

                // Only the exact value "FALSE" disables expiry, and then the method returns null
                // rather than an error collection. A missing, empty or differently cased value
                // lets it proceed.
                ALCommonObj.GetTenantSetting(TenantName, "DAMSETTINGS/ENABLEASSETEXPIRY", out strEnableAssetExpiry);
                if (!string.IsNullOrEmpty(strEnableAssetExpiry) && strEnableAssetExpiry == "FALSE") return null;

                // Auditing is likewise enabled only by the exact value "TRUE". The flag is passed
                // to processAssetExpired and also gates audit stamping at the end.
                ALCommonObj.GetTenantSetting(TenantName, "AUDITSSETTINGS/AUDITSENABLED", out sResult);
                if (!string.IsNullOrEmpty(sResult) && sResult == "TRUE") bEnableAudits = true;

                // Every DIGITALASSETID in the input is read into a comma-separated list. The
                // reason is taken from the first DIGITALASSET node only.
                foreach (XPathNavigator nav_AssetID in nav_Asset.Select("ENTITYCOLLECTION/DIGITALASSET/DIGITALASSETID"))
                {
                    if (sbAssetIDList.Length > 0) sbAssetIDList.Append(",");
                    sbAssetIDList.Append(nav_AssetID.Value);
                }
                // That single reason is passed for every section; when no reason node exists it
                // stays null.
                if (nav_Asset.SelectSingleNode("ENTITYCOLLECTION/DIGITALASSET/REASONFORASSETEXPIRED") != null)
                {
                    strReasonForAssetExpired = nav_Asset.SelectSingleNode("ENTITYCOLLECTION/DIGITALASSET/REASONFORASSETEXPIRED").Value;
                }
                // The DIGITALASSET_EXPIREDBY relationship type supplies the type IDs for an
                // ASSEMBLY template. If the lookup returns an error, the template stays empty and
                // processing continues with an empty string handed to processAssetExpired.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("DIGITALASSET_EXPIREDBY", out strExpiredByRelDetails);
                if (ErrorXML == null)
                {
                    XPathDocument xmldoc_ExpiredBy = new XPathDocument(new StringReader(strExpiredByRelDetails));
                    XPathNavigator nav_ExpiredBy = xmldoc_ExpiredBy.CreateNavigator();

                    XPathNodeIterator it_ExpiredBy = nav_ExpiredBy.Select("RELATIONSHIPTYPE");

                    if (it_ExpiredBy != null)
                    {
                        // $ASSEMBLYID$ and $CONTAINERID$ stay as literal tokens in the template
                        // passed to processAssetExpired. CONTAINSID is fixed to the current
                        // UserID, and the four type values are copied as inner XML from the
                        // relationship details.
                        sbRelPlaceHolder.AppendFormat(@"<ASSEMBLY>
                                        <ASSEMBLYID>$ASSEMBLYID$</ASSEMBLYID>
                                        <CONTAINERTYPEID>{0}</CONTAINERTYPEID>
                                        <CONTAINSTYPEID>{1}</CONTAINSTYPEID>
                                        <RELATIONSHIPTYPEID>{2}</RELATIONSHIPTYPEID>
                                        <RELATIONSHIPTYPE>{3}</RELATIONSHIPTYPE>
                                        <TYPE>ENTITY</TYPE>
                                        <CONTAINSID>{4}</CONTAINSID>
                                        <CONTAINERID>$CONTAINERID$</CONTAINERID>
                                    </ASSEMBLY>", it_ExpiredBy.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID").InnerXml,
                                                  it_ExpiredBy.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID").InnerXml,
                                                  it_ExpiredBy.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID").InnerXml,
                                                  it_ExpiredBy.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE").InnerXml, UserID);
                    }
                    else
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSET_EXPIREDBYRELATIONSHIPNOTFOUND", this.GetType().ToString(),
                                                             "MarkDigitalAssetAsExpired", null, null);
                        return this.ALEngineErrorObj.ErrorCollectionXML;
                    }

                }


                // The comma-separated ID list drives the section lookup. Any error text is
                // returned as it is, without being added to ALEngineErrorObj.
                ErrorXML = getSectionfromDigitalAssetIDList(sbAssetIDList.ToString(), ref sSectionXML);
                if (!String.IsNullOrEmpty(ErrorXML)) return ErrorXML;
                xmldoc_Section = new XPathDocument(new StringReader(sSectionXML));
                nav_Section = xmldoc_Section.CreateNavigator();
                it_Sec = nav_Section.Select("SECTIONCOLLECTION/SECTION");
                // Non-admins need DW_EDITSI_PERMISSION on each section, checked against security
                // policy details fetched once for all sections. Admins skip both the policy fetch
                // and the check.
                if (!IsUserAdmin)
                {
                    ErrorXML = getSecurityPolicyDetails(nav_Section, ref strSecPolicyDetails);
                    if (!string.IsNullOrEmpty(ErrorXML)) return ErrorXML;

                    xmldoc_SecAccess = new XPathDocument(new StringReader(strSecPolicyDetails));
                    nav_SecAccess = xmldoc_SecAccess.CreateNavigator();

                    // The list held the DIGITALASSETIDs from the input, used to look up
                    // their sections; it is cleared here and rebuilt from the IDs that
                    // processAssetExpired returns, so only sections that pass the check contribute
                    // to the update.
                    sbAssetIDList.Remove(0, sbAssetIDList.Length);
                    foreach (XPathNavigator nav_Sec in it_Sec)
                    {

                        // A section without SECTION_OWNER is skipped with no error and no asset
                        // update. A section with an owner but no security policy records
                        // SECURITYPOLICYNOTFOUND and is likewise left out.
                        sSectionID = nav_Sec.SelectSingleNode("SECTIONID").Value;
                        nav_SecPolicy = nav_Sec.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                        nav_SecOwner = nav_Sec.SelectSingleNode("SECTION_OWNER/USER/USERID");
                        if (nav_SecOwner != null)
                        {
                            if (nav_SecPolicy != null)
                            {
                                if (!objSection.IsAccessAllowed(nav_SecAccess, sSectionID, nav_SecOwner.Value,
                                                                           "DW_EDITSI_PERMISSION", nav_SecPolicy.Value, sc_CachedUserGrp,
                                                                           sc_CachedSystemACL, sc_CachedUsrGrpUsr, sc_CachedSecPolicy))
                                {
                                    // sbField1 is reused across denied sections, so it is emptied
                                    // before the message is formatted.
                                    sbField1.Remove(0, sbField1.Length);
                                    sbField1.AppendFormat("User does not have edit access on Section: {0} Path: {1}",
                                                                nav_Sec.SelectSingleNode("NAME").Value,
                                                                nav_Sec.SelectSingleNode("PATH").Value);
                                    // The AppendError below passes
                                    // CommonFunctionsObj.ExtraInformationNode, which is read after
                                    // this call, so the two calls must stay in this order.
                                    CommonFunctionsObj.FormExtraInformationNode(sSectionID, nav_Sec.SelectSingleNode("NAME").Value, sbField1.ToString());
                                    // The shared dictionary is cleared so each access-denied error
                                    // carries only this section's name, path and
                                    // SECTION_DIGITALASSET XML.
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", nav_Sec.SelectSingleNode("NAME").Value);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", nav_Sec.SelectSingleNode("PATH").Value);
                                    strdict_AdditionalInfo.Add("SECTION_DIGITALASSET", nav_Sec.SelectSingleNode("SECTION_DIGITALASSET").InnerXml);


                                    // The denial is recorded but the loop continues. Permitted
                                    // sections are still expired, and the final return reports the
                                    // denials alongside the successful update.
                                    this.ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONACCESSDENIED", this.GetType().ToString(),
                                                                          "MarkDigitalAssetAsExpired", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                                }
                                else
                                {
                                    // For example, if the first permitted section's call returns
                                    // "10" and the second returns "12", the list becomes "10" and
                                    // then "10,12".
                                    sbAssetIDList.Append(sField1);
                                    sbAssetIDList.Append(processAssetExpired(ref QMQueueObj, sbRelPlaceHolder.ToString(), nav_Sec, ref sbAuditsXml, bEnableAudits, strReasonForAssetExpired));

                                    sField1 = ",";

                                }

                            }
                            else
                                this.ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "MarkDigitalAssetAsExpired", null, null);
                        }


                    }

                }
                else
                {
                    //call not to do security check
                    if (nav_Section != null)
                    {

                        // The admin branch re-selects the sections and resets the separator, then
                        // builds the list from every section with no owner, policy or permission
                        // check.
                        it_Sec = nav_Section.Select("SECTIONCOLLECTION/SECTION");
                        sbAssetIDList.Remove(0, sbAssetIDList.Length);
                        sField1 = null;
                        foreach (XPathNavigator nav_Sec in it_Sec)
                        {

                            sbAssetIDList.Append(sField1);
                            sbAssetIDList.Append(processAssetExpired(ref QMQueueObj, sbRelPlaceHolder.ToString(), nav_Sec, ref sbAuditsXml, bEnableAudits, strReasonForAssetExpired));
                            sField1 = ",";
                        }
                    }
                }
                // An empty list means no update and no audit, for example when every section was
                // denied or skipped. The method then returns only the recorded errors.
                if (sbAssetIDList.Length > 0)
                {
                    // No authorization is requested for the update itself; any permission
                    // filtering happened in the section loop. The IN filter takes the list in
                    // parentheses, e.g. (10,12), and each match gets ASSETEXPIRED 1 and the
                    // current date as LASTUPDATEDON.
                    sbAssetFilter.Append(@"<DIGITALASSET AuthorizationRequired=""FALSE"">");
                    sbAssetFilter.AppendFormat(@"
	                                <FILTERLIST>
		                                <FILTER>
			                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
			                                <OPERATOR>IN</OPERATOR>
			                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
		                                </FILTER>
	                                </FILTERLIST><ASSETEXPIRED>1</ASSETEXPIRED><LASTUPDATEDON>{1}</LASTUPDATEDON></DIGITALASSET>", sbAssetIDList.ToString(), CommonFunctions.GetCurrentDateNode());
                    // strUpdatedXML starts null and is filled by reference with the batch-update
                    // input that wraps this DIGITALASSET node.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref strUpdatedXML, sbAssetFilter.ToString());
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", strUpdatedXML);

                    this.QMQueueObj.AddOperation(OperObj);
                    this.OperationXML = this.QMQueueObj.Xml;

                    // One Execute runs the whole queue. On failure the audit is not stamped and
                    // the error collection is returned.
                    this.ErrorXML = OMIObj.Execute(ref OperationXML);
                    if (this.ErrorXML != null)
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", this.GetType().ToString(), "MarkDigitalAssetAsExpired",
                                                             null, ErrorXML);
                        return this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                    if (bEnableAudits)
                    {
                        //Form Audit XML and call Stamp Audit
                        sbAuditsXml.Insert(0, @"<AUDITLOGCOLLECTION>
                                                <CONFIGURATION>
                                                $AUDITLOG_USER$
                                                $SESSIONID$
                                                <LOGDESCRIPTION>Asset Expired</LOGDESCRIPTION>
                                                </CONFIGURATION>");
                        // sbAuditsXml holds only what processAssetExpired appended. The header
                        // inserted in front and the closing tag appended here turn it into one
                        // AUDITLOGCOLLECTION, with the header tokens replaced by the user relation
                        // and the session ID.
                        sbAuditsXml.Replace("$AUDITLOG_USER$", "<AUDITLOG_USER TYPE=\"RELATION\">" + UserID + "</AUDITLOG_USER>");
                        sbAuditsXml.Replace("$SESSIONID$", "<SESSIONID>" + SessionID + "</SESSIONID>");
                        sbAuditsXml.Append("</AUDITLOGCOLLECTION>");
                        if (sbAuditsXml != null)
                        {
                            objAudits = new Audits(UserID, SessionID, Language, TenantName);
                            strAuditsXml = sbAuditsXml.ToString();
                            // StampAuditEx takes the XML by reference under the "DIGITAL LIBRARY"
                            // area and "ASSET EXPIRED" action. A failure here is reported even
                            // though the assets were already updated.
                            ErrorXML = objAudits.StampAuditEx(ref strAuditsXml, true, "DIGITAL LIBRARY", "ASSET EXPIRED");

                            if (!string.IsNullOrEmpty(ErrorXML))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED", GetType().ToString(),
                                         "MarkDigitalAssetAsExpired", null, ErrorXML);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Exceptions are caught here, such as a malformed IDListXML or a section missing
                // NAME or PATH. Operations already executed are not undone by this method.
                this.ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKDIGITALASSETASEXPIREDKFAILED", this.GetType().ToString(), "MarkDigitalAssetAsExpired", e, null);
                return this.ALEngineErrorObj.ErrorCollectionXML;
            }
            // On success this carries any access-denied or missing-policy errors appended during
            // the section loop.
            return this.ALEngineErrorObj.ErrorCollectionXML;
        }
        #endregion
    }
}
