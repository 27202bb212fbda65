/*
 * Helpers for the Section engine, grouped for deletion, copy/move, admin lookup and relationship
 * building. Several helpers build XML request strings, hand them to OMIObj or SearchHelper, and
 * read the XML replies with XPath. State passes between calls in two ways. One is caller-owned
 * containers that the helpers update in place: the path-to-count StringDictionary in
 * CalculateCount and the four policy-ID collections in IsAccessAllowed. The other is engine fields
 * written here, namely strdict_AdditionalInfo, ALEngineErrorObj, SearchObj and ErrorXML. Most
 * methods report failure by returning error XML or an empty value rather than throwing;
 * RemoveDeniedAccessNodesFromCopyJobXML and GetUserName rethrow.
 */
namespace Welbeza.Services.Engines.DAMEngine
{
	using System;
	using System.Collections.Specialized;
	using System.Text;
	using System.Xml;
	using System.Xml.XPath;
	using System.Xml.Linq;
	using System.Xml.Serialization; 
//	using Welbeza.Services.Base;
//	using Welbeza.Services.Interface;
//	using Welbeza.Services.ObjectManager;	
	using Welbeza;

	public partial class Section : ALBaseEngine
	{
		/// <summary>
		/// Static, so a single value is shared by every Section instance.
		/// </summary>
		private static string Lock = "";

		/// <summary>
		/// Chooses the access right named in the messages and the error code logged by
		/// RemoveDeniedAccessNodesFromCopyJobXML: COPY reports missing "View Original" access and
		/// MOVE reports missing "Delete" access.
		/// </summary>
		public enum JobType 	{ COPY, MOVE } 
		
	#region Deletion

		/// <summary>
		/// Returns the asset count to add for SectionPath, so that a path and its ancestors or
		/// descendants are not counted twice. The dictionary maps each path already counted to its
		/// count string and is updated in place across calls. If CheckFor is PARENTSECTION and an
		/// ancestor is already present, the result is 0. If CheckFor is SUBSECTION, the counts of
		/// descendants already present are taken out of this path's count.
		/// </summary>
		private ulong CalculateCount(string SectionPath,string OrgAssetCountInPath,string CheckFor, ref StringDictionary strDict_SectionAssetCountInPath)
		{
			string str_PathPending          = null;
			String [] arr_PathSplitter        = new string [1] {"\\"};
			StringBuilder strBuild_SPToCheck  = null;
			ulong ulng_DeleteCount          = 0;
			ulong ulng_AssetCount           = 0;
			ulong ulng_ReturnCountForPath   = 0;
			StringCollection strColl_SectionIDsToRemove = null;
				
			// A count that does not parse leaves ulng_AssetCount at 0. The original string is
			// still the value stored in the dictionary below.
			ulong.TryParse(OrgAssetCountInPath, out ulng_AssetCount);
			ulng_ReturnCountForPath = ulng_AssetCount;

			//case: something in Dict.
			//		SectionPath is not present in Dict
			//		we need to remove corr DeleteCount from the DeleteCount that was supplied to us.
			if ( strDict_SectionAssetCountInPath.Count > 0 )
			{
				// Any other CheckFor value makes no adjustment, so the full count is returned and
				// the path is added.
				switch ( CheckFor )
				{
					case "PARENTSECTION":
						// Starts from the parent path. A path with no backslash has no parent, so
						// the loop is skipped. For "A\B\C" the loop tests "A\B" and then "A".
						str_PathPending = SectionPath.LastIndexOf("\\") != -1 ? SectionPath.Substring(0, SectionPath.LastIndexOf("\\")) : string.Empty;
						while ( !string.IsNullOrEmpty(str_PathPending) )
						{
							if ( strDict_SectionAssetCountInPath.ContainsKey( str_PathPending ) ) 
							{
								// An ancestor is already counted, so this path adds nothing. It
								// returns before the Add below, so the path is not recorded.
								return 0;
							}

							if ( str_PathPending.LastIndexOf("\\") != -1 )
							{
								str_PathPending = str_PathPending.Substring(0, str_PathPending.LastIndexOf("\\"));
							}
							else
							{
								break;
							}
						}
						break;

					case "SUBSECTION":
						strColl_SectionIDsToRemove = new StringCollection();
						strBuild_SPToCheck = new StringBuilder();
						// A trailing backslash is appended so that the text matches only keys
						// under this path as a folder, not siblings such as "A\BC" when the path
						// is "A\B".
						strBuild_SPToCheck.AppendFormat("{0}\\", SectionPath.ToUpper() );
						foreach ( string strKey in strDict_SectionAssetCountInPath.Keys )
						{
							// This is a case-insensitive substring test, so the pattern can match
							// anywhere inside a key, not only at its start. StringDictionary
							// stores keys in lower case, which is why both sides are upper-cased.
							if ( strKey.ToUpper().Contains(strBuild_SPToCheck.ToString().ToUpper()) )
							{
								if ( ulong.TryParse(strDict_SectionAssetCountInPath[strKey], out ulng_DeleteCount) )
								{
									// Example: with the dictionary holding {"a\b\c": "3"},
									// SectionPath "A\B", count "10" and SUBSECTION, the result is
									// 10 - 3 = 7. "a\b\c" is removed and "A\B" is added with "10".
									ulng_ReturnCountForPath = ulng_ReturnCountForPath - ulng_DeleteCount;
									strColl_SectionIDsToRemove.Add(strKey);
								}
							}
						}
						// Keys are collected first and removed after the loop, because a
						// dictionary cannot be modified while its Keys are being enumerated.
						foreach( string str_SectionIDToRemove in strColl_SectionIDsToRemove )
							strDict_SectionAssetCountInPath.Remove(str_SectionIDToRemove);
						break;
				}
			}
			
			// StringDictionary.Add throws if the key is already present, comparing without regard
			// to case. Callers must not pass a path that is already in the dictionary.
			strDict_SectionAssetCountInPath.Add( SectionPath, OrgAssetCountInPath );	//top, elt. NOT present
			return ulng_ReturnCountForPath;
		}

