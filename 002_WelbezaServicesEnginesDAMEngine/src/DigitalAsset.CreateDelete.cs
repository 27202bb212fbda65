/*
 * Creates a digital asset after checking that its XML carries the configured mandatory facets.
 * Deletes a set of digital assets after checking delete permission on the sections that hold them.
 * Creation parses the XML, runs the facet check, then passes the XML by reference to facet
 * validation and to CreateDigitalAsset; a non-empty facet validation result is reported as an
 * error after the asset is created. Deletion finds the sections holding the requested IDs in one
 * hierarchical search, decides per section whether delete is allowed, queues the permitted deletes
 * and runs the queue in one Execute call. Instance members such as ALEngineErrorObj, ErrorXML,
 * strdict_AdditionalInfo, QMQueueObj and OMIObj carry state between these steps.
 */
using System;
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq;
using System.Text;
using System.IO;
//using Welbeza.ALConfiguration.ConfigurationManagement;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Security;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.SubscriptionEngine;
//using Welbeza.Auditing;
namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {

        #region COREMBR: Digital Asset specific functions
        /// <summary>
        /// Returns error collection XML, or whatever CreateDigitalAsset returned when no facet
        /// information came back. DigitalAssetXML is passed by reference, so the caller sees any
        /// rewrite made by ValidateFacetInformation or CreateDigitalAsset. The asset is not created
        /// when the mandatory facet check fails. It is created when facet validation only returns
        /// information, and that information is then reported as an error.
        /// </summary>
        public string CreateDigitalAssetWithFacetInfoValidation(bool EnableVersoning, ref string DigitalAssetXML)
        {
            string ErrorXML = null;
            string OperationXML = null;
            string FacetInformation = null;
            string DigitalAssetID = null;
            string DigitalAssetName = null;
            StringBuilder sbErrorDetails = null;
            XPathDocument xPathDoc = null;
            XPathNavigator xPathNav = null;
            XPathNavigator digitalAssetNode = null;
            ALEngineError ALEngineErrorObj = null;
            XPathNavigator xpn = null;
            string strDefaultFacet = null;
            string strMandFacetNames = null;
            string strBusinessInfo = null;
            // The "$AL$" token separates names in the configured mandatory facet list; it is used
            // to split that list and later to turn it into commas.
            String[] arrFacetNames = { "$AL$" };
            // Set when any configured mandatory facet has no matching element in the asset XML; it
            // decides between creating the asset and reporting the missing facets.
            bool blnMandatoryFacetCheckFailed = false;                                   

            try
            {
                // A fresh error object for this call, so only this call's errors appear in the
                // returned collection.
                ALEngineErrorObj = new ALEngineError();
                // DTDs are parsed, but with no resolver nothing external is fetched.
                xPathDoc = new XPathDocument(XmlReader.Create(new StringReader(DigitalAssetXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
                xPathNav = xPathDoc.CreateNavigator();
                // If the XML has no DIGITALASSET root, this is null and the GetAttribute call
                // below throws; the catch block then reports the exception.
                digitalAssetNode = xPathNav.SelectSingleNode("DIGITALASSET");
                // The check runs when the CheckForMandatoryFacet attribute is missing or empty, or
                // when it equals TRUE in any letter case. Any other value, such as "false", skips
                // it.
                if (string.IsNullOrEmpty(digitalAssetNode.GetAttribute("CheckForMandatoryFacet", ""))
                    || (!string.IsNullOrEmpty(digitalAssetNode.GetAttribute("CheckForMandatoryFacet", ""))
                        && digitalAssetNode.GetAttribute("CheckForMandatoryFacet", "").ToUpper() == "TRUE"))
                {
                    // Fills three values by reference; only the mandatory facet name list is used
                    // here.
                    GetDefaultFacetSettings(ref strDefaultFacet, ref strMandFacetNames, ref strBusinessInfo);
                    if (!string.IsNullOrEmpty(strMandFacetNames))
                    {
                        // Empty entries are dropped, so a list such as
                        // "$AL$KEYWORDS$AL$REGION$AL$" yields the two names KEYWORDS and REGION.
                        string[] arrMandatoryFacets = strMandFacetNames.Split(arrFacetNames, StringSplitOptions.RemoveEmptyEntries);
                        for (int index = 0; index < arrMandatoryFacets.Length; index++)
                        {
                            // Each name is used as an element name matched anywhere below
                            // DIGITALASSET. The first name with no match stops the loop, since one
                            // missing facet is enough to fail.
                            if (xPathNav.SelectSingleNode("DIGITALASSET/descendant::" + arrMandatoryFacets[index]) == null)
                            {
                                blnMandatoryFacetCheckFailed = true;
                                break;
                            }
                        }
                    }
                }

                // Reached with the flag still false when the check passed, was skipped, or no
                // mandatory facets are configured.
                if (!blnMandatoryFacetCheckFailed)
            {
                // Facet validation runs before creation and may rewrite DigitalAssetXML. Its
                // return value does not stop creation; a non-empty result is only reported after a
                // successful create.
                FacetInformation = TMEngine.ValidateFacetInformation("DIGITALASSET", ref DigitalAssetXML, this.UserID, this.Language, this.TenantName);
                // Receives the XML as left by facet validation. A null or empty return is taken as
                // success in the check below.
                ErrorXML = CreateDigitalAsset(EnableVersoning, ref DigitalAssetXML);
            }
            else
            {
                                //Construct additional information
                                strdict_AdditionalInfo = new StringDictionary();
                                strdict_AdditionalInfo.Clear();
                                // Turns the separators into commas, so
                                // "$AL$KEYWORDS$AL$REGION$AL$" becomes ",KEYWORDS,REGION,".
                                strMandFacetNames = strMandFacetNames.Replace("$AL$", ",");
                                // Drops the first and last character, so ",KEYWORDS,REGION,"
                                // becomes "KEYWORDS,REGION" for the FACETNAME value of the
                                // message.
                                strdict_AdditionalInfo.Add("FACETNAME", strMandFacetNames.Substring(1, strMandFacetNames.Length - 2));

                // Reports the whole configured list of mandatory facets, not only the one found
                // missing.
                ALEngineErrorObj.AppendError(
                    "DAMENGINE_DIGITALASSET_MANDATORYFACETNOTASSOCIATED",
                    this.GetType().ToString(),
                    "CreateDigitalAssetWithBusinessInformationValidation", null, strdict_AdditionalInfo);

                // FacetInformation stays null on this path, so the test below fails and this
                // collection is returned directly.
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
            }
            // Facet information is reported only when creation gave no error. Otherwise ErrorXML,
            // possibly null on success with no facet information, is returned as is.
            if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(FacetInformation))
            {
                    // Parsed again because both reference calls above may have changed
                    // DigitalAssetXML since the first parse.
                    xPathDoc = new XPathDocument(XmlReader.Create(new StringReader(DigitalAssetXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
                    xPathNav = xPathDoc.CreateNavigator();
                    // The ID and name are optional; a missing ID leaves the DIGITALASSETID element
                    // empty in the detail XML.
                    xpn = xPathNav.SelectSingleNode("DIGITALASSET/DIGITALASSETID");
                    if (xpn != null && !string.IsNullOrEmpty(xpn.Value))
                    {
                        DigitalAssetID = xpn.Value;
                    }
                    xpn = xPathNav.SelectSingleNode("DIGITALASSET/NAME");
                    if (xpn != null && !string.IsNullOrEmpty(xpn.Value))
                    {
                        DigitalAssetName = xpn.Value;
                    }
                    // Builds a BUSINESSINFOVALIDATION detail block that identifies the asset and
                    // wraps the facet validation text.
                    sbErrorDetails = new StringBuilder();
                    sbErrorDetails.AppendFormat("<BUSINESSINFOVALIDATION><DIGITALASSET><DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID);
                    // NAME is emitted only when present. The name and the facet text pass through
                    // TrimAndReplaceSpecialChars before being placed inside elements; the ID is
                    // inserted unchanged.
                    if (!string.IsNullOrEmpty(DigitalAssetName))
                        sbErrorDetails.AppendFormat("<NAME>{0}</NAME>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(DigitalAssetName));
                    sbErrorDetails.AppendFormat("<FACETINFOVALIDATION>{0}</FACETINFOVALIDATION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(FacetInformation));
                    sbErrorDetails.Append("</DIGITALASSET></BUSINESSINFOVALIDATION>");

                    // The asset already exists at this point; this error tells the caller its
                    // facet information failed validation. The method then leaves the try block
                    // and returns the collection at its end.
                    ALEngineErrorObj.AppendError(
                        "DAMENGINE_DIGITALASSET_FACETINFOVALIDATIONFAILED",
                        this.GetType().ToString(),
                        "CreateDigitalAssetWithBusinessInformationValidation", null, sbErrorDetails.ToString());
            }
            else
                return ErrorXML;

        }
        catch (Exception Ex)
            {
                // Any exception, including a malformed XML parse, is recorded with the exception
                // attached, so the caller gets error XML rather than a throw.
                ALEngineErrorObj.AppendError(
                    "DAMENGINE_DIGITALASSET_CREATEDIGITALASSETWITHFACETINFOVALIDATION",
                    this.GetType().ToString(),
                    "CreateDigitalAssetWithFacetInfoValidation", Ex);
                // The exception XML is only logged for the tenant; the caller gets the error
                // collection instead.
                OperationXML = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, OperationXML);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }
            // Reached only after the facet validation error was appended.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        #endregion
        #region Delete Section Operations

        /// <summary>
        /// This method is used to delete existing Digital Assets.
        /// </summary>
        /// <param name="DigitalAssetIDListXML">Digital Asset ID collection XML</param>
        /// <param name="FilterXML">Not used.</param>
        /// <returns>string</returns>
        /// <example>
        /// <code>
        ///	obj.DeleteDigitalAsset(DigitalAssetIDListXML, string.Empty);
        /// </code>
        /// </example>
        public string DeleteDigitalAsset(string DigitalAssetIDListXML, string FilterXML)
        {
            // Works in three phases. It collects the requested IDs, fetches every section holding
            // them together with the owner, security policy and vault, then queues deletes for
            // sections that pass the permission check and runs the queue. Denied or incomplete
            // sections add errors but do not stop other deletions. An ID that comes back under no
            // section gets neither a delete nor an error.
            string ReturnXML = null;
            XmlDocument SectionDoc = null;
            string SectionResultXML = null;
            XmlNodeList xNodeListSections = null;
            XmlNodeList xNodeListSecDigitalAssets = null;

            XmlNode xNodeSecDigital = null;
            XmlDocument xmldocDigitalObj = null;
            string SecDigitalValueXML = null;
            StringBuilder sbDigitalAssetIDs = null;
            XmlDocument xmldocDigitalAssetIDs = null;
            XmlNodeList xNodeListDigitalAsset = null;
            string strSeparator = null;
            // Maps each VAULTID to the SECTIONID of the first section seen in that vault. Later
            // sections in the same vault are ignored by the ContainsKey test.
            Hashtable slArrSectionGroups = null;
            string strVaultId = null;
            XmlNode xNodeOwner = null;
            // Caches policy IDs that passed the delete check where IsAccessAllowed reported
            // isOwner false. Later sections with such a policy skip every check and go straight to
            // queuing.
            StringCollection scSectionSecurityPolId = null;
            // Caches policy IDs that passed the delete check with isOwner true. Consulted only for
            // sections owned by the current user.
            StringCollection scSectionSecPolIdWithDelAccess = null;
            // Caches policy IDs that failed the delete check. Consulted only for sections owned by
            // another user, so their denials repeat without a second call.
            StringCollection scSectionSecPolIdWithoutDelAccess = null;
            StringBuilder sbSecDigitalErrMsg = null;
            // Set by IsAccessAllowed through its ref parameter and not reset between sections. It
            // decides which allow cache a passing policy goes into.
            bool isOwner = false;
            string strSecPolId = null;
            // Caches policy IDs denied for sections owned by the current user. Lets the next owned
            // section with the same policy be denied without calling IsAccessAllowed.
            StringCollection scSectionSecPolIdWithDelOwnAccess = null;
            StringBuilder executeSectionXML = null;
            try
            {
                // Every permitted delete is added to this queue and all of them run together in
                // the single Execute call after the section loop.
                QMQueueObj = new OperationQueue(true);
                #region Arraylists Initialization
                scSectionSecurityPolId = new StringCollection();
                scSectionSecPolIdWithDelAccess = new StringCollection();
                scSectionSecPolIdWithoutDelAccess = new StringCollection();
                sbSecDigitalErrMsg = new System.Text.StringBuilder();
                scSectionSecPolIdWithDelOwnAccess = new StringCollection();
                // Cleared and refilled before each AppendError, so every error gets only its own
                // NAME or PATH values.
                strdict_AdditionalInfo = new StringDictionary();
                executeSectionXML = new StringBuilder(1000);
                #endregion Arraylists Initialization

                #region Create DALObject
                // Used for the section search; a new interface object is created again before the
                // deletes run.
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                #endregion Create DALObject

                #region Collect Digital Asset IDs
                xmldocDigitalAssetIDs = new XmlDocument();
                // No resolver, so the ID list XML cannot pull in external resources.
                xmldocDigitalAssetIDs.XmlResolver = null;
                xmldocDigitalAssetIDs.LoadXml(DigitalAssetIDListXML);
                // Only IDs at this exact path are used; others in the input are ignored.
                xNodeListDigitalAsset = xmldocDigitalAssetIDs.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                sbDigitalAssetIDs = new StringBuilder();
                // Builds an IN list such as "(10,20)" for IDs 10 and 20, and "()" when the input
                // has none. The separator starts null, so no comma comes before the first ID, and
                // each ID is XML-escaped because it is placed inside the search XML.
                sbDigitalAssetIDs.Append("(");
                foreach (XmlNode xNodeDigitalAssetId in xNodeListDigitalAsset)
                {
                    sbDigitalAssetIDs.AppendFormat("{0}{1}", strSeparator, System.Security.SecurityElement.Escape(xNodeDigitalAssetId.InnerText));
                    strSeparator = ",";
                }
                sbDigitalAssetIDs.Append(")");
                #endregion Collect Digital Asset IDs

                #region READY XML
                // The search returns sections holding any requested asset, filter 1. Under each
                // section it returns only the requested assets, filter 2, plus owner USERID,
                // policy ID and details, vault ID and the section's ID, NAME and PATH.
                // Authorization is switched off because delete permission is checked per section
                // below.
                executeSectionXML.AppendFormat(@"<SEARCH>
    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
    <TARGETOBJECT>SECTION</TARGETOBJECT>
    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
    <TARGETENTITY>
        <FILTERLIST>
            <FILTER>
                <FILTERID>1</FILTERID>
                <EXPRESSION>DIGITALASSETID</EXPRESSION>
                <OPERATOR>IN</OPERATOR>
                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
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
        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
                    <ALIAS>DIGITALASSETID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>NAME</FIELDNAME>
                    <ALIAS>NAME</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
            <FILTERLIST>
                <FILTER>
                    <FILTERID>2</FILTERID>
                    <EXPRESSION>DIGITALASSETID</EXPRESSION>
                    <OPERATOR>IN</OPERATOR>
                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                </FILTER>
            </FILTERLIST>
        </RELATIONSHIP>
        <RELATIONSHIP NAME='SECTION_VAULT'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>VAULTID</FIELDNAME>
                    <ALIAS>VAULTID</ALIAS>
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
        </SELECTLIST>
    </TARGETENTITY>
</SEARCH>", this.TenantName, this.Language, this.UserID.ToString(), this.SessionID.ToString(), sbDigitalAssetIDs.ToString());
                #endregion READY XML

                SectionResultXML = null;
                // A non-null ErrorXML means the search failed; the method then returns before any
                // delete is queued.
                ErrorXML = OMIObj.GetHierarchialData(executeSectionXML.ToString(), ref SectionResultXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "DeleteDigitalAsset", null, ErrorXML.ToString());
                    ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnXML;
                }

                SectionDoc = new XmlDocument();
                xmldocDigitalObj = new XmlDocument();
                // Loaded without setting XmlResolver, unlike the ID list document.
                SectionDoc.LoadXml(SectionResultXML);
                xNodeListSections = SectionDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
                slArrSectionGroups = new Hashtable();
                foreach (XmlNode xNodeSection in xNodeListSections)
                {
                    // A missing policy or owner node selects the error branches below instead of
                    // the permission check.
                    xNodeSecDigital = xNodeSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    xNodeOwner = xNodeSection.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    if (xNodeOwner != null)
                    {
                        if (xNodeSecDigital != null)
                        {
                            // The requested assets linked to this section; an asset linked to
                            // several permitted sections is queued once for each of them.
                            xNodeListSecDigitalAssets = xNodeSection.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET");

                            // Policy ID is the cache key for all permission results, so sections
                            // sharing a policy are checked once where the caches allow.
                            strSecPolId = xNodeSecDigital.SelectSingleNode("SECURITYPOLICYID").InnerText;
                            // A policy cached as allowed for a non-owner result skips to queuing
                            // without any owner comparison.
                            if (!scSectionSecurityPolId.Contains(strSecPolId))
                            {
                                // String comparison of the section owner's USERID with the current
                                // user's ID.
                                if (xNodeOwner.InnerText == this.UserID.ToString())
                                {
                                    if (!scSectionSecPolIdWithDelAccess.Contains(strSecPolId))
                                    {
                                        // A policy already denied for an owned section is denied
                                        // again from cache in the else branch.
                                        if (!scSectionSecPolIdWithDelOwnAccess.Contains(strSecPolId))
                                        {
                                            // Checks DW_DELETE_PERMISSION using the section
                                            // owner's user ID and the inner XML of the policy's
                                            // POLICYDETAILS.
                                            if (!SectionObj.IsAccessAllowed(xNodeOwner.InnerText, xNodeSecDigital.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref isOwner))
                                            {

                                                // One access-denied error per asset under the
                                                // section, naming the section path and asset name.
                                                foreach (XmlNode xNodeSecondaryOwnerDig in xNodeListSecDigitalAssets)
                                                {
                                                    sbSecDigitalErrMsg.Remove(0, sbSecDigitalErrMsg.Length);
                                                    sbSecDigitalErrMsg.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xNodeSection.SelectSingleNode("PATH").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                                    // FormExtraInformationNode must run before
                                                    // AppendError reads
                                                    // CommonFunctionsObj.ExtraInformationNode, or the
                                                    // error would carry the previous asset's details.
                                                    CommonFunctionsObj.FormExtraInformationNode(xNodeSecondaryOwnerDig.SelectSingleNode("DIGITALASSETID").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText, sbSecDigitalErrMsg.ToString());
                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", xNodeSection.SelectSingleNode("PATH").InnerText);

                                                    ALEngineErrorObj.AppendError(
                                                        "DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",
                                                            this.GetType().ToString(),
                                                            "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                                }
                                                // A denial here fills both denial caches, so later
                                                // sections with this policy are denied from cache
                                                // whether or not the current user owns them.
                                                if (!scSectionSecPolIdWithoutDelAccess.Contains(strSecPolId))
                                                    scSectionSecPolIdWithoutDelAccess.Add(strSecPolId);
                                                if (!scSectionSecPolIdWithDelOwnAccess.Contains(strSecPolId))
                                                    scSectionSecPolIdWithDelOwnAccess.Add(strSecPolId);
                                                // Skips queuing for this section and also the vault
                                                // mapping at the end of the loop body.
                                                continue;
                                            }
                                            // On success the policy is cached by isOwner, and
                                            // control falls through to queue the section's assets.
                                            if (isOwner)
                                            {
                                                if (!scSectionSecPolIdWithDelAccess.Contains(strSecPolId))
                                                    scSectionSecPolIdWithDelAccess.Add(strSecPolId);
                                            }
                                            else
                                            {
                                                if (!scSectionSecurityPolId.Contains(strSecPolId))
                                                    scSectionSecurityPolId.Add(strSecPolId);
                                            }
                                        }
                                        else
                                        {
                                            // Cached denial for an owned section: report each
                                            // asset again and move on without queuing.
                                            foreach (XmlNode xNodeSecondaryOwnerDig in xNodeListSecDigitalAssets)
                                            {
                                                sbSecDigitalErrMsg.Remove(0, sbSecDigitalErrMsg.Length);
                                                sbSecDigitalErrMsg.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xNodeSection.SelectSingleNode("PATH").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                                CommonFunctionsObj.FormExtraInformationNode(xNodeSecondaryOwnerDig.SelectSingleNode("DIGITALASSETID").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText, sbSecDigitalErrMsg.ToString());
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", xNodeSection.SelectSingleNode("PATH").InnerText);

                                                ALEngineErrorObj.AppendError(
                                                    "DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",
                                                        this.GetType().ToString(),
                                                        "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                            }
                                            continue;
                                        }
                                    }
                                }
                                else
                                {

                                    // Section owned by another user: a policy in the denial cache
                                    // is refused without calling IsAccessAllowed.
                                    if (!scSectionSecPolIdWithoutDelAccess.Contains(strSecPolId))
                                    {
                                        // Same permission check as the owned-section branch, again
                                        // using the section owner's ID.
                                        if (!SectionObj.IsAccessAllowed(xNodeOwner.InnerText, xNodeSecDigital.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref isOwner))
                                        {

                                            foreach (XmlNode xNodeSecondaryOwnerDig in xNodeListSecDigitalAssets)
                                            {
                                                sbSecDigitalErrMsg.Remove(0, sbSecDigitalErrMsg.Length);
                                                sbSecDigitalErrMsg.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xNodeSection.SelectSingleNode("PATH").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                                CommonFunctionsObj.FormExtraInformationNode(xNodeSecondaryOwnerDig.SelectSingleNode("DIGITALASSETID").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText, sbSecDigitalErrMsg.ToString());
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", xNodeSection.SelectSingleNode("PATH").InnerText);

                                                ALEngineErrorObj.AppendError(
                                                    "DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",
                                                        this.GetType().ToString(),
                                                        "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                            }
                                            // Only the non-owner denial cache is filled here, so a
                                            // later owned section with this policy runs its own
                                            // check.
                                            if (!scSectionSecPolIdWithoutDelAccess.Contains(strSecPolId))
                                                scSectionSecPolIdWithoutDelAccess.Add(strSecPolId);
                                            // Denied section contributes no deletes and no vault
                                            // entry.
                                            continue;
                                        }
                                        // A passing policy is cached the same way as in the
                                        // owned-section branch before its assets are queued.
                                        if (isOwner)
                                        {
                                            if (!scSectionSecPolIdWithDelAccess.Contains(strSecPolId))
                                                scSectionSecPolIdWithDelAccess.Add(strSecPolId);
                                        }
                                        else
                                        {
                                            if (!scSectionSecurityPolId.Contains(strSecPolId))
                                                scSectionSecurityPolId.Add(strSecPolId);
                                        }
                                    }
                                    else
                                    {
                                        // Cached denial: one error per asset, built the same way
                                        // as a fresh denial.
                                        foreach (XmlNode xNodeSecondaryOwnerDig in xNodeListSecDigitalAssets)
                                        {
                                            sbSecDigitalErrMsg.Remove(0, sbSecDigitalErrMsg.Length);
                                            sbSecDigitalErrMsg.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xNodeSection.SelectSingleNode("PATH").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                            CommonFunctionsObj.FormExtraInformationNode(xNodeSecondaryOwnerDig.SelectSingleNode("DIGITALASSETID").InnerText, xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText, sbSecDigitalErrMsg.ToString());
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", xNodeSecondaryOwnerDig.SelectSingleNode("NAME").InnerText);
                                            strdict_AdditionalInfo.Add("SECTIONPATH", xNodeSection.SelectSingleNode("PATH").InnerText);

                                            ALEngineErrorObj.AppendError(
                                                "DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",
                                                    this.GetType().ToString(),
                                                    "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                        }
                                        continue;
                                    }
                                }
                            }

                            // Reached when the policy was allowed now or from cache; each listed
                            // asset gets an ENTITY DELETE operation typed DIGITALASSET.
                            foreach (XmlNode xNodeSecondaryOwnerDig in xNodeListSecDigitalAssets)
                            {
                                SecDigitalValueXML = xNodeSecondaryOwnerDig.SelectSingleNode("DIGITALASSETID").InnerText;
                                OperObj = new Operation("ENTITY", "DELETE");
                                OperObj.AddParameter("ENTITYID", SecDigitalValueXML);
                                OperObj.AddParameter("ENTITYTYPENAME", "DIGITALASSET");
                                QMQueueObj.AddOperation(OperObj);
                            }
                        }
                        else
                        {
                            //Construct additional information
                            CommonFunctionsObj.FormExtraInformationNode(xNodeSection.SelectSingleNode("SECTIONID").InnerText, xNodeSection.SelectSingleNode("NAME").InnerText,xNodeSection.SelectSingleNode("PATH").InnerText);
                            // Section with an owner but no security policy: one section-level
                            // error and no deletes for its assets.
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", xNodeSection.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", xNodeSection.SelectSingleNode("PATH").InnerText);

                            ALEngineErrorObj.AppendError(
                                "DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND",
                                    this.GetType().ToString(),
                                    "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);


                        }
                    }

                    else
                    {
                        //Construct additional information
                        CommonFunctionsObj.FormExtraInformationNode(xNodeSection.SelectSingleNode("SECTIONID").InnerText, xNodeSection.SelectSingleNode("PATH").InnerText, "Section owner not found");
                        // Section without an owner: one section-level error naming the section,
                        // and no deletes for its assets.
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", xNodeSection.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", xNodeSection.SelectSingleNode("PATH").InnerText);

                        ALEngineErrorObj.AppendError(
                            "DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND",
                                this.GetType().ToString(),
                                "DeleteDigitalAsset",CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);

                    }

                    // Runs for allowed sections and for sections with a missing owner or policy.
                    // If the vault node is missing, InnerText throws and the catch block reports
                    // the whole call as failed.
                    strVaultId = xNodeSection.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    if (!slArrSectionGroups.ContainsKey(strVaultId))
                    {
                        slArrSectionGroups.Add(strVaultId, xNodeSection.SelectSingleNode("SECTIONID").InnerText);
                    }

                }

                // The queue is executed through a fresh interface object with the same user,
                // language and tenant.
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                OperationXML = QMQueueObj.Xml;
                // All queued deletes go in one call, even when access errors were recorded for
                // other sections.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                // A failure here is reported as one error carrying the returned error XML; no
                // per-asset detail is built.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(
                                         "DAMENGINE_DIGITALASSET_DIGITALASSETDELETIONFAILED",
                                             this.GetType().ToString(),
                                             "DeleteDigitalAsset",
                                                null, ErrorXML.ToString());
                    ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnXML;
                }

            }
            catch (Exception Ex)
            {
                 // Any exception, including bad input XML or a missing node in the search result,
                 // ends the call with this error plus any errors recorded before it.
                 ALEngineErrorObj.AppendError(
                        "DAMENGINE_DIGITALASSET_DIGITALASSETDELETIONFAILED",
                        this.GetType().ToString(),
                        "DeleteDigitalAsset", Ex);
                // The exception XML is only logged; ReturnXML is then replaced by the error
                // collection.
                ReturnXML = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, ReturnXML);
                ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnXML;

            }

            // Mixed outcomes are possible: permitted assets are deleted while this collection
            // still lists access-denied and missing-policy or missing-owner errors.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        #endregion Delete Section Operations


    }
}
