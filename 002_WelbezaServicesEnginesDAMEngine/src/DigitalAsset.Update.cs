/*
 * Updates a stored digital asset from input XML and reconciles nested facet records with their
 * stored copies. UpdateDigitalAsset reads the asset's section and rejects missing, deleted,
 * expired or unauthorised assets. It then completes the input and queues and executes the update
 * through the members QMQueueObj, OMIObj, OperObj and OperationXML. AddFacetHierarchyToBeSearched
 * turns a facet type hierarchy into nested RELATIONSHIP select fragments and fills a dictionary
 * from type name to key field. UpdateFacetHierarchy uses such a dictionary to match input records
 * to stored ones by key, set keys and file or binder operations, and recurse into related types.
 * UpdateDigitalAsset returns null on success and ALEngineErrorObj's error collection XML on
 * failure.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Text;
using Welbeza.Framework;
using Welbeza.Diagnostic;
//using Welbeza.Services.Engines.DigitalCatalogEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.NotificationEngine;
using System.Xml.XPath;
using System.IO;
namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Contains Methods to do the Inserts,Updates,Deletes and Reads associated with
    /// DigitalAsset. This is an Asset Management Service
    /// </summary>
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// This Method will Update the FacetHierarchy 
        /// </summary>
        /// <param name="InputDigitalAssetXMLDoc"></param>
        /// <param name="CurrentDigitalAssetXMLDoc"></param>
        /// <param name="DigitalAsset_FacetRelNode"></param>
        /// <param name="XPathRelationShip"></param>
        /// <param name="FacetType_PrimaryKeyColl"></param>

        void UpdateFacetHierarchy( XmlDocument InputDigitalAssetXMLDoc, XmlDocument CurrentDigitalAssetXMLDoc, XPathNavigator DigitalAsset_FacetRelNode, string XPathRelationShip, HybridDictionary FacetType_PrimaryKeyColl )
        {
            // Walks one facet relationship level and edits InputDigitalAssetXMLDoc in place; it
            // returns nothing, so its only result is those edits. Each input record of
            // InputTypeName gets a primary key, either the stored one or a generated one. Matched
            // records get MODIFIED='TRUE' and have their file and binder identifiers rewritten,
            // and only matched records trigger the recursion into related types. InputTypeName is
            // expected to be a key in FacetType_PrimaryKeyColl, since a missing key casts to null
            // and leaves a path ending in a slash.
            bool IsSeries = false;
            XPathNodeIterator StartIterator = null;
            StringBuilder StrBldr = null;
            XmlNodeList tmpInputNodeList = null;
            XmlNode CurrentNode = null;
            XmlNodeList AllInputFileNodes = null;
            XmlNodeList AllInputBinderNodes = null;
            string FieldName = null;
            bool IsUpdated = false;
            XmlNode PrimaryKeyXMLNode = null;
            string tmpIsSeries = null;
            string RelationshipName = null;
            string InputTypeName = null;
            // Receives each generated primary key from Welbeza.UniqueID.Read; the same variable is
            // reused for every new record in the loop.
            ulong UniqueID = 0;
            XmlNode CurrentNode_FileID = null;
            XmlNode InputNode_FileID = null;
            XmlNode InputNode_BinderID = null;
            XmlNode tmpNode_SequenceOrder = null;
            XmlNode tmpNode_ObjectID = null;

            StrBldr = new StringBuilder( 20 );
            // The relationship name is an attribute of the type node and the type name is its
            // TYPENAME child; together with the parent path they form the XPath steps used below.
            RelationshipName = DigitalAsset_FacetRelNode.GetAttribute( "RelationshipName", "" );
            InputTypeName = DigitalAsset_FacetRelNode.SelectSingleNode( "TYPENAME" ).Value;

            StrBldr.Remove( 0, StrBldr.Length );
            // Path to the stored primary key element: XPathRelationShip "A/REL", relationship "R",
            // type "T" with key field "TID" gives "A/REL/R/T/TID". Because CurrentNode is the key
            // element itself, its InnerText is the stored key and its ParentNode is the stored
            // record.
            StrBldr.AppendFormat( "{0}/{1}/{2}/{3}", XPathRelationShip, RelationshipName, InputTypeName, ( string ) FacetType_PrimaryKeyColl[ InputTypeName ] );

            // CurrentNode is the first match only. In the non-series case, every input node of
            // this type is mapped onto this single stored record; a keyed series node is matched
            // to the stored record with its key below.
            CurrentNode = CurrentDigitalAssetXMLDoc.DocumentElement.SelectSingleNode( StrBldr.ToString() );

            // StrBldr is reset to the record path without the key step, and this value is kept
            // both for the series lookup and for the recursive call at the end of each matched
            // record.
            StrBldr.Remove( 0, StrBldr.Length );
            StrBldr.AppendFormat( "{0}/{1}/{2}", XPathRelationShip, RelationshipName, InputTypeName );

            // The same kind of path is evaluated from the input document node here but from the
            // stored document's root element above, so its first step names the input's root
            // element but a child of the stored root element.
            tmpInputNodeList = InputDigitalAssetXMLDoc.SelectNodes( StrBldr.ToString() );

            // IsSeries stays false when the attribute is absent or empty; any other value goes
            // through Convert.ToBoolean, which throws on text other than true or false in any
            // letter case.
            tmpIsSeries = DigitalAsset_FacetRelNode.GetAttribute( "IsSeries", "" );
            if( !string.IsNullOrEmpty( tmpIsSeries ) )
                IsSeries = Convert.ToBoolean( tmpIsSeries );

            foreach( XmlNode InputNode in tmpInputNodeList )
            {
                // Reset per record so that only a record matched to a stored one has its files,
                // binders and related types processed.
                IsUpdated = false;

                // A series can hold many records of the same type. An input node that already
                // carries its primary key is taken as an existing record when the stored record
                // with that key exists; with none stored, it is a new record that keeps its key.
                // One without a key is a new record.
                if( IsSeries )
                {
                    //If it is a series it can be a new node with out the Primary Key.

                    if( ( PrimaryKeyXMLNode = InputNode.SelectSingleNode( ( string ) FacetType_PrimaryKeyColl[ InputTypeName ] ) ) != null )
                    {
                        // StrBldr holds the record path here, so the lookup is
                        // "A/REL/R/T/TID[.=...]", with the input key turned into an XPath literal
                        // by ALXmlUtil.GetXpathValueString. CurrentNode is overwritten per record
                        // and is null when no stored record has that key, which leaves IsUpdated
                        // false.
                        CurrentNode = CurrentDigitalAssetXMLDoc.DocumentElement.SelectSingleNode( StrBldr + "/" + PrimaryKeyXMLNode.Name + "[.=" + ALXmlUtil.GetXpathValueString( PrimaryKeyXMLNode.InnerText ) + "]" );
                        if( CurrentNode != null )
                        {
                            ( ( XmlElement ) InputNode ).SetAttribute( "MODIFIED", "TRUE" );
                            IsUpdated = true;
                        }
                    }
                    else
                    {
                        //Generate a PK and Add to the InputXML
                        Welbeza.UniqueID.Read( ref UniqueID );
                        // A keyless series record receives a new element named after the type's
                        // key field, holding the generated value; it counts as new, so its files
                        // and nested types are not reconciled.
                        PrimaryKeyXMLNode = InputDigitalAssetXMLDoc.CreateElement( ( string ) FacetType_PrimaryKeyColl[ InputTypeName ] );
                        PrimaryKeyXMLNode.InnerText = UniqueID.ToString();
                        InputNode.AppendChild( PrimaryKeyXMLNode );
                    }
                }
                else
                {
                    // The input record is forced onto the stored key: a key given in the input is
                    // overwritten and a missing one is added, so input TID 5 with stored TID 9
                    // ends as 9.
                    if( CurrentNode != null ) //This Node Already Exists
                    {
                        ( ( XmlElement ) InputNode ).SetAttribute( "MODIFIED", "TRUE" );
                        IsUpdated = true;

                        if( ( PrimaryKeyXMLNode = InputNode.SelectSingleNode( ( string ) FacetType_PrimaryKeyColl[ InputTypeName ] ) ) == null )
                        {
                            PrimaryKeyXMLNode = InputDigitalAssetXMLDoc.CreateElement( ( string ) FacetType_PrimaryKeyColl[ InputTypeName ] );
                            PrimaryKeyXMLNode.InnerText = CurrentNode.InnerText;

                            InputNode.AppendChild( PrimaryKeyXMLNode );
                        }
                        else
                        {
                            PrimaryKeyXMLNode.InnerText = CurrentNode.InnerText;

                        }
                    }
                    else
                    {
                        // With no stored record, each input record gets its own generated key, so
                        // two input records of a non-series type become two new records.
                        Welbeza.UniqueID.Read( ref UniqueID );
                        PrimaryKeyXMLNode = InputDigitalAssetXMLDoc.CreateElement( ( string ) FacetType_PrimaryKeyColl[ InputTypeName ] );
                        PrimaryKeyXMLNode.InnerText = UniqueID.ToString();
                        InputNode.AppendChild( PrimaryKeyXMLNode );
                    }

                }

                // Only matched records go on; new records keep their file and binder nodes
                // unchanged, and their related types are not visited from here.
                if( IsUpdated )
                {
                    //Get All File Collection Nodes From One Input Node.
                    AllInputFileNodes = InputNode.SelectNodes( "FILESYSTEM/FILE" );

                    // Files are paired with the stored record's files by FIELDNAME, looked up
                    // under CurrentNode.ParentNode, which is the stored record element holding the
                    // key.
                    foreach( XmlNode FileNode in AllInputFileNodes )
                    {
                        // Each FILE needs a FIELDNAME child; without it the InnerText access
                        // throws.
                        FieldName = FileNode.SelectSingleNode( "FIELDNAME" ).InnerText;

                        // A stored FILE with the same FIELDNAME makes this a replacement: the
                        // stored FILEID is copied into the input, creating the element if needed,
                        // and the node is tagged UPDATE.
                        if( ( CurrentNode_FileID = CurrentNode.ParentNode.SelectSingleNode( "FILESYSTEM/FILE[FIELDNAME='" + FieldName + "']/FILEID" ) ) != null )
                        {
                            InputNode_FileID = FileNode.SelectSingleNode( "FILEID" );

                            if( InputNode_FileID != null )
                                InputNode_FileID.InnerText = CurrentNode_FileID.InnerText;
                            else
                            {
                                //Creating Node for FileID
                                InputNode_FileID = FileNode.OwnerDocument.CreateElement( "FILEID" );
                                InputNode_FileID.InnerText = CurrentNode_FileID.InnerText;

                                FileNode.AppendChild( InputNode_FileID );
                            }

                            ( ( XmlElement ) FileNode ).SetAttribute( "Operation", "UPDATE" );
                        }
                        else
                        {
                            // With no stored file for this field, any FILEID sent in the input is
                            // dropped, so a CREATE file carries no identifier from the caller.
                            InputNode_FileID = FileNode.SelectSingleNode( "FILEID" );

                            if( InputNode_FileID != null )
                                InputNode_FileID.ParentNode.RemoveChild( InputNode_FileID );

                            ( ( XmlElement ) FileNode ).SetAttribute( "Operation", "CREATE" );
                        }

                        // OBJECTID, when present, is set to the stored record's key for both
                        // UPDATE and CREATE files; a missing OBJECTID is not added.
                        tmpNode_ObjectID = FileNode.SelectSingleNode( "OBJECTID" );

                        if( tmpNode_ObjectID != null )
                            tmpNode_ObjectID.InnerText = CurrentNode.InnerText;
                    }

                    AllInputBinderNodes = InputNode.SelectNodes( "FILESYSTEM/BINDER" );

                    foreach( XmlNode BinderNode in AllInputBinderNodes )
                    {
                        FieldName = BinderNode.SelectSingleNode( "FIELDNAME" ).InnerText;

                        // Binders pair the same way by FIELDNAME but take the stored BINDERID,
                        // which is held in the variable named for files.
                        if( ( CurrentNode_FileID = CurrentNode.ParentNode.SelectSingleNode( "FILESYSTEM/BINDER[FIELDNAME='" + FieldName + "']/BINDERID" ) ) != null )
                        {
                            InputNode_BinderID = BinderNode.SelectSingleNode( "BINDERID" );

                            if( InputNode_BinderID != null )
                                InputNode_BinderID.InnerText = CurrentNode_FileID.InnerText;
                            else
                            {
                                //Creating Node for BinderID
                                InputNode_BinderID = BinderNode.OwnerDocument.CreateElement( "BINDERID" );
                                InputNode_BinderID.InnerText = CurrentNode_FileID.InnerText;

                                BinderNode.AppendChild( InputNode_BinderID );
                            }

                            // Inside a binder that already exists, each file loses any FILEID,
                            // BINDERID and SEQUENCEORDER sent in the input, and only its OBJECTID
                            // is pointed at the stored record key.
                            AllInputFileNodes = BinderNode.SelectNodes( "FILE" );

                            foreach( XmlNode BinderFileNode in AllInputFileNodes )
                            {
                                if( ( InputNode_FileID = BinderFileNode.SelectSingleNode( "FILEID" ) ) != null )
                                    BinderFileNode.RemoveChild( InputNode_FileID );

                                if( ( InputNode_BinderID = BinderFileNode.SelectSingleNode( "BINDERID" ) ) != null )
                                    BinderFileNode.RemoveChild( InputNode_BinderID );

                                if( ( tmpNode_SequenceOrder = BinderFileNode.SelectSingleNode( "SEQUENCEORDER" ) ) != null )
                                    BinderFileNode.RemoveChild( tmpNode_SequenceOrder );

                                tmpNode_ObjectID = BinderFileNode.SelectSingleNode( "OBJECTID" );

                                if( tmpNode_ObjectID != null )
                                    tmpNode_ObjectID.InnerText = CurrentNode.InnerText;
                            }

                            ( ( XmlElement ) BinderNode ).SetAttribute( "Operation", "UPDATE" );
                        }
                        else
                        {
                            // A binder with no stored counterpart keeps its inner files untouched
                            // and is tagged CREATE after losing any supplied BINDERID.
                            InputNode_BinderID = BinderNode.SelectSingleNode( "BINDERID" );

                            if( InputNode_BinderID != null )
                                InputNode_BinderID.ParentNode.RemoveChild( InputNode_BinderID );

                            ( ( XmlElement ) BinderNode ).SetAttribute( "Operation", "CREATE" );
                        }

                        // The binder's own OBJECTID, if present, is set to the stored key in both
                        // outcomes.
                        tmpNode_ObjectID = BinderNode.SelectSingleNode( "OBJECTID" );

                        if( tmpNode_ObjectID != null )
                            tmpNode_ObjectID.InnerText = CurrentNode.InnerText;
                    }

                    // Related types are resolved relative to this relationship (StrBldr, the path
                    // of this level's records), for example "X/REL/TYPE/REL2/TYPE2" one level down.

                    StartIterator = DigitalAsset_FacetRelNode.Select( "RELATEDFACETTYPECOLLECTION/TYPE" );

                    // Each related type is processed with this level's record path as its parent
                    // path. The nested call selects by path from the whole input document, so it
                    // covers every input record at that path, not only InputNode, and it runs once
                    // for each matched record.
                    while( StartIterator.MoveNext() )
                    {
                        UpdateFacetHierarchy( InputDigitalAssetXMLDoc, CurrentDigitalAssetXMLDoc, StartIterator.Current, StrBldr.ToString(), FacetType_PrimaryKeyColl );
                    }

                }

            }
        }

        /// <summary>
        /// This Method will return the FacetHierarchy as String
        /// </summary>
        /// <param name="DigitalAsset_FacetRelNode">XPathNavigator</param>
        private string AddFacetHierarchyToBeSearched( XPathNavigator DigitalAsset_FacetRelNode, ref HybridDictionary FacetType_PrimaryKeyColl )
        {
            // Builds the search fragment for one facet type. The fragment is a RELATIONSHIP
            // element whose SELECTLIST reads the primary key and every FILE or BINDER field,
            // followed by nested fragments for the related types. The type's key field name is
            // also recorded in FacetType_PrimaryKeyColl. A type node without PRIMARYKEY yields an
            // empty string, and its related types are skipped along with it.
            StringBuilder StrBldr = null;

            XPathNodeIterator xpIter = null;
            XPathNavigator TypePkXpNav = null;

            string RelationshipName = null;
            string TypeName = null;

            XPathNodeIterator FacetField_Iterator = null;

            StrBldr = new StringBuilder( 50 );

            TypePkXpNav = DigitalAsset_FacetRelNode.SelectSingleNode( "PRIMARYKEY" );

            RelationshipName = DigitalAsset_FacetRelNode.GetAttribute( "RelationshipName", "" );

            TypeName = DigitalAsset_FacetRelNode.SelectSingleNode( "TYPENAME" ).Value;

            // Only fields typed FILE or BINDER are selected, and each is emitted with
            // FileRequired='NO' on its FIELDNAME.
            FacetField_Iterator = DigitalAsset_FacetRelNode.Select( "FIELDCOLLECTION/FIELD[FIELDTYPE='FILE' or FIELDTYPE='BINDER']" );

            if( TypePkXpNav != null )
            {
                // Format item {1} is used twice, so the key field is both FIELDNAME and ALIAS:
                // relationship R with key TID gives <RELATIONSHIP
                // NAME='R'><SELECTLIST><EXPRESSION><FIELDNAME>TID</FIELDNAME><ALIAS>TID</ALIAS>.
                // The RELATIONSHIP element stays open until the related types have been appended.
                StrBldr.AppendFormat( "<RELATIONSHIP NAME='{0}'>\r\n                                                <SELECTLIST>\r\n                                                    <EXPRESSION>\r\n                                                        <FIELDNAME>{1}</FIELDNAME>\r\n                                                        <ALIAS>{1}</ALIAS>\r\n                                                    </EXPRESSION>\r\n                                            ", RelationshipName, TypePkXpNav.Value );


                while( FacetField_Iterator.MoveNext() )
                {
                    StrBldr.AppendFormat( "<EXPRESSION>\r\n                                                    <FIELDNAME FileRequired='NO'>{0}</FIELDNAME>\r\n                                                    <ALIAS>{0}</ALIAS>\r\n                                                </EXPRESSION>"
                                                , FacetField_Iterator.Current.SelectSingleNode( "FIELDNAME" ).Value );
                }

                StrBldr.Append( "</SELECTLIST>" );

                // The first key field recorded for a type name is kept, and a later occurrence of
                // the same type does not replace it; the Contains check is what stops Add from
                // throwing on a duplicate.
                if( !FacetType_PrimaryKeyColl.Contains( TypeName ) )
                    FacetType_PrimaryKeyColl.Add( TypeName, TypePkXpNav.Value );




                // Child fragments go after the SELECTLIST and before the closing tag, so the
                // RELATIONSHIP nesting mirrors RELATEDFACETTYPECOLLECTION; a child without a key
                // contributes nothing.
                xpIter = DigitalAsset_FacetRelNode.Select( "RELATEDFACETTYPECOLLECTION/TYPE" );
                while( xpIter.MoveNext() )
                {
                    StrBldr.Append( AddFacetHierarchyToBeSearched( xpIter.Current, ref FacetType_PrimaryKeyColl ) );
                }
                StrBldr.Append( "</RELATIONSHIP>" );

            }
            // Empty when PRIMARYKEY is absent, since nothing is appended outside that branch.
            return ( StrBldr.ToString() );
        }

        /// <summary>
        /// This Method will Update the Digital Asset in the Digital Library
        /// </summary>
        /// <param name="DigitalAssetXML">String</param>
        /// <param name="AccessRight">String</param>
        /// <returns>String</returns>
        private string UpdateDigitalAsset( string DigitalAssetXML, string AccessRight )
        {
            // Runs in a fixed order. It reads the stored section, rejects missing, deleted or
            // expired assets and authorises the user. It then prepares the input and queues and
            // executes the update, and finally records change tracking and may stamp an expiry
            // audit. Any exception is caught and turned into the error collection. AccessRight is
            // used only in the SectionObj.IsAccessAllowed call.
            string ErrorXML = null;

            #region Variable Declaration
            System.Xml.XmlDocument DigitalAssetReadXMLDoc = null;
            string ReadXML = null;
            XmlNode PolicyNode = null;
            string DigitalAssetID = null;
            XmlNode LastUpdateNode = null;
            System.Xml.XmlDocument DigitalAssetXMLDoc = null;
            XmlNode DigitalAsset = null;
            XmlNode AssetAudit = null;
            XmlNode OwnerNode = null;
            StringBuilder StrBldr = null;
            XmlNode tmpNode = null;
            // Holds the input's AUDITINFORMATION inner XML on the success path, and is reused to
            // carry the error collection on early returns.
            string AuditXML = null;
            Audits AuditsObj = null;
            bool isArchived = false;
            XmlNode RevivedByNode = null;
            // Defaults to true, so the deleted check runs unless the input root element says
            // otherwise.
            bool CheckIfAssetDeleted = true;
            string strCheckIfAssetDeleted;
            #endregion

            #region BF - Variables
            XPathDocument xpDoc = null;
            XPathNodeIterator xpStartIter = null;
            #endregion

            try
            {
                // 1.Get input for the operation - provided as function parameters 

                //2. Form and execute DataAccess_Layer - (Undo) operation
                QMQueueObj = new OperationQueue( true );

                StrBldr = new StringBuilder( 1000 );
                // The OMInterface is bound to the current user, language and tenant, and runs both
                // the read and the update below.
                OMIObj = new OMInterface( base.UserID, base.Language, base.TenantName );

                DigitalAssetXMLDoc = new System.Xml.XmlDocument();
                DigitalAssetXMLDoc.LoadXml( DigitalAssetXML );
                DigitalAsset = DigitalAssetXMLDoc.DocumentElement;

                // A missing DIGITALASSETID throws here and ends in the catch block as an update
                // failure.
                DigitalAssetID = DigitalAsset.SelectSingleNode( "DIGITALASSETID" ).InnerText;
                strCheckIfAssetDeleted = ( ( XmlElement ) DigitalAsset ).GetAttribute( "CheckIfAssetDeleted" );

                // Boolean.TryParse writes false when it cannot parse, so a value such as "yes"
                // turns the deleted check off just as "false" does; only an empty or absent
                // attribute keeps the default true.
                if( !String.IsNullOrEmpty( strCheckIfAssetDeleted ) )
                    Boolean.TryParse( strCheckIfAssetDeleted, out CheckIfAssetDeleted );


                // The search reads the section holding the asset: the owner's USERID, the security
                // policy, and the asset's ID, ASSETEXPIRED, MARKEDASDELETED and revived-by user.
                // It filters on the asset ID both at the target entity and in the asset
                // relationship. SecurityElement.Escape keeps characters such as < and & in the ID
                // valid inside EXPRESSIONVALUE.
                StrBldr.AppendFormat( @"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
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
			                                                    <FIELDNAME>ASSETEXPIRED</FIELDNAME>
			                                                    <ALIAS>ASSETEXPIRED</ALIAS>
		                                                    </EXPRESSION> 
                                                            <EXPRESSION>
			                                                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>
			                                                    <ALIAS>MARKEDASDELETED</ALIAS>
		                                                    </EXPRESSION>                                                           
	                                                    </SELECTLIST>
                                                        <FILTERLIST>
		                                                    <FILTER>
		                                                        <FILTERID>2</FILTERID>
		                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
		                                                        <OPERATOR>EQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
	                                                        </FILTER>
                                                        </FILTERLIST>
                                                        <RELATIONSHIP NAME='DIGITALASSET_REVIVEDBY'>
                                                             <SELECTLIST>
		                                                        <EXPRESSION>
			                                                        <FIELDNAME>USERID</FIELDNAME>
			                                                        <ALIAS>USERID</ALIAS>
		                                                        </EXPRESSION>
	                                                        </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>                                                   
                                                </TARGETENTITY>
                                            </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), System.Security.SecurityElement.Escape( DigitalAssetID ) );

                ErrorXML = OMIObj.GetHierarchialData( StrBldr.ToString(), ref ReadXML );

                // Any non-null result, even an empty string, counts as a failed read here.
                if( ErrorXML != null )
                {
                    ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "UpdateDigitalAsset", null, ErrorXML );
                    AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                    return AuditXML;
                }

                DigitalAssetReadXMLDoc = new XmlDocument();
                DigitalAssetReadXMLDoc.LoadXml( ReadXML );

                // No DIGITALASSET under the section means no section holds this ID; every later
                // stored value is read from this same path.
                if( DigitalAssetReadXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET" ) == null )
                {
                    ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_ASSETNOTFOUND", this.GetType().ToString(), "UpdateDigitalAsset", null, null );
                    AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                    return AuditXML;
                }

                // CheckIfAssetDeleted signals a deleted asset with a non-empty error string, which
                // is returned unchanged.
                if( CheckIfAssetDeleted )
                {
                    ErrorXML = CommonFunctionsObj.CheckIfAssetDeleted( DigitalAssetReadXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET" ), "UpdateDigitalAsset", ALEngineErrorObj );
                    if( !string.IsNullOrEmpty( ErrorXML ) )
                        return ErrorXML;
                }


                //AssetExpiry logic - Start
                if( IsAssetExpiryEnabled )
                {
                    // Only the stored value counts here: while expiry is enabled, a stored
                    // ASSETEXPIRED of exactly '1' blocks the update whatever the input says.
                    if( DigitalAssetReadXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/ASSETEXPIRED[text()='1']" ) != null )
                    {
                        ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "UpdateDigitalAsset", null, null );
                        AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                        return AuditXML;
                    }
                }
                //AssetExpiry logic - End




                PolicyNode = DigitalAssetReadXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY" );
                // For non-admin users, authorisation needs both a section owner and a security
                // policy, and each one that is missing returns its own error; admins skip all of
                // these checks.
                OwnerNode = DigitalAssetReadXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID" );

                //3.We will call SectionEngine method to check authorization.
                // 3.1 If false, then exit by returning the ErrorXml from SectionEngine
                if( IsUserAdmin )
                {
                    //User is Admin so we need not call IsAccessAllowed Method
                }
                else
                    if( OwnerNode != null )
                    {
                        if( PolicyNode != null )
                        {
                            // Access is decided from the owner's ID, the policy's POLICYDETAILS
                            // inner XML and AccessRight; a policy without a POLICYDETAILS child
                            // throws and is reported by the catch block.
                            if( !SectionObj.IsAccessAllowed( OwnerNode.InnerText, PolicyNode.SelectSingleNode( "POLICYDETAILS" ).InnerXml, AccessRight ) )
                            {
                                ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_ACCESSDENIED", this.GetType().ToString(), "UpdateDigitalAsset", null, null );
                                AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                                return AuditXML;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "UpdateDigitalAsset", null, null );
                            AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                            return AuditXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateDigitalAsset", null, null );
                        AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                        return AuditXML;
                    }

                //Set the LastUpdated on Node
                if( DigitalAsset.SelectSingleNode( "LASTUPDATEDON" ) == null ) //else it is already present
                {
                    // LASTUPDATEDON is added only when the caller left it out, so a supplied value
                    // is sent unchanged. The GetCurrentDateNode output is set as inner XML and is
                    // therefore parsed as markup.
                    LastUpdateNode = DigitalAssetXMLDoc.CreateElement( "LASTUPDATEDON" );
                    LastUpdateNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                    DigitalAsset.AppendChild( LastUpdateNode );
                }

                // AUDITINFORMATION is removed before serialization, so it is not sent with the
                // entity update; its inner XML is kept for the audit stamp.
                AssetAudit = DigitalAsset.SelectSingleNode( "AUDITINFORMATION" );
                if( AssetAudit != null )
                {
                    AuditXML = AssetAudit.InnerXml;
                    DigitalAsset.RemoveChild( AssetAudit );

                    // An input ASSETEXPIRED of "1" marks this as an archiving update, and only
                    // then are the revived-by link and the audit stamp considered.
                    tmpNode = DigitalAsset.SelectSingleNode( "ASSETEXPIRED" );
                    if( tmpNode != null && tmpNode.InnerText == "1" )
                    {
                        isArchived = true;
                        RevivedByNode = DigitalAssetReadXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSET_REVIVEDBY/USER/USERID" );

                        // When the stored asset has a revived-by user, removal of that association
                        // is queued ahead of the entity update, so both go to the same Execute
                        // call.
                        if( RevivedByNode != null )
                        {
                            OperObj = new Operation( "RELATION", "REMOVEASSOCIATIONS" );
                            OperObj.AddParameter( "CONTAINERID", DigitalAssetID );
                            OperObj.AddParameter( "CONTAINSID", RevivedByNode.InnerText );
                            OperObj.AddParameter( "RELATIONSHIPNAME", "DIGITALASSET_REVIVEDBY" );
                            QMQueueObj.AddOperation( OperObj );
                        }
                    }
                }
                
                if (CommonFunctions.IsChangeManagementTrackingRequired(TenantName))
                {
                    CommonFunctionsObj.ReadAsset_FacetTypeHierarchy( out xpDoc );
                    xpStartIter = xpDoc.CreateNavigator().Select( "*/RELATEDFACETTYPECOLLECTION/TYPE" );

                    CommonFunctionsObj.SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes( xpStartIter, DigitalAssetXMLDoc, null );
                }

                // Serialization comes after every change made to DigitalAssetXMLDoc above, and the
                // same string is later passed to change tracking.
                DigitalAssetXML = DigitalAssetXMLDoc.InnerXml;

                OperObj = new Operation( "ENTITY", "UPDATEDATA" );
                OperObj.AddParameter( "INPUTXML", DigitalAssetXML );
                QMQueueObj.AddOperation( OperObj );
                // The queue's XML, holding every queued operation, is what Execute runs; it is
                // passed by ref.
                OperationXML = QMQueueObj.Xml;
                //4. Execute the Operation and call appropriate methods in other Engines

                ErrorXML = OMIObj.Execute( ref OperationXML );

                // As with the read, any non-null result is treated as a failed update.
                if( ErrorXML != null )
                {
                    ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", this.GetType().ToString(), "UpdateDigitalAsset", null, ErrorXML );
                    AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                    return AuditXML;
                }

                // Change tracking is recorded only after a successful Execute, using the final
                // serialized input and the current local time.
                if ( CommonFunctions.IsChangeManagementTrackingRequired(TenantName))
                {
                    
                    BusinessEvent.AppendChangeByRelationship(SessionID.ToString(), UserID.ToString(), TenantName, Language, "DAM", null, null, null, UserID.ToString(), DateTime.Now, DigitalAssetXML, null, "INNERXML", null, false, null);
                }

                //Audit Tracking Begins
                if( CommonFunctionsObj.IsAuditsEnabled() && isArchived != false && !String.IsNullOrEmpty(AuditXML) )                    
                {
                    // An audit is stamped only when audits are on, the input marked the asset
                    // expired, and it carried non-empty AUDITINFORMATION. AuditXML holds that
                    // inner XML here and is passed by ref.
                    AuditsObj = new Audits( UserID, SessionID, Language, TenantName );
                    ErrorXML = AuditsObj.StampAudit( ref AuditXML, true, "DIGITAL LIBRARY", "ASSET EXPIRED" );

                    // A failed stamp returns an error even though the update has already been
                    // executed.
                    if( !String.IsNullOrEmpty( ErrorXML ) )
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED", this.GetType().ToString(), "UpdateDigitalAsset", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                //Audit Tracking Ends

            }
            catch( Exception Ex )
            {
                //6. Do the Exception Handling
                ALEngineErrorObj.AppendError( "DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", this.GetType().ToString(), "UpdateDigitalAsset", Ex, null );
                // Exception details are logged through ExceptionTracing for the tenant, while the
                // caller receives the error collection.
                ErrorXML = ALEngineError.PrepareExceptionXML( Ex );
                ExceptionTracing.LogError( TenantName, ErrorXML );
                AuditXML = ALEngineErrorObj.ErrorCollectionXML;
                return AuditXML;

            }
            // Null tells the caller the update succeeded.
            return ( null );
        }

    }
}