		/// <summary>
		/// Looks up SectionPath and each of its ancestor paths, and lists, numbered and in
		/// ascending PATH order, those that have a RECYCLEBIN_SECTION relation. It returns null on
		/// success with the list in the out parameter. On failure it returns error XML and the out
		/// parameter is empty.
		/// </summary>
		private string GetSectionPathsInRestoreOrder(string SectionPath, out string SectionPathListInRestoreOrder)
		{
			XPathDocument xDoc_BT                   = null;
			XPathNavigator xNav_BTRoot              = null;
			XPathNodeIterator xNodeItr_SectionNodes = null;
			StringBuilder strBuild_SearchInpXML     = null;
			StringBuilder strBuild_FilterList       = null;
			StringBuilder strBuild_Search           = null;
			String strOutput                        = null;
			String str_Filter                       = null;
			String str_ErrMsg                       = null;
			string [] strarr_SectionPath            = null;
			String [] arr_PathSplitter              = new string [1] {"\\"};
			StringBuilder strBuild_FilterValue      = null;

			ALErrorCommon ALEngineErrorObj_MethodLevel = null;
			StringBuilder strBuild_PathPending		   = null;

			try
			{
				SectionPathListInRestoreOrder = String.Empty;
				ALEngineErrorObj_MethodLevel = new ALErrorCommon();

				//Initialise string buffer's char-size
				strBuild_Search = new StringBuilder(900);
				strBuild_FilterValue = new StringBuilder(200);
				strBuild_FilterList = new StringBuilder(300);
				strBuild_SearchInpXML = new StringBuilder(500);

				//Format the search-string
				strBuild_SearchInpXML.AppendFormat("<SEARCH>\r\n\t                                            <TARGETOBJECT>SECTION</TARGETOBJECT>\r\n\t\t                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t\t                                            <SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\"/>\r\n\t\t                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t\t                                            <TARGETENTITY>\r\n\t\t\t                                            <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n                                                         <SORTLIST>\r\n\t\t\t                                                <SORTEXPRESSION>\r\n\t\t\t\t                                                <SORTORDER>ASC</SORTORDER>\r\n\t\t\t\t                                                <COLUMNNAME>PATH</COLUMNNAME>\r\n\t\t\t                                                </SORTEXPRESSION>\r\n\t\t                                                </SORTLIST>\r\n\t\t\t                                            <SELECTLIST>\r\n\t\t\t\t                                            <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>SECTIONID</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>SECTIONID</ALIAS>\r\n\t\t\t\t                                            </EXPRESSION>\r\n\t\t\t\t                                            <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>PATH</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>PATH</ALIAS>\r\n\t\t\t\t                                            </EXPRESSION>\r\n\t\t\t                                            </SELECTLIST>\r\n                                                        <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>\r\n\t\t\t                                                <SELECTLIST>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>RECYCLEBINID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t                                                </SELECTLIST>\r\n\t\t                                                </RELATIONSHIP>", TenantName, Language, UserID );

				//Format Filter
				str_Filter = "<FILTER>\r\n\t\t\t\t                     <EXPRESSION>PATH</EXPRESSION>\r\n\t\t\t\t                     <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                     <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n\t\t\t\t                     <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t                      </FILTER>"; 

				//Add FilterList
				strBuild_FilterList.Remove (0, strBuild_FilterList.Length);
				strBuild_FilterList.AppendFormat("<FILTERLIST>");
				strarr_SectionPath = SectionPath.Split(arr_PathSplitter, StringSplitOptions.RemoveEmptyEntries);
				arr_PathSplitter[0] = "";
				for ( int cntrSplit = 0 ; cntrSplit < strarr_SectionPath.Length ; cntrSplit++ )
				{
					// Each pass adds one more segment to the running value, so "A\B\C" yields
					// filters on "A", "A\B" and "A\B\C". Each segment goes through
					// TrimAndReplaceSpecialChars before it is inserted into the XML.
					// arr_PathSplitter[0] is reused as the separator: empty before the first
					// segment and a backslash after it.
					strBuild_FilterValue.AppendFormat("{0}{1}", arr_PathSplitter[0], ALCommon.TrimAndReplaceSpecialChars(strarr_SectionPath[cntrSplit]));
					strBuild_FilterList.AppendFormat( str_Filter, strBuild_FilterValue.ToString()  );
					arr_PathSplitter[0] = "\\";
				}
				strBuild_FilterList.Append("</FILTERLIST>");

				//Do Search
				strOutput = string.Empty;
				strBuild_Search.Remove(0, strBuild_Search.Length);
				// Closes the TARGETENTITY and SEARCH elements that the template above leaves open,
				// after the filter list is placed inside TARGETENTITY.
				strBuild_Search.AppendFormat("{0}{1}</TARGETENTITY></SEARCH>", strBuild_SearchInpXML, strBuild_FilterList);
				// A non-empty string returned from GetHierarchialData means the search failed. It
				// is wrapped as a hierarchy-read error instead of parsing strOutput.
				str_ErrMsg = OMIObj.GetHierarchialData(strBuild_Search.ToString(), ref strOutput );
				if (!string.IsNullOrEmpty(str_ErrMsg))
				{
					ALEngineErrorObj_MethodLevel.AppendError("DAMENGINE_SECTION_PARENTSECTIONHIERARCHYREADFAILED", this.GetType().ToString(), "GetSectionPathsInRestoreOrder", null, str_ErrMsg);
					return ALEngineErrorObj_MethodLevel.ErrorCollectionXML;
				}

				xDoc_BT = new XPathDocument(new System.IO.StringReader(strOutput));
				xNav_BTRoot = xDoc_BT.CreateNavigator();
				// Selecting the relation nodes limits the list to sections that have a
				// RECYCLEBIN_SECTION element in the reply.
				xNodeItr_SectionNodes = xNav_BTRoot.Select("SECTIONCOLLECTION/SECTION/RECYCLEBIN_SECTION");
				arr_PathSplitter[0] = "";
				strBuild_PathPending = new StringBuilder(NodeCountForOperation) ;
				short int_Counter = 1;
				foreach ( XPathNavigator xNav_RecycleBinNodes in xNodeItr_SectionNodes )
				{
					// Steps from the relation node up to its SECTION so that PATH can be read.
					xNav_RecycleBinNodes.MoveToParent();
					// For matches "A" and "A\B" the result is "1.A <br>2.A\B ". Each entry keeps a
					// trailing space, and "<br>" is placed only between entries.
					strBuild_PathPending.AppendFormat("{0}{1}.{2} ", arr_PathSplitter[0], int_Counter.ToString(), xNav_RecycleBinNodes.SelectSingleNode("PATH").Value);
					int_Counter = (short)(int_Counter + 1);
					arr_PathSplitter[0] = "<br>";
				}
				SectionPathListInRestoreOrder = strBuild_PathPending.ToString();
				// Null signals success. The caller reads the list from
				// SectionPathListInRestoreOrder.
				return null;

			}
			catch(Exception objException)
			{
				// The out parameter must be assigned on every path, so it is reset here before the
				// error XML is returned.
				SectionPathListInRestoreOrder = string.Empty;
				ALEngineErrorObj_MethodLevel.AppendError("DAMENGINE_SECTION_GETSECTIONPATHSINRESTOREORDERFAILED", base.GetType().ToString(), "GetSectionPathsInRestoreOrder", objException , null );
				return ALEngineErrorObj_MethodLevel.ErrorCollectionXML;
			}
		}

