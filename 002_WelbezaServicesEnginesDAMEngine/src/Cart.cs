/*
 * Clears items from the current user's cart and, when the asset the cart has marked for link is
 * among them, also removes that mark. ClearFromCart first searches for the user's cart ID and
 * marked asset, then checks the supplied cart content XML for that asset. It then hands the
 * clearing to a common cart engine and finally runs a REMOVEASSOCIATIONS operation through the OM
 * interface. Every failure comes back as error-collection XML and success as null, while ErrorXML,
 * OperObj and str_OperationXML are instance fields overwritten on each call.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.XPath;
using System.Xml;

using Welbeza.Services;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// DAM-level cart engine that wraps the common cart engine with handling for the
    /// marked-for-link asset relationship.
    /// </summary>
    public class Cart : ALBaseEngine
    {

        /// <summary>
        /// Holds the error string from the most recent collaborator call; a non-null value is
        /// treated as failure.
        /// </summary>
        private string ErrorXML = null;
        private ALEngineError obj_ALEngineError = null;
        /// <summary>
        /// Common cart engine that does the actual removal of content from the cart.
        /// </summary>
        private Welbeza.Services.Engines.Cart obj_EngineCommon_Cart = null;
        private WelbezaSearch obj_WelbezaSearch = null;

        /// <summary>
        /// Operation and OM interface are created inside ClearFromCart, so they stay null until it
        /// runs.
        /// </summary>
        private Operation OperObj = null;
        private Welbeza.Framework.OMInterface OMIObj = null;
        private string str_OperationXML = null;

        /// <summary>
        /// Builds the error collector, common cart engine and search object with the same user,
        /// language and tenant as this engine.
        /// </summary>
        public Cart(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            obj_ALEngineError = new ALEngineError();
            obj_EngineCommon_Cart = new Welbeza.Services.Engines.Cart(UserID, Language, TenantName);
            obj_WelbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
        }

        /// <summary>
        /// Expects CartContentXML with a CARTCONTENT root holding
        /// CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID entries, and returns null on success or
        /// error-collection XML on failure.
        /// </summary>
        public string ClearFromCart(string CartContentXML)
        {
            string strErrorXML = null;
            string str_Error = null;
            string CartID = null;
            string MarkedSourceAssetID = null;
            StringBuilder sb_Search = null;
            StringBuilder obj_XPathBuilder = null;
            // This local shadows the field of the same name, so all errors below are collected
            // here.
            ALEngineError obj_ALEngineError = null;

            XPathDocument xpd_SearchResponse = null;
            XPathDocument xpd_SourceDoc = null;
            XPathNavigator xn_Navigator = null;
            XPathNavigator xn_SourceNav = null;
            XPathNavigator xn_CartID = null;
            XPathNavigator xn_MarkedSourceAssetID = null;
            XPathNavigator xn_Node = null;

            bool IsClearMarkedFrom = false;
            OperationQueue obj_OperationQueue = null;

            try
            {
                sb_Search = new StringBuilder();
                obj_ALEngineError = new ALEngineError();
                obj_XPathBuilder = new StringBuilder();
                obj_OperationQueue = new OperationQueue(true);
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);

                sb_Search.Remove(0, sb_Search.Length);
                // Searches carts owned by the user through USER_CART, selecting CARTID plus the
                // DIGITALASSETID reached through CART_ASSETMARKEDFORLINK; placeholder {1} fills
                // both the session UserID and the filter value.
                sb_Search.AppendFormat(@"<SEARCH>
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
                                    </SEARCH>", Language, UserID.ToString(), TenantName);

                // The return value is the error text, while the search response XML comes back
                // through the ref argument strErrorXML despite its name.
                this.ErrorXML = this.obj_WelbezaSearch.GetHierarchialData(sb_Search.ToString(), ref strErrorXML);
                if (this.ErrorXML != null)
                {
                    obj_ALEngineError.AppendError("DAMENGINE_CART_CARTIDREADFAILED", this.GetType().ToString(), "ClearFromCart", null, this.ErrorXML);
                    str_Error = obj_ALEngineError.ErrorCollectionXML;
                    return str_Error;
                }

                xpd_SearchResponse = new XPathDocument(new StringReader(strErrorXML));
                xn_Navigator = xpd_SearchResponse.CreateNavigator();
                // Only the first CART node is read; with the ascending sort that is the lowest
                // CARTID if the user has several.
                xn_CartID = xn_Navigator.SelectSingleNode(@"CARTCOLLECTION/CART/CARTID");
                if (xn_CartID != null)
                {
                    CartID = xn_CartID.Value;
                }
                else
                {
                    obj_ALEngineError.AppendError("DAMENGINE_CART_CARTFORUSERDOESNOTEXISTS", this.GetType().ToString(), "ClearFromCart", null, null);
                    str_Error = obj_ALEngineError.ErrorCollectionXML;
                    return str_Error;
                }

                obj_XPathBuilder.Remove(0, obj_XPathBuilder.Length);
                obj_XPathBuilder.Append(@"CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID");
                // Only the first marked asset is considered; when none exists, MarkedSourceAssetID
                // stays null and no unmarking is attempted.
                xn_MarkedSourceAssetID = xn_Navigator.SelectSingleNode(obj_XPathBuilder.ToString());
                if (xn_MarkedSourceAssetID != null)
                {
                    MarkedSourceAssetID = xn_MarkedSourceAssetID.Value;
                }

                // Sets IsClearMarkedFrom when the content lists the marked asset, e.g. marked
                // asset 42 with a DIGITALASSETID of 42 in the content; if the content lists only
                // 7, the flag is set only when CART_DIGITALASSET is present but empty.
                if (!string.IsNullOrEmpty(MarkedSourceAssetID))
                {
                    // The content XML is parsed only when a marked asset exists, so a malformed
                    // content string is not read here otherwise.
                    xpd_SourceDoc = new XPathDocument(new StringReader(CartContentXML));
                    xn_SourceNav = xpd_SourceDoc.CreateNavigator();

                    obj_XPathBuilder.Remove(0, obj_XPathBuilder.Length);
                    // The asset ID is placed inside single quotes in the XPath text() match, so
                    // the comparison is by exact string.
                    obj_XPathBuilder.AppendFormat("CARTCONTENT/CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", MarkedSourceAssetID);
                    if (xn_SourceNav.SelectSingleNode(obj_XPathBuilder.ToString()) != null)
                    {
                        IsClearMarkedFrom = true;
                    }
                    else
                    {
                        obj_XPathBuilder.Remove(0, obj_XPathBuilder.Length);
                        obj_XPathBuilder.AppendFormat(@"CARTCONTENT/CART_DIGITALASSET");
                        xn_Node = xn_SourceNav.SelectSingleNode(obj_XPathBuilder.ToString());
                        // A missing CART_DIGITALASSET element gives a null node and leaves the
                        // flag false.
                        if (xn_Node != null && string.IsNullOrEmpty(xn_Node.InnerXml))
                        {
                            IsClearMarkedFrom = true;
                        }
                    }
                }

                // Clearing runs before unmarking, so if it fails the method returns and the marked
                // association is left untouched.
                this.ErrorXML = this.obj_EngineCommon_Cart.ClearFromCart(CartContentXML);
                if (this.ErrorXML != null)
                {
                    obj_ALEngineError.AppendError("DAMENGINE_CART_CLEARFORMCARTFAILED", this.GetType().ToString(), "ClearFromCart", null, this.ErrorXML);
                    str_Error = obj_ALEngineError.ErrorCollectionXML;
                    return str_Error;
                }

                if (IsClearMarkedFrom)
                {
                    // Removes the association between the cart as container and the marked asset
                    // as contained item under CART_ASSETMARKEDFORLINK.
                    this.OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    this.OperObj.AddParameter("CONTAINERID", CartID);
                    this.OperObj.AddParameter("CONTAINSID", MarkedSourceAssetID);
                    this.OperObj.AddParameter("RELATIONSHIPNAME", "CART_ASSETMARKEDFORLINK");
                    obj_OperationQueue.AddOperation(this.OperObj);
                    this.str_OperationXML = obj_OperationQueue.Xml;
                    // The operation XML is passed by reference, so Execute may rewrite
                    // str_OperationXML.
                    ErrorXML = this.OMIObj.Execute(ref  str_OperationXML);
                    if (this.ErrorXML != null)
                    {
                        obj_ALEngineError.AppendError("DAMENGINE_CART_UNMARKASSOURCEASSETFORLINKFAILED", this.GetType().ToString(), "ClearFromCart", null, this.ErrorXML);
                        str_Error = obj_ALEngineError.ErrorCollectionXML;
                        return str_Error; 
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is added to the collection and also logged as exception XML for
                // the tenant, but the caller receives only the collection XML.
                obj_ALEngineError.AppendError("DAMENGINE_CART_CLEARFORMCARTFAILED", this.GetType().ToString(), "ClearFromCart", ex, null);
                str_Error = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, str_Error);
                str_Error = obj_ALEngineError.ErrorCollectionXML;
                return str_Error;
            }

            // Null signals that clearing and any needed unmarking both succeeded.
            return null;
        }
    }
}
