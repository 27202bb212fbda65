/*
 * Builds XML search requests for a user's cart, a collection's assets, caller-supplied searches,
 * linked assets and security policies, and sends them to the framework search services
 * (OMInterface, SearchHelper and WelbezaSearch). It then reshapes the XML that comes back. A
 * private helper drops assets and collections that have no section link and, unless told
 * otherwise, strips the section subtrees of the rest. Two more helpers merge a list built from
 * sections with the top-level list, keyed by ID. Every public method returns null or error XML and
 * hands its data back through a ref or out parameter. Instance fields hold the error collector,
 * the last raw search output and parsed documents, and each call overwrites them.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Security;
using System.Xml.Xsl;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Welbeza.Framework;
//using Welbeza.Services.Architecture;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Each method sends its search with this instance's TenantName, Language and UserID, so the
    /// search services see that user, language and tenant.
    /// </summary>
    public class DAMSearch : ALBaseEngine
    {
        /// <summary>
        /// Last error XML built on a failure path. It is overwritten on each error and also passed
        /// to AppendError in the catch blocks, so it can still hold a value from an earlier call.
        /// </summary>
        private string ReturnErrorXML = null;
        /// <summary>
        /// Error result of the latest OMInterface or SearchHelper call. GetCartContents and
        /// GetCartContentCount set it to null on entry, and on success it is the value they return.
        /// </summary>
        private string ErrorXML = null;
        /// <summary>
        /// Raw XML from the last cart or collection search. It is filled through a ref argument and
        /// then loaded into SearchXMLDoc for reshaping.
        /// </summary>
        private string SearchXML = null;
        /// <summary>
        /// Search builder created anew for each GetCollectionAssets call. It collects filters and
        /// fields and then runs the search.
        /// </summary>
        private SearchHelper SearchObj = null;
        private ALEngineError ALEngineErrorObj = null;
        /// <summary>
        /// Read-only parse of the cart contents, used by GetCartContentCount to count ID elements.
        /// </summary>
        private XPathDocument xp_SearchDoc = null;
        private XPathNavigator xp_SearchRootNav = null;
        /// <summary>
        /// Editable parse of SearchXML. The cart and collection methods detach section subtrees
        /// from it before copying nodes into their output.
        /// </summary>
        private XmlDocument SearchXMLDoc = null;
        Welbeza.ALErrorCommon ALErrorLocalObj = null;

        public DAMSearch(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            // One error collector is created per instance and shared by every method; ExecuteSearch
            // and GetLinkedAssets start a new one for each call, as they return what it holds.
            ALEngineErrorObj = new ALEngineError();
            ALErrorLocalObj = new Welbeza.ALErrorCommon();

        }
        #region Public Methods

        /// <summary>
        /// This function is used to fetch cart-details like: 
        ///  digital assets, collections and sections in the cart.
        /// </summary>
        /// <param name="CartContentConfiguration"></param>
        /// <param name="CartContents"></param>
        /// <returns></returns>
        public string GetCartContents(string CartContentConfiguration, ref string CartContents)
        {
            XPathDocument xp_Doc = null;
            XPathNavigator xp_Node = null;
            XPathNavigator xp_SearchNode = null;
            XPathNodeIterator xp_NodeIterator = null;
            string CartID = null;

            ErrorXML = null;
            StringBuilder stbSearchOutput = null;
            StringBuilder sbfilter_node = null;
            XmlNodeList nodes_with_duplicate_reference = null;
            XmlNode digital_asset_node = null;
            XmlNode collection_node = null;
            XmlNode parent_node = null;
            XmlNode hierarchy_node = null;
            string SortExpression = null;
            string SortOrder = null;
            string AssetID = null;
            XPathNodeIterator Filternodes = null;

            StringBuilder stbSearchInput = null;
            Welbeza.Framework.OMInterface omobj = null;
            StringBuilder stbSortList = null;
            StringBuilder stbCollectionSortList = null;
            StringBuilder stbSectionSortList = null;
            StringBuilder stbSelectfields = null; //List of columns to be fetched
            StringBuilder stbFilterfields = null; //List of filter fields
            StringBuilder stbCollectionselectfields = null; //List of columns to be fetched for collections
            StringBuilder stbSectionselectfields = null; //List of columns to be fetched for section
            string FetchAssetMarkedForLink = null;
            try
            {
                // The capacities are only starting sizes; the builders grow as needed. A sort or
                // field builder stays empty when its entity's configuration element is missing,
                // which leaves the matching placeholder in the request empty.
                stbSearchInput = new StringBuilder(500);
                stbSortList = new StringBuilder(100);
                stbCollectionSortList = new StringBuilder(100);
                stbSectionSortList = new StringBuilder(100);
                stbSelectfields = new StringBuilder(50);
                stbCollectionselectfields = new StringBuilder(50);
                stbSectionselectfields = new StringBuilder(50);
                stbFilterfields = new StringBuilder(50);
                sbfilter_node = new StringBuilder(20);
                //Get the values from input xml.
                //  <DAMCARTCONTENT CARTID="12337">
                //  <DIGITALASSET>
                //    <SORTCOLUMN>NAME</SORTCOLUMN>
                //    <SORTORDER>ASC</SORTORDER>
                //  </DIGITALASSET>
                //<COLLECTION>
                //    <SORTCOLUMN>NAME</SORTCOLUMN>
                //    <SORTORDER>ASC</SORTORDER>
                //  </COLLECTION>
                //  <SECTION>
                //    <SORTCOLUMN>NAME</SORTCOLUMN>
                //    <SORTORDER>ASC</SORTORDER>
                //  </SECTION>
                //</DAMCARTCONTENT>
                xp_Doc = new XPathDocument(new StringReader(CartContentConfiguration));
                xp_Node = xp_Doc.CreateNavigator();

                // Both attributes are optional. A missing attribute gives an empty string, and a
                // missing DAMCARTCONTENT root leaves both null. In either case the cart is looked
                // up through the current user, and the marked-for-link relationship is requested.
                xp_SearchNode = xp_Node.SelectSingleNode("DAMCARTCONTENT");
                if (xp_SearchNode != null)
                {
                    CartID = xp_SearchNode.GetAttribute("CARTID", "");
                    FetchAssetMarkedForLink = xp_SearchNode.GetAttribute("FetchAssetMarkedForLink", "");
                }
                //  <FilterList>
                //<Filter>
                //    <FilterID>1</FilterID>
                //    <Expression>MARKEDASDELETED</Expression>
                //    <Operator>EQUALTO</Operator>
                //    <ExpressionValue>0</ExpressionValue>
                //    <IsCaseSensitive>false</IsCaseSensitive>
                //</Filter>
                //</FilterList>
                //Digital Asset SearchConfiguration
                xp_SearchNode = xp_Node.SelectSingleNode("DAMCARTCONTENT/DIGITALASSET");
                if (xp_SearchNode != null)
                {
                    // In the asset settings, SEARCHFIELDS/COLUMN names extra columns to fetch, and
                    // SEARCHFILTERS/FILTER holds filter elements that are added beside the fixed
                    // ones. Sorting falls back to NAME ascending when SORTCOLUMN or SORTORDER is
                    // absent.
                    xp_NodeIterator = xp_SearchNode.Select("SEARCHFIELDS/COLUMN");
                    Filternodes = xp_SearchNode.Select("SEARCHFILTERS/FILTER");
                    SortExpression = "NAME";
                    SortOrder = "ASC";
                    if (xp_SearchNode.SelectSingleNode("SORTCOLUMN") != null)
                    {
                        SortExpression = xp_SearchNode.SelectSingleNode("SORTCOLUMN").Value;
                    }

                    if (xp_SearchNode.SelectSingleNode("SORTORDER") != null)
                    {
                        SortOrder = xp_SearchNode.SelectSingleNode("SORTORDER").Value;
                    }

                    // Example: SORTCOLUMN CREATEDDATE with no SORTORDER yields
                    // <SORTLIST><SORTEXPRESSION><SORTORDER>ASC</SORTORDER><COLUMNNAME>CREATEDDATE</COLUMNNAME></SORTEXPRESSION></SORTLIST>.
                    // Both values are escaped, so any markup characters in them are sent as entity
                    // text rather than as tags.
                    stbSortList.Append(@"<SORTLIST><SORTEXPRESSION>");
                    stbSortList.AppendFormat(@"<SORTORDER>{0}</SORTORDER><COLUMNNAME>{1}</COLUMNNAME>", SecurityElement.Escape(SortOrder), SecurityElement.Escape(SortExpression));
                    stbSortList.Append(@"</SORTEXPRESSION></SORTLIST>");

                    foreach (XPathNavigator xp_Col in xp_NodeIterator)
                    {

                        // Each configured column becomes one EXPRESSION whose FIELDNAME and ALIAS
                        // are the same escaped text. The tabs and line breaks in the format string
                        // are only whitespace inside the request.
                        stbSelectfields.AppendFormat(" <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>{0}</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>{0}</ALIAS>\r\n\t\t\t\t                                           </EXPRESSION>", SecurityElement.Escape(xp_Col.Value));
                    }

                    foreach (XPathNavigator xp_filter in Filternodes)
                    {


                        // Filters are copied as raw OuterXml, not escaped, because they are
                        // already XML elements. They end up in the CART_DIGITALASSET filter list,
                        // after the deleted-asset and system-vault filters.
                        stbFilterfields.Append(xp_filter.OuterXml);
                    }
                }

                // Get collection configuration
                xp_SearchNode = xp_Node.SelectSingleNode("DAMCARTCONTENT/COLLECTION");
                if (xp_SearchNode != null)
                {
                    xp_NodeIterator = xp_SearchNode.Select("SEARCHFIELDS/COLUMN");
                    Filternodes = xp_SearchNode.Select("SEARCHFILTERS/FILTER");
                    SortExpression = "NAME";
                    SortOrder = "ASC";
                    if (xp_SearchNode.SelectSingleNode("SORTCOLUMN") != null)
                    {
                        SortExpression = xp_SearchNode.SelectSingleNode("SORTCOLUMN").Value;
                    }

                    if (xp_SearchNode.SelectSingleNode("SORTORDER") != null)
                    {
                        SortOrder = xp_SearchNode.SelectSingleNode("SORTORDER").Value;
                    }

                    stbCollectionSortList.Append(@"<SORTLIST><SORTEXPRESSION>");
                    stbCollectionSortList.AppendFormat(@"<SORTORDER>{0}</SORTORDER><COLUMNNAME>{1}</COLUMNNAME>", SecurityElement.Escape(SortOrder), SecurityElement.Escape(SortExpression));
                    stbCollectionSortList.Append(@"</SORTEXPRESSION></SORTLIST>");

                    foreach (XPathNavigator xp_Col in xp_NodeIterator)
                    {
                        stbCollectionselectfields.AppendFormat(" <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>{0}</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>{0}</ALIAS>\r\n\t\t\t\t                                           </EXPRESSION>", SecurityElement.Escape(xp_Col.Value));
                    }
                }

                // Sections follow the same pattern. Their sort list and columns go into the
                // CART_SECTIONS relationship.
                xp_SearchNode = xp_Node.SelectSingleNode("DAMCARTCONTENT/SECTION");
                if (xp_SearchNode != null)
                {
                    xp_NodeIterator = xp_SearchNode.Select("SEARCHFIELDS/COLUMN");
                    Filternodes = xp_SearchNode.Select("SEARCHFILTERS/FILTER");
                    SortExpression = "NAME";
                    SortOrder = "ASC";
                    if (xp_SearchNode.SelectSingleNode("SORTCOLUMN") != null)
                    {
                        SortExpression = xp_SearchNode.SelectSingleNode("SORTCOLUMN").Value;
                    }

                    if (xp_SearchNode.SelectSingleNode("SORTORDER") != null)
                    {
                        SortOrder = xp_SearchNode.SelectSingleNode("SORTORDER").Value;
                    }

                    stbSectionSortList.Append(@"<SORTLIST><SORTEXPRESSION>");
                    stbSectionSortList.AppendFormat(@"<SORTORDER>{0}</SORTORDER><COLUMNNAME>{1}</COLUMNNAME>", SecurityElement.Escape(SortOrder), SecurityElement.Escape(SortExpression));
                    stbSectionSortList.Append(@"</SORTEXPRESSION></SORTLIST>");
                    foreach (XPathNavigator xp_Col in xp_NodeIterator)
                    {
                        stbSectionselectfields.AppendFormat(" <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>{0}</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>{0}</ALIAS>\r\n\t\t\t\t                                           </EXPRESSION>", SecurityElement.Escape(xp_Col.Value));
                    }
                }

                // Request header: the CART entity is searched with authorization required, using
                // this instance's session values. The filter list opened here receives exactly one
                // cart filter below.
                stbSearchInput.AppendFormat(@"<SEARCH>
	                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                            <TARGETOBJECT>CART</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>	
	                    	                    <FILTERLIST>", TenantName, Language, UserID, SessionID);

                // Example: CARTID='12337' filters CART on CARTID 12337 directly. With no CARTID,
                // the filter matches USERID through the USER_CART relationship, which selects the
                // cart of the user this engine was created for. Both forms use FILTERID 2.
                if (!string.IsNullOrEmpty(CartID))
                {
                    // Cart ID is given.  Use this to read the digital asset
                    stbSearchInput.AppendFormat(
                         @"<FILTER>
                                                    <FILTERID>2</FILTERID>
			                                    <EXPRESSION>CARTID</EXPRESSION>
			                                    <OPERATOR>EQUALTO</OPERATOR>
			                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                    </FILTER>",
                      SecurityElement.Escape(CartID));

                }
                else
                {
                    // Use the logged in user to fetch the cart
                    stbSearchInput.AppendFormat(
                       @"<FILTER>
                                                    <FILTERID>2</FILTERID>
			                                    <EXPRESSION>USERID</EXPRESSION>
			                                    <OPERATOR>EQUALTO</OPERATOR>
			                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>USER_CART</RELATIONSHIPNAME>
		                                    </FILTER>",
                     UserID.ToString());
                }


                // This closes the cart filter list. The relationships appended next hang off the
                // cart: first CART_ASSETMARKEDFORLINK, when FetchAssetMarkedForLink is empty or
                // TRUE in any case (so 'false' skips it), then CART_DIGITALASSET, CART_COLLECTIONS
                // and CART_SECTIONS.
                stbSearchInput.AppendFormat(@"</FILTERLIST>");
                // Fetch the Asset Marked For link
                if (string.IsNullOrEmpty(FetchAssetMarkedForLink) || FetchAssetMarkedForLink.ToUpper().Equals("TRUE"))
		        {
                    // Only DIGITALASSETID is fetched for the marked asset; it is read back later
                    // to flag the matching cart asset. The next format fills its placeholders as
                    // {0} asset sort, {1} caller asset filters, {2} extra asset columns, {3}
                    // collection sort, {4} collection columns, {5} section sort and {6} section
                    // columns. Assets and collections are limited to MARKEDASDELETED 0 with a
                    // section whose ISSYSTEMVAULT is 0, and each returns its SECTIONID through the
                    // nested section relationship.
                    stbSearchInput.AppendFormat(
		                @"<RELATIONSHIP NAME='CART_ASSETMARKEDFORLINK'>
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                <ALIAS>DIGITALASSETID</ALIAS>
				                </EXPRESSION>
			                </SELECTLIST>
		                </RELATIONSHIP>"); }
                // Fetch digital assets that are not in the delete folder
                stbSearchInput.AppendFormat(
                   @"<RELATIONSHIP NAME='CART_DIGITALASSET'>{0}
                            <FILTERLIST>
                                <FILTER>
		                                    <FILTERID>1</FILTERID>
		                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
		                                    <OPERATOR>EQUALTO</OPERATOR>
		                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
    		                    </FILTER>
                                <FILTER>
		                                    <FILTERID>1</FILTERID>
		                                    <EXPRESSION>ISSYSTEMVAULT</EXPRESSION>
		                                    <OPERATOR>EQUALTO</OPERATOR>
		                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
    		                    </FILTER>{1}
                            </FILTERLIST>
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                <ALIAS>DIGITALASSETID</ALIAS>
				                </EXPRESSION>
				                <EXPRESSION>
					                <FIELDNAME>NAME</FIELDNAME>
					                <ALIAS>NAME</ALIAS>
				                </EXPRESSION>{2}
			                </SELECTLIST>
                            <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
    		                    <SELECTLIST>
                                     <EXPRESSION>
					                    <FIELDNAME>SECTIONID</FIELDNAME>
					                    <ALIAS>SECTIONID</ALIAS>
				                    </EXPRESSION>
    		                    </SELECTLIST>
                            </RELATIONSHIP>
		                </RELATIONSHIP>	
                        <RELATIONSHIP NAME='CART_COLLECTIONS'>{3}
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>COLLECTIONID</FIELDNAME>
					                <ALIAS>COLLECTIONID</ALIAS>
				                </EXPRESSION>
				                <EXPRESSION>
					                <FIELDNAME>NAME</FIELDNAME>
					                <ALIAS>NAME</ALIAS>
				                </EXPRESSION>{4}
			                </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
		                                    <FILTERID>1</FILTERID>
		                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
		                                    <OPERATOR>EQUALTO</OPERATOR>
		                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
    		                    </FILTER>
                                <FILTER>
		                                    <FILTERID>1</FILTERID>
		                                    <EXPRESSION>ISSYSTEMVAULT</EXPRESSION>
		                                    <OPERATOR>EQUALTO</OPERATOR>
		                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    <RELATIONSHIPNAME>SECTION_COLLECTION</RELATIONSHIPNAME>
    		                    </FILTER>
                            </FILTERLIST>
                            <RELATIONSHIP NAME='SECTION_COLLECTION'>
    		                    <SELECTLIST>
                                     <EXPRESSION>
					                    <FIELDNAME>SECTIONID</FIELDNAME>
					                    <ALIAS>SECTIONID</ALIAS>
				                    </EXPRESSION>
    		                    </SELECTLIST>
                            </RELATIONSHIP>
		                </RELATIONSHIP>	
                        <RELATIONSHIP NAME='CART_SECTIONS'>{5}
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>SECTIONID</FIELDNAME>
					                <ALIAS>SECTIONID</ALIAS>
				                </EXPRESSION>
				                <EXPRESSION>
					                <FIELDNAME>NAME</FIELDNAME>
					                <ALIAS>NAME</ALIAS>
				                </EXPRESSION>{6}
			                </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
		                                    <FILTERID>1</FILTERID>
		                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
		                                    <OPERATOR>EQUALTO</OPERATOR>
		                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
    		                    </FILTER>
                                <FILTER>
		                                    <FILTERID>1</FILTERID>
		                                    <EXPRESSION>ISSYSTEMVAULT</EXPRESSION>
		                                    <OPERATOR>EQUALTO</OPERATOR>
		                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
    		                    </FILTER>
                            </FILTERLIST>
		                </RELATIONSHIP>	
		                </TARGETENTITY></SEARCH>",
                    stbSortList.ToString(), stbFilterfields.ToString(),
                    stbSelectfields.ToString(), stbCollectionSortList.ToString(),
                    stbCollectionselectfields.ToString(), stbSectionSortList.ToString(),
                    stbSectionselectfields.ToString());


                // GetHierarchialData returns null on success and error XML otherwise. It fills
                // SearchXML with nested XML, which the code below reads as
                // CARTCOLLECTION/CART/....
                omobj = new OMInterface(UserID, Language, TenantName);
                this.ErrorXML = omobj.GetHierarchialData(stbSearchInput.ToString(), ref SearchXML);
                if (ErrorXML != null)
                {
                    // The service error is wrapped under the cart-read code and returned at once,
                    // and CartContents is left unchanged.
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTS_CARTIDREADFAILED", this.GetType().ToString(), "GetCartContents", null, this.ErrorXML);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // Load the search output
                SearchXMLDoc = new XmlDocument();
                // An XmlDocument is used here rather than an XPathDocument because the nodes are
                // changed below: an attribute is set and section subtrees are removed.
                SearchXMLDoc.LoadXml(SearchXML);                


                // Read the cart id from the search output
                if (SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CARTID") == null)
                {
                    // A result with no CART/CARTID means no cart matched, and it is reported with
                    // the same error code. Otherwise the cart's own ID replaces any ID given in
                    // the input, so a lookup by user still outputs the real cart ID.
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTS_CARTIDREADFAILED", this.GetType().ToString(), "GetCartContents", null, this.ErrorXML);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                else
                    CartID = SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CARTID").InnerText;

                // The marked-for-link asset ID is looked up among the cart's assets. Example:
                // marked ID 55 gives the XPath ...DIGITALASSETID[text()='55']; if asset 55 is in
                // the cart, its DIGITALASSET element gets MARKEDFORLINKASSOURCE='TRUE'. This must
                // happen before the copying loops below, because they serialise the modified
                // nodes. Only the first marked ID is used.
                if (SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID") != null)
		        {
                    AssetID = SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID").InnerText;
                    sbfilter_node.AppendFormat("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", AssetID);
                    hierarchy_node = SearchXMLDoc.SelectSingleNode(sbfilter_node.ToString());

                    if (hierarchy_node != null)
                        // Mark the digital asset node as the link source
                        ((XmlElement)hierarchy_node.ParentNode).SetAttribute("MARKEDFORLINKASSOURCE", "TRUE");
    		    }

                // Getting Asset collection list.
                stbSearchOutput = new StringBuilder();
                // The output root carries the cart ID read from the search result. Up to three
                // lists follow, and each is written only when the result holds something for it.
                stbSearchOutput.AppendFormat("<SEARCHOUTPUTXML CARTID='{0}'>", CartID);

                // Assets are reached through their SECTIONID, so an asset with no section link is
                // not output. For each one, the loop climbs SECTIONID, SECTION and
                // SECTION_DIGITALASSET to reach the DIGITALASSET, detaches the
                // SECTION_DIGITALASSET subtree and appends what remains of the asset. Output
                // assets therefore carry no section data.
                nodes_with_duplicate_reference = SearchXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET/SECTION_DIGITALASSET/SECTION/SECTIONID");
                if (nodes_with_duplicate_reference.Count > 0)
                {
                    stbSearchOutput.Append("<DIGITALASSETCOLLECTION>");

                    foreach (XmlNode xp_ITNode in nodes_with_duplicate_reference)
                    {
                        hierarchy_node = xp_ITNode.ParentNode.ParentNode.ParentNode;
                        parent_node = xp_ITNode.ParentNode.ParentNode;
                        hierarchy_node.RemoveChild(parent_node);
                        stbSearchOutput.Append(hierarchy_node.OuterXml);
                    }
                    stbSearchOutput.Append("</DIGITALASSETCOLLECTION>");
                }

                // Getting collection list.
                nodes_with_duplicate_reference = SearchXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_COLLECTIONS/COLLECTION/SECTION_COLLECTION/SECTION/SECTIONID");
                // Collections are handled the same way: only those with a section ID are listed,
                // and each is written without its SECTION_COLLECTION subtree.
                if (nodes_with_duplicate_reference.Count > 0)
                {
                    stbSearchOutput.Append("<COLLECTIONCOLLECTION>");
               
                    foreach (XmlNode xp_ITNode in nodes_with_duplicate_reference)
                    {
                        hierarchy_node = xp_ITNode.ParentNode.ParentNode.ParentNode;
                        parent_node = xp_ITNode.ParentNode.ParentNode;
                        hierarchy_node.RemoveChild(parent_node);                    
                        stbSearchOutput.Append(hierarchy_node.OuterXml);
                    }
                    stbSearchOutput.Append("</COLLECTIONCOLLECTION>");
                }

                // Sections are copied as they are. The inner XML of the first CART_SECTIONS
                // element becomes the SECTIONCOLLECTION content, with no section filtering.
                if (SearchXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_SECTIONS").Count > 0)
                {
                    stbSearchOutput.Append("<SECTIONCOLLECTION>");
                    stbSearchOutput.Append(SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CART_SECTIONS").InnerXml);
                    stbSearchOutput.Append("</SECTIONCOLLECTION>");
                }

                
                stbSearchOutput.AppendFormat("</SEARCHOUTPUTXML>");
                // CartContents is assigned only here, so every failure path leaves the caller's
                // value untouched.
                CartContents = stbSearchOutput.ToString();

            }
            catch (Exception e)
            {
                // Any exception, such as one from malformed configuration or search XML, is added
                // to the instance collector, logged for the tenant and returned as error XML.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTS_EXCEPTION", this.GetType().ToString(), "GetCartContents", e, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;

                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }
            // ErrorXML still holds the search service's result. It is null at this point, because
            // a non-null result returned earlier, so success returns null.
            return this.ErrorXML;
        }

        /// <summary>
        /// This function will return the count of assets, collection and sections present in a 
        /// mediabox. The function will return the count of all assets, sections and collections 
        /// in the media box. The access criteria will not be checked. The Return value will be 
        /// null if there are no expected strings found.
        /// </summary>
        /// <param name="CartContentCount"></param>
        /// <returns></returns>
        public string GetCartContentCount(out int CartContentCount)
        {
            string CartContentConfiguration = null;
            string strCartContents = null;

            ErrorXML = null;
            // The count starts at 0 and stays 0 when GetCartContents fails or produces nothing.
            CartContentCount = 0;
            try
            {
                // Setup CartXml
                CartContentConfiguration = "<DAMCARTCONTENT>\r\n\t                                        <DIGITALASSET>\r\n\t\t                                        <SORTCOLUMN>NAME</SORTCOLUMN>\r\n\t\t                                        <SORTORDER>ASC</SORTORDER>\r\n\t                                        </DIGITALASSET>\r\n\t                                        <COLLECTION>\r\n\t\t                                        <SORTCOLUMN>NAME</SORTCOLUMN>\r\n\t\t                                        <SORTORDER>ASC</SORTORDER>\r\n\t                                        </COLLECTION>\r\n\t                                        <SECTION>\r\n\t\t                                        <SORTCOLUMN>NAME</SORTCOLUMN>\r\n\t\t                                        <SORTORDER>ASC</SORTORDER>\r\n\t                                        </SECTION>\r\n                                        </DAMCARTCONTENT>";
                // The fixed configuration has no CARTID and no FetchAssetMarkedForLink. So the
                // current user's cart is read, the marked-for-link asset is requested, and all
                // three entities sort by NAME ascending with no extra columns or filters.
                ErrorXML = this.GetCartContents(CartContentConfiguration, ref strCartContents);

                // Errors from GetCartContents are kept in ErrorXML and returned at the end.
                // Counting still runs whenever any contents came back.
                if (!string.IsNullOrEmpty(strCartContents))
                {
                    xp_SearchDoc = new XPathDocument(new StringReader(strCartContents));
                    xp_SearchRootNav = xp_SearchDoc.CreateNavigator();

                    // Each ID element anywhere in the output counts once. GetCartContents strips
                    // section subtrees from assets and collections, so SECTIONID elements come
                    // only from the section list. Example: 3 assets, 1 collection and 2 sections
                    // give 2 + 1 + 3 = 6.
                    CartContentCount = CartContentCount + xp_SearchRootNav.Select("descendant::SECTIONID").Count;
                    CartContentCount = CartContentCount + xp_SearchRootNav.Select("descendant::COLLECTIONID").Count;
                    CartContentCount = CartContentCount + xp_SearchRootNav.Select("descendant::DIGITALASSETID").Count;
                }
            }
            catch (Exception e)
            {                
                // An exception here, most likely from parsing the returned contents, is recorded,
                // logged and returned in place of ErrorXML.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTCOUNT_EXCEPTION", this.GetType().ToString(), "GetCartContentCount", e, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;

                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }
            // This returns the error value from GetCartContents, which is null when the cart read
            // succeeded.
            return this.ErrorXML;
        }

        /// <summary>
        /// This function will accept the collecitonID and DigitalAssetConfigurartion(The
        /// columns and other parameters that needs to be used for searching. The output
        /// will be passed as reference variable.
        /// </summary>
        /// <param name="CollectionID"></param>
        /// <param name="DigitalAssetConfiguration"></param>
        /// <param name="CollectionAssets"></param>
        /// <returns></returns>
        public string GetCollectionAssets(string CollectionID, string DigitalAssetConfiguration, ref string CollectionAssets)
        {
            XPathDocument xp_Doc = null;
            XPathNavigator xp_DigitalAssetNode = null;
            XPathNavigator xp_Node = null;
            XPathNodeIterator xp_NodeIterator = null;
            XmlNodeList nodes_with_duplicate_reference = null;
            XmlNode hierarchy_node = null;
            XmlNode parent_node = null;
            StringBuilder DigitalAssetCollections = null;
            string SortExpression = null;
            string SortOrder = null;

            try
            {

                // DigitalAssetConfiguration is expected to hold COLLECTIONCONTENTS/DIGITALASSET
                // with optional SORTCOLUMN, SORTORDER and SEARCHFIELDS/COLUMN. Without that
                // element no search runs, and CollectionAssets becomes an empty
                // <SEARCHOUTPUTXML></SEARCHOUTPUTXML>.
                xp_Doc = new XPathDocument(new StringReader(DigitalAssetConfiguration));
                xp_DigitalAssetNode = xp_Doc.CreateNavigator();
                xp_Node = xp_DigitalAssetNode.SelectSingleNode("COLLECTIONCONTENTS/DIGITALASSET");
                DigitalAssetCollections = new StringBuilder("<SEARCHOUTPUTXML>");
                if (xp_Node != null)
                {

                    xp_NodeIterator = xp_Node.Select("SEARCHFIELDS/COLUMN");
                    // Sorting falls back to NAME ascending, as in the cart search.
                    SortExpression = "NAME";
                    SortOrder = "ASC";
                    if (xp_Node.SelectSingleNode("SORTCOLUMN") != null)
                    {
                        SortExpression = xp_Node.SelectSingleNode("SORTCOLUMN").Value;
                    }

                    if (xp_Node.SelectSingleNode("SORTORDER") != null)
                    {
                        SortOrder = xp_Node.SelectSingleNode("SORTORDER").Value;
                    }
                    // Initializing the return value
                    SearchXML = null;
                    // A new SearchHelper is built for each call, with faceting off. The sort
                    // settings are set before Init names DIGITALASSET as the target entity, and
                    // the filters and fields are added after it.
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = SortExpression;
                    SearchObj.SortOrder = SortOrder;
                    SearchObj.Init("DIGITALASSET", "ENTITY");
                    // Three filters apply: the asset is not deleted, it belongs to CollectionID
                    // through COLLECTION_DIGITALASSETS, and its section is not a system vault
                    // through SECTION_DIGITALASSET.
                    SearchObj.AddFilter("MARKEDASDELETED", "EQUALTO", "0", false, "DIGITALASSET");
                    SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID, false, "DIGITALASSET.COLLECTION_DIGITALASSETS");
                    SearchObj.AddFilter("ISSYSTEMVAULT", "EQUALTO", "0", false, "DIGITALASSET.SECTION_DIGITALASSET");
                    SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                    // The sort column is also added as a field, so it is fetched along with the
                    // asset ID and SECTIONID whatever SEARCHFIELDS lists.
                    SearchObj.AddFields(SortExpression, "DIGITALASSET");
                    SearchObj.AddFields("SECTIONID", "DIGITALASSET.SECTION_DIGITALASSET");
                    foreach (XPathNavigator xp_Col in xp_NodeIterator)
                    {
                        SearchObj.AddFields(xp_Col.Value, "DIGITALASSET");
                    }
                    // DoSearch returns null on success and error XML otherwise, and it puts the
                    // raw result in the SearchXML field.
                    ErrorXML = SearchObj.DoSearch(ref SearchXML);
                    if (ErrorXML != null)
                    {

                        ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCOLLECTIONASSETS_DIGITALASSETREADFAILED", this.GetType().ToString(), "GetCollectionAssets", null, this.ErrorXML);
                        ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                        return ReturnErrorXML;
                    }
                    SearchXMLDoc = new XmlDocument();
                    SearchXMLDoc.LoadXml(SearchXML);

                    // Every SECTIONID in the result is used, at any depth. As in GetCartContents,
                    // each one leads three levels up to its asset. The asset's
                    // SECTION_DIGITALASSET subtree is detached and the asset is appended. Assets
                    // without a section ID are left out, and the wrapper element is written only
                    // when at least one section ID exists.
                    nodes_with_duplicate_reference = SearchXMLDoc.SelectNodes("descendant::SECTIONID");


                    if (nodes_with_duplicate_reference.Count > 0) DigitalAssetCollections.Append("<DIGITALASSETCOLLECTION>");

                    foreach (XmlNode xp_ITNode in nodes_with_duplicate_reference)
                    {
                        hierarchy_node = xp_ITNode.ParentNode.ParentNode.ParentNode;
                        parent_node = xp_ITNode.ParentNode.ParentNode;
                        hierarchy_node.RemoveChild(parent_node);
                        DigitalAssetCollections.Append(hierarchy_node.OuterXml);
                    }
                    if (nodes_with_duplicate_reference.Count > 0) DigitalAssetCollections.Append("</DIGITALASSETCOLLECTION>");

                }


                // The root element is closed on both the searched path and the unconfigured path.
                DigitalAssetCollections.Append("</SEARCHOUTPUTXML>");
                CollectionAssets = DigitalAssetCollections.ToString();

            }
            catch (Exception e)
            {

                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCOLLECTIONASSETS_EXCEPTION", this.GetType().ToString(), "GetCollectionAssets", e, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;

                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }

            // On the search path ErrorXML is null here, because a failing search returned above.
            return ErrorXML;
        }

        /// <summary>
        /// This method is being used to search the data as per the mentioned
        /// search parameters. It returns the output both as an output parameter
        /// as well as return value. The errorxml (if any) will be returned as
        /// return value (if search is a success) else output will be null and the
        /// return parameter will be number based error (if any sub functions fails)
        /// or xml (if search fails). XML in string format will be available as output
        /// parameter (if search is successull).
        /// </summary>
        /// <param name="str_SearchInputXML"></param>
        /// <param name="str_SearchOutputXML"></param>
        /// <param name="str_SearchConfiguration"></param>
        /// <returns></returns>
        public string ExecuteSearch(string str_SearchInputXML, string str_SearchConfiguration, ref string str_SearchOutputXML)
        {
            string str_Error = null;
            string str_RemoveDuplicates = null;
            string str_FinalAssetListXML = null;
            string str_FinalCollListXML = null;
            string str_RemoveSectionNode = null;
            // GETDATA is the default query type. REMOVEDUPLICATENODES and REMOVESECTIONNODE stay
            // null unless the configuration sets them.
            string str_QueryType = "GETDATA";
            StringBuilder str_SectionAssetListXml = new StringBuilder();
            StringBuilder str_SectionCollectionListXml = new StringBuilder();
            StringBuilder str_AggregateListXML = new StringBuilder();

            WelbezaSearch SearchInstance = null;
            XPathDocument xp_SearchOpDoc = null;
            XPathDocument xp_SearchIPDoc = null;
            XPathNavigator xp_SearchIPRootNav = null;
            XPathNavigator xp_SearchOpRootNav = null;
            XPathNavigator xp_SearchNode = null;
            XPathNavigator xp_SectionAssetNode = null;
            XPathNavigator xp_SectionColNode = null;
            XPathNodeIterator xp_SectionNodeIterator = null;

            string DAPath = null;
            string CollPath = null;


            try
            {
                ALErrorLocalObj = new Welbeza.ALErrorCommon();
                str_SectionAssetListXml = new StringBuilder();
                str_SectionCollectionListXml = new StringBuilder();
                str_AggregateListXML = new StringBuilder();

                // These paths are used to prune the search output: assets and collections are
                // looked for directly under the SEARCHOUTPUTXML root.
                DAPath = "SEARCHOUTPUTXML/DIGITALASSETCOLLECTION";
                CollPath = "SEARCHOUTPUTXML/COLLECTIONCOLLECTION";

                // The configuration is optional. Example:
                // <SEARCHCONFIGURATION><QUERYTYPE>GetHierarchicalData</QUERYTYPE><REMOVEDUPLICATENODES>true</REMOVEDUPLICATENODES></SEARCHCONFIGURATION>
                // selects the hierarchical search and turns on deduplication, leaving
                // REMOVESECTIONNODE null.
                if (!string.IsNullOrEmpty(str_SearchConfiguration))
                {
                    xp_SearchIPDoc = new XPathDocument(new StringReader(str_SearchConfiguration));
                    xp_SearchIPRootNav = xp_SearchIPDoc.CreateNavigator();
                    
                    xp_SearchNode = xp_SearchIPRootNav.SelectSingleNode("SEARCHCONFIGURATION/REMOVEDUPLICATENODES");
                    if (xp_SearchNode != null) str_RemoveDuplicates = xp_SearchNode.Value;

                    xp_SearchNode = xp_SearchIPRootNav.SelectSingleNode("SEARCHCONFIGURATION/REMOVESECTIONNODE");
                    if (xp_SearchNode != null) str_RemoveSectionNode = xp_SearchNode.Value;

                    xp_SearchNode = xp_SearchIPRootNav.SelectSingleNode("SEARCHCONFIGURATION/QUERYTYPE");
                    if (xp_SearchNode != null) str_QueryType = xp_SearchNode.Value;
                    else str_QueryType = "GETDATA";
                }

                SearchInstance = new WelbezaSearch();
                // The query type is upper-cased before matching, so any casing works. Any value
                // other than GETHIERARCHICALDATA, including an unknown one, runs the flat
                // DoSearch.
                switch (str_QueryType.ToUpper())
                {
                    case "GETDATA":
                    default:
                        str_Error = SearchInstance.DoSearch(str_SearchInputXML, ref str_SearchOutputXML);
                        break;
                    case "GETHIERARCHICALDATA":
                        str_Error = SearchInstance.GetHierarchialDataEx(str_SearchInputXML, ref str_SearchOutputXML);
                        break;
                }

                // A failed search is the only error that stops this method early. The service
                // error is wrapped and returned, and the output is not reshaped.
                if (!string.IsNullOrEmpty(str_Error))
                {

                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_SEARCHFAILED", this.GetType().ToString(), "ExecuteSearch", null, str_Error);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;

                }

                // This works on the raw output, before pruning. Every SECTION under
                // SECTIONCOLLECTION adds its assets and collections to two side lists, which are
                // merged with the top-level lists later.
                if (!string.IsNullOrEmpty(str_SearchOutputXML))
                {
                    str_SectionAssetListXml = new StringBuilder("<DIGITALASSETCOLLECTION>");
                    str_SectionCollectionListXml = new StringBuilder("<COLLECTIONCOLLECTION>");

                    // This navigator is set only when the search returned output, and the
                    // deduplication step below checks it for that reason.
                    xp_SearchOpDoc = new XPathDocument(new StringReader(str_SearchOutputXML));
                    xp_SearchOpRootNav = xp_SearchOpDoc.CreateNavigator();
                    xp_SectionNodeIterator = xp_SearchOpRootNav.Select("SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION");
                    string secID, collNode;
                    foreach (XPathNavigator xp_ITNode in xp_SectionNodeIterator)
                    {
                        xp_SectionAssetNode = xp_ITNode.SelectSingleNode("SECTION_DIGITALASSET");
                        if (xp_SectionAssetNode != null)
                        {
                            // Section data is kept only when REMOVESECTIONNODE is FALSE in any
                            // case: each asset copy then gets a
                            // SECTION_DIGITALASSET/SECTION/SECTIONID for the section it came from.
                            // Null, which compares unequal, or any other value appends the assets
                            // exactly as nested, through InnerXml.
                            if (string.Compare(str_RemoveSectionNode, "FALSE", true) == 0)
                            {
                                secID = string.Concat("<SECTION_DIGITALASSET><SECTION><SECTIONID>",
                                    xp_ITNode.SelectSingleNode("SECTIONID").Value,
                                    "</SECTIONID></SECTION></SECTION_DIGITALASSET>");
                                foreach (XPathNavigator xp_digitalNav in xp_SectionAssetNode.Select("DIGITALASSET"))
                                {
                                    collNode = xp_digitalNav.OuterXml;
                                    // Example: section 10 holding
                                    // <DIGITALASSET><DIGITALASSETID>4</DIGITALASSETID></DIGITALASSET>
                                    // yields
                                    // <DIGITALASSET><DIGITALASSETID>4</DIGITALASSETID><SECTION_DIGITALASSET><SECTION><SECTIONID>10</SECTIONID></SECTION></SECTION_DIGITALASSET></DIGITALASSET>.
                                    // The section element is inserted just before the first
                                    // closing DIGITALASSET tag.
                                    collNode = collNode.Insert(collNode.IndexOf("</DIGITALASSET>"), secID);
                                    str_SectionAssetListXml.Append(collNode);
                                }
                            }
                            else
                                str_SectionAssetListXml.Append(xp_SectionAssetNode.InnerXml);
                        }

                        // Collections in the section are treated the same way, with a
                        // SECTION_COLLECTION element inserted before the first closing COLLECTION
                        // tag.
                        xp_SectionColNode = xp_ITNode.SelectSingleNode("SECTION_COLLECTION");
                        if (xp_SectionColNode != null)
                        {
                            if (string.Compare(str_RemoveSectionNode, "FALSE", true) == 0)
                            {
                                secID = string.Concat("<SECTION_COLLECTION><SECTION><SECTIONID>",
                                    xp_ITNode.SelectSingleNode("SECTIONID").Value,
                                    "</SECTIONID></SECTION></SECTION_COLLECTION>");
                                foreach (XPathNavigator xp_digitalNav in xp_SectionColNode.Select("COLLECTION"))
                                {
                                    collNode = xp_digitalNav.OuterXml;
                                    collNode = collNode.Insert(collNode.IndexOf("</COLLECTION>"), secID);
                                    str_SectionCollectionListXml.Append(collNode);
                                }

                            }
                            else
                                str_SectionCollectionListXml.Append(xp_SectionColNode.InnerXml);
                        }
                    }

                    // When the search returned nothing, these builders stay empty strings rather
                    // than empty wrappers. The dedupe helpers treat an empty string as nothing to
                    // merge.
                    str_SectionAssetListXml.Append("</DIGITALASSETCOLLECTION>");
                    str_SectionCollectionListXml.Append("</COLLECTIONCOLLECTION>");

                }

                // Remove digital assets and collections without a section.
                str_Error = GetAccesswiseDigitalAssetandCollections(ref str_SearchOutputXML, DAPath, CollPath, str_RemoveSectionNode);
                // A pruning failure is recorded but does not stop the method. The unpruned output
                // carries on, and the error appears in the XML returned at the end.
                if (str_Error != null)
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_GETACCESSWISEDIGITALASSETANDCOLLECTIONS_FAILED", this.GetType().ToString(), "ExecuteSearch", null, str_Error);
                }
                // Remove Duplicate nodes in search out xml.
                if (!string.IsNullOrEmpty(str_RemoveDuplicates) && string.Compare(str_RemoveDuplicates, "TRUE", true) == 0)
                {

                    // To remove duplicates in DigitalAsets, collections and sections from entire search output 
                    // Below steps are needed.

                    //1. Iterate the search output xml's ASSETCOLLCTION,AssetSectionCollection and assign the asset to str_AggregateListXML intially 
                    //2. Check asset is part of anyother section. Add it only if the asset is not existing

                    if (xp_SearchOpRootNav != null)
                    {
                        // Deduplication first merges several top-level DIGITALASSETCOLLECTION
                        // elements into one. It runs only when the raw output was non-empty, since
                        // only then was the navigator set.
                        XPathNodeIterator assetCollIt = null, assetNodes = null;
                        StringBuilder strAssets = null;
                        bool set = true;

                        // The output is parsed again because pruning replaced the string; the
                        // earlier navigator still points at the unpruned text.
                        xp_SearchOpDoc = new XPathDocument(new StringReader(str_SearchOutputXML));
                        xp_SearchOpRootNav = xp_SearchOpDoc.CreateNavigator();

                        assetCollIt = xp_SearchOpRootNav.Select("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION");

                        // With a single asset collection nothing is merged, and the pruned output
                        // string is kept.
                        if (assetCollIt.Count > 1)
                        {
                            strAssets = new StringBuilder(500);
                            strAssets.Append("<SEARCHOUTPUTXML><DIGITALASSETCOLLECTION>");
                            foreach (XPathNavigator nav in assetCollIt)
                            {
                                // The first collection is copied whole. Later ones add only assets
                                // whose DIGITALASSETID element is not yet found anywhere in the
                                // markup built so far.
                                if (set)
                                {
                                    strAssets.Append(nav.InnerXml);
                                    set = false;
                                }
                                else
                                {
                                    // Only assets with a DIGITALASSET_CURRENTREVISION child are
                                    // considered, and the navigator moves from that child up to
                                    // its asset. An asset is added when its exact
                                    // <DIGITALASSETID>…</DIGITALASSETID> text is not yet anywhere
                                    // in the builder. Example: collections holding 5,7 and 7,9
                                    // merge to 5,7,9.
                                    assetNodes = nav.Select("DIGITALASSET/DIGITALASSET_CURRENTREVISION");
                                    foreach (XPathNavigator digiassetNav in assetNodes)
                                    {
                                        digiassetNav.MoveToParent();
                                        if (strAssets.ToString().IndexOf(string.Concat("<DIGITALASSETID>", digiassetNav.SelectSingleNode("DIGITALASSETID").InnerXml, "</DIGITALASSETID>")) < 0)
                                        {
                                            strAssets.Append(digiassetNav.OuterXml);
                                        }

                                    }

                                }

                            }
                            strAssets.Append("</DIGITALASSETCOLLECTION></SEARCHOUTPUTXML>");
                            // The merged output now has a single DIGITALASSETCOLLECTION under
                            // SEARCHOUTPUTXML, which is the shape RemoveDuplicateAssetNode reads.
                            str_SearchOutputXML = strAssets.ToString();
                        }


                    }
                    // Remove duplicate Asset nodes from the xml string
                    str_Error = RemoveDuplicateAssetNode(str_SectionAssetListXml.ToString(), str_SearchOutputXML, ref str_FinalAssetListXML);
                    // Helper failures are recorded under the method name DoSearch and do not stop
                    // the merge. A failing helper still hands back whatever it had built.
                    if (str_Error != null)
                    {
                        ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_REMOVEDUPLICATEASSETNODE_FAILED", this.GetType().ToString(), "DoSearch", null, str_Error);
                    }

                    // Remove duplicate Collection nodes from the xml string
                    str_Error = RemoveDuplicateCollectionNode(str_SectionCollectionListXml.ToString(), str_SearchOutputXML, ref str_FinalCollListXML);
                    if (str_Error != null)
                    {
                        ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_REMOVEDUPLICATECOLLECTIONNODE_FAILED", this.GetType().ToString(), "DoSearch", null, str_Error);
                    }

                    // Merge the assets and Collection information to single xml document and pass it as
                    // output of the search function
                    str_AggregateListXML.AppendFormat("<SEARCHOUTPUTXML>{0}{1}</SEARCHOUTPUTXML>", str_FinalAssetListXML, str_FinalCollListXML);
                    // The final output holds exactly one asset list and one collection list, each
                    // merged from the section lists and the top-level entries. Without
                    // REMOVEDUPLICATENODES set to TRUE this block is skipped, and the pruned
                    // search output is returned as it is.
                    str_SearchOutputXML = str_AggregateListXML.ToString();

                }
            }
            catch (Exception e)
            {

                // Any exception in parsing, searching or reshaping is recorded, logged for the
                // tenant and returned. The output ref keeps whatever it held at that moment.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_EXCEPTION", this.GetType().ToString(), "ExecuteSearch", e, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;

                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }
            // This returns the collector's XML for this call, which lists any errors recorded
            // above alongside the output.
            return ALErrorLocalObj.ErrorCollectionXML;
        }

        /// <summary>
        /// This function is used to execute the get linked assets.
        /// </summary>
        /// <param name="str_SearchInputXML"></param>
        /// <param name="str_SearchOutputXML"></param>
        /// <returns></returns>
        public string GetLinkedAssets(string str_SearchInputXML, ref string str_SearchOutputXML)
        {
            string str_Error = null;
            WelbezaSearch SearchInstance = null;
            string DAPath = null;
            string CollPath = null;
            try
            {
                ALErrorLocalObj = new Welbeza.ALErrorCommon();
                // Unlike ExecuteSearch, WelbezaSearch is created here with this instance's user,
                // language and tenant, and the hierarchical search is always used.
                SearchInstance = new WelbezaSearch(UserID, Language, TenantName);

                #region Fetch all search WelbeZas
                // These paths are relative to the document root, so they match only when the
                // search output's root element is itself DIGITALASSETCOLLECTION or
                // COLLECTIONCOLLECTION.
                DAPath = "DIGITALASSETCOLLECTION";
                CollPath = "COLLECTIONCOLLECTION";

                str_Error = SearchInstance.GetHierarchialData(str_SearchInputXML, ref str_SearchOutputXML);
                if (!string.IsNullOrEmpty(str_Error))
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETLINKEDASSETS_SEARCHFAILED", this.GetType().ToString(), "GetLinkedAssets", null, str_Error);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // Remove digital assets and collections without a section.
                str_Error = GetAccesswiseDigitalAssetandCollections(ref str_SearchOutputXML, DAPath, CollPath, "True");
                // The pruning passes pass True, so the section subtree of every kept item is
                // removed. Unlike in ExecuteSearch, a pruning error here ends the call with error
                // XML.
                if (!string.IsNullOrEmpty(str_Error))
                {                    
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETACCESSWISEDIGITALASSETANDCOLLECTIONS_FAILED", this.GetType().ToString(), "GetLinkedAssets", null, str_Error);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion
                #region Fetch linked assets related to the folders selected

                // The second pass targets linked assets. Each DIGITALASSET under an asset's
                // DIGITALASSET_LINKASSET is dropped when it has no section ID; otherwise its
                // section subtree is stripped. Top-level assets are not examined again.
                DAPath = "DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_LINKASSET";
               str_Error = GetAccesswiseDigitalAssetandCollections(ref str_SearchOutputXML, DAPath, CollPath, "True");
                if (!string.IsNullOrEmpty(str_Error))
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETACCESSWISEDIGITALASSETANDCOLLECTIONS_FAILED", this.GetType().ToString(), "GetLinkedAssets", null, str_Error);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion

            }
            catch (Exception e)
            {

                // The exception is recorded, logged for the tenant and returned as error XML, and
                // the output ref keeps its last value.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETLINKEDASSETS_EXCEPTION", this.GetType().ToString(), "GetLinkedAssets", e, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;

                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }
            // No error is appended on this path, because every failure above returns early.
            return ALErrorLocalObj.ErrorCollectionXML;
        }

        /// <summary>
        /// This function is used to get the details of mentioned security policy
        /// parameter. The first parameter will contain the list of GUID with comma
        /// separated value, which can be used by engines/COMs to get the security
        /// policy details like; GUID, policy name and policy details.
        /// </summary>
        /// <param name="SecurityPolicyIDList"></param>
        /// <param name="SecurityPolicyDetails"></param>
        /// <returns></returns>
        public string GetSecurityPolicyDetails(string SecurityPolicyIDList, ref string SecurityPolicyDetails)
        {
            StringBuilder strInput = null;
            string strError = null;
            Welbeza.Framework.OMInterface omobj = null;


            try
            {
                // This is a plain OMInterface hierarchical read, with AUTHORIZATIONREQUIRED set to
                // FALSE and READ as the privilege.
                omobj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                strInput = new StringBuilder(1200);
                // The ID list is escaped and wrapped in parentheses for the IN filter. Example:
                // the list 12,15 becomes <EXPRESSIONVALUE>(12,15)</EXPRESSIONVALUE>. Each matching
                // policy returns SECURITYPOLICYID, POLICYNAME and POLICYDETAILS.
                strInput.AppendFormat(
                    @"<SEARCH>
	                                                <TARGETOBJECT>SECURITYPOLICY</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <SESSIONINFO UserID=""{2}"" Language=""{1}"" TenantName=""{0}""/>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
				                                                <ALIAS>SECURITYPOLICYID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>POLICYNAME</FIELDNAME>
				                                                <ALIAS>POLICYNAME</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>POLICYDETAILS</FIELDNAME>
				                                                <ALIAS>POLICYDETAILS</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>SECURITYPOLICYID</EXPRESSION>
				                                                <OPERATOR>IN</OPERATOR>
				                                                <EXPRESSIONVALUE>({3})</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", UserID.ToString(), Language, TenantName, SecurityElement.Escape(SecurityPolicyIDList));
                // The details arrive through the ref argument. A non-null error is wrapped, and
                // null is returned on success.
                strError = omobj.GetHierarchialData(strInput.ToString(), ref SecurityPolicyDetails);

                if (strError != null)
                {

                    // This method does not start a new collector, so errors already in the current
                    // collector are returned together with this one.
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETSECURITYPOLICYDETAILS_SECURITYPOLICYREADFAILED", this.GetType().ToString(), "GetSecurityPolicyDetails", null, strError);
                    return ALErrorLocalObj.ErrorCollectionXML;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                // This catch records the exception without logging it, unlike the other public
                // methods.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETSECURITYPOLICYDETAILS_EXCEPTION", this.GetType().ToString(), "GetSecurityPolicyDetails", e);
                return ALErrorLocalObj.ErrorCollectionXML;
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// This function is used to remove the asset and collection nodes that have no section
        /// and, unless asked not to, the section nodes of the others.
        /// </summary>
        /// <param name="str_OutputXml"></param>
        /// <param name="str_DAXpath"></param>
        /// <param name="str_CollXpath"></param>
        /// <param name="str_RemoveSectionNode"></param>
        /// <returns></returns>
        private string GetAccesswiseDigitalAssetandCollections(ref string str_OutputXml, string str_DAXpath, string str_CollXpath, string str_RemoveSectionNode)
        {
            #region Local Variables
            XmlDocument loc_OpXmlDoc = null;
            XPathNavigator loc_OpRootNav = null;
            XPathNodeIterator nodesItr = null;
            XPathNodeIterator childnodeitr = null;
            XPathNodeIterator nodesItr_Coll = null;
            XPathNavigator nav_du_asset = null;

            // str_Temp and sb_XpathTemp are only created; the pruning below builds no strings.
            StringBuilder str_Temp = new StringBuilder();
            StringBuilder sb_XpathTemp = new StringBuilder();

            string errormessage = null;

            // Matches are gathered into these lists and deleted only after both scans finish, so
            // no iterator walks a tree that is changing under it.
            List<XPathNavigator> removeDA = null;
            List<XPathNavigator> removeColl = null;
            List<XPathNavigator> remSectionDA = null;
            List<XPathNavigator> remSectionColl = null;
            bool bfetch = true;
            #endregion
            try
            {

                // Initilaize local xml variables.
                removeDA = new List<XPathNavigator>();
                removeColl = new List<XPathNavigator>();
                remSectionDA = new List<XPathNavigator>();
                remSectionColl = new List<XPathNavigator>();

                // An XmlDocument is used because its navigators are editable, which DeleteSelf
                // needs; a navigator over an XPathDocument is read-only.
                loc_OpXmlDoc = new XmlDocument();
                // Malformed or empty output throws here. The catch then returns the message, and
                // str_OutputXml keeps its old value.
                loc_OpXmlDoc.LoadXml(str_OutputXml);

                loc_OpRootNav = loc_OpXmlDoc.CreateNavigator();
                // Section subtrees are removed unless str_RemoveSectionNode is 'false' in any
                // case. Null, empty or any other text leaves bfetch true.
                if (!string.IsNullOrEmpty(str_RemoveSectionNode) && string.Compare(str_RemoveSectionNode, "false", true) == 0)
                {
                    bfetch = false;
                }

                #region Fetch DigitalAssets
                // Find the digital assets without a section and the section nodes of the others.
                nodesItr = loc_OpRootNav.Select(str_DAXpath);

                // Each element matched by str_DAXpath is treated as a container whose DIGITALASSET
                // children are checked; no match means nothing is pruned. Example with bfetch
                // true: an asset lacking SECTION_DIGITALASSET/SECTION/SECTIONID is queued for
                // deletion, while one in section 10 keeps its place but loses its
                // SECTION_DIGITALASSET element.
                foreach (XPathNavigator nav in nodesItr)
                {
                    childnodeitr = nav.Select("DIGITALASSET");
                    foreach (XPathNavigator childnav in childnodeitr)
                    {
                        
                         nav_du_asset = childnav.SelectSingleNode("SECTION_DIGITALASSET/SECTION/SECTIONID");
                         if (nav_du_asset == null)
                         {
                             removeDA.Add(childnav);
                         }
                         else
		                 {
                                if (bfetch)
                		        {
                                    // Two moves climb from SECTIONID through SECTION to
                                    // SECTION_DIGITALASSET, so the whole relationship element is
                                    // what gets deleted.
                                    nav_du_asset.MoveToParent();
                                    nav_du_asset.MoveToParent();
                                    remSectionDA.Add(nav_du_asset);
	                            }
		                }

                    }
                }
                #endregion

                #region Fetch Collection

                // Collections are pruned by the same rule, using SECTION_COLLECTION.
                nodesItr = loc_OpRootNav.Select(str_CollXpath);

                foreach (XPathNavigator nav in nodesItr)
                {
                    childnodeitr = nav.Select("COLLECTION");
                    foreach (XPathNavigator childnav in childnodeitr)
                    {
                        nav_du_asset = childnav.SelectSingleNode("SECTION_COLLECTION/SECTION/SECTIONID");
                        if (nav_du_asset == null)
                            removeColl.Add(childnav);
                        else
                        {
                                if (bfetch)
                                {
                                    nav_du_asset.MoveToParent();
                                    nav_du_asset.MoveToParent();
                                    remSectionColl.Add(nav_du_asset);
                                }
                        }
                    }
                }
                #endregion

                sb_XpathTemp = new StringBuilder();



                // Remove Digital Asset nodes without a section.
                foreach (XPathNavigator nav_rem in removeDA)
                {
                    // Assets are deleted first, then collections, then section subtrees. The
                    // queues do not overlap, because each item goes into only one of them
                    // depending on whether it has a section ID.
                    nav_rem.DeleteSelf();
                }
                // Remove Collection nodes without a section.
                foreach (XPathNavigator nav_rem in removeColl)
                {
                    nav_rem.DeleteSelf();
                }
                // Remove SectionId Nodes.
                if (bfetch)
                {
                    foreach (XPathNavigator nav_rem in remSectionDA)
                    {
                        nav_rem.DeleteSelf();
                    }
                    foreach (XPathNavigator nav_rem in remSectionColl)
                    {
                        nav_rem.DeleteSelf();
                    }
                }
                // The ref string is replaced with the pruned document only after every deletion
                // has succeeded.
                str_OutputXml = loc_OpXmlDoc.OuterXml;

            }
            catch (Exception e)
            {
                // Only the exception message is returned, not XML; callers wrap it with their own
                // error code.
                errormessage = e.Message;
            }

            return errormessage;
        }

        /// <summary>
        /// This function is used to find and remove duplicate digital asset nodes present
        /// in the xml string.
        /// </summary>
        /// <param name="str_SectionAssetListXml"></param>
        /// <param name="str_AssetListXML"></param>
        /// <param name="str_DistinctAssetListXML"></param>
        /// <returns></returns>
        private string RemoveDuplicateAssetNode(string str_SectionAssetListXml, string str_AssetListXML, ref string str_DistinctAssetListXML)
        {
            string errormessage = null;
            List<string> AssetList = new List<string>();
            StringBuilder FinalStringBuilder = new StringBuilder();
            XPathDocument docSectionAsset = null, docAssetList = null;
            XPathNavigator navInput = null, navOutput = null, tmpNav = null;
            XPathNodeIterator NodeInput = null, NodeOutput = null;
            StringBuilder strXpath = null;

            try
            {
                strXpath = new StringBuilder();
                // Initializing variable
                FinalStringBuilder.Append("<DIGITALASSETCOLLECTION>");

                // If either list is empty, the result is just an empty DIGITALASSETCOLLECTION
                // wrapper. The section list must have DIGITALASSETCOLLECTION at its root, and the
                // search output must have SEARCHOUTPUTXML/DIGITALASSETCOLLECTION.
                if (!string.IsNullOrEmpty(str_SectionAssetListXml) && !string.IsNullOrEmpty(str_AssetListXML))
                {
                    docAssetList = new XPathDocument(new StringReader(str_AssetListXML));
                    navOutput = docAssetList.CreateNavigator();
                    NodeOutput = navOutput.Select("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                    // section's asset list
                    docSectionAsset = new XPathDocument(new StringReader(str_SectionAssetListXml));
                    navInput = docSectionAsset.CreateNavigator();
                    NodeInput = navInput.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                    // The longer list, counted by IDs, is copied whole as the base, and the other
                    // list only adds IDs missing from it; on a tie the search output is the base.
                    // Example: output 1,2,3 and section 2,4 give 1,2,3 and then 4. Output 1 and
                    // section 2,4 make the section list the base, then 1 is added, giving 2,4,1.
                    if (NodeInput.Count <= NodeOutput.Count)
                    {
                        // Only the first DIGITALASSETCOLLECTION of the output is copied;
                        // ExecuteSearch merges several into one before calling this.
                        if(navOutput.SelectSingleNode("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION") != null)
                         FinalStringBuilder.Append(navOutput.SelectSingleNode("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION").InnerXml);

                        foreach (XPathNavigator nav in NodeInput)
                        {
                            strXpath.Remove(0, strXpath.Length);
                            // The lookup path is rebuilt for each node by clearing the builder,
                            // and IDs match only on the exact text of DIGITALASSETID.
                            strXpath.AppendFormat("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='{0}']", nav.Value);
                            tmpNav = navOutput.SelectSingleNode(strXpath.ToString());
                            if (tmpNav == null)
                            {
                                // MoveToParent moves from the ID to its DIGITALASSET, and that
                                // whole element is appended.
                                if (nav.MoveToParent()) FinalStringBuilder.Append(nav.OuterXml);
                            }

                        }
                    }
                    else
                    {
                        if (navInput.SelectSingleNode("DIGITALASSETCOLLECTION") != null) 
                            FinalStringBuilder.Append(navInput.SelectSingleNode("DIGITALASSETCOLLECTION").InnerXml);
                        
                        // This mirrors the branch above with the roles of the two lists swapped.
                        foreach (XPathNavigator nav in NodeOutput)
                        {
                            strXpath.Remove(0, strXpath.Length);
                            strXpath.AppendFormat("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='{0}']", nav.Value);
                            tmpNav = navInput.SelectSingleNode(strXpath.ToString());
                            if (tmpNav == null)
                            {
                                if (nav.MoveToParent()) FinalStringBuilder.Append(nav.OuterXml);
                            }

                        }

                    }
                }

                FinalStringBuilder.Append("</DIGITALASSETCOLLECTION>");

            }
            catch (Exception e)
            {
                errormessage = e.Message;
            }
            // This is assigned outside the try, so the caller always receives the builder's
            // content, even after an exception.
            str_DistinctAssetListXML = FinalStringBuilder.ToString();

            // Returns null on success, or the exception message otherwise.
            return errormessage;
        }

        /// <summary>
        /// This function is used to find and remove duplicate collection nodes.
        /// </summary>
        /// <param name="str_SectionCollListXML"></param>
        /// <param name="str_CollectionListXML"></param>
        /// <param name="str_DistinctCollectionListXML"></param>
        /// <returns></returns>
        private string RemoveDuplicateCollectionNode(string str_SectionCollListXML, string str_CollectionListXML, ref string str_DistinctCollectionListXML)
        {
            string errormessage = null;
            List<string> CollectionList = new List<string>();
            StringBuilder FinalStringBuilder = new StringBuilder();
            XPathDocument docSecCollList = null, docCollList = null;
            XPathNavigator navInput = null, navOutput = null, tmpNav = null;
            XPathNodeIterator NodeInput = null, NodeOutput = null;
            StringBuilder strXpath = null;

            try
            {
                // Initializing variable
                strXpath = new StringBuilder();
                // This uses the same algorithm as RemoveDuplicateAssetNode, applied to COLLECTION
                // elements keyed by COLLECTIONID. An empty input on either side yields an empty
                // COLLECTIONCOLLECTION wrapper.
                FinalStringBuilder.Append("<COLLECTIONCOLLECTION>");

                if (!string.IsNullOrEmpty(str_SectionCollListXML) && !string.IsNullOrEmpty(str_CollectionListXML))
                {
                    // Get the document collection list document from searchoutput
                    docCollList = new XPathDocument(new StringReader(str_CollectionListXML));
                    navOutput = docCollList.CreateNavigator();
                    // Top-level collections are read from SEARCHOUTPUTXML/COLLECTIONCOLLECTION; if
                    // the output has none, the count is 0.
                    NodeOutput = navOutput.Select("SEARCHOUTPUTXML/COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID");

                    // section's collectionlist
                    docSecCollList = new XPathDocument(new StringReader(str_SectionCollListXML));
                    navInput = docSecCollList.CreateNavigator();
                    NodeInput = navInput.Select("COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID");

                    // Example: a section list with collections 8,9 against an output with none
                    // gives 2 > 0, so the section list is the base. The loop over the empty output
                    // adds nothing, giving 8,9.
                    if (NodeInput.Count <= NodeOutput.Count)
                    {
                        if(navOutput.SelectSingleNode("SEARCHOUTPUTXML/COLLECTIONCOLLECTION") != null)
                         FinalStringBuilder.Append(navOutput.SelectSingleNode("SEARCHOUTPUTXML/COLLECTIONCOLLECTION").InnerXml);
                        
                        foreach (XPathNavigator nav in NodeInput)
                        {
                            strXpath.Remove(0, strXpath.Length);
                            strXpath.AppendFormat("SEARCHOUTPUTXML/COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID[text()='{0}']", nav.Value);
                            tmpNav = navOutput.SelectSingleNode(strXpath.ToString());
                            if (tmpNav == null)
                            {
                                if (nav.MoveToParent()) FinalStringBuilder.Append(nav.OuterXml);
                            }

                        }
                    }
                    else
                    {

                        if (navInput.SelectSingleNode("COLLECTIONCOLLECTION") != null) 
                           FinalStringBuilder.Append(navInput.SelectSingleNode("COLLECTIONCOLLECTION").InnerXml);
                        foreach (XPathNavigator nav in NodeOutput)
                        {
                            strXpath.Remove(0, strXpath.Length);
                            // Each output collection is looked up in the section list and appended
                            // only when it is absent there.
                            strXpath.AppendFormat("COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID[text()='{0}']", nav.Value);
                            tmpNav = navInput.SelectSingleNode(strXpath.ToString());
                            if (tmpNav == null)
                            {
                                if (nav.MoveToParent()) FinalStringBuilder.Append(nav.OuterXml);
                            }

                        }
                    }
                }

                FinalStringBuilder.Append("</COLLECTIONCOLLECTION>");

            }
            catch (Exception e)
            {
                errormessage = e.Message;
            }
            // As in the asset version, the result is handed back whatever happened inside the try.
            str_DistinctCollectionListXML = FinalStringBuilder.ToString();

            return errormessage;
        }

        #endregion

    }
}