	#endregion Deletion

	#region Copy-Move

		/// <summary>
		/// Removes from the cart XML every asset, collection and the section itself that belong to
		/// a section the user is denied, logging a COPY or MOVE error for each one removed. Returns
		/// the accumulated error XML. Any exception is passed on to the caller, so a partly cleaned
		/// cart is never returned as if it were complete.
		/// </summary>
		private string RemoveDeniedAccessNodesFromCopyJobXML
			(
				System.Xml.XPath.XPathNavigator xpNav_NoAccessSection, 
				System.Xml.XmlDocument CartContentXMLDoc, 
				string CatalogJobID, 
				Section.JobType TypeOfJob,
			//below 3 are for if error is due to deec of subsec	
				bool ErrorDueToSubSectionAccessDenied,
				string SubSectionID,
				System.Xml.XPath.XPathNavigator xpNav_SubSection 
			)
		{
			XPathNodeIterator xpNI_CheckSource = null;
			XPathNodeIterator xpNI_CheckSection = null;

			XmlNode xNd_DigitalAsset = null;
			XmlNode xNd_Collection = null;
			XmlNode xNd_Section = null;
			
			XmlNode xNd_DigitalAssetCollection = null;
			XmlNode xNd_CollectionCollection = null;
			XmlNode xNd_SectionCollection = null;

			StringBuilder strBuild_Error = null;

			try
			{
			
				// The shared strdict_AdditionalInfo field is rebuilt here and cleared before each
				// item, so each logged error carries only its own section and item names.
				strdict_AdditionalInfo = new StringDictionary();
				strBuild_Error = new StringBuilder(200);

				xNd_DigitalAssetCollection = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION");
			
				xpNI_CheckSource = xpNav_NoAccessSection.Select("SECTION_DIGITALASSET/DIGITALASSET");
				foreach (XPathNavigator xpNex_NoAccessSectionNode in xpNI_CheckSource )
				{
					// Finds the cart's DIGITALASSETID element whose text equals the denied
					// section's asset ID. Assets in the section that are not in the cart are
					// skipped.
					xNd_DigitalAsset = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='" + xpNex_NoAccessSectionNode.SelectSingleNode("DIGITALASSETID").Value + "']");
					if (xNd_DigitalAsset != null)
					{
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_NoAccessSection.SelectSingleNode("NAME").Value);
						strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
						strdict_AdditionalInfo.Add("DIGITALASSETNAME", xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value);

						// This must run before AppendError, which reads
						// CommonFunctionsObj.ExtraInformationNode as formed for the current item.
						CommonFunctionsObj.FormExtraInformationNode(xpNex_NoAccessSectionNode.SelectSingleNode("DIGITALASSETID").Value, xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value, "");

						strBuild_Error.Remove(0, strBuild_Error.Length);
						if (TypeOfJob == JobType.COPY)
						{
							strBuild_Error.AppendFormat("Unable to copy DigitalAsset: {0}. User does not have \"View Original\" access on Source Section: {1}.", xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value );
							ALEngineErrorObj.AppendError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null );
							CommonFunctionsObj.LogError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", CatalogJobID, strBuild_Error.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);
						}
						else if (TypeOfJob == JobType.MOVE)
						{
							strBuild_Error.AppendFormat("Unable to move DigitalAsset: {0}. User does not have \"Delete\" access on Source Section: {1}.", xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value );
							ALEngineErrorObj.AppendError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null,  null );
							CommonFunctionsObj.LogError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", CatalogJobID, strBuild_Error.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);
						}

