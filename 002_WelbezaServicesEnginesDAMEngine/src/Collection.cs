using System;

using System.IO;

using System.Data;

using System.Xml;

using System.Xml.Linq;

using System.Xml.XPath;

using System.Xml.Schema;

using System.Text;

using System.Linq;


using System.Collections.Generic;

using System.Configuration;


//using

//EngineCommon

//;

using Microsoft.Win32;

//using ManagedMediaProcessorWrapper;

using Welbeza;

using Welbeza.Common;

//using Welbeza.ALCommon;

using Welbeza.Diagnostic;

using Welbeza.Framework;

//using Welbeza.Outputs;

//using Welbeza.Utilities;

using System.Collections.Specialized;

//using Welbeza.Services.Engines.Audit;

//using Welbeza.Services.Engines.AuditX;

//using Welbeza.Services.Engines.Catalog;

//using Welbeza.Services.Engines.DirectoryManager;

//using Welbeza.Services.Engines.Messaging;

//using Welbeza.Services.Engines.Navigation;

//using Welbeza.Services.Engines.Reporting;

//using Welbeza.Services.Engines.ScheduledTask;

//using Welbeza.Services.Engines.Subscription;

//using Welbeza.Services.Engines.Translation;

//using Welbeza.Services.Engines.TMS;

//using Welbeza.Services.Engines.UGM;

//using Welbeza.Services.Engines.Vault;

//using Welbeza.Services.Engines.Workflow;


//using Welbeza.Services.Engines.Notification;

//using Welbeza.Services.Engines.Infrastructure;



namespace Welbeza

.

Services

.

Engines

.

DAMEngine

