/*
 * Sends digital-library content in the recycle bin to permanent deletion, for administrators only.
 * MarkAllForPermanentDelete reads every section, digital asset and collection under the recycle
 * bin that still has MARKEDASDELETED = 1. It packs their IDs into an IDCOLLECTION document and
 * passes that to MarkForPermanentDelete. That method checks the requested IDs against the recycle
 * bin, adds the marked sections below each deleted section and their marked children, and runs one
 * batch update that sets MARKEDASDELETED to 2. It stamps an audit entry when the tenant enables
 * auditing. Both methods return null on success and error-collection XML otherwise, and they share
 * the instance's service, error and operation fields.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using Welbeza;
using Welbeza.Diagnostic;
using Welbeza.Framework;
//using Welbeza.ALCommonExtension;
using Welbeza.ObjectManagerInterface;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Provides BLL for managing the Digital Library.
    /// </summary>
    public class RecycleBin : ALBaseEngine
    {
        #region  Class Variables

        private const ulong EveryOneID = 500UL;
        /// <summary>
        /// Queue holding the single batch-update operation. MarkForPermanentDelete assigns a new
        /// one before calling OMIObj.Execute and leaves it in the field afterwards.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        /// <summary>
        /// The ENTITY/BATCHUPDATE operation that carries the ENTITYCOLLECTION document as its
        /// INPUTXML parameter; it is added to QMQueueObj before the queue is serialized.
        /// </summary>
        private Operation OperObj = null;
        /// <summary>
        /// Object-manager gateway used for every search and for the batch update. Each public
        /// method builds a new one from the base class's user, language and tenant at its start, so
        /// a call never depends on an earlier call's instance.
        /// </summary>
        private OMInterface OMIObj = null;
        /// <summary>
        /// Last error string returned by a helper or service call. Both public methods overwrite it
        /// at each checked step, and their success paths return it directly because it is null by
        /// then.
        /// </summary>
        private string ErrorXML = null;
        /// <summary>
        /// Serialized operation queue passed by reference to OMIObj.Execute, so after the call it
        /// holds whatever the service wrote back into it.
        /// </summary>
        private string OperationXML = null;
        /// <summary>
        /// The instance's one error collector, created in the constructor. Every failure path
        /// appends to it and returns its ErrorCollectionXML. When MarkAllForPermanentDelete wraps a
        /// failure from MarkForPermanentDelete, both append to this same object.
        /// </summary>
        private ALEngineError ALEngineErrorObj = null;
        private CommonFunctions CommonFunctionsObj = null;
        #endregion  Class Variables

        #region Constructor

        /// <summary>
        /// <para>Construct an object to Create one or more Recyclebin</para>
        /// <para>Parameters: UserID</para>
        /// <para>            : Language</para>
        /// <para>            : TenantName</para>
        /// </summary>
        /// <param name="UserID">specifies the 
        /// Identifier of the logged in user</param>
        /// <param name="Language">specifies the language under which the 
        /// operation needs to be performed</param>
        /// <param name="TenantName">specifies the tenant</param>
        public RecycleBin(UInt64 UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            // Created here rather than per call, so all methods on this instance report through
            // one collector.
            ALEngineErrorObj = new ALEngineError();
            // Built with the same user, language and tenant as the base engine, so the admin
            // checks below run for the caller of this instance.
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
        }

        #endregion Constructor

        #region Public Functions

        /// <summary>
        /// <para>Mark all entities of Recyclebin for Permanent delete</para>
        /// </summary>
        /// <returns>
        /// Error XML in case  of error else Null value
        /// </returns>
        public string MarkAllForPermanentDelete()
        {
            bool IsAdmin = false;
            string Result = null;
            StringBuilder SBRecyclebinSearchXML = null;
            XPathDocument XPDRecyclebinSearchOutputXML = null;
            XPathNavigator XPNRecyclebinSearchOutputXML = null;

            try
            {
                // Created before the admin check, so even a rejected call replaces the shared
                // OMIObj field.
                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

                // A non-null return means the check itself could not be done; the actual answer
                // comes back through IsAdmin. A failed lookup and a user who is not an
                // administrator are therefore reported under different error codes.
                if ((ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref IsAdmin)) != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CHECK_WHETHER_USER_IS_ADMIN_FAILED",
                                                this.GetType().ToString(), "MarkAllForPermanentDelete", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    // Only administrators or members of the administrator group may empty the
                    // recycle bin; anyone else gets an error before any data is read.
                    if (!IsAdmin)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP",
                                                this.GetType().ToString(), "MarkAllForPermanentDelete");
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }

                // The search targets the recycle-bin entity with authorization turned off. The
                // UserID, TenantName and Language placeholders fill the SESSIONINFO attributes in
                // that order. The RECYCLEBINID <> 0 filter matches every real recycle-bin row.
                SBRecyclebinSearchXML = new StringBuilder(512);
                SBRecyclebinSearchXML.AppendFormat(
                        @"<SEARCH>
                                                    <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>RECYCLEBINID</EXPRESSION>
	                                                            <OPERATOR>NOTEQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>RECYCLEBINID</FIELDNAME>
			                                                    <ALIAS>RECYCLEBINID</ALIAS>
		                                                    </EXPRESSION>
	                                                    </SELECTLIST>", UserID, TenantName, Language);

                // Each relationship block asks only for children still flagged MARKEDASDELETED = 1
                // and selects just their ID, which is all the ID collection below needs.
                // MarkForPermanentDelete writes 2, so content already sent for permanent deletion
                // is not collected again.
                SBRecyclebinSearchXML.Append(@"      <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECTIONID</FIELDNAME>
				                                                <ALIAS>SECTIONID</ALIAS>
			                                                </EXPRESSION>                                                                
		                                                </SELECTLIST>
                                                </RELATIONSHIP>
                                                            ");

                SBRecyclebinSearchXML.Append(@"      <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                                <ALIAS>DIGITALASSETID</ALIAS>
			                                                </EXPRESSION>                                                               
                                                        </SELECTLIST>                                                           
                                                </RELATIONSHIP>");
                
                SBRecyclebinSearchXML.Append(@"      <RELATIONSHIP NAME='RECYCLEBIN_COLLECTION'>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>COLLECTIONID</FIELDNAME>
				                                                <ALIAS>COLLECTIONID</ALIAS>
			                                                </EXPRESSION>                                                                
                                                        </SELECTLIST>                                                           
                                                </RELATIONSHIP>");

                // The three relationship blocks and this closing text complete the XML that the
                // AppendFormat call opened; the search is only well formed after all four appends.
                SBRecyclebinSearchXML.Append(@"    </TARGETENTITY>
                                        </SEARCH>");
                // Result is filled by reference with the hierarchical search output. Any non-null
                // return is wrapped under a read-failure code, and the method stops before
                // touching the output.
                if ((ErrorXML = OMIObj.GetHierarchialData(SBRecyclebinSearchXML.ToString(), ref Result)) != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_RECYCLEBIN_READ_FAILED",
                        this.GetType().ToString(), "MarkAllForPermanentDelete", null, ErrorXML);
                    Result = ALEngineErrorObj.ErrorCollectionXML;
                    return Result;
                }
                // The output is expected to be rooted at RECYCLEBINCOLLECTION, with each kind of
                // child nested under RECYCLEBIN and its relationship element, as the XPath
                // expressions below assume.
                XPDRecyclebinSearchOutputXML = new XPathDocument(new System.IO.StringReader(Result));
                XPNRecyclebinSearchOutputXML = XPDRecyclebinSearchOutputXML.CreateNavigator();

                // If none of the three kinds has a marked child, the method returns null, the same
                // value it returns on success, so an empty recycle bin is not an error.
                if (XPNRecyclebinSearchOutputXML.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION") == null
                    && XPNRecyclebinSearchOutputXML.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET") == null
                    && XPNRecyclebinSearchOutputXML.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION") == null)
                {
                    // Then No records exist for batch update 
                    return null;
                }
                // Preparing xml to call MarkForPermanentDelete
                StringBuilder SBIDCollection = new StringBuilder(500);
                // Separator that is empty for the first ID of each kind and becomes a comma after
                // it, which gives lists such as 5,8 with no leading or trailing comma.
                string strComma = "";
                XPathNodeIterator XPNINodeIterator = null;

                // All IDs of one kind go into a single element as a comma-separated list, for
                // example <SECTIONIDCOLLECTION><SECTIONID>5,8</SECTIONID></SECTIONIDCOLLECTION>.
                // MarkForPermanentDelete reads exactly one such element per kind.
                SBIDCollection.Append("<IDCOLLECTION>");

                XPNINodeIterator = XPNRecyclebinSearchOutputXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION");
                // A kind with no rows adds no wrapper at all, so MarkForPermanentDelete finds no
                // element for it and leaves that kind's list null.
                if (XPNINodeIterator.Count > 0)
                {
                    // Reset per kind, so the first ID of each group has no leading comma.
                    strComma = "";
                    SBIDCollection.Append("<SECTIONIDCOLLECTION><SECTIONID>");
                    while (XPNINodeIterator.MoveNext())
                    {
                        // Each matched row is expected to carry the selected ID child; its text
                        // value is appended as is, without parsing. NormalizeIDList in the callee
                        // later validates it.
                        SBIDCollection.AppendFormat("{0}{1}",
                            strComma,
                            XPNINodeIterator.Current.SelectSingleNode("SECTIONID").Value
                        );
                        strComma = ",";
                    }
                    SBIDCollection.Append("</SECTIONID></SECTIONIDCOLLECTION>");
                }

                // Same pattern for digital assets: sections 5 and 8 plus asset 12 give
                // <IDCOLLECTION><SECTIONIDCOLLECTION><SECTIONID>5,8</SECTIONID></SECTIONIDCOLLECTION><DIGITALASSETIDCOLLECTION><DIGITALASSETID>12</DIGITALASSETID></DIGITALASSETIDCOLLECTION></IDCOLLECTION>.
                XPNINodeIterator = XPNRecyclebinSearchOutputXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET");
                if (XPNINodeIterator.Count > 0)
                {
                    strComma = "";
                    SBIDCollection.Append("<DIGITALASSETIDCOLLECTION><DIGITALASSETID>");
                    while (XPNINodeIterator.MoveNext())
                    {
                        SBIDCollection.AppendFormat("{0}{1}",
                            strComma,
                            XPNINodeIterator.Current.SelectSingleNode("DIGITALASSETID").Value
                        );
                        strComma = ",";
                    }
                    SBIDCollection.Append("</DIGITALASSETID></DIGITALASSETIDCOLLECTION>");
                }

                // Same pattern for collections, which always come last in the ID document.
                XPNINodeIterator = XPNRecyclebinSearchOutputXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION");
                if (XPNINodeIterator.Count > 0)
                {
                    strComma = "";
                    SBIDCollection.Append("<COLLECTIONIDCOLLECTION><COLLECTIONID>");
                    while (XPNINodeIterator.MoveNext())
                    {
                        SBIDCollection.AppendFormat("{0}{1}",
                            strComma,
                            XPNINodeIterator.Current.SelectSingleNode("COLLECTIONID").Value
                        );
                        strComma = ",";
                    }
                    SBIDCollection.Append("</COLLECTIONID></COLLECTIONIDCOLLECTION>");
                }

                SBIDCollection.Append("</IDCOLLECTION>");

                // The callee repeats the admin check and does the real work. Its error XML is
                // attached as inner detail of a content-deletion error appended to the shared
                // collector.
                if ((ErrorXML = this.MarkForPermanentDelete(SBIDCollection.ToString())) != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CONTENT_DELETION_FAILED",
                         this.GetType().ToString(), "MarkAllForPermanentDelete", null, ErrorXML);
                    Result = ALEngineErrorObj.ErrorCollectionXML;
                    return Result;
                }

                // ErrorXML is null here because the failing branch above has already returned, so
                // success is reported as null.
                return ErrorXML;
            }

            catch (Exception ex)
            {
                // Any exception, such as malformed output XML, is logged for the tenant and turned
                // into error XML. Exceptions are never rethrown to the caller.
                Result = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(base.TenantName, Result);
                ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_EXCEPTION_CONTENT_DELETION_FAILED", 
                    this.GetType().ToString(), "MarkAllForPermanentDelete", ex);
                Result = ALEngineErrorObj.ErrorCollectionXML;
                return Result;
            }
        }

        /// <summary>
        /// <para>Mark entities of Recyclebin for Permanent delete</para>
        /// </summary>
        ///<returns>
        /// Error XML in case  of error  else Null value
        /// </returns>
        public string MarkForPermanentDelete(string IDListXML)
        {
            // Flow: check admin, parse the caller's ID lists, and read those IDs back through the
            // recycle bin so only content actually in it is kept. When sections are involved, a
            // second search finds marked sections under each section's path and their marked
            // assets and collections. All IDs are then set to MARKEDASDELETED = 2 in one batch
            // update, and audited afterwards when enabled.
            bool IsAdmin = false;
            string Result = null;
            StringBuilder SBRecyclebinSearchXML = null;
            StringBuilder SBSectionIDCollection = null;
            StringBuilder SBDigitalassetIDCollection = null;
            StringBuilder SBCollectionIDCollection = null;
            string strComma = null;
            XPathDocument XPDShortcutTransportXML = null;
            XPathNavigator XPNShortcutTransportXML = null;
            XPathNodeIterator XPNIPath = null;
            XPathDocument XPDRecyclebinSearchOutputXML = null;
            XPathNodeIterator XPNISection = null;
            string IDName = null;
            string PathName = null;
            string Name = null;
            AuditsEngine.Audits AuditsEngineObj = null;
            string AuditXML = null;
            XPathNodeIterator XPNIRecyclbin = null;
            XPathNodeIterator XPNISectionDigitalassets = null;
            XPathNodeIterator XPNISectionCollections = null;
            string AuditsDefaultSettings = null;
            StringBuilder SBEntityCollectionTransportXML = null;
            StringBuilder SBAuditLogXML = null;
            XPathNavigator XPNSectionNavigator = null;

            // Section IDs taken straight from the recycle-bin search. The later section search
            // consults it so those sections are not added to the list a second time.
            StringCollection StrCol_SectionIDCollection = new StringCollection();

            try
            {
                // Start and end log lines bracket the method and the batch update, tagged with the
                // tenant and the session, so the duration of each step can be read from the log.
                ALCommon.WriteLog(base.TenantName, "DAM", "DAMEngine", base.SessionID.ToString(), "MarkForPermanentDelete Call Start");
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // Repeated here even when called from MarkAllForPermanentDelete, because this
                // method is public and can be called directly with any ID list.
                if ((ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref IsAdmin)) != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CHECK_WHETHER_USER_IS_ADMIN_FAILED",
                        this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                    Result = ALEngineErrorObj.ErrorCollectionXML;
                    return Result;
                }
                else
                {
                    if (!IsAdmin)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP",
                                                  this.GetType().ToString(), "MarkForPermanentDelete");
                        Result = ALEngineErrorObj.ErrorCollectionXML;
                        return Result;
                    }
                }
                XPDShortcutTransportXML = new XPathDocument(new System.IO.StringReader(IDListXML));
                XPNShortcutTransportXML = XPDShortcutTransportXML.CreateNavigator();

                // SelectSingleNode reads only the first SECTIONID element, so all section IDs must
                // be in one comma-separated element. An element that is present but empty still
                // creates the builder, holding an empty string.
                if (XPNShortcutTransportXML.SelectSingleNode("*/SECTIONIDCOLLECTION/SECTIONID") != null)
                {
                    SBSectionIDCollection = new StringBuilder(512);
                    // Normalizing turns, for example, " 12, 007,,3 " into "12,7,3". Any non-digit
                    // entry throws and ends the whole call in the catch block, before anything is
                    // searched or updated.
                    SBSectionIDCollection.Append(NormalizeIDList(XPNShortcutTransportXML.SelectSingleNode("*/SECTIONIDCOLLECTION/SECTIONID").Value));
                }

                if (XPNShortcutTransportXML.SelectSingleNode("*/DIGITALASSETIDCOLLECTION/DIGITALASSETID") != null)
                {
                    SBDigitalassetIDCollection = new StringBuilder(512);
                    SBDigitalassetIDCollection.Append(NormalizeIDList(XPNShortcutTransportXML.SelectSingleNode("*/DIGITALASSETIDCOLLECTION/DIGITALASSETID").Value));
                }

                if (XPNShortcutTransportXML.SelectSingleNode("*/COLLECTIONIDCOLLECTION/COLLECTIONID") != null)
                {
                    SBCollectionIDCollection = new StringBuilder(512);
                    SBCollectionIDCollection.Append(NormalizeIDList(XPNShortcutTransportXML.SelectSingleNode("*/COLLECTIONIDCOLLECTION/COLLECTIONID").Value));
                }

                // Same recycle-bin search shape as in MarkAllForPermanentDelete, but here each
                // relationship is filtered by the requested IDs and also selects names and paths
                // for the audit details.
                SBRecyclebinSearchXML = new StringBuilder(1024);
                SBRecyclebinSearchXML.AppendFormat(
                                                    @"<SEARCH>
	                                                <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                <TARGETENTITY>
                                                        <FILTERLIST>
	                                                        <FILTER>
		                                                        <EXPRESSION>RECYCLEBINID</EXPRESSION>
		                                                        <OPERATOR>NOTEQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
				                                                <ALIAS>RECYCLEBINID</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>", UserID, TenantName, Language);
                // The normalized list is placed inside parentheses for the IN operator, so
                // sections 12 and 7 give the value (12,7). NAME and PATH are selected because the
                // audit items and the descendant search both need them.
                if (SBSectionIDCollection != null)
                {
                    SBRecyclebinSearchXML.AppendFormat(@"      <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <EXPRESSION>SECTIONID</EXPRESSION>
					                                            <OPERATOR>IN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        </FILTERLIST>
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
                                                        </RELATIONSHIP>
                                                            ", SBSectionIDCollection.ToString());
                }
                // Assets are filtered by the requested IDs. The nested SECTION_DIGITALASSET
                // relationship brings back the owning section's ID, name and path, which the audit
                // item uses as the asset's path. This relationship has no MARKEDASDELETED filter.
                if (SBDigitalassetIDCollection != null)
                {
                    SBRecyclebinSearchXML.AppendFormat(@"      <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
					                                            <OPERATOR>IN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        </FILTERLIST>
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
                                                        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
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
                                                        </RELATIONSHIP>
                                                        </RELATIONSHIP>", SBDigitalassetIDCollection.ToString());
                }
                // Collections mirror the asset block: filtered by the requested IDs, with the
                // owning section nested through SECTION_COLLECTION to supply the path for the
                // audit item.
                if (SBCollectionIDCollection != null)
                {
                    SBRecyclebinSearchXML.AppendFormat(@"      <RELATIONSHIP NAME='RECYCLEBIN_COLLECTION'>
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <EXPRESSION>COLLECTIONID</EXPRESSION>
					                                            <OPERATOR>IN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                            <ALIAS>COLLECTIONID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SECTION_COLLECTION'>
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
                                                        </RELATIONSHIP>
                                                        </RELATIONSHIP>", SBCollectionIDCollection.ToString());
                }

                SBRecyclebinSearchXML.Append(@"    </TARGETENTITY>
                                        </SEARCH>");
                // A search failure returns before anything is changed, so no content is deleted on
                // a read error.
                if ((ErrorXML = OMIObj.GetHierarchialData(SBRecyclebinSearchXML.ToString(), ref Result)) != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_RECYCLEBIN_READ_FAILED",
                                                this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                    Result = ALEngineErrorObj.ErrorCollectionXML;
                    return Result;
                }
                XPDRecyclebinSearchOutputXML = new XPathDocument(new System.IO.StringReader(Result));
                // From here the navigator points at the search result rather than the caller's ID
                // document; every later XPath in this method reads search output.
                XPNShortcutTransportXML = XPDRecyclebinSearchOutputXML.CreateNavigator();

                // Only the IDs found under the recycle bin relationships are kept for the rest of
                // the method. A kind with no such IDs gets no list.
                SBSectionIDCollection = CollectRecyclebinIDs(XPNShortcutTransportXML, "RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION/SECTIONID");
                // For example, if the caller asked for assets 3,4,99 and only 3 and 4 are under
                // the recycle bin, the list becomes 3,4 and 99 is never updated.
                SBDigitalassetIDCollection = CollectRecyclebinIDs(XPNShortcutTransportXML, "RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET/DIGITALASSETID");
                SBCollectionIDCollection = CollectRecyclebinIDs(XPNShortcutTransportXML, "RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION/COLLECTIONID");

                // Auditing is controlled per tenant by the AUDITSSETTINGS/AUDITSENABLED setting.
                ALCommon AlCommonObj = new ALCommon(base.TenantName, base.UserID.ToString(), base.SessionID.ToString(), base.Language);
                AlCommonObj.GetTenantSetting(base.TenantName,
                    @"AUDITSSETTINGS/AUDITSENABLED", out AuditsDefaultSettings);
                // Only the text TRUE, in any letter case, enables auditing; a null, empty or other
                // value skips every audit step, and SBAuditLogXML stays null.
                if (!string.IsNullOrEmpty(AuditsDefaultSettings) && AuditsDefaultSettings.ToUpper() == "TRUE")
                {
                    // Building AuditLog XML
                    SBAuditLogXML = new StringBuilder();
                    // The audit header names the acting user and session. Its closing tags are
                    // appended only after the batch update succeeds, so the document stays open
                    // while items are added in both passes.
                    SBAuditLogXML.Append("<AUDITLOG>");
                    SBAuditLogXML.Append("<AUDITLOG_USER TYPE=\"RELATION\">" + base.UserID + "</AUDITLOG_USER>");
                    SBAuditLogXML.Append("<SESSIONID>" + base.SessionID + "</SESSIONID>");
                    SBAuditLogXML.Append("<LOGDESCRIPTION>Delete content permanently</LOGDESCRIPTION>");
                    // Only the first RECYCLEBINID in the search output is recorded as the audited
                    // entity ID.
                    XPathNavigator XPNRecyclebinIDIDNavigator = XPNShortcutTransportXML.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID");
                    SBAuditLogXML.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                    SBAuditLogXML.Append("<AUDITLOG_DAM>");
                    SBAuditLogXML.Append("<ENTITY_ID>" + XPNRecyclebinIDIDNavigator.Value + "</ENTITY_ID>");
                    SBAuditLogXML.Append("<LOGDESCRIPTION>Delete content permanently</LOGDESCRIPTION>");
                    SBAuditLogXML.Append("<ENTITY_NAME>RECYCLEBIN</ENTITY_NAME>");
                    SBAuditLogXML.Append("<ADDITIONAL_INFORMATION>");
                    SBAuditLogXML.Append("<AUDITDETAILS>");

                    // One ITEM per section found in the recycle bin. Name and path go through
                    // ALCommon.TrimAndReplaceSpecialChars before being placed in the attributes;
                    // the ID is written unchanged.
                    XPNISection = XPNShortcutTransportXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION");
                    while (XPNISection.MoveNext())
                    {
                        IDName = XPNISection.Current.SelectSingleNode("SECTIONID").Value;
                        Name = XPNISection.Current.SelectSingleNode("NAME").Value;
                        PathName = XPNISection.Current.SelectSingleNode("PATH").Value;
                        SBAuditLogXML.AppendFormat(@"<ITEM Type=""SECTION"" ID=""{0}"" Name=""{1}"" Path=""{2}""/>", IDName, ALCommon.TrimAndReplaceSpecialChars(Name), ALCommon.TrimAndReplaceSpecialChars(PathName));
                    }

                    // An asset's audit path is taken from the owning section returned by the
                    // nested SECTION_DIGITALASSET relationship, not from the asset itself.
                    XPNISection = XPNShortcutTransportXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET");
                    while (XPNISection.MoveNext())
                    {
                        IDName = XPNISection.Current.SelectSingleNode("DIGITALASSETID").Value;
                        Name = XPNISection.Current.SelectSingleNode("NAME").Value;
                        PathName = XPNISection.Current.SelectSingleNode("SECTION_DIGITALASSET/SECTION/PATH").Value;
                        SBAuditLogXML.AppendFormat(@"<ITEM Type=""DIGITALASSET"" ID=""{0}"" Name=""{1}"" Path=""{2}""/>", IDName, ALCommon.TrimAndReplaceSpecialChars(Name), ALCommon.TrimAndReplaceSpecialChars(PathName));
                    }

                    // Collections take their audit path from the owning section returned by the
                    // nested SECTION_COLLECTION relationship.
                    XPNISection = XPNShortcutTransportXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION");
                    while (XPNISection.MoveNext())
                    {
                        IDName = XPNISection.Current.SelectSingleNode("COLLECTIONID").Value;
                        Name = XPNISection.Current.SelectSingleNode("NAME").Value;
                        PathName = XPNISection.Current.SelectSingleNode("SECTION_COLLECTION/SECTION/PATH").Value;
                        SBAuditLogXML.AppendFormat(@"<ITEM Type=""COLLECTION"" ID=""{0}"" Name=""{1}"" Path=""{2}""/>", IDName, ALCommon.TrimAndReplaceSpecialChars(Name), ALCommon.TrimAndReplaceSpecialChars(PathName));
                    }
                }
                // Deleting a section also takes the marked content under it, so a second search on
                // SECTION runs only when at least one requested section was found in the recycle
                // bin.
                if (SBSectionIDCollection != null)
                {
                    XPNIRecyclbin = XPNShortcutTransportXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION/SECTIONID");
                    // Builds the lookup set used at the later de-duplication step. Sections
                    // already in SBSectionIDCollection are recorded here so the descendant search
                    // does not add them again.
                    foreach (XPathNavigator XPNTemp in XPNIRecyclbin)
                    {
                        // To avoid duplicate sections are passed, as sections may exists more than once due to relationship search
                        if (!StrCol_SectionIDCollection.Contains(XPNTemp.Value))
                            StrCol_SectionIDCollection.Add(XPNTemp.Value);
                    }

                    // The paths of the deleted sections drive the descendant filters; one pair of
                    // filters is added per path.
                    XPNIPath = XPNShortcutTransportXML.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION/PATH");
                    // The search builder is cleared and reused for the section search; the earlier
                    // recycle-bin search text is no longer needed.
                    SBRecyclebinSearchXML.Remove(0, SBRecyclebinSearchXML.Length);
                    // This search targets SECTION rows still flagged MARKEDASDELETED = 1. The
                    // fourth format argument has no placeholder in the text, so the section ID
                    // list does not appear in this query.
                    SBRecyclebinSearchXML.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                <TARGETENTITY>
                                                        <FILTERLIST>                                                       
                                                            <FILTER>
					                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>", UserID, TenantName, Language, SBSectionIDCollection.ToString());
                    // For a section path Root\A, the STARTSWITH value becomes Root\A\, which
                    // matches Root\A\B but not Root\AB. The EQUALTO filter matches Root\A itself.
                    // Paths are passed through TrimAndReplaceSpecialChars first.
                    while (XPNIPath.MoveNext())
                    {
                        SBRecyclebinSearchXML.AppendFormat(@"      <FILTER>
					                                            <EXPRESSION>PATH</EXPRESSION>
					                                            <OPERATOR>STARTSWITH</OPERATOR>
					                                            <EXPRESSIONVALUE>{0}\</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        ", ALCommon.TrimAndReplaceSpecialChars(XPNIPath.Current.Value));
                        SBRecyclebinSearchXML.AppendFormat(@"      <FILTER>
					                                            <EXPRESSION>PATH</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        ", ALCommon.TrimAndReplaceSpecialChars(XPNIPath.Current.Value));
                    }
                    SBRecyclebinSearchXML.Append(
                                                    @"</FILTERLIST>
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
			                                            </SELECTLIST>");

                    // Let's prepare the Filters for the Relationship and restrict the childrens
                    SBRecyclebinSearchXML.Append(@"      <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                            <FILTERLIST>
                                                            <FILTER>
					                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>");
                    // Assets already in the recycle-bin list are excluded with NOTIN, so the
                    // children returned here are only new IDs to add. When the list is null this
                    // filter is left out.
                    if (SBDigitalassetIDCollection != null)
                    {
                        SBRecyclebinSearchXML.AppendFormat(@"      <FILTER>
				                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                <OPERATOR>NOTIN</OPERATOR>
				                                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>", SBDigitalassetIDCollection.ToString());
                    }
                    // Only ID and name are selected for child assets; their audit path is later
                    // looked up from the parent section in the same result.
                    SBRecyclebinSearchXML.Append(@"            </FILTERLIST>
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
                                                        </RELATIONSHIP>");

                    SBRecyclebinSearchXML.Append(@"        <RELATIONSHIP NAME='SECTION_COLLECTION'>
			                                            <FILTERLIST>
                                                            <FILTER>
					                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>");
                    // Same NOTIN exclusion for collections, so collections already listed are not
                    // returned again as section children.
                    if (SBCollectionIDCollection != null)
                    {
                        SBRecyclebinSearchXML.AppendFormat(@"      <FILTER>
					                                            <EXPRESSION>COLLECTIONID</EXPRESSION>
					                                            <OPERATOR>NOTIN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>", SBCollectionIDCollection.ToString());
                    }
                    SBRecyclebinSearchXML.Append(@"            </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                            <ALIAS>COLLECTIONID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>                                                        
                                                </RELATIONSHIP>");

                    SBRecyclebinSearchXML.Append(@"    </TARGETENTITY>
                                        </SEARCH>");
                    // A failure of the descendant search returns before the batch update, so
                    // nothing is deleted when this read fails.
                    if ((ErrorXML = OMIObj.GetHierarchialData(SBRecyclebinSearchXML.ToString(), ref Result)) != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_RECYCLEBIN_READ_FAILED",
                                                   this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                        Result = ALEngineErrorObj.ErrorCollectionXML;
                        return Result;
                    }
                    // The navigator is moved again, now to the section search output rooted at
                    // SECTIONCOLLECTION, which the next block reads.
                    XPDRecyclebinSearchOutputXML = new XPathDocument(new System.IO.StringReader(Result));
                    XPNShortcutTransportXML = XPDRecyclebinSearchOutputXML.CreateNavigator();
                }
                // Same condition as the search block above, so this code only runs when the
                // navigator holds the section search output.
                if (SBSectionIDCollection != null)
                {
                    XPNISection = XPNShortcutTransportXML.Select("SECTIONCOLLECTION/SECTION");
                    if (XPNISection.Count > 0)
                    {
                        // The separator starts as a comma because SBSectionIDCollection already
                        // holds at least one ID; CollectRecyclebinIDs returns a non-null builder
                        // only when it found one.
                        strComma = ",";
                        while (XPNISection.MoveNext())
                        {
                            // To avoid duplicate sections are passed, as sections may exists more than once due to relationship search
                            if (!StrCol_SectionIDCollection.Contains(XPNISection.Current.SelectSingleNode("SECTIONID").Value))
                            {
                                // A descendant such as section 31 under deleted section 12 turns
                                // the list 12,7 into 12,7,31. The matched section itself is
                                // skipped because it is already in StrCol_SectionIDCollection.
                                SBSectionIDCollection.AppendFormat("{0}{1}",
                                    strComma,
                                    XPNISection.Current.SelectSingleNode("SECTIONID").Value
                                );
                                // Descendant sections are audited with the same ITEM format as the
                                // sections found directly in the recycle bin.
                                if (!string.IsNullOrEmpty(AuditsDefaultSettings) && AuditsDefaultSettings.ToUpper() == "TRUE")
                                {
                                    IDName = XPNISection.Current.SelectSingleNode("SECTIONID").Value;
                                    Name = XPNISection.Current.SelectSingleNode("NAME").Value;
                                    PathName = XPNISection.Current.SelectSingleNode("PATH").Value;
                                    SBAuditLogXML.AppendFormat(@"<ITEM Type=""SECTION"" ID=""{0}"" Name=""{1}"" Path=""{2}""/>", IDName, ALCommon.TrimAndReplaceSpecialChars(Name), ALCommon.TrimAndReplaceSpecialChars(PathName));
                                }
                            }
                        }
                    }

                    // Child assets returned under the sections are appended to the asset list, so
                    // they are deleted in the same batch update.
                    XPNISectionDigitalassets = XPNShortcutTransportXML.Select("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET");
                    if (XPNISectionDigitalassets.Count > 0)
                    {
                        // With no asset list yet, a new builder starts with a null separator,
                        // which formats as nothing, so the first ID has no leading comma. An
                        // existing list gets a comma before the first appended ID.
                        if (SBDigitalassetIDCollection == null)
                        {
                            SBDigitalassetIDCollection = new StringBuilder(512);
                            strComma = null;
                        }
                        else
                        {
                            strComma = ",";
                        }
                        while (XPNISectionDigitalassets.MoveNext())
                        {
                            SBDigitalassetIDCollection.AppendFormat("{0}{1}",
                                strComma,
                                XPNISectionDigitalassets.Current.SelectSingleNode("DIGITALASSETID").Value
                            );
                            // After the first ID, the separator becomes a comma for the rest of
                            // the loop.
                            if (strComma == null)
                                strComma = ",";
                            if (!string.IsNullOrEmpty(AuditsDefaultSettings) && AuditsDefaultSettings.ToUpper() == "TRUE")
                            {
                                IDName = XPNISectionDigitalassets.Current.SelectSingleNode("DIGITALASSETID").Value;
                                Name = XPNISectionDigitalassets.Current.SelectSingleNode("NAME").Value;
                                // The asset's audit path comes from the section in the search
                                // output that contains this asset ID in its SECTION_DIGITALASSET
                                // children.
                                XPNSectionNavigator = XPNShortcutTransportXML.SelectSingleNode(
                                    string.Format("SECTIONCOLLECTION/SECTION[SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID='{0}']", IDName));
                                if (XPNSectionNavigator != null)
                                    PathName = XPNSectionNavigator.SelectSingleNode("PATH").Value;
                                SBAuditLogXML.AppendFormat(@"<ITEM Type=""DIGITALASSET"" ID=""{0}"" Name=""{1}"" Path=""{2}""/>", IDName, ALCommon.TrimAndReplaceSpecialChars(Name), ALCommon.TrimAndReplaceSpecialChars(PathName));
                            }
                        }
                    }

                    // Child collections are appended to the collection list the same way as
                    // assets, including the choice of separator.
                    XPNISectionCollections = XPNShortcutTransportXML.Select("SECTIONCOLLECTION/SECTION/SECTION_COLLECTION/COLLECTION");
                    if (XPNISectionCollections.Count > 0)
                    {
                        if (SBCollectionIDCollection == null)
                        {
                            SBCollectionIDCollection = new StringBuilder(512);
                            strComma = null;
                        }
                        else
                        {
                            strComma = ",";
                        }
                        while (XPNISectionCollections.MoveNext())
                        {
                            SBCollectionIDCollection.AppendFormat("{0}{1}",
                                strComma,
                                XPNISectionCollections.Current.SelectSingleNode("COLLECTIONID").Value
                            );
                            if (strComma == null)
                                strComma = ",";
                            if (!string.IsNullOrEmpty(AuditsDefaultSettings) && AuditsDefaultSettings.ToUpper() == "TRUE")
                            {
                                IDName = XPNISectionCollections.Current.SelectSingleNode("COLLECTIONID").Value;
                                Name = XPNISectionCollections.Current.SelectSingleNode("NAME").Value;
                                // The collection's audit path comes from the section whose
                                // SECTION_COLLECTION children contain this collection ID.
                                XPNSectionNavigator = XPNShortcutTransportXML.SelectSingleNode(
                                   string.Format("SECTIONCOLLECTION/SECTION[SECTION_COLLECTION/COLLECTION/COLLECTIONID='{0}']", IDName));
                                if (XPNSectionNavigator != null)
                                    PathName = XPNSectionNavigator.SelectSingleNode("PATH").Value;
                                SBAuditLogXML.AppendFormat(@"<ITEM Type=""COLLECTION"" ID=""{0}"" Name=""{1}"" Path=""{2}""/>", IDName, ALCommon.TrimAndReplaceSpecialChars(Name), ALCommon.TrimAndReplaceSpecialChars(PathName));
                            }
                        }
                    }
                }

                // The batch document has one block per kind with a non-null list. Each block
                // filters by SECTIONID, DIGITALASSETID or COLLECTIONID IN the list and sets
                // MARKEDASDELETED to 2. If all three lists are null, an empty ENTITYCOLLECTION is
                // still sent.
                SBEntityCollectionTransportXML = new StringBuilder(1024);
                // ForbidPartialBatchUpdate='TRUE' is sent with the request, and
                // AuthorizationRequired='FALSE' matches the searches above.
                SBEntityCollectionTransportXML.Append("<ENTITYCOLLECTION ForbidPartialBatchUpdate='TRUE' AuthorizationRequired='FALSE'>");
                if (SBSectionIDCollection != null)
                {
                    SBEntityCollectionTransportXML.Append("<SECTION>");
                    SBEntityCollectionTransportXML.Append("<FILTERLIST>");
                    SBEntityCollectionTransportXML.Append("<FILTER>");
                    SBEntityCollectionTransportXML.Append("<EXPRESSION>SECTIONID</EXPRESSION>");
                    SBEntityCollectionTransportXML.Append("<OPERATOR>IN</OPERATOR>");
                    SBEntityCollectionTransportXML.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", SBSectionIDCollection.ToString());
                    SBEntityCollectionTransportXML.Append("</FILTER>");
                    SBEntityCollectionTransportXML.Append("</FILTERLIST>");
                    // The value 2 is what the MARKEDASDELETED = 1 filters in this class leave out,
                    // so content updated here is not collected by a later run.
                    SBEntityCollectionTransportXML.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    SBEntityCollectionTransportXML.Append("</SECTION>");
                }
                if (SBDigitalassetIDCollection != null)
                {
                    SBEntityCollectionTransportXML.Append("<DIGITALASSET>");
                    SBEntityCollectionTransportXML.Append("<FILTERLIST>");
                    SBEntityCollectionTransportXML.Append("<FILTER>");
                    SBEntityCollectionTransportXML.Append("<EXPRESSION>DIGITALASSETID</EXPRESSION>");
                    SBEntityCollectionTransportXML.Append("<OPERATOR>IN</OPERATOR>");
                    SBEntityCollectionTransportXML.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", SBDigitalassetIDCollection.ToString());
                    SBEntityCollectionTransportXML.Append("</FILTER>");
                    SBEntityCollectionTransportXML.Append("</FILTERLIST>");
                    SBEntityCollectionTransportXML.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    SBEntityCollectionTransportXML.Append("</DIGITALASSET>");
                }
                if (SBCollectionIDCollection != null)
                {
                    SBEntityCollectionTransportXML.Append("<COLLECTION>");
                    SBEntityCollectionTransportXML.Append("<FILTERLIST>");
                    SBEntityCollectionTransportXML.Append("<FILTER>");
                    SBEntityCollectionTransportXML.Append("<EXPRESSION>COLLECTIONID</EXPRESSION>");
                    SBEntityCollectionTransportXML.Append("<OPERATOR>IN</OPERATOR>");
                    SBEntityCollectionTransportXML.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", SBCollectionIDCollection.ToString());
                    SBEntityCollectionTransportXML.Append("</FILTER>");
                    SBEntityCollectionTransportXML.Append("</FILTERLIST>");
                    SBEntityCollectionTransportXML.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    SBEntityCollectionTransportXML.Append("</COLLECTION>");
                }
                SBEntityCollectionTransportXML.Append("</ENTITYCOLLECTION>");

                // The queue holds exactly one operation, the batch update. It is serialized into
                // OperationXML before being executed.
                QMQueueObj = new OperationQueue(true);
                OperObj = new Operation("ENTITY", "BATCHUPDATE", true);
                OperObj.AddParameter("INPUTXML", SBEntityCollectionTransportXML.ToString());
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                ALCommon.WriteLog(base.TenantName, "DAM", "DAMEngine", base.SessionID.ToString(), "BatchUpdate Call for Permenant delete Start");
                // Executes the queued batch update through the same OMInterface used for the
                // searches; a non-null return is its error XML.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                ALCommon.WriteLog(base.TenantName, "DAM", "DAMEngine", base.SessionID.ToString(), "BatchUpdate Call for Permenant delete End");
                // On failure the method returns before the audit closing tags are written, so a
                // failed deletion is never audited.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CONTENT_DELETION_FAILED",
                         this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                    Result = ALEngineErrorObj.ErrorCollectionXML;
                    return Result;
                }

                #region  Stamp Audit Entries

                // Auditing Only when specific settings to be Audited is true

                if (!string.IsNullOrEmpty(AuditsDefaultSettings) && AuditsDefaultSettings.ToUpper() == "TRUE")
                {
                    // Closes the tags opened in the header in reverse order, including the two
                    // nested AUDITLOG_DAM elements, so the audit document is well formed only from
                    // this point.
                    SBAuditLogXML.Append("</AUDITDETAILS>");
                    SBAuditLogXML.Append("</ADDITIONAL_INFORMATION>");
                    SBAuditLogXML.Append("</AUDITLOG_DAM>");
                    SBAuditLogXML.Append("</AUDITLOG_DAM>");
                    SBAuditLogXML.Append("</AUDITLOG>");

                    // The audit engine is created with the same user, session, language and tenant
                    // as this engine.
                    AuditsEngineObj = new Audits(UserID, SessionID, Language, TenantName);
                    AuditXML = SBAuditLogXML.ToString();
                    ALCommon.WriteLog(base.TenantName, "DAM", "DAMEngine", base.SessionID.ToString(), "StampAudit Call for Permenant delete Start");
                    // The audit is stamped under the DIGITAL LIBRARY area as DELETE CONTENT
                    // PERMANENTLY. AuditXML is passed by reference, so the audit engine can write
                    // back into it.
                    ErrorXML = AuditsEngineObj.StampAudit(ref AuditXML
                                                                , true, "DIGITAL LIBRARY", "DELETE CONTENT PERMANENTLY");
                    ALCommon.WriteLog(base.TenantName, "DAM", "DAMEngine", base.SessionID.ToString(), "StampAudit Call for Permenant delete Start");

                    // An audit failure is returned as an error, although the batch update has
                    // already been executed by this point.
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_STAMPING_AUDIT_ENTRY_FAILED",
                             this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                        Result = ALEngineErrorObj.ErrorCollectionXML;
                        return Result;
                    }
                }

                #endregion  Stamp Audit Entries

                ALCommon.WriteLog(base.TenantName, "DAM", "DAMEngine", base.SessionID.ToString(), "MarkForPermanentDelete Call End");
                // ErrorXML is null here: either auditing is off and the batch update returned
                // null, or the audit call returned null.
                return ErrorXML;
            }

            catch (Exception ex)
            {
                // Exceptions are logged for the tenant and appended with the exception object.
                // This covers malformed input XML, a non-numeric or out-of-range ID from
                // NormalizeIDList, and a missing node read through .Value.
                Result = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(base.TenantName, Result);
                ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_EXCEPTION_CONTENT_DELETION_FAILED", 
                     this.GetType().ToString(), "MarkForPermanentDelete", ex, null);
                Result = ALEngineErrorObj.ErrorCollectionXML;
                return Result;
            }
        }
        #endregion Public Functions

        /// <summary>
        /// Rebuilds a comma-separated ID list in canonical form. Empty entries are dropped, each
        /// entry is trimmed and parsed as an unsigned 64-bit number, and the result is written back
        /// in invariant culture. Input "" returns "".
        /// </summary>
        private static string NormalizeIDList(string IDList)
        {
            StringBuilder SBIDList = new StringBuilder(IDList.Length);
            // RemoveEmptyEntries drops the empty parts of ",,"; parts that hold only spaces
            // survive the split and are dropped by the length check after trimming.
            foreach (string ID in IDList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string TrimmedID = ID.Trim();
                if (TrimmedID.Length == 0)
                    continue;
                // A comma is written only between kept IDs, so the result never starts or ends
                // with one.
                if (SBIDList.Length > 0)
                    SBIDList.Append(',');
                // NumberStyles.None accepts only decimal digits, so signs, decimal points and hex
                // letters throw FormatException, and values above UInt64.MaxValue throw
                // OverflowException. Leading zeros are removed by the round trip, so 007 becomes
                // 7.
                SBIDList.Append(UInt64.Parse(TrimmedID, System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return SBIDList.ToString();
        }

        /// <summary>
        /// Joins the values selected by the given path into a comma-separated list, or returns
        /// null when nothing is selected.
        /// </summary>
        private static StringBuilder CollectRecyclebinIDs(XPathNavigator Navigator, string IDPath)
        {
            // Stays null until the first match, so a caller can test for null instead of checking
            // for an empty list.
            StringBuilder SBIDs = null;
            XPathNodeIterator XPNIIDs = Navigator.Select(IDPath);
            while (XPNIIDs.MoveNext())
            {
                // The first value creates the builder with no separator; every later value is
                // preceded by a comma, so values 4 and 9 produce 4,9.
                if (SBIDs == null)
                    SBIDs = new StringBuilder(512);
                else
                    SBIDs.Append(',');
                // The node's text value is appended as is, without trimming or parsing.
                SBIDs.Append(XPNIIDs.Current.Value);
            }
            return SBIDs;
        }

    }
}