						// The match is the ID element, so its parent DIGITALASSET is removed from
						// the DIGITALASSETCOLLECTION node under which the XPath found it.
						xNd_DigitalAssetCollection.RemoveChild(xNd_DigitalAsset.ParentNode);
					}
				}


				xNd_CollectionCollection = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST");
				
				xpNI_CheckSection = xpNav_NoAccessSection.Select("SECTION_COLLECTION/COLLECTION");
				foreach (XPathNavigator xpNex_NoAccessSectionNode in xpNI_CheckSection )
				{
					xNd_Collection = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST/COLLECTION/COLLECTIONID[text()='" + xpNex_NoAccessSectionNode.SelectSingleNode("COLLECTIONID").Value + "']");
					if (xNd_Collection != null)
					{
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_NoAccessSection.SelectSingleNode("NAME").Value);
						strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
						strdict_AdditionalInfo.Add("COLLECTIONNAME", xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value);

						CommonFunctionsObj.FormExtraInformationNode(xpNex_NoAccessSectionNode.SelectSingleNode("COLLECTIONID").Value, xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value, "");
						
						strBuild_Error.Remove(0, strBuild_Error.Length);
						if (TypeOfJob == JobType.COPY)
						{
							strBuild_Error.AppendFormat("Unable to copy Collection: {0}. User does not have \"View Original\" access on Source Section: {1}.", xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value );
							ALEngineErrorObj.AppendError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null );
							CommonFunctionsObj.LogError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", CatalogJobID, strBuild_Error.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);
						}
						else if (TypeOfJob == JobType.MOVE)
						{
							strBuild_Error.AppendFormat("Unable to move Collection: {0}. User does not have \"Delete\" access on Source Section: {1}.", xpNex_NoAccessSectionNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value );
							ALEngineErrorObj.AppendError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null );
							CommonFunctionsObj.LogError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", CatalogJobID, strBuild_Error.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);
						}

						xNd_CollectionCollection.RemoveChild(xNd_Collection.ParentNode);
					}
				}

				//Section
				xNd_SectionCollection = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION");
				// The SECTIONID value is placed in the predicate without quotes, so XPath compares
				// the two numerically.
				xNd_Section = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION/SECTION[SECTIONID=" + xpNav_NoAccessSection.SelectSingleNode("SECTIONID").Value + "]");
				if (xNd_Section != null)
				{
					strdict_AdditionalInfo.Clear();
					
					// When the denial comes from a subsection, the logged section name and path
					// are the subsection's. The extra-information node below still uses the
					// invoked section's ID and name.
					if(!ErrorDueToSubSectionAccessDenied) //error can be that Invoked Section's access is Denied
					{
						strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_NoAccessSection.SelectSingleNode("NAME").Value);
						strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
					}
					else //or, one of the subsec IForL to C has access deied
					{
						strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_SubSection.SelectSingleNode("NAME").Value);
						strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_SubSection.SelectSingleNode("PATH").Value);
					}

					CommonFunctionsObj.FormExtraInformationNode(xpNav_NoAccessSection.SelectSingleNode("SECTIONID").Value, xpNav_NoAccessSection.SelectSingleNode("NAME").Value, "");
					
					strBuild_Error.Remove(0, strBuild_Error.Length);
					if (TypeOfJob == JobType.COPY)
					{
						if(!ErrorDueToSubSectionAccessDenied)
							strBuild_Error.AppendFormat("Unable to copy Section: {0}. User does not have \"View Original\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value );
						else
						{
							// When xpNav_SubSection is null, strBuild_Error stays empty, yet the
							// error is still appended and logged with that empty text.
							if ( xpNav_SubSection != null )
								strBuild_Error.AppendFormat("Unable to copy Section: {0}. User does not have \"View Original\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_SubSection.SelectSingleNode("PATH").Value );
						}
						ALEngineErrorObj.AppendError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null );
						CommonFunctionsObj.LogError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", CatalogJobID, strBuild_Error.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);
					}
					else if (TypeOfJob == JobType.MOVE)
					{
						if(!ErrorDueToSubSectionAccessDenied)
							strBuild_Error.AppendFormat("Unable to move Section: {0}. User does not have \"Delete\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value );
						else
						{
							if ( xpNav_SubSection != null )
								strBuild_Error.AppendFormat("Unable to move Section: {0}. User does not have \"Delete\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_SubSection.SelectSingleNode("PATH").Value );
						}
						
						ALEngineErrorObj.AppendError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null );
						CommonFunctionsObj.LogError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", CatalogJobID, strBuild_Error.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);
					}

					// The denied section itself is taken out last, after its assets and
					// collections.
					xNd_SectionCollection.RemoveChild(xNd_Section);
				}
			}
			catch(Exception)
			{
				//let's not log yet another error :| ... pass it on so the job does not go ahead with this cart
				throw;
			}
			
			// This returns ALEngineErrorObj's whole collection, which can hold entries appended
			// before this call as well as those added here.
			return ALEngineErrorObj.ErrorCollectionXML;	
		}

		/// <summary>
		/// Returns the deepest shared ancestor of the two paths, with a trailing backslash, or null
		/// if they share none. On an exception it returns an empty string, which callers can tell
		/// apart from null.
		/// </summary>
		public string GetCommonPathBetweenSections(string SectionPath, string SectionPathToCheck)
		{
			string str_LongerSecPath = null;
			string str_ShorterSecPath = null;
			String [] arr_PathSplitter        = new string [1] {"\\"};
			string [] str_arr_SecPath = null;
			string [] str_arr_SecPathToCheck = null;
			string str_CommonPath            = null;
			StringBuilder strBuild_PathPending      = null;

			try
			{
				strBuild_PathPending = new StringBuilder() ;
				
				str_arr_SecPath = SectionPath.Split(arr_PathSplitter, StringSplitOptions.RemoveEmptyEntries);
				str_arr_SecPathToCheck = SectionPathToCheck.Split(arr_PathSplitter, StringSplitOptions.RemoveEmptyEntries);
    
				// Despite its name, str_LongerSecPath ends up holding the path with fewer
				// segments, or SectionPath when both have the same depth. That path is the one
				// trimmed below and tested against the other.
				if ( str_arr_SecPath.Length > str_arr_SecPathToCheck.Length )
				{
					str_LongerSecPath = SectionPathToCheck;
					str_ShorterSecPath = SectionPath;
				}
				else
				{
					str_LongerSecPath = SectionPath;
					str_ShorterSecPath = SectionPathToCheck;
				}

				// The trailing backslash keeps "A\B" from matching inside "A\BC\D".
				strBuild_PathPending.AppendFormat("{0}\\", str_LongerSecPath);
				while ( str_LongerSecPath != string.Empty )
				{
					// Example: "A\B\C" against "A\B\D" fails on "A\B\C\" and then matches "A\B\",
					// which is returned. Identical paths "A\B" and "A\B" give "A\", because "A\B\"
					// is not contained in "A\B".
					if ( str_ShorterSecPath.Contains(strBuild_PathPending.ToString()) ) 
					{
						str_CommonPath = strBuild_PathPending.ToString();
						break;
					}

					if ( str_LongerSecPath.LastIndexOf("\\") != -1 )
					{
						str_LongerSecPath = str_LongerSecPath.Substring(0, str_LongerSecPath.LastIndexOf("\\"));
					}
					else
					{
						// With no backslash left, the last single segment has been tested without
						// a match, so str_CommonPath stays null.
						break;
					}
					strBuild_PathPending.Remove(0, strBuild_PathPending.Length);
					strBuild_PathPending.AppendFormat("{0}\\", str_LongerSecPath);
				}	
			}
			catch ( Exception )
			{
				return "";
			}
			return str_CommonPath;
		}

		//Access Allowed
		public bool IsAccessAllowed(XPathNavigator xpNav_SecurityPolicyRoot, string SectionID, string OwnerID, string RequestedAccessRight
			, string SecurityPolicyID, StringCollection SPIDCollectionForAnyUser, StringCollection SPIDCollectionForOwner
			, StringCollection SPIDCollectionDeniedForAnyUser, StringCollection SPIDCollectionDeniedForOwner )
		{
			// Decides whether the current user holds RequestedAccessRight under SecurityPolicyID
			// and caches the answer per policy ID in the four caller-owned collections. The caches
			// do not record which right was checked, so one set of collections is valid for one
			// requested right only. If the policy is not found, or an exception occurs, the result
			// is false.
			XPathNavigator xpNav_SpecificPolicy = null; 

			bool IsOwner = false;

			try
			{
				// Two shapes of policy XML are accepted: a SECURITYPOLICYCOLLECTION wrapper, or
				// SECURITYPOLICY directly under the given navigator.
				xpNav_SpecificPolicy = xpNav_SecurityPolicyRoot.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/SECURITYPOLICYID[text()='"+ SecurityPolicyID +"']");
				if (xpNav_SpecificPolicy == null )
				{
					xpNav_SpecificPolicy = xpNav_SecurityPolicyRoot.SelectSingleNode("SECURITYPOLICY/SECURITYPOLICYID[text()='" + SecurityPolicyID + "']");
				}

				if (xpNav_SpecificPolicy != null )
				{
					// The match is the ID element, so moving to its parent SECURITYPOLICY makes
					// POLICYDETAILS reachable below.
					xpNav_SpecificPolicy.MoveToParent();
					// A policy already allowed for any user returns true at once, for owners and
					// non-owners alike.
					if ( ! SPIDCollectionForAnyUser.Contains(SecurityPolicyID)  ) //not set
					{
						//we need to check either OwnerPolicy or maybe AnyUsers Policy
						if (OwnerID == base.UserID.ToString())
						{
							// Reached only when OwnerID equals the current user's ID. This branch
							// consults the owner caches, and a denial recorded for the owner
							// returns false without a new evaluation.
							if ( ! SPIDCollectionForOwner.Contains( SecurityPolicyID ) ) //not set, set it
							{
								if ( !SPIDCollectionDeniedForOwner.Contains( SecurityPolicyID ) ) //wasnt checked b4 or denied earlier
								{
									// The overload evaluates the policy details and sets IsOwner.
									// IsOwner then decides whether an allow result is cached in
									// the owner list or the any-user list.
									if ( ! IsAccessAllowed(OwnerID, xpNav_SpecificPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, RequestedAccessRight, ref IsOwner) )
									{
										// A denial for the owner is also recorded for any user. A
										// later non-owner check on the same policy therefore
										// returns false without being evaluated.
										if (!SPIDCollectionDeniedForOwner.Contains(SecurityPolicyID))
											SPIDCollectionDeniedForOwner.Add(SecurityPolicyID);
										if (!SPIDCollectionDeniedForAnyUser.Contains(SecurityPolicyID))
											SPIDCollectionDeniedForAnyUser.Add(SecurityPolicyID);

										return false;
									}
									if (IsOwner)
									{
										if (!SPIDCollectionForOwner.Contains(SecurityPolicyID)) //may be already set internally 
											SPIDCollectionForOwner.Add(SecurityPolicyID);
									}
									else
									{
										if (!SPIDCollectionForAnyUser.Contains(SecurityPolicyID)) //may be already set internally
											SPIDCollectionForAnyUser.Add(SecurityPolicyID);
									}
									return true;              
								}
								else
									return false;
							}
							else
								return true;
						}
						else
						{
							// Non-owners consult only the any-user denial cache. A denial here is
							// not written to the owner list, so an owner check can still evaluate
							// this policy.
							if ( ! SPIDCollectionDeniedForAnyUser.Contains( SecurityPolicyID ) ) //wasnt checked b4 or denied earlier
							{
								if ( ! IsAccessAllowed(OwnerID, xpNav_SpecificPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, RequestedAccessRight, ref IsOwner) )
								{
									if (!SPIDCollectionDeniedForAnyUser.Contains(SecurityPolicyID))
										SPIDCollectionDeniedForAnyUser.Add(SecurityPolicyID);
									return false;
								}
								if (IsOwner)
								{
									if (!SPIDCollectionForOwner.Contains(SecurityPolicyID)) //may already be set internally in the call above
										SPIDCollectionForOwner.Add(SecurityPolicyID);
								}
								else
								{
									if (!SPIDCollectionForAnyUser.Contains(SecurityPolicyID))
										SPIDCollectionForAnyUser.Add(SecurityPolicyID);
								}
								return true;
							}
							else
								return false;
						}
					}
					else
						return true;
				}
			}
			catch (Exception)
			{
			}	

			// Reached when the policy ID is not found or an exception is swallowed above. In both
			// cases access is treated as denied.
			return false;
		}

		//Size Transfer
		private long GetAssetCountThatGotSuccessfullyMoved(string CatalogJobID, string RootSectionID)
		{
			string str_SearchReturn = null;
			XmlDocument xDoc_Count = null;

			//create the search helper object
			SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
			SearchObj.SearchAllFacets = false;
			SearchObj.SortColumnName = "SEQUENCEORDER";
			SearchObj.SortOrder = "ASC";
			SearchObj.Init("JOBDETAILS", "ENTITY");

			SearchObj.AddFilter("CATALOGJOBID", "EQUALTO", CatalogJobID, false, "JOBDETAILS");
			SearchObj.AddFilter("ROOTSECTIONID", "EQUALTO", RootSectionID, false, "JOBDETAILS");
			SearchObj.AddFilter("ENTITYTYPENAME", "EQUALTO", "DIGITALASSET", false, "JOBDETAILS");
			SearchObj.AddFilter("STATUS", "EQUALTO", "Done", false, "JOBDETAILS");
			SearchObj.AddFields("JOBDETAILSID", "JOBDETAILS");

			str_SearchReturn = null;
			// The value returned by DoSearch is stored in the ErrorXML field and is not checked
			// before the result is parsed.
			ErrorXML = SearchObj.DoSearch(ref str_SearchReturn);

			xDoc_Count = new XmlDocument();
			xDoc_Count.LoadXml( str_SearchReturn );
			// The count is the number of JOBDETAILS elements directly under the result's root
			// element, one for each matching row.
			return xDoc_Count.DocumentElement.SelectNodes("JOBDETAILS").Count;
		}

		private string GetCommaSeparatedIDList(string SectionIDListXML)
		{
			XPathDocument xDoc_SectionIDListXML = null;
			XPathNavigator xNav_SectionIDListXMLRoot = null;
			XPathNodeIterator xNodeIterator = null;
			StringBuilder strBuild_SectionIDList = null;
			string str_Prefix = null;

			// Turns section-list XML into a parenthesised, comma-separated ID list, such as
			// "(12,15,20)" for three SECTIONID elements. A null or empty input gives null, and XML
			// with no SECTIONID elements gives "()".
			if (!string.IsNullOrEmpty(SectionIDListXML))
			{
				// Replacing the text everywhere renames both the opening and closing SECTIONLIST
				// tags, so lists rooted at either SECTIONLIST or SECTIONCOLLECTION are read by one
				// XPath.
				SectionIDListXML = SectionIDListXML.Replace("SECTIONLIST", "SECTIONCOLLECTION");
				strBuild_SectionIDList = new StringBuilder();
				xDoc_SectionIDListXML = new XPathDocument(new System.IO.StringReader(SectionIDListXML));
				xNav_SectionIDListXMLRoot = xDoc_SectionIDListXML.CreateNavigator();
				xNodeIterator = xNav_SectionIDListXMLRoot.Select("SECTIONCOLLECTION/SECTION/SECTIONID");
				strBuild_SectionIDList.Append("(");
				foreach ( XPathNavigator xNav_CurrentSection in xNodeIterator )
				{
					strBuild_SectionIDList.AppendFormat("{0}{1}", str_Prefix, xNav_CurrentSection.Value);
					str_Prefix = ",";
				}
				strBuild_SectionIDList.Append(")");

				return strBuild_SectionIDList.ToString();
			}
			else
				return null;
		}

	#endregion Copy-Move

	#region GetAdmin

		private void GetUserName(XPathNavigator UserNav, ref string AdminName, ref string AdminID)
		{
			try
			{
				// Only AdminName is assigned. AdminID keeps whatever value the caller passed in.
				AdminName = ALCommon.FormatUserName(UserNav.OuterXml, base.TenantName, base.Language); //set the name
			}
			catch (Exception objException)
			{
				throw objException;
			}
		} // End of Function GetUserName
		
	#endregion GetAdmin

	#region JDE_AddNewFields

		private void GetRelationsForType(XmlNode xElt_Type, ref string str_RelnsForType)
		{
			string str_RelnForType = null;
			// Appends to the caller's string rather than replacing it. A null start works because
			// string concatenation treats null as empty. The node must be an XmlElement, or the
			// cast throws.
			str_RelnsForType = str_RelnsForType + "<RELATIONSHIP NAME='" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(((XmlElement)xElt_Type).GetAttribute("RelationshipName")) + "'>";
			foreach ( XmlNode xElt_ChildFacetType in xElt_Type.SelectNodes("RELATEDFACETTYPECOLLECTION/TYPE") ) 
			{
				//go recursive to fetch. since its retrieval of XML string (with XML tags in between), we can append the result string without any issues
				str_RelnForType = null;
				// Each child starts from null, so it returns only its own subtree, which is nested
				// inside this RELATIONSHIP. A TYPE "R1" with one child TYPE "R2" gives
				// <RELATIONSHIP NAME='R1'><RELATIONSHIP NAME='R2'></RELATIONSHIP></RELATIONSHIP>.
				GetRelationsForType(xElt_ChildFacetType, ref str_RelnForType);
				str_RelnsForType = str_RelnsForType + str_RelnForType;
			}
			str_RelnsForType = str_RelnsForType + "</RELATIONSHIP>";
		}

	#endregion JDE_AddNewFields
	}
}