{

/// <summary>

/// This class represents a collection that acts as a logical container for Digital Assets.

/// Collections are used for organizing Digital Assets created within the repository for easy navigation and search.

/// </summary>


public class Collection : ALBaseEngine

{

/// <summary>
/// Queue of object-model operations being built by the current method. Each method assigns a fresh
/// OperationQueue before adding operations, so operations from one call are never sent by another.
/// </summary>
private OperationQueue QMQueueObj = null;

/// <summary>
/// Operation most recently built. It is added to QMQueueObj right after its parameters are set and
/// is then only a leftover.
/// </summary>
private Operation OperObj = null;

/// <summary>
/// Runs serialized operation queues, and with GetTypeData reads relationship type definitions. Each
/// method creates its own instance with the caller's user, language and tenant.
/// </summary>
private OMInterface OMIObj = null;

/// <summary>
/// Error string from the last search, execute or type-data call. A null value means that call
/// succeeded; every check in this class tests for null only.
/// </summary>
private string ErrorXML = null;

/// <summary>
/// Serialized queue passed by ref to OMInterface.Execute, which hands back the execution result in
/// the same variable. CreateCollection reads that result after the call.
/// </summary>
private string OperationXML = null;

/// <summary>
/// Search helper, rebuilt by every method that reads sections or collections, so filters and fields
/// never leak between calls.
/// </summary>
private SearchHelper SearchObj = null;

/// <summary>
/// Error accumulator shared by most methods. Its ErrorCollectionXML is the return value on failure,
/// and for bulk operations on every return.
/// </summary>
private ALEngineError ALEngineErrorObj = null;

/// <summary>
/// Helper bound to this user, language and tenant. It forms the extra-information node read by the
/// next AppendError, looks up relationship types and the recycle bin id, and logs catalog job
/// detail errors.
/// </summary>
private CommonFunctions CommonFunctionsObj = null;

/// <summary>
/// Section engine used for permission checks by the public MoveCollection; the other methods
/// declare a local of the same name that hides this field.
/// </summary>
private Section SectionObj = null;

/// <summary>
/// Key/value details for a single reported item. It is recreated at the start of each bulk method
/// and cleared before each item, because StringDictionary.Add throws if a key is already present.
/// </summary>
private System.Collections.Specialized.StringDictionary strdict_AdditionalInfo = null;





/// <summary>

/// Represents Collection Engine Constructor

/// </summary>

/// <param name="UserID">Represents the User Identity</param>

/// <param name="Language">Represents the Language Code</param>

/// <param name="TenantName">Represents the Tenant Name</param>


public Collection(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName)

{

// The error object and helpers are created once here; most methods then append to this same error
// object rather than creating their own.
ALEngineErrorObj = new ALEngineError();

CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);

SectionObj = new Section(UserID, Language, TenantName);

}



///<summary>

/// This method creates a new Collection

/// </summary>

/// <param name="CollectionXML">Represents an XML containing information about the Collection. eg. Name and section in which it needs to be created</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string CreateCollection(ref string CollectionXML)

{

string ReturnXML = null;

XmlDocument SectionCollectionDoc = null;

XmlDocument CollectionDoc = null;

XmlNode PolicyNode = null;

XmlNode SectionNode = null;

string PolicyDetailsXML = null;

string SectionID = null;

Section SectionObj = null;

XmlNode CollectionNode = null;

XmlElement CollectionOwnerNode = null;

XmlNode UserIDNode = null;



try

{

CollectionDoc = new XmlDocument();

// Malformed input makes LoadXml throw; the catch block below turns that into
// COLLECTIONCREATIONFAILED.
CollectionDoc.LoadXml(CollectionXML);

CollectionNode = CollectionDoc.DocumentElement;

// The target section is read from a SECTION_COLLECTION child of the root element, whatever the
// root is named. For example, the section id 5 comes from
// <COLLECTION><NAME>A</NAME><SECTION_COLLECTION>5</SECTION_COLLECTION></COLLECTION>.
SectionNode = CollectionDoc.SelectSingleNode("*/SECTION_COLLECTION");

if (SectionNode == null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONNODEDOESNOTEXISTS", base.GetType().ToString(),

"CreateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

SectionID = SectionNode.InnerText;

// Reads at most one section: its full security policy entity and the user id of its owner. These
// are the two inputs of the permission check below.
SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.MaxResultSize = 1;

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID,false,"SECTION");

SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

ReturnXML = null;

// DoSearch fills ReturnXML by ref and returns an error string, so ReturnXML is set to null first
// and holds search output, not a result, until the checks below replace it.
ErrorXML = SearchObj.DoSearch(ref ReturnXML);

if (ErrorXML != null)

{

ReturnXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", base.GetType().ToString(),

"CreateCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(ReturnXML);

// Both nodes are looked up in the SECTIONCOLLECTION result. If the search matched no section, both
// are null, and the owner branch below reports SECTIONOWNERNOTFOUND.
PolicyNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");

UserIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

// A missing owner is reported before a missing policy. Only when the owner exists is the policy
// node required, and each case returns its own error code.
if (UserIDNode != null)

{

if (PolicyNode == null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS",

base.GetType().ToString(), "CreateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

else

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "CreateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// Only the POLICYDETAILS markup is passed on. If the policy has no POLICYDETAILS child, the
// dereference throws and the catch reports a creation failure.
PolicyDetailsXML = PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;

SectionObj = new Section(base.UserID, base.Language, base.TenantName);

// The section owner's id and the policy details decide whether the current user may create in the
// section. A denial stops here, before anything is written.
if (!SectionObj.IsAccessAllowed(UserIDNode.InnerText, PolicyDetailsXML, "DW_CREATE_PERMISSION"))

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", base.GetType().ToString(),

"CreateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// When the caller gave no owner, the current user is added as a COLLECTION_OWNER relation. This
// must happen before queueing, because the queued INPUTXML is taken from CollectionXML, and the
// ref parameter is rewritten to the root element's markup.
if (CollectionNode.SelectSingleNode("COLLECTION_OWNER") == null)

{

CollectionOwnerNode = CollectionDoc.CreateElement("COLLECTION_OWNER");

CollectionOwnerNode.SetAttribute("TYPE", "RELATION");

CollectionOwnerNode.InnerText = base.UserID.ToString();

CollectionNode.AppendChild(CollectionOwnerNode);

CollectionXML = CollectionNode.OuterXml;

}

// A single CREATEDATA operation on the ENTITY object carries the whole collection XML as INPUTXML.
QMQueueObj = new OperationQueue(false);

OperObj = new Operation("ENTITY", "CREATEDATA");

OperObj.AddParameter("INPUTXML", CollectionXML);

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

// Execute replaces OperationXML with the result of the queue, and that result is parsed below.
ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONCREATIONFAILED", base.GetType().ToString(),

"CreateCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// On success, the caller's ref parameter receives the CREATEDATA result extracted from the
// execution output, not the XML that was submitted.
CollectionXML = CommonFunctions.processReturnXML(OperationXML, "CREATEDATA");

}

catch (Exception Ex)

{

// The exception is formatted and logged for the tenant first; ReturnXML is then overwritten with
// the error collection that also carries the exception.
ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONCREATIONFAILED", base.GetType().ToString(),

"CreateCollection", Ex);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

return null;

}



/// <summary>

/// This method associates the specified Digital Assets to Collection

/// </summary>

/// <param name="CollectionID">Unique Identity for the Collection</param>

/// <param name="DigitalAssetIDListXML">Represents an XML containing List of DigitalAssetID</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string AddToCollection(ulong CollectionID, string DigitalAssetIDListXML)

{

string ReturnXML = null;

XmlDocument SectionCollectionDoc = null;

XmlNode CollectionIDNode = null;

XmlNode PolicyNode = null;

string PolicyDetailsXML = null;

Section SectionObj = null;

XmlDocument ContainerImageTypeXMLDoc = null;

XmlDocument AssemblyDoc;

XmlNode ContainerImageTypeNode = null;

XmlNode AssemblyNode;

XmlNode AssemblyIDNode;

XmlNode TypeNode;

string AssemblyXML;

ulong ID = 0;

string ContainerTypeXML;

string ContainerImageTypeXML = null;

XmlDocument DigitalAssetIDListDoc;

XmlNodeList DigitalAssetIDNodeList;

string DigitalAssetID;

XmlNode ContainerIDNode;

XmlNode ContainsIDNode;

XmlNode OwnerIDNode;

string CatalogJobDetailsID;

try

{

// The filter is on the collection's id through the section-to-collection relation, so the result
// is the one section that holds the collection, with its policy, id and owner.
SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.MaxResultSize = 1;

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID.ToString(),false,"SECTION.SECTION_COLLECTION");

SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

SearchObj.AddFields("SECTIONID", "SECTION");

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

ReturnXML = null;

ErrorXML = SearchObj.DoSearch(ref ReturnXML);

if (ErrorXML != null)

{

ReturnXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", base.GetType().ToString(),

"AddToCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(ReturnXML);

// A missing SECTIONID node makes the next line throw, which the catch reports as
// ADDTOCOLLECTIONFAILED.
CollectionIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID");

CatalogJobDetailsID = CollectionIDNode.InnerText;

PolicyNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");

OwnerIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

if (OwnerIDNode != null)

{

if (PolicyNode == null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", base.GetType().ToString(), "AddToCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

else

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "AddToCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

PolicyDetailsXML = PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;

SectionObj = new Section(base.UserID, base.Language, base.TenantName);

// Adding assets needs the create permission on the owning section, the same permission
// CreateCollection checks.
if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetailsXML, "DW_CREATE_PERMISSION"))

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", base.GetType().ToString(),

"AddToCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// Reads the type definition of the COLLECTION_DIGITALASSETS relationship through GetTypeData
// rather than Execute; its ids are copied into every association built below.
QMQueueObj = new OperationQueue(false);

OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");

OperObj.AddParameter("RELATIONSHIPNAME", "COLLECTION_DIGITALASSETS");

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.GetTypeData(OperationXML, ref ContainerImageTypeXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_GETCOLLECTIONDIGITALASSETRELATIONTYPEDETAILSFAILED", base.GetType().ToString(),

"AddToCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// The root of the type data must have CONTAINERTYPEID, CONTAINSTYPEID, RELATIONSHIPTYPE and
// RELATIONSHIPTYPEID children; if any is missing, the InnerText reads below throw.
ContainerImageTypeXMLDoc = new XmlDocument();

ContainerImageTypeXMLDoc.LoadXml(ContainerImageTypeXML);

ContainerImageTypeNode = ContainerImageTypeXMLDoc.DocumentElement;

// Builds one ASSEMBLY template that is reused for every asset. The collection id, TYPE and the
// four relationship-type values are fixed, while ASSEMBLYID and CONTAINSID are refilled per asset.
AssemblyDoc = new XmlDocument();

AssemblyNode = AssemblyDoc.CreateElement("ASSEMBLY");

AssemblyDoc.AppendChild(AssemblyNode);

AssemblyIDNode = AssemblyDoc.CreateElement("ASSEMBLYID");

AssemblyNode.AppendChild(AssemblyIDNode);

//Creating CONTAINERID Node

ContainerIDNode = AssemblyDoc.CreateElement("CONTAINERID");

// The collection is always the container end of the association; the assets are the contained end.
ContainerIDNode.InnerText = CollectionID.ToString();

AssemblyNode.AppendChild(ContainerIDNode);

//Creating CONTAINSID Node

ContainsIDNode = AssemblyDoc.CreateElement("CONTAINSID");

AssemblyNode.AppendChild(ContainsIDNode);

//Creating TYPE Node

ContainerIDNode = AssemblyDoc.CreateElement("TYPE");

ContainerIDNode.InnerText = "ENTITY";

AssemblyNode.AppendChild(ContainerIDNode);

//Creating CONTAINERTYPEID Node

TypeNode = ContainerImageTypeNode.SelectSingleNode("CONTAINERTYPEID");

ContainerTypeXML = TypeNode.InnerText;

ContainerIDNode = AssemblyDoc.CreateElement("CONTAINERTYPEID");

ContainerIDNode.InnerText = ContainerTypeXML;

AssemblyNode.AppendChild(ContainerIDNode);

//Creating CONTAINSTYPEID Node

TypeNode = ContainerImageTypeNode.SelectSingleNode("CONTAINSTYPEID");

ContainerTypeXML = TypeNode.InnerText;

ContainerIDNode = AssemblyDoc.CreateElement("CONTAINSTYPEID");

ContainerIDNode.InnerText = ContainerTypeXML;

AssemblyNode.AppendChild(ContainerIDNode);

//Creating RELATIONSHIPTYPE Node

TypeNode = ContainerImageTypeNode.SelectSingleNode("RELATIONSHIPTYPE");

ContainerTypeXML = TypeNode.InnerText;

ContainerIDNode = AssemblyDoc.CreateElement("RELATIONSHIPTYPE");

ContainerIDNode.InnerText = ContainerTypeXML;

AssemblyNode.AppendChild(ContainerIDNode);

//Creating RELATIONSHIPTYPEID

TypeNode = ContainerImageTypeNode.SelectSingleNode("RELATIONSHIPTYPEID");

ContainerTypeXML = TypeNode.InnerText;

ContainerIDNode = AssemblyDoc.CreateElement("RELATIONSHIPTYPEID");

ContainerIDNode.InnerText = ContainerTypeXML;

AssemblyNode.AppendChild(ContainerIDNode);

QMQueueObj = null;

// All associations go into one queue, so they are sent in a single Execute call.
QMQueueObj = new OperationQueue(true);

DigitalAssetIDListDoc = new XmlDocument();

DigitalAssetIDListDoc.LoadXml(DigitalAssetIDListXML);

// Only DIGITALASSETID values under DIGITALASSETCOLLECTION/DIGITALASSET are used; any other content
// of the input is ignored.
DigitalAssetIDNodeList = DigitalAssetIDListDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

// For each asset, the template is refilled and serialized at once, so each queued operation
// carries its own values even though the nodes are shared. For ids 7 and 9, two ASSOCIATEINSTANCE
// operations are queued: CONTAINSID 7 with one new assembly id, then CONTAINSID 9 with another.
foreach (XmlNode Node in DigitalAssetIDNodeList)

{

//Setting CONTAINSID Node

DigitalAssetID = Node.InnerText;

ContainsIDNode.InnerText = DigitalAssetID;

// Every association needs its own assembly id, so UniqueID.Read is called once per asset, never
// once per call.
UniqueID.Read(ref ID);

AssemblyIDNode.InnerText = ID.ToString();

AssemblyXML = AssemblyDoc.OuterXml;

OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");

OperObj.AddParameter("INPUTXML", AssemblyXML);

QMQueueObj.AddOperation(OperObj);

}

// With an empty id list, the queue holds no operations, and it is still serialized and executed.
OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ADDINGDIGITALASSETSTOCOLLECTIONFAILED",

base.GetType().ToString(), "AddToCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

catch (Exception Ex)

{

// Any exception, including malformed input XML or a missing type node, ends here with
// ADDTOCOLLECTIONFAILED plus the exception details.
ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ADDTOCOLLECTIONFAILED",

base.GetType().ToString(), "AddToCollection", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

return null;

}



///<summary>

/// This method associates the Digital Assets from Cart XML

/// </summary>

/// <param name="CollectionID">Unique Identity for the Collection</param>

/// <param name="SelectedCartAssetsXML">Represents an XML File containing Digital Asset Information</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string PasteFromCart(ulong CollectionID, string SelectedCartAssetsXML)

{

string ReturnXML = null;

string TmpReturnXML = null;

XmlDocument CollectionDoc = null;

XmlNodeList CollectionNodesList;

StringBuilder DigtalAssetbuilder = null;

StringBuilder SearchExpBuilder = null;

StringBuilder digitalassetCollXMLBuilder = null;

XPathDocument CartDoc = null;

XPathNavigator Nav = null;

XPathNodeIterator DigitalAssetNodeIter = null;

string CollectionXML = null;

try

{

CollectionDoc = new XmlDocument();

DigtalAssetbuilder = new StringBuilder(100);

SearchExpBuilder = new StringBuilder(100);

digitalassetCollXMLBuilder = new StringBuilder(100);

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

// Reads the collection with all its current asset ids, so cart assets already in the collection
// can be skipped. No result limit is set, since all member ids are needed.
SearchObj.Init("COLLECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID.ToString(),false,"COLLECTION");

SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");

// Here the returned string is the error and ReturnXML is the result. TmpReturnXML is only the
// error holder despite its name.
TmpReturnXML = SearchObj.DoSearch(ref ReturnXML);

if (TmpReturnXML != null)

{

ReturnXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", base.GetType().ToString(),

"PasteFromCart", null, TmpReturnXML);

CollectionXML = ALEngineErrorObj.ErrorCollectionXML;

return CollectionXML;

}

CollectionDoc.LoadXml(ReturnXML);

// The selected cart XML is read through a read-only XPath navigator; only its
// DIGITALASSET/DIGITALASSETID values are used.
CartDoc = new XPathDocument(new StringReader(SelectedCartAssetsXML));

Nav = CartDoc.CreateNavigator();

DigitalAssetNodeIter = Nav.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

// Holds an XPath template; the $AL$DIGITALASSETID$AL$ marker is replaced by each cart asset id to
// test membership in the collection.
SearchExpBuilder.Append("COLLECTIONCOLLECTION/COLLECTION/COLLECTION_DIGITALASSETS/DIGITALASSET/DIGITALASSETID[text()='$AL$DIGITALASSETID$AL$']");

foreach (XPathNavigator Node in DigitalAssetNodeIter)

{

// No matching node means the asset is not yet in the collection. For example, with cart ids 3 and
// 4 and the collection holding 3, only 4 gets past this test.
CollectionNodesList = CollectionDoc.SelectNodes(SearchExpBuilder.ToString().Replace("$AL$DIGITALASSETID$AL$", Node.InnerXml).ToString());

if (CollectionNodesList.Count == 0)

{

// Each new id is wrapped back into a DIGITALASSET element, so the built list matches the shape
// AddToCollection expects.
DigtalAssetbuilder.Append("<DIGITALASSET>");

DigtalAssetbuilder.Append(Node.OuterXml);

DigtalAssetbuilder.Append("</DIGITALASSET>");

}

}

// When every cart asset is already in the collection, nothing is added and the method returns
// null.
if (DigtalAssetbuilder.ToString() != "")

{

digitalassetCollXMLBuilder.Append("<DIGITALASSETCOLLECTION>");

digitalassetCollXMLBuilder.Append(DigtalAssetbuilder.ToString());

digitalassetCollXMLBuilder.Append("</DIGITALASSETCOLLECTION>");

// AddToCollection does the section permission check and the association. Its error collection is
// passed straight back to the caller.
CollectionXML = AddToCollection(CollectionID, digitalassetCollXMLBuilder.ToString());

if (CollectionXML != null) return CollectionXML;

}

}

catch (Exception Ex)

{

// Exceptions from the search, parsing or AddToCollection's caller side are reported as
// PASTEFROMCARTFAILED.
CollectionXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, CollectionXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", base.GetType().ToString(),

"PasteFromCart", Ex, null);

CollectionXML = ALEngineErrorObj.ErrorCollectionXML;

return CollectionXML;

}

return null;

}



///<summary>

/// This method associates the Digital Assets from Cart of the logged in user

/// </summary>

/// <param name="CollectionID">Unique Identity for the Collection</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string PasteFromCart(ulong CollectionID)

{

string ReturnXML = null;

string TmpReturnXML = null;

XmlDocument CollectionDoc = null;

XmlDocument DigitalAssetCollDoc;

XmlDocument CartDoc;

XmlNode DigitalAssetNode;

XmlNode DigitalAssetIDNode;

XmlNode DigitalAssetNode1;

XmlNode DigitalAssetIDNode1;

XmlNodeList DigitalAssetIDNodeList;

StringBuilder DigtalAssetbuilder;

StringBuilder SearchExpBuilder;

string CartID;

string TmpErrorXML = null;

Welbeza

.

Services

.

Engines

.

Cart CartObj;

try

{

// Same membership read as the other overload: the collection's current asset ids, with no result
// limit.
SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.Init("COLLECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID.ToString(),false,"COLLECTION");

SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");

TmpErrorXML = SearchObj.DoSearch(ref ReturnXML);

if (TmpErrorXML != null)

{

ReturnXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", base.GetType().ToString(),

"PasteFromCart", null, TmpErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

CollectionDoc = new XmlDocument();

CollectionDoc.LoadXml(ReturnXML);

// Builds
// <CARTCONTENTS><CART_DIGITALASSET><DIGITALASSET><DIGITALASSETID/></DIGITALASSET></CART_DIGITALASSET></CARTCONTENTS>;
// its markup, not an id, is what gets passed as the first argument to Cart.PasteFromCart.
DigitalAssetCollDoc = new XmlDocument();

DigitalAssetNode = DigitalAssetCollDoc.CreateElement("CARTCONTENTS");

DigitalAssetCollDoc.AppendChild(DigitalAssetNode);

DigitalAssetNode1 = DigitalAssetCollDoc.CreateElement("CART_DIGITALASSET");

DigitalAssetNode.AppendChild(DigitalAssetNode1);

DigitalAssetNode = DigitalAssetCollDoc.CreateElement("DIGITALASSET");

DigitalAssetNode1.AppendChild(DigitalAssetNode);

DigitalAssetIDNode = DigitalAssetCollDoc.CreateElement("DIGITALASSETID");

DigitalAssetNode.AppendChild(DigitalAssetIDNode);

// The variable is cleared here and reused later for the root of the list sent to AddToCollection.
DigitalAssetIDNode = null;

CartID = DigitalAssetCollDoc.InnerXml;

CartObj = new Welbeza.Services.Engines.Cart(base.UserID, base.Language, base.TenantName);

// The cart engine fills TmpReturnXML by ref with the user's cart contents, which are parsed next.
TmpErrorXML = CartObj.PasteFromCart(CartID, ref TmpReturnXML);

CartDoc = new XmlDocument();

CartDoc.LoadXml(TmpReturnXML);

// Selects whole DIGITALASSET nodes from the cart, not just their ids, so each kept node is copied
// with all its children.
DigitalAssetIDNodeList = CartDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET");

DigtalAssetbuilder = new StringBuilder();

SearchExpBuilder = new StringBuilder();

// foreach reads the cart node list once, at the start of the loop, so reusing the same variable
// for the membership query inside the loop does not change the iteration.
foreach (XmlNode Node in DigitalAssetIDNodeList)

{

DigitalAssetIDNode1 = Node.SelectSingleNode("DIGITALASSETID");

// The builder is emptied each time so the XPath holds only the current asset's id.
SearchExpBuilder.Remove(0, SearchExpBuilder.Length);

SearchExpBuilder.AppendFormat("COLLECTIONCOLLECTION/COLLECTION/COLLECTION_DIGITALASSETS/DIGITALASSET/DIGITALASSETID[.='{0}']", DigitalAssetIDNode1.InnerText);

DigitalAssetIDNodeList = CollectionDoc.SelectNodes(SearchExpBuilder.ToString());

// An asset already in the collection is skipped; otherwise its full cart node is appended.
if (DigitalAssetIDNodeList.Count > 0)

{

continue;

}

else

{

DigtalAssetbuilder.Append(Node.OuterXml);

}

}

// The kept nodes are placed under a DIGITALASSETCOLLECTION root, matching the path AddToCollection
// selects.
DigitalAssetCollDoc = new XmlDocument();

DigitalAssetIDNode = DigitalAssetCollDoc.CreateElement("DIGITALASSETCOLLECTION");

DigitalAssetCollDoc.AppendChild(DigitalAssetIDNode);

// An empty builder means nothing new is in the cart, so AddToCollection is not called and null is
// returned.
if (DigtalAssetbuilder.ToString() != "")

{

DigitalAssetIDNode.InnerXml = DigtalAssetbuilder.ToString();

TmpErrorXML = AddToCollection(CollectionID, DigitalAssetIDNode.OuterXml);

if (TmpErrorXML != null) return TmpErrorXML;

}

}

catch (Exception Ex)

{

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", base.GetType().ToString(),

"PasteFromCart", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

return null;

}



///<summary>

/// This method disassociates the Digital Assets from Collection

/// </summary>

/// <param name="CollectionID">Unique Identity for the Collection</param>

/// <param name="DigitalAssetIDListXML">Represents an XML containing List of DigitalAssetID</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string RemoveFromCollection(ulong CollectionID, string DigitalAssetIDListXML)

{

string ReturnXML = null;

string DigitalAssetID = null;

string CID = null;

string CatalogJobDetailsID = null;

XmlDocument SectionCollectionDoc = null;

XmlNodeList DigitalAssetIDNodeList = null;

XmlNode CollectionIDNode = null;

XmlNode PolicyNode = null;

string PolicyDetailsXML = null;

Section SectionObj = null;

XmlDocument DigitalAssetCollectionDoc = null;

XmlNode OwnerIDNode = null;

try

{

// The collection id is turned into a string once, because each queued operation takes it as a
// parameter.
CID = CollectionID.ToString();

// A fresh error object is set up here, so errors from earlier calls on this instance are not
// returned by this method.
ALEngineErrorObj = new ALEngineError();

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.MaxResultSize = 1;

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID.ToString(), false, "SECTION.SECTION_COLLECTION");

SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

SearchObj.AddFields("SECTIONID", "SECTION");

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

ReturnXML = null;

ErrorXML = SearchObj.DoSearch(ref ReturnXML);

if (ErrorXML != null)

{

ReturnXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", base.GetType().ToString(),

"RemoveFromCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(ReturnXML);

CollectionIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID");

CatalogJobDetailsID = CollectionIDNode.InnerText;

PolicyNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");

OwnerIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

if (OwnerIDNode != null)

{

if (PolicyNode == null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", base.GetType().ToString(), "RemoveFromCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

else

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "RemoveFromCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

PolicyDetailsXML = PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;

SectionObj = new Section(base.UserID, base.Language, base.TenantName);

// Removing assets needs the delete permission on the owning section, while adding them needs
// create.
if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetailsXML, "DW_DELETE_PERMISSION"))

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", base.GetType().ToString(),

"RemoveFromCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

QMQueueObj = new OperationQueue(true);

DigitalAssetCollectionDoc = new XmlDocument();

DigitalAssetCollectionDoc.LoadXml(DigitalAssetIDListXML);

DigitalAssetIDNodeList = DigitalAssetCollectionDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

// Each asset becomes a DISASSOCIATEINSTANCEEX operation addressed by container id, contained id
// and relationship name, so no type lookup or assembly id is needed. For collection 10 and assets
// 7 and 9, two operations (10,7) and (10,9) are queued and sent in one Execute.
foreach (XmlNode Node in DigitalAssetIDNodeList)

{

DigitalAssetID = Node.InnerText;

OperObj = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");

OperObj.AddParameter("CONTAINERID", CID);

OperObj.AddParameter("CONTAINSID", DigitalAssetID);

OperObj.AddParameter("RELATIONSHIPNAME", "COLLECTION_DIGITALASSETS");

QMQueueObj.AddOperation(OperObj);

}

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_REMOVEDIGITALASSETSFROMCOLLECTIONFAILED",

base.GetType().ToString(), "RemoveFromCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

catch (Exception Ex)

{

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_REMOVEFROMCOLLECTIONFAILED",

base.GetType().ToString(), "RemoveFromCollection", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

return null;

}



///<summary>

/// This method updates the information of a Collection

/// </summary>

/// <param name="CollectionXML">Represents an XML containing information about the Collection</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string UpdateCollection(string CollectionXML)

{

string ReturnXML = null;

string SectionID = null;

string CollectionID = null;

XmlNode PolicyNode = null;

string PolicyDetailsXML = null;

Section SectionObj = null;

string SectionCollectionXML = null;

XmlDocument SectionCollectionDoc = null;

XmlNode SectionIDNode = null;

XmlDocument CollectionDoc = null;

XmlNode CollectionIDNode = null;

XmlNode OwnerIDNode = null;

try

{

CollectionDoc = new XmlDocument();

CollectionDoc.LoadXml(CollectionXML);

// The collection id is required as a COLLECTIONID child of the root; without it the method stops
// before any read.
CollectionIDNode = CollectionDoc.SelectSingleNode("*/COLLECTIONID");

if (CollectionIDNode == null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONIDNODEDOESNOTEXISTS", base.GetType().ToString(),

"UpdateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

CollectionID = CollectionIDNode.InnerText;

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.MaxResultSize = 1;

SearchObj.Init("SECTION", "ENTITY");

// The id text from the input is used as the filter value as written, with no numeric parsing.
SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID, false, "SECTION.SECTION_COLLECTION");

SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

SearchObj.AddFields("SECTIONID", "SECTION");

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

ErrorXML = SearchObj.DoSearch(ref SectionCollectionXML);

if (ErrorXML != null)

{

SectionCollectionXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", base.GetType().ToString(),

"UpdateCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(SectionCollectionXML);

SectionIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID");

SectionID = SectionIDNode.InnerText;

PolicyNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");

OwnerIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

if (OwnerIDNode != null)

{

if (PolicyNode == null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", base.GetType().ToString(), "UpdateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

else

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "UpdateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

PolicyDetailsXML = PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;

SectionObj = new Section(base.UserID, base.Language, base.TenantName);

// Updating needs the modify permission on the section that holds the collection.
if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetailsXML, "DW_MODIFY_PERMISSION"))

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", base.GetType().ToString(),

"UpdateCollection");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

QMQueueObj = new OperationQueue(false);

// The input XML is passed unchanged to UPDATEDATA; which fields change depends on what the caller
// put in it.
OperObj = new Operation("ENTITY", "UPDATEDATA");

OperObj.AddParameter("INPUTXML", CollectionXML);

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_UPDATECOLLECTIONFAILED", base.GetType().ToString(),

"UpdateCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

catch (Exception Ex)

{

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_UPDATECOLLECTIONFAILED", base.GetType().ToString(),

"UpdateCollection", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

return null;

}



///<summary>

/// This method deletes the specified Collections

/// </summary>

/// <param name="CollectionIDListXML">Represents an XML containing List of CollectionID</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string DeleteCollection(string CollectionIDListXML)

{

string ReturnXML = null;

XmlNode PolicyNode = null;

string PolicyDetailsXML = null;

Section SectionObj = null;

string SectionID = null;

string CollectionID = null;

XmlNode SectionIDNode = null;

XmlNodeList SectionNodesList = null;

XmlDocument SectionCollectionDoc = null;

XmlDocument CollectionListDoc = null;

XmlNodeList CollectionIDNodeList = null;

XmlNodeList CollectionNodesList = null;

string SectionCollectionXML = null;

StringBuilder CollectionIDsBuilder = null;

string Separator = null;

XmlNode OwnerIDNode = null;

StringBuilder MessageBuilder = null;

try

{

MessageBuilder = new StringBuilder();

strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

CollectionListDoc = new XmlDocument();

CollectionListDoc.LoadXml(CollectionIDListXML);

// Collections are listed as COLLECTIONLIST/COLLECTION/COLLECTIONID.
CollectionIDNodeList = CollectionListDoc.SelectNodes("COLLECTIONLIST/COLLECTION/COLLECTIONID");

CollectionIDsBuilder = new StringBuilder();

CollectionIDsBuilder.Append("(");

// Builds a bracketed, comma-separated list for the IN filter. Separator is null on the first pass,
// so it adds nothing. For ids " 12 " and "15" the result is "(12,15)". A non-numeric id makes
// ulong.Parse throw and is reported by the catch.
foreach (XmlNode Node in CollectionIDNodeList)

{

CollectionIDsBuilder.AppendFormat("{0}{1}", Separator, ulong.Parse(Node.InnerText.Trim()));

Separator = ",";

}

CollectionIDsBuilder.Append(")");

SearchObj = null;

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

// Sections come back sorted by id, and AuthorizationRequired is switched off for this read;
// permission is decided per section by IsAccessAllowed below.
SearchObj.SortColumnName = "SECTIONID";

SearchObj.SortOrder = "ASC";

SearchObj.AuthorizationRequired = false;

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "IN", CollectionIDsBuilder.ToString(), false, "SECTION.SECTION_COLLECTION");

SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

SearchObj.AddFields("SECTIONID", "SECTION");

SearchObj.AddFields("PATH", "SECTION");

SearchObj.AddFields("NAME", "SECTION");

SearchObj.AddFields("COLLECTIONID", "SECTION.SECTION_COLLECTION", false, true);

SearchObj.AddFields("NAME", "SECTION.SECTION_COLLECTION", false, true);

SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

SectionCollectionXML = null;

ErrorXML = SearchObj.DoSearch(ref SectionCollectionXML);

if (ErrorXML != null)

{

SectionCollectionXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", base.GetType().ToString(),

"DeleteCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(SectionCollectionXML);

// Each SECTION in the result groups the requested collections it holds, so the permission check
// runs once per section and its outcome applies to all of them.
SectionNodesList = SectionCollectionDoc.SelectNodes("SECTIONCOLLECTION/SECTION");

QMQueueObj = null;

QMQueueObj = new OperationQueue(true);

SectionObj = new Section(base.UserID, base.Language, base.TenantName);

// For each section: with no owner, one SECTIONOWNERNOTFOUND error; with no policy, one
// SECTIONSECURITYPOLICYNODEDOESNOTEXISTS error; if delete is denied, one error per collection;
// otherwise, one ENTITY DELETE per collection is queued.
foreach (XmlNode SectionNode in SectionNodesList)

{

SectionIDNode = SectionNode.SelectSingleNode("SECTIONID");

SectionID = SectionIDNode.InnerText;

PolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

OwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

if (OwnerIDNode != null)

{

if (PolicyNode != null)

{

// descendant:: picks up every COLLECTION anywhere under the section's relation node, not only
// direct children.
CollectionNodesList = SectionNode.SelectNodes("SECTION_COLLECTION/descendant::COLLECTION");

PolicyDetailsXML = PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;

if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetailsXML, "DW_DELETE_PERMISSION"))

{

foreach (XmlNode CollectionNode in CollectionNodesList)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNode.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);

// FormExtraInformationNode sets ExtraInformationNode, which the AppendError below reads, so the
// two calls must stay in this order for each collection.
CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

// Cleared before each item, because StringDictionary.Add throws on a key that is already present.
strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", base.GetType().ToString(),

"DeleteCollection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

}

else

{

foreach (XmlNode CollectionNode in CollectionNodesList)

{

CollectionID = CollectionNode.SelectSingleNode("COLLECTIONID").InnerText;

// Deletion is an ENTITY DELETE by id and type name COLLECTION, queued per permitted collection.
OperObj = new Operation("ENTITY", "DELETE");

OperObj.AddParameter("ENTITYID", CollectionID);

OperObj.AddParameter("ENTITYTYPENAME", "COLLECTION");

QMQueueObj.AddOperation(OperObj);

}

}

}

else

{

CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", base.GetType().ToString(),

"DeleteCollection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

}

else

{

CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(),

"DeleteCollection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

}

// The queue is executed even when every section was rejected and no operation was added.
OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETECOLLECTIONFAILED", base.GetType().ToString(),

"DeleteCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

catch (Exception Ex)

{

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETECOLLECTIONFAILED", base.GetType().ToString(),

"DeleteCollection", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// The error collection is returned even on success, so per-section denials are reported alongside
// the deletions that did run.
return ALEngineErrorObj.ErrorCollectionXML;

}



///<summary>

/// This method moves the specified Collections to the Recycle Bin and marks them as deleted

/// </summary>

/// <param name="CollectionIDListXML">Represents an XML containing List of CollectionID</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string MarkCollectionForDelete(string CollectionIDListXML)

{

string ReturnXML = null;

XmlNode PolicyNode = null;

string PolicyDetailsXML = null;

Section SectionObj = null;

string SectionID = null;

string CollectionID = null;

XmlNode SectionIDNode = null;

XmlNodeList SectionNodesList = null;

XmlDocument SectionCollectionDoc = null;

XPathDocument CollectionListDoc = null;

XPathNavigator Nav = null;

XPathNodeIterator CollectionIDIter = null;

XmlNodeList CollectionNodesList = null;

XmlDataDocument BatchUpdateDoc = null;

XmlElement BatchCollectionNode = null;

XmlNode MarkedAsDeletedNode = null;

string SectionCollectionXML = null;

StringBuilder CollectionIDsBuilder = null;

string Separator = null;

string RecycleBinID = null;

XmlDocument RelationshipDoc = null;

XmlNode AssemblyIDNode = null;

XmlNode AssemblyNode = null;

XmlNode ContainerTypeIDNode = null;

XmlNode ContainsTypeIDNode = null;

XmlNode RelationshipTypeIDNode = null;

XmlNode RelationshipTypeNameNode = null;

XmlNode TypeNode = null;

XmlNode ContainsIDNode = null;

XmlNode ContainerIDNode = null;

string RelationshipXML = null;

XmlNode RelationshipTypeNode = null;

ulong AssemblyID = 0;

XmlNode OwnerIDNode = null;

StringBuilder MessageBuilder = null;

StringCollection AllowedPolicies = null;

StringCollection SpecialAccessPolicies = null;

bool IsSpecialAccess = false;

string PolicyID = null;

StringCollection DeniedPolicies = null;

XmlNode EntityCollectionNode = null;

XmlNode ExpressionNode = null;

XmlNode FilterListNode = null;

XmlNode FilterNode = null;

XmlNode OperatorNode = null;

XmlNode CaseSensitiveNode = null;

XmlNode ExpressionValueNode = null;

StringBuilder ExpressionValueBuilder = null;

try

{

MessageBuilder = new StringBuilder();

AllowedPolicies = new StringCollection();

SpecialAccessPolicies = new StringCollection();

DeniedPolicies = new StringCollection();

strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

// The id list is read through a read-only XPath navigator, which also provides the RECYCLEBINID
// attribute below.
CollectionListDoc = new XPathDocument(new StringReader(CollectionIDListXML));

Nav = CollectionListDoc.CreateNavigator();

CollectionIDIter = Nav.Select("COLLECTIONLIST/COLLECTION/COLLECTIONID");

CollectionIDsBuilder = new StringBuilder();

CollectionIDsBuilder.Append("(");

// Same "(12,15)" list building as DeleteCollection, using the navigator's Value; the builder is
// cleared and reused later for the ids that pass the checks.
foreach (XPathNavigator Node in CollectionIDIter)

{

CollectionIDsBuilder.AppendFormat("{0}{1}", Separator, ulong.Parse(Node.Value.Trim()));

Separator = ",";

}

CollectionIDsBuilder.Append(")");

// XPathNavigator.GetAttribute returns an empty string when the attribute is missing, which the
// IsNullOrEmpty test below handles by asking for the recycle bin id.
RecycleBinID = Nav.SelectSingleNode("COLLECTIONLIST").GetAttribute("RECYCLEBINID", "");

SearchObj = null;

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.SortColumnName = "SECTIONID";

SearchObj.SortOrder = "ASC";

SearchObj.AuthorizationRequired = false;

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "IN", CollectionIDsBuilder.ToString(), false, "SECTION.SECTION_COLLECTION");

SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

SearchObj.AddFields("SECTIONID", "SECTION");

SearchObj.AddFields("PATH", "SECTION");

SearchObj.AddFields("NAME", "SECTION");

SearchObj.AddFields("COLLECTIONID", "SECTION.SECTION_COLLECTION", false, true);

SearchObj.AddFields("NAME", "SECTION.SECTION_COLLECTION", false, true);

SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

SectionCollectionXML = null;

ErrorXML = SearchObj.DoSearch(ref SectionCollectionXML);

if (ErrorXML != null)

{

SectionCollectionXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", base.GetType().ToString(),

"DeleteCollection", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

if (string.IsNullOrEmpty(RecycleBinID))

{

// When the lookup fails, its error XML is returned as it is, without going through
// ALEngineErrorObj.
ErrorXML = CommonFunctionsObj.GetRecycleBinID(ref RecycleBinID);

if (!string.IsNullOrEmpty(ErrorXML)) return ErrorXML;

}

// The RECYCLEBIN_COLLECTION relationship type supplies the ids for the association that puts each
// collection into the recycle bin.
ErrorXML = CommonFunctionsObj.getRelationshipByName("RECYCLEBIN_COLLECTION", out RelationshipXML);

if (ErrorXML == null)

{

RelationshipDoc = new XmlDocument();

RelationshipDoc.LoadXml(RelationshipXML);

RelationshipTypeNode = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE");

if (RelationshipTypeNode != null)

{

// The ASSEMBLY template is created in RelationshipDoc but never attached to it; OuterXml still
// serializes it. CONTAINERID is fixed to the recycle bin, while ASSEMBLYID and CONTAINSID are
// refilled per collection.
AssemblyNode = RelationshipDoc.CreateElement("ASSEMBLY");

AssemblyIDNode = RelationshipDoc.CreateElement("ASSEMBLYID");

AssemblyNode.AppendChild(AssemblyIDNode);

ContainerTypeIDNode = RelationshipDoc.CreateElement("CONTAINERTYPEID");

ContainerTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;

AssemblyNode.AppendChild(ContainerTypeIDNode);

ContainsTypeIDNode = RelationshipDoc.CreateElement("CONTAINSTYPEID");

ContainsTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;

AssemblyNode.AppendChild(ContainsTypeIDNode);

RelationshipTypeIDNode = RelationshipDoc.CreateElement("RELATIONSHIPTYPEID");

RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;

AssemblyNode.AppendChild(RelationshipTypeIDNode);

RelationshipTypeNameNode = RelationshipDoc.CreateElement("RELATIONSHIPTYPE");

RelationshipTypeNameNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;

AssemblyNode.AppendChild(RelationshipTypeNameNode);

TypeNode = RelationshipDoc.CreateElement("TYPE");

TypeNode.InnerText = "ENTITY";

AssemblyNode.AppendChild(TypeNode);

ContainsIDNode = RelationshipDoc.CreateElement("CONTAINSID");

AssemblyNode.AppendChild(ContainsIDNode);

ContainerIDNode = RelationshipDoc.CreateElement("CONTAINERID");

ContainerIDNode.InnerText = RecycleBinID;

AssemblyNode.AppendChild(ContainerIDNode);

}

else

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONRECYCLEBINRELATIONSHIPNOTFOUND", base.GetType().ToString(),

"MarkCollectionForDelete");

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

else

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONRECYCLEBINRELATIONSHIPNOTFOUND", base.GetType().ToString(), "MarkCollectionForDelete", null, ErrorXML);

return ALEngineErrorObj.ErrorCollectionXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(SectionCollectionXML);

SectionNodesList = SectionCollectionDoc.SelectNodes("SECTIONCOLLECTION/SECTION");

QMQueueObj = null;

QMQueueObj = new OperationQueue(true);

SectionObj = new Section(base.UserID, base.Language, base.TenantName);

// Builds one batch update that filters collections by COLLECTIONID IN (…) and sets MARKEDASDELETED
// to 1. Only EXPRESSIONVALUE is left empty until the permitted ids are known.
BatchUpdateDoc = new XmlDataDocument();

EntityCollectionNode = BatchUpdateDoc.CreateElement("ENTITYCOLLECTION");

BatchCollectionNode = BatchUpdateDoc.CreateElement("COLLECTION");

BatchCollectionNode.SetAttribute("AuthorizationRequired", "TRUE");

EntityCollectionNode.AppendChild(BatchCollectionNode);

FilterListNode = BatchUpdateDoc.CreateElement("FILTERLIST");

BatchCollectionNode.AppendChild(FilterListNode);

FilterNode = BatchUpdateDoc.CreateElement("FILTER");

FilterListNode.AppendChild(FilterNode);

ExpressionNode = BatchUpdateDoc.CreateElement("EXPRESSION");

ExpressionNode.InnerText = "COLLECTIONID";

FilterNode.AppendChild(ExpressionNode);

OperatorNode = BatchUpdateDoc.CreateElement("OPERATOR");

OperatorNode.InnerText = "IN";

FilterNode.AppendChild(OperatorNode);

CaseSensitiveNode = BatchUpdateDoc.CreateElement("ISCASESENSITIVE");

CaseSensitiveNode.InnerText = "NO";

FilterNode.AppendChild(CaseSensitiveNode);

ExpressionValueNode = BatchUpdateDoc.CreateElement("EXPRESSIONVALUE");

FilterNode.AppendChild(ExpressionValueNode);

MarkedAsDeletedNode = BatchUpdateDoc.CreateElement("MARKEDASDELETED");

MarkedAsDeletedNode.InnerText = "1";

BatchCollectionNode.AppendChild(MarkedAsDeletedNode);

// Separator and builder are reset so that from here on they collect only the ids that pass the
// checks, for the batch filter.
Separator = "";

CollectionIDsBuilder.Remove(0, CollectionIDsBuilder.Length);

// Permission results are cached by SECURITYPOLICYID: allowed policies skip the check entirely;
// denied ones are rejected without calling it again; special-access ones are reused only when the
// section owner is the current user, and are checked again for other owners.
foreach (XmlNode SectionNode in SectionNodesList)

{

SectionIDNode = SectionNode.SelectSingleNode("SECTIONID");

SectionID = SectionIDNode.InnerText;

PolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

OwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

if (OwnerIDNode != null)

{

if (PolicyNode != null)

{

PolicyDetailsXML = PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;

CollectionNodesList = SectionNode.SelectNodes("SECTION_COLLECTION/descendant::COLLECTION");

PolicyID = PolicyNode.SelectSingleNode("SECURITYPOLICYID").InnerText;

// A policy already allowed for an earlier section goes straight to the association loop below.
if (!AllowedPolicies.Contains(PolicyID))

{

// This branch is for sections owned by the current user.
if (OwnerIDNode.InnerText == base.UserID.ToString())

{

if (!SpecialAccessPolicies.Contains(PolicyID))

{

if (!DeniedPolicies.Contains(PolicyID))

{

// IsAccessAllowed also reports through IsSpecialAccess whether access came through a special
// grant, which decides the list the policy is cached in.
if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetailsXML, "DW_DELETE_PERMISSION", ref IsSpecialAccess))

{

foreach (XmlNode CollectionNode in CollectionNodesList)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNode.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);

CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", base.GetType().ToString(),

"MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

// The policy is recorded as denied, so later sections under it are rejected without another check,
// and continue skips queueing this section's collections.
if (!DeniedPolicies.Contains(PolicyID)) DeniedPolicies.Add(PolicyID);

continue;

}

if (IsSpecialAccess)

{

if (!SpecialAccessPolicies.Contains(PolicyID)) SpecialAccessPolicies.Add(PolicyID);

}

else

{

if (!AllowedPolicies.Contains(PolicyID)) AllowedPolicies.Add(PolicyID);

}

}

else

{

// Policy already denied: every collection of this section gets an access-denied error without
// another check.
foreach (XmlNode CollectionNode in CollectionNodesList)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNode.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);

CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", base.GetType().ToString(),

"MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

continue;

}

}

}

else

{

// Sections owned by someone else: only the denied list is consulted, so an earlier special-access
// result is not reused here.
if (!DeniedPolicies.Contains(PolicyID))

{

if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetailsXML, "DW_DELETE_PERMISSION", ref IsSpecialAccess))

{

foreach (XmlNode CollectionNode in CollectionNodesList)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNode.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);

CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", base.GetType().ToString(),

"MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

if (!DeniedPolicies.Contains(PolicyID)) DeniedPolicies.Add(PolicyID);

continue;

}

if (IsSpecialAccess)

{

if (!SpecialAccessPolicies.Contains(PolicyID)) SpecialAccessPolicies.Add(PolicyID);

}

else

{

if (!AllowedPolicies.Contains(PolicyID)) AllowedPolicies.Add(PolicyID);

}

}

else

{

// Already-denied policy for another owner: same error code, but the message names the collection
// id instead of its name.
foreach (XmlNode CollectionNode in CollectionNodesList)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Collection Deletion failed.Source Section : {0} Collection: {1}", SectionNode.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("COLLECTIONID").InnerText);

CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", base.GetType().ToString(),

"MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

continue;

}

}

}

// For each permitted collection, its id joins the batch filter list and an ASSOCIATEINSTANCE to
// the recycle bin is queued with a fresh assembly id. For example, with 12 allowed and 15 denied,
// one association for 12 is queued, the filter becomes "(12)" and 15 only gets an error.
foreach (XmlNode CollectionNode in CollectionNodesList)

{

CollectionID = CollectionNode.SelectSingleNode("COLLECTIONID").InnerText;

CollectionIDsBuilder.AppendFormat("{0}{1}", Separator, CollectionID);

Separator = ",";

UniqueID.Read(ref AssemblyID);

AssemblyNode.SelectSingleNode("ASSEMBLYID").InnerText = AssemblyID.ToString();

AssemblyNode.SelectSingleNode("CONTAINSID").InnerText = CollectionID;

OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");

OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);

QMQueueObj.AddOperation(OperObj);

}

}

else

{

CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", base.GetType().ToString(),

"MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

}

else

{

CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(),

"MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

}

// When no collection passed, nothing is executed and only the collected errors are returned.
if (!string.IsNullOrEmpty(CollectionIDsBuilder.ToString()))

{

ExpressionValueBuilder = new StringBuilder();

// Wraps the ids in brackets, e.g. "12,15" becomes "(12,15)", for the IN operator of the filter.
ExpressionValueBuilder.AppendFormat("({0})", CollectionIDsBuilder.ToString());

ExpressionValueNode.InnerText = ExpressionValueBuilder.ToString();

// The batch update is queued after all the associations, so the recycle bin links and the deleted
// flag are sent in one Execute.
OperObj = new Operation("ENTITY", "BATCHUPDATE");

OperObj.AddParameter("INPUTXML", EntityCollectionNode.OuterXml);

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONMARKASDELETEDFAILED", base.GetType().ToString(),

"MarkCollectionForDelete", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

}

catch (Exception Ex)

{

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONMARKASDELETEDFAILED", base.GetType().ToString(),

"MarkSectionsForDelete", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// As with DeleteCollection, the error collection is returned whether or not anything failed.
return ALEngineErrorObj.ErrorCollectionXML;

}



///<summary>

/// This method restores the specified Collections from the Recycle Bin

/// </summary>

/// <param name="CollectionIDListXML">Represents an XML containing List of CollectionID</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string RestoreCollections(string CollectionIDListXML)

{

string ReturnXML = null;

Section SectionObj = null;

string SectionID = null;

string CollectionID = null;

XmlNode SectionIDNode = null;

XmlNodeList SectionNodesList = null;

XmlDocument SectionCollectionDoc = null;

XmlDocument CollectionListDoc = null;

XmlNodeList CollectionIDNodeList = null;

XmlNodeList CollectionNodesList = null;

XmlDataDocument BatchUpdateDoc = null;

XmlElement BatchCollectionNode = null;

XmlNode MarkedAsDeletedNode = null;

string SectionCollectionXML = null;

StringBuilder CollectionIDsBuilder = null;

string Separator = null;

string RecycleBinID = null;

StringBuilder MessageBuilder = null;

XmlNode EntityCollectionNode = null;

XmlNode ExpressionNode = null;

XmlNode FilterListNode = null;

XmlNode FilterNode = null;

XmlNode OperatorNode = null;

XmlNode CaseSensitiveNode = null;

XmlNode ExpressionValueNode = null;

StringBuilder ExpressionValueBuilder = null;

short MarkedAsDeleted = 0;

bool IsAdminOrInAdminGroup = false;

UGMEngine.UserGroup UserGroupObj = null;

bool IsAdmin = false;

string ErrorCode = null;

XmlNode PolicyNode;

XmlNode OwnerIDNode;

try

{

MessageBuilder = new StringBuilder();

strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

// IsAdmin controls only whether section policies are read and checked below; the gate that follows
// decides whether the user may restore at all.
UserGroupObj = new UGMEngine.UserGroup(base.UserID, base.Language, base.TenantName);

UserGroupObj.IsUserAdmin(base.UserID, ref IsAdmin);

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

// Only administrators or members of the administrator group may restore; a failed check and a
// negative answer each return their own error code.
ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref IsAdminOrInAdminGroup);

if (ErrorXML == null)

{

if (!IsAdminOrInAdminGroup)

{

ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORECOLLECTIONS_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", base.GetType().ToString(),

"RestoreCollections");

return ALEngineErrorObj.ErrorCollectionXML;

}

}

else

{

ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORECOLLECTIONS_CHECK_WHETHER_USER_IS_ADMIN_FAILED", base.GetType().ToString(),

"RestoreCollections", null, ErrorXML);

return ALEngineErrorObj.ErrorCollectionXML;

}

CollectionListDoc = new XmlDocument();

CollectionListDoc.LoadXml(CollectionIDListXML);

CollectionIDNodeList = CollectionListDoc.SelectNodes("COLLECTIONLIST/COLLECTION/COLLECTIONID");

CollectionIDsBuilder = new StringBuilder();

CollectionIDsBuilder.Append("(");

foreach (XmlNode Node in CollectionIDNodeList)

{

CollectionIDsBuilder.AppendFormat("{0}{1}", Separator, ulong.Parse(Node.InnerText.Trim()));

Separator = ",";

}

CollectionIDsBuilder.Append(")");

// XmlElement.GetAttribute returns an empty string when RECYCLEBINID is absent, so the recycle bin
// id is then looked up below.
RecycleBinID = CollectionListDoc.DocumentElement.GetAttribute("RECYCLEBINID");

SearchObj = null;

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.SortColumnName = "SECTIONID";

SearchObj.SortOrder = "ASC";

SearchObj.AuthorizationRequired = false;

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "IN", CollectionIDsBuilder.ToString(), false, "SECTION.SECTION_COLLECTION");

SearchObj.AddFields("SECTIONID", "SECTION");

SearchObj.AddFields("NAME", "SECTION");

SearchObj.AddFields("PATH", "SECTION");

// The section's own deleted flag is read, because a collection cannot be restored into a section
// that is itself in the recycle bin.
SearchObj.AddFields("MARKEDASDELETED", "SECTION");

SearchObj.AddFields("COLLECTIONID", "SECTION.SECTION_COLLECTION", false, true);

SearchObj.AddFields("NAME", "SECTION.SECTION_COLLECTION", false, true);

SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

// For non-admins, the policy id, policy details and owner are also read, for the modify check per
// section.
if (!IsAdmin)

{

SearchObj.AddFields("SECURITYPOLICYID", "SECTION.SECTION_SECURITYPOLICY", false, true);

SearchObj.AddFields("POLICYDETAILS", "SECTION.SECTION_SECURITYPOLICY", false, true);

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER", false, true);

}

SectionCollectionXML = null;

ErrorXML = SearchObj.DoSearch(ref SectionCollectionXML);

if (ErrorXML != null)

{

SectionCollectionXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", base.GetType().ToString(),

"RestoreCollections", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

if (string.IsNullOrEmpty(RecycleBinID))

{

ErrorXML = CommonFunctionsObj.GetRecycleBinID(ref RecycleBinID);

if (!string.IsNullOrEmpty(ErrorXML)) return ErrorXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(SectionCollectionXML);

SectionNodesList = SectionCollectionDoc.SelectNodes("SECTIONCOLLECTION/SECTION");

QMQueueObj = null;

QMQueueObj = new OperationQueue(true);

SectionObj = new Section(base.UserID, base.Language, base.TenantName);

BatchUpdateDoc = new XmlDataDocument();

EntityCollectionNode = BatchUpdateDoc.CreateElement("ENTITYCOLLECTION");

BatchCollectionNode = BatchUpdateDoc.CreateElement("COLLECTION");

BatchCollectionNode.SetAttribute("AuthorizationRequired", "TRUE");

EntityCollectionNode.AppendChild(BatchCollectionNode);

FilterListNode = BatchUpdateDoc.CreateElement("FILTERLIST");

BatchCollectionNode.AppendChild(FilterListNode);

FilterNode = BatchUpdateDoc.CreateElement("FILTER");

FilterListNode.AppendChild(FilterNode);

ExpressionNode = BatchUpdateDoc.CreateElement("EXPRESSION");

ExpressionNode.InnerText = "COLLECTIONID";

FilterNode.AppendChild(ExpressionNode);

OperatorNode = BatchUpdateDoc.CreateElement("OPERATOR");

OperatorNode.InnerText = "IN";

FilterNode.AppendChild(OperatorNode);

CaseSensitiveNode = BatchUpdateDoc.CreateElement("ISCASESENSITIVE");

CaseSensitiveNode.InnerText = "NO";

FilterNode.AppendChild(CaseSensitiveNode);

ExpressionValueNode = BatchUpdateDoc.CreateElement("EXPRESSIONVALUE");

FilterNode.AppendChild(ExpressionValueNode);

MarkedAsDeletedNode = BatchUpdateDoc.CreateElement("MARKEDASDELETED");

// The same batch-update shape as MarkCollectionForDelete, but setting MARKEDASDELETED to 0.
MarkedAsDeletedNode.InnerText = "0";

BatchCollectionNode.AppendChild(MarkedAsDeletedNode);

Separator = "";

CollectionIDsBuilder.Remove(0, CollectionIDsBuilder.Length);

foreach (XmlNode SectionNode in SectionNodesList)

{

// TryParse leaves 0 for a value that is not a number, so such a section counts as not deleted. A
// missing MARKEDASDELETED node makes the InnerText read throw instead.
short.TryParse(SectionNode.SelectSingleNode("MARKEDASDELETED").InnerText, out MarkedAsDeleted);

// Every collection of a deleted section gets RESTORE_SECTIONMARKEDASDELETED, and none of them is
// restored.
if (MarkedAsDeleted > 0)

{

CollectionNodesList = SectionNode.SelectNodes("SECTION_COLLECTION/COLLECTION");

foreach (XmlNode CollectionNode in CollectionNodesList)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Unable to restore Collection: {0}. Section: {1} is marked as deleted.", CollectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_RESTORE_SECTIONMARKEDASDELETED", base.GetType().ToString(),

"RestoreCollections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

}

else

{

if (!IsAdmin)

{

// ErrorCode is reset for each section. Any non-empty value at the test below means this section's
// collections are rejected with that code.
ErrorCode = "";

PolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

OwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

if (OwnerIDNode != null)

{

if (PolicyNode != null)

{

// Non-admins need modify permission on the section; a missing policy or owner gives its own code,
// instead of a denial.
if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION")) ErrorCode = "DAMENGINE_SECTION_MODIFICATION_ACCESSDENIED";

}

else ErrorCode = "DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND";

}

else ErrorCode = "DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND";

if (!string.IsNullOrEmpty(ErrorCode))

{

CollectionNodesList = SectionNode.SelectNodes("SECTION_COLLECTION/COLLECTION");

foreach (XmlNode CollectionNode in CollectionNodesList)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Unable to restore Collection: {0}. Access Denied while updating Section: {1}", CollectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ALEngineErrorObj.AppendError(ErrorCode, base.GetType().ToString(),

"RestoreCollections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

}

continue;

}

}

SectionIDNode = SectionNode.SelectSingleNode("SECTIONID");

SectionID = SectionIDNode.InnerText;

CollectionNodesList = SectionNode.SelectNodes("SECTION_COLLECTION/COLLECTION");

// Only direct COLLECTION children of the relation are taken here, unlike the descendant::
// selection used for deletion.
foreach (XmlNode CollectionNode in CollectionNodesList)

{

CollectionID = CollectionNode.SelectSingleNode("COLLECTIONID").InnerText;

CollectionIDsBuilder.AppendFormat("{0}{1}", Separator, CollectionID);

Separator = ",";

// Restoring removes the RECYCLEBIN_COLLECTION link between the recycle bin and the collection, and
// the batch update below clears the flag.
OperObj = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");

OperObj.AddParameter("CONTAINERID", RecycleBinID);

OperObj.AddParameter("CONTAINSID", CollectionID);

OperObj.AddParameter("RELATIONSHIPNAME", "RECYCLEBIN_COLLECTION");

QMQueueObj.AddOperation(OperObj);

}

}

}

// When no collection passed, nothing is executed and only the collected errors come back.
if (!string.IsNullOrEmpty(CollectionIDsBuilder.ToString()))

{

ExpressionValueBuilder = new StringBuilder();

ExpressionValueBuilder.AppendFormat("({0})", CollectionIDsBuilder.ToString());

ExpressionValueNode.InnerText = ExpressionValueBuilder.ToString();

OperObj = new Operation("ENTITY", "BATCHUPDATE");

OperObj.AddParameter("INPUTXML", EntityCollectionNode.OuterXml);

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMARKASAVAILABLEFAILED", base.GetType().ToString(),

"RestoreCollections", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

}

catch (Exception Ex)

{

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMARKASAVAILABLEFAILED", base.GetType().ToString(),

"RestoreCollections", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// The error collection is returned whether or not any collection was restored.
return ALEngineErrorObj.ErrorCollectionXML;

}



///<summary>

/// This method changes the owner of a Collection

/// </summary>

/// <param name="CollectionID">Unique Identity for the Collection</param>

/// <param name="OwnerID">Unique Identity for the new Owner</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string ChangeCollectionOwner(ulong CollectionID, ulong OwnerID)

{

string ReturnXML = null;

string CollectionXML = null;

XmlDocument CollectionDoc = null;

XmlNode OwnerIDNode = null;

string OldOwnerID = null;

string RelationXML = null;

XmlDocument RelationDoc = null;

XmlNode TypeNode = null;

string TypeValue = null;

XmlDocument AssemblyDoc = null;

XmlNode AssemblyNode = null;

XmlNode Node = null;

XmlNode AssemblyIDNode = null;

ulong AssemblyID = 0;

UGMEngine.UserGroup UserGroupObj = null;

bool IsAdmin = false;

try

{

UserGroupObj = new UGMEngine.UserGroup(base.UserID, base.Language, base.TenantName);

// Only administrators may change an owner. The error for a non-admin goes to the existing error
// object, before it is replaced below.
UserGroupObj.IsUserAdmin(base.UserID, ref IsAdmin);

if (!IsAdmin)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_USERNOTADMIN", base.GetType().ToString(),

"ChangeCollectionOwner", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// A fresh error object is created once the admin check has passed, so errors from earlier calls
// are not carried into this result.
ALEngineErrorObj = new ALEngineError();

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.MaxResultSize = 1;

SearchObj.Init("COLLECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID.ToString(), false, "COLLECTION");

// Reads the current owner through the COLLECTION_OWNER relation; its id is needed to remove that
// link.
SearchObj.AddFields("USERID", "COLLECTION.COLLECTION_OWNER");

ErrorXML = SearchObj.DoSearch(ref CollectionXML);

if (ErrorXML != null)

{

CollectionXML = null;

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONREADFAILED", base.GetType().ToString(),

"ChangeCollectionOwner", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

CollectionDoc = new XmlDocument();

CollectionDoc.LoadXml(CollectionXML);

OwnerIDNode = CollectionDoc.SelectSingleNode("COLLECTIONCOLLECTION/COLLECTION/COLLECTION_OWNER/USER/USERID");

// A collection with no owner, or no match, leaves OwnerIDNode null, and this line throws into the
// catch.
OldOwnerID = OwnerIDNode.InnerText;

QMQueueObj = new OperationQueue(false);

// The type definition of COLLECTION_OWNER supplies the type ids for the new owner association.
OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");

OperObj.AddParameter("RELATIONSHIPNAME", "COLLECTION_OWNER");

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.GetTypeData(OperationXML, ref RelationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_GETTYPEDATAFAILED", base.GetType().ToString(),

"ChangeCollectionOwner", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

RelationDoc = new XmlDocument();

RelationDoc.LoadXml(RelationXML);

AssemblyDoc = new XmlDocument();

AssemblyNode = AssemblyDoc.CreateElement("ASSEMBLY");

AssemblyDoc.AppendChild(AssemblyNode);

AssemblyIDNode = AssemblyDoc.CreateElement("ASSEMBLYID");

// One assembly id is enough here, since exactly one association is created.
UniqueID.Read(ref AssemblyID);

AssemblyIDNode.InnerText = AssemblyID.ToString();

AssemblyNode.AppendChild(AssemblyIDNode);

Node = AssemblyDoc.CreateElement("CONTAINERID");

Node.InnerText = CollectionID.ToString();

AssemblyNode.AppendChild(Node);

// The new owner is the contained end and the collection is the container end.
Node = AssemblyDoc.CreateElement("CONTAINSID");

Node.InnerText = OwnerID.ToString();

AssemblyNode.AppendChild(Node);

Node = AssemblyDoc.CreateElement("TYPE");

Node.InnerText = "ENTITY";

AssemblyNode.AppendChild(Node);

TypeNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");

TypeValue = TypeNode.InnerText;

Node = AssemblyDoc.CreateElement("CONTAINERTYPEID");

Node.InnerText = TypeValue;

AssemblyNode.AppendChild(Node);

TypeNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");

TypeValue = TypeNode.InnerText;

Node = AssemblyDoc.CreateElement("CONTAINSTYPEID");

Node.InnerText = TypeValue;

AssemblyNode.AppendChild(Node);

TypeNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");

TypeValue = TypeNode.InnerText;

Node = AssemblyDoc.CreateElement("RELATIONSHIPTYPE");

Node.InnerText = TypeValue;

AssemblyNode.AppendChild(Node);

TypeNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");

TypeValue = TypeNode.InnerText;

Node = AssemblyDoc.CreateElement("RELATIONSHIPTYPEID");

Node.InnerText = TypeValue;

AssemblyNode.AppendChild(Node);

QMQueueObj = null;

// The old owner link is removed first and the new one added second, both in one queue and one
// Execute. For collection 10 going from owner 5 to 8: DISASSOCIATEINSTANCEEX (10,5), then
// ASSOCIATEINSTANCE (10,8).
QMQueueObj = new OperationQueue(true);

OperObj = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");

OperObj.AddParameter("CONTAINERID", CollectionID.ToString());

OperObj.AddParameter("CONTAINSID", OldOwnerID);

OperObj.AddParameter("RELATIONSHIPNAME", "COLLECTION_OWNER");

QMQueueObj.AddOperation(OperObj);

OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");

OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_CHANGECOLLECTIONOWNERFAILED", base.GetType().ToString(),

"ChangeCollectionOwner", null, ErrorXML);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

catch (Exception Ex)

{

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_CHANGECOLLECTIONOWNERFAILED", base.GetType().ToString(),

"ChangeCollectionOwner", Ex, null);

ReturnXML = ALEngineErrorObj.ErrorCollectionXML;

return ReturnXML;

}

return null;

}



///<summary>

/// This method copies a Collection into the specified Section

/// </summary>

/// <returns>null if successful, else ALEngineErrorXML</returns>


internal string CopyCollection(string CollectionID, string CollectionName, string SectionID, string TargetSectionPath, string SectionPath, XmlNodeList RelationshipTypeNodesForCollections, bool IsCollectionDeleted, string RecycleBinID)

{

string ReturnXML = null;

string CollectionXML = null;

XmlDocument CollectionDoc = null;

XmlNodeList CollectionNodesList = null;

XmlElement RelationNode = null;

XmlNode ParentNode = null;

Collection CollectionObj = null;

XmlNode CollectionIDNode = null;

string PrimaryKey = null;

StringBuilder MessageBuilder = null;

XmlNode SectionNode = null;

ALEngineError ErrorObj = null;

XmlNode DigitalAssetsNode = null;

XmlNodeList DigitalAssetIDNodeList = null;

string RelationshipName = null;

XmlNodeList BinderFileNodes = null;

XmlNodeList FileNodes = null;

XmlNode ThumbnailFileNode;

try

{

// Copies are created through a separate Collection instance, so its CreateCollection uses its own
// error object and scratch fields, and only its returned error string comes back here.
CollectionObj = new Collection(base.UserID, base.Language, base.TenantName);

MessageBuilder = new StringBuilder();

// ErrorObj collects the failure of each copied collection and is what this method returns.
ErrorObj = new ALEngineError();

strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

// GetAllFacets reads the collection with all its facets. The THUMBNAILFILE field is read with no
// file transfer.
SearchObj.GetAllFacets = true;

SearchObj.MaxResultSize = 1;

SearchObj.Init("COLLECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID, false, "COLLECTION");

SearchObj.AddFields("COLLECTIONID", "COLLECTION");

SearchObj.AddFields("NAME", "COLLECTION");

SearchObj.AddFields("DESCRIPTION", "COLLECTION");

SearchObj.AddFields("MARKEDASDELETED", "COLLECTION");

SearchObj.AddFields("ENTITY", "THUMBNAILFILE", "COLLECTION", true, false, false, OMFileTransferMode.None);

SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");

// The source section path is read only when the caller did not supply it; it is needed for error
// messages.
if (SectionPath == null) SearchObj.AddFields("PATH", "COLLECTION.SECTION_COLLECTION");

CollectionXML = null;

ErrorXML = SearchObj.DoSearch(ref CollectionXML);

if (ErrorXML != null)

{

ErrorObj.AppendError("DAMENGINE_SECTION_COLLECTIONREADFAILED", base.GetType().ToString(),

"CopyCollections", null, ErrorXML);

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

CollectionDoc = new XmlDocument();

CollectionDoc.LoadXml(CollectionXML);

// For each relationship type the caller passes, the nodes named by its PRIMARYKEY are stripped
// from the read result before it is submitted again. A type node without a RelationshipName
// attribute makes this throw.
foreach (XmlNode RelationshipTypeNode in RelationshipTypeNodesForCollections)

{

RelationshipName = RelationshipTypeNode.Attributes.GetNamedItem("RelationshipName").Value;

PrimaryKey = RelationshipTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;

CommonFunctions.RemovePrimaryKeyNodes(PrimaryKey, RelationshipName, CollectionDoc);

}

CollectionNodesList = CollectionDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION");

foreach (XmlNode CollectionNode in CollectionNodesList)

{

CollectionIDNode = CollectionNode.SelectSingleNode("COLLECTIONID");

// The CollectionID parameter is overwritten with the id read back, which is then used in error
// details.
CollectionID = CollectionIDNode.InnerText;

if (SectionPath == null)

{

SectionNode = CollectionNode.SelectSingleNode("SECTION_COLLECTION/SECTION");

// SectionPath is filled from the first collection read and is kept for any later iteration.
SectionPath = SectionNode.SelectSingleNode("PATH").InnerText;

}

if (CollectionNode.SelectSingleNode("SECTION_COLLECTION") != null) CollectionNode.RemoveChild(CollectionNode.SelectSingleNode("SECTION_COLLECTION"));

RelationNode = CollectionDoc.CreateElement("SECTION_COLLECTION");

RelationNode.SetAttribute("TYPE", "RELATION");

RelationNode.InnerText = SectionID;

CollectionNode.AppendChild(RelationNode);

// The nested asset list is flattened to one COLLECTION_DIGITALASSETS relation element per asset:
// assets 7 and 9 become two elements holding 7 and 9. The nested node is removed only after its
// ids have been read.
if (CollectionNode.SelectSingleNode("COLLECTION_DIGITALASSETS") != null)

{

DigitalAssetsNode = CollectionNode.SelectSingleNode("COLLECTION_DIGITALASSETS");

DigitalAssetIDNodeList = DigitalAssetsNode.SelectNodes("DIGITALASSET/DIGITALASSETID");

foreach (XmlNode DigitalAssetIDNode in DigitalAssetIDNodeList)

{

RelationNode = CollectionDoc.CreateElement("COLLECTION_DIGITALASSETS");

RelationNode.SetAttribute("TYPE", "RELATION");

RelationNode.InnerText = DigitalAssetIDNode.InnerText;

CollectionNode.AppendChild(RelationNode);

}

CollectionNode.RemoveChild(DigitalAssetsNode);

}

// A copy of a deleted collection is also linked into the given recycle bin, through a
// RECYCLEBIN_COLLECTION relation.
if (IsCollectionDeleted)

{

RelationNode = CollectionDoc.CreateElement("RECYCLEBIN_COLLECTION");

RelationNode.SetAttribute("TYPE", "RELATION");

RelationNode.InnerText = RecycleBinID;

CollectionNode.AppendChild(RelationNode);

}

// Only the first THUMBNAILFILE entry in the document is matched. When it has a FILEID, its PATH
// gets a backslash and that id added, so "Files" with FILEID 77 becomes "Files\77".
ThumbnailFileNode = CollectionDoc.SelectSingleNode("COLLECTIONCOLLECTION/COLLECTION/FILESYSTEM/FILE[FIELDNAME='THUMBNAILFILE']");

if (ThumbnailFileNode != null)

{

if (ThumbnailFileNode.SelectSingleNode("FILEID") != null) ThumbnailFileNode.SelectSingleNode("PATH").InnerText = string.Concat(ThumbnailFileNode.SelectSingleNode("PATH").InnerText, "\\", ThumbnailFileNode.SelectSingleNode("FILEID").InnerText);

}

// Binder files and plain files two levels below COLLECTION get the same PATH and FILEID joining as
// the thumbnail.
BinderFileNodes = CollectionDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION/*/*/FILESYSTEM/BINDER/FILE");

foreach (XmlNode FileNode in BinderFileNodes)

{

if (FileNode.SelectSingleNode("FILEID") != null) FileNode.SelectSingleNode("PATH").InnerText = string.Concat(FileNode.SelectSingleNode("PATH").InnerText, "\\", FileNode.SelectSingleNode("FILEID").InnerText);

}

FileNodes = CollectionDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION/*/*/FILESYSTEM/FILE");

foreach (XmlNode FileNode in FileNodes)

{

if (FileNode.SelectSingleNode("FILEID") != null) FileNode.SelectSingleNode("PATH").InnerText = string.Concat(FileNode.SelectSingleNode("PATH").InnerText, "\\", FileNode.SelectSingleNode("FILEID").InnerText);

}

// The source COLLECTIONID is removed, so the copy is submitted without the source's id.
ParentNode = CollectionIDNode.ParentNode;

ParentNode.RemoveChild(CollectionIDNode);

CollectionXML = CollectionNode.OuterXml;

// CreateCollection checks create permission on the target section and adds the current user as
// owner if none is present. A failure is recorded for this collection only.
ErrorXML = CollectionObj.CreateCollection(ref CollectionXML);

if (ErrorXML != null)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Collection Copy failed. Source Section: {0} Target Section: {1} Collection: {2}", SectionPath, TargetSectionPath, CollectionNode.SelectSingleNode("NAME").InnerText);

CommonFunctionsObj.FormExtraInformationNode(CollectionID, CollectionNode.SelectSingleNode("NAME").InnerText, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);

strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);

ErrorObj.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED", base.GetType().ToString(),

"CopyCollections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);

}

}

// The returned error collection holds one entry per failed copy.
return ErrorObj.ErrorCollectionXML;

}

catch (Exception Ex)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Exception thrown while copying Collections. Message : {0}", Ex.Message);

ErrorObj.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONFAILED", base.GetType().ToString(),

"CopyCollections", Ex, null);

return ErrorObj.ErrorCollectionXML;

}

}



///<summary>

/// This method checks whether the Collections may be moved into the target Section

/// </summary>

/// <param name="TargetSectionID">Unique Identity for the target Section</param>

/// <param name="CollectionIDListXML">Represents an XML containing List of CollectionID</param>

/// <returns>null if successful, else ALEngineErrorXML</returns>


public string MoveCollection(ulong TargetSectionID, string CollectionIDListXML)

{

string ReturnXML = null;

string SectionCollectionXML = null;

XmlDocument SectionCollectionDoc = null;

XmlNode PolicyNode = null;

XmlNode OwnerIDNode = null;

ALEngineError ErrorObj = null;

string TargetSectionPath = null;

try

{

// Only the target section is read and checked in this body: its path, security policy and owner.
OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

ErrorObj = new ALEngineError();

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.SearchAllFacets = false;

SearchObj.SortColumnName = "SECTIONID";

SearchObj.SortOrder = "ASC";

SearchObj.MaxResultSize = 1;

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("SECTIONID", "EQUALTO", TargetSectionID.ToString(), false, "SECTION");

SearchObj.AddFields("PATH", "SECTION");

SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

SectionCollectionXML = null;

ErrorXML = SearchObj.DoSearch(ref SectionCollectionXML);

if (ErrorXML != null)

{

ErrorObj.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONREADFAILED", base.GetType().ToString(),

"MoveCollection", null, ErrorXML);

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(SectionCollectionXML);

PolicyNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");

OwnerIDNode = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

// If the target section was not found, PATH is missing and this line throws into the catch, which
// reports COLLECTIONMOVEFAILED.
TargetSectionPath = SectionCollectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText;

if (OwnerIDNode != null)

{

if (PolicyNode != null)

{

// Uses the section engine created in the constructor to require create permission on the target
// section.
if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))

{

ErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", base.GetType().ToString(),

"MoveCollection");

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

else

{

ErrorObj.AppendError("DAMENGINE_COLLECTION_TARGETSECTIONSECURITYPOLICYNOTFOUND", base.GetType().ToString(),

"MoveCollection");

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

else

{

ErrorObj.AppendError("DAMENGINE_COLLECTION_TARGETSECTIONOWNERNOTFOUND", base.GetType().ToString(),

"MoveCollection");

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

catch (Exception Ex)

{

ErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", base.GetType().ToString(),

"MoveCollection", Ex, null);

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// ErrorObj is created fresh in this call, so on success it holds only what this call appended.
return ErrorObj.ErrorCollectionXML;

}



///<summary>

/// This method moves the Collections of the catalog job details into the target Section

/// </summary>

/// <returns>null if successful, else ALEngineErrorXML</returns>


internal string MoveCollection(bool FromMoveSection, string SourceSectionID, string SourceSectionPath, ulong TargetSectionID, string TargetSectionPath, XmlNodeList CatalogJobDetailNodes)

{

string ReturnXML = null;

string SectionID = null;

XmlDocument RelationshipDoc = null;

XmlNode RelationshipTypeNode = null;

XmlNode AssemblyNode = null;

XmlNode ContainerTypeIDNode = null;

XmlNode ContainsTypeIDNode = null;

XmlNode RelationshipTypeIDNode = null;

XmlNode RelationshipTypeNameNode = null;

XmlNode TypeNode = null;

XmlNode ContainsIDNode = null;

XmlNode ContainerIDNode = null;

StringBuilder CollectionIDsBuilder = null;

string Separator = null;

string SectionCollectionXML = null;

string RelationshipXML = null;

XmlDocument SectionCollectionDoc = null;

XmlNodeList SectionNodesList = null;

XmlNodeList CollectionNodesList = null;

string CollectionID = null;

XmlNode AssemblyIDNode = null;

ulong AssemblyID = 0;

string CollectionName = null;

string SectionPath = null;

StringBuilder MessageBuilder = null;

ALEngineError ErrorObj = null;

string JobDetailsID = null;

StringBuilder JobDetailsIDsBuilder = null;

HybridDictionary JobDetailsByCollection = null;

try

{

OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

MessageBuilder = new StringBuilder();

ErrorObj = new ALEngineError();

strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

JobDetailsIDsBuilder = new StringBuilder(50);

// Maps each collection id to its catalog job details id, so per-collection success and failure can
// be recorded against the right job. A repeated ENTITYID makes Add throw into the catch.
JobDetailsByCollection = new HybridDictionary(CatalogJobDetailNodes.Count);

CollectionIDsBuilder = new StringBuilder();

CollectionIDsBuilder.Append("(");

// Builds two lists with one separator: job ids 101 and 102 for collections 12 and 15 give
// "101,102" and "(12,15)". The collection id is parsed as a number, so text that is not a number
// throws.
foreach (XmlNode JobDetailNode in CatalogJobDetailNodes)

{

JobDetailsID = JobDetailNode.SelectSingleNode("JOBDETAILSID").InnerText;

CollectionID = JobDetailNode.SelectSingleNode("ENTITYID").InnerText;

JobDetailsByCollection.Add(CollectionID, JobDetailsID);

JobDetailsIDsBuilder.Append(string.Concat(Separator, JobDetailsID));

CollectionIDsBuilder.AppendFormat("{0}{1}", Separator, ulong.Parse(JobDetailNode.SelectSingleNode("ENTITYID").InnerText.Trim()));

Separator = ",";

}

CollectionIDsBuilder.Append(")");

// Cleared so that, until a single collection is being moved, the catch logs exceptions against the
// whole job id list instead of one job.
JobDetailsID = null;

// When not called from a section move, the sections holding the collections are read so each
// collection's source section is known. From a section move, the caller supplies the source
// section.
if (!FromMoveSection)

{

SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

SearchObj.AuthorizationRequired = false;

SearchObj.SearchAllFacets = false;

SearchObj.SortColumnName = "SECTIONID";

SearchObj.SortOrder = "ASC";

SearchObj.Init("SECTION", "ENTITY");

SearchObj.AddFilter("COLLECTIONID", "IN", CollectionIDsBuilder.ToString(), false, "SECTION.SECTION_COLLECTION");

SearchObj.AddFields("ENTITY", null, "SECTION");

SearchObj.AddFields("COLLECTIONID", "SECTION.SECTION_COLLECTION", true, true);

SearchObj.AddFields("NAME", "SECTION.SECTION_COLLECTION", true, true);

SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

SectionCollectionXML = null;

ErrorXML = SearchObj.DoSearch(ref SectionCollectionXML);

if (ErrorXML != null)

{

ErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONREADFAILED", base.GetType().ToString(),

"MoveCollection", null, ErrorXML);

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.Append("Collection Move failed. Failed to retrieve the Collection(s).");

// Every job in the batch is marked with the read failure, since no collection can be moved without
// its source section.
CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_COLLECTION_SECTIONREADFAILED", JobDetailsIDsBuilder.ToString(), MessageBuilder.ToString(), ErrorXML, null, ErrorType.Error);

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

}

// The SECTION_COLLECTION relationship type supplies the ids for the new association with the
// target section, which is fixed as CONTAINERID.
ErrorXML = CommonFunctionsObj.getRelationshipByName("SECTION_COLLECTION", out RelationshipXML);

if (ErrorXML == null)

{

RelationshipDoc = new XmlDocument();

RelationshipDoc.LoadXml(RelationshipXML);

RelationshipTypeNode = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE");

if (RelationshipTypeNode != null)

{

AssemblyNode = RelationshipDoc.CreateElement("ASSEMBLY");

AssemblyIDNode = RelationshipDoc.CreateElement("ASSEMBLYID");

AssemblyNode.AppendChild(AssemblyIDNode);

ContainerTypeIDNode = RelationshipDoc.CreateElement("CONTAINERTYPEID");

ContainerTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;

AssemblyNode.AppendChild(ContainerTypeIDNode);

ContainsTypeIDNode = RelationshipDoc.CreateElement("CONTAINSTYPEID");

ContainsTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;

AssemblyNode.AppendChild(ContainsTypeIDNode);

RelationshipTypeIDNode = RelationshipDoc.CreateElement("RELATIONSHIPTYPEID");

RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;

AssemblyNode.AppendChild(RelationshipTypeIDNode);

RelationshipTypeNameNode = RelationshipDoc.CreateElement("RELATIONSHIPTYPE");

RelationshipTypeNameNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;

AssemblyNode.AppendChild(RelationshipTypeNameNode);

TypeNode = RelationshipDoc.CreateElement("TYPE");

TypeNode.InnerText = "ENTITY";

AssemblyNode.AppendChild(TypeNode);

ContainsIDNode = RelationshipDoc.CreateElement("CONTAINSID");

AssemblyNode.AppendChild(ContainsIDNode);

ContainerIDNode = RelationshipDoc.CreateElement("CONTAINERID");

ContainerIDNode.InnerText = TargetSectionID.ToString();

AssemblyNode.AppendChild(ContainerIDNode);

}

}

else

{

ErrorObj.AppendError("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", base.GetType().ToString(),

"MoveCollection", null, ErrorXML);

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.Append("Collection Move failed. Failed to retrieve Associated Facet Type Hierarchy.");

// The failure to read the relationship type is logged against all job details, because no
// collection can be moved.
CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", JobDetailsIDsBuilder.ToString(), MessageBuilder.ToString(), ErrorXML, null, ErrorType.Error);

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

if (!FromMoveSection)

{

SectionCollectionDoc = new XmlDocument();

SectionCollectionDoc.LoadXml(SectionCollectionXML);

SectionNodesList = SectionCollectionDoc.SelectNodes("SECTIONCOLLECTION/SECTION");

foreach (XmlNode SectionNode in SectionNodesList)

{

SectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;

SectionPath = SectionNode.SelectSingleNode("PATH").InnerText;

// Each collection is moved in its own queue and Execute call, so one failure does not stop the
// others, and each job gets its own status.
CollectionNodesList = SectionNode.SelectNodes("SECTION_COLLECTION/descendant::COLLECTION");

foreach (XmlNode CollectionNode in CollectionNodesList)

{

CollectionID = CollectionNode.SelectSingleNode("COLLECTIONID").InnerText;

JobDetailsID = (string)JobDetailsByCollection[CollectionID];

CollectionName = CollectionNode.SelectSingleNode("NAME").InnerText;

ContainsIDNode.InnerText = CollectionID;

QMQueueObj = new OperationQueue(true);

// The link to the source section is removed first, and the association with the target, with a
// fresh assembly id, is added second in the same queue.
OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");

OperObj.AddParameter("CONTAINERID", SectionID);

OperObj.AddParameter("CONTAINSID", CollectionID);

OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_COLLECTION");

QMQueueObj.AddOperation(OperObj);

UniqueID.Read(ref AssemblyID);

AssemblyIDNode.InnerText = AssemblyID.ToString();

OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");

OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Source Section: {0} Target Section: {1} Collection: {2}", SectionPath, TargetSectionPath, CollectionName);

CommonFunctionsObj.FormExtraInformationNode(CollectionID, CollectionName, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);

strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionName);

// A failed move is logged against that collection's job details and also appended to the returned
// error collection, with source path, target path and name.
CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", JobDetailsID, MessageBuilder.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Error);

ErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", base.GetType().ToString(),

"MoveCollection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);

}

else

{

// A successful move marks only that collection's job details as Done.
CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsID, "Done");

}

}

}

}

else

{

// From a section move, every collection is taken to come from the caller's source section, and
// names come from the job nodes' ENTITYNAME instead of a search.
SectionID = SourceSectionID;

SectionPath = SourceSectionPath;

foreach (XmlNode JobDetailNode in CatalogJobDetailNodes)

{

CollectionID = JobDetailNode.SelectSingleNode("ENTITYID").InnerText;

JobDetailsID = (string)JobDetailsByCollection[CollectionID];

CollectionName = JobDetailNode.SelectSingleNode("ENTITYNAME").InnerText;

ContainsIDNode.InnerText = CollectionID;

QMQueueObj = new OperationQueue(true);

OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");

OperObj.AddParameter("CONTAINERID", SectionID);

OperObj.AddParameter("CONTAINSID", CollectionID);

OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_COLLECTION");

QMQueueObj.AddOperation(OperObj);

UniqueID.Read(ref AssemblyID);

AssemblyIDNode.InnerText = AssemblyID.ToString();

OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");

OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);

QMQueueObj.AddOperation(OperObj);

OperationXML = QMQueueObj.Xml;

ErrorXML = OMIObj.Execute(ref OperationXML);

if (ErrorXML != null)

{

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Source Section: {0} Target Section: {1} Collection: {2}", SectionPath, TargetSectionPath, CollectionName);

CommonFunctionsObj.FormExtraInformationNode(CollectionID, CollectionName, MessageBuilder.ToString());

strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);

strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionName);

CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", JobDetailsID, MessageBuilder.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Error);

ErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", base.GetType().ToString(),

"MoveCollection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);

}

else

{

CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsID, "Done");

}

}

}

}

catch (Exception Ex)

{

// Exception details are logged against the job being processed when one is set; otherwise against
// all job ids gathered so far.
strdict_AdditionalInfo.Clear();

strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);

ErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", base.GetType().ToString(),

"MoveCollection", Ex, null);

MessageBuilder.Remove(0, MessageBuilder.Length);

MessageBuilder.AppendFormat("Exception thrown while copying Collections. Message : {0}", Ex.Message);

if (!string.IsNullOrEmpty(JobDetailsID))

{

CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, MessageBuilder.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);

}

else if (!string.IsNullOrEmpty(JobDetailsIDsBuilder.ToString()))

{

CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsIDsBuilder.ToString(), MessageBuilder.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);

}

ReturnXML = ALEngineError.PrepareExceptionXML(Ex);

ExceptionTracing.LogError(base.TenantName, ReturnXML);

ReturnXML = ErrorObj.ErrorCollectionXML;

return ReturnXML;

}

// Returns the collected per-collection errors, so a partial move reports only the collections that
// failed.
return ErrorObj.ErrorCollectionXML;

}

}

}
