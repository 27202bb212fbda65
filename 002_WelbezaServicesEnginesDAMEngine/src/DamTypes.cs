// The enums, constants and the error collector of the DAM engine's classes. Constant values equal their names
// where callers compare them with literals.
using System;
using Welbeza.Diagnostic;

namespace Welbeza
{
    #region Enums
    /// <summary>The kind of a logged job error: Error is written as ERROR, every other value as EXCEPTION.</summary>
    public enum ErrorType
    {
        /// <summary>
        /// Members take the implicit values 0 to 11 in declaration order, so Error is 0 and is also
        /// what an unassigned ErrorType field holds; inserting or moving a member renumbers every
        /// member after it, which changes the meaning of any value already stored as a number.
        /// </summary>
        Error,
        Exception,
        Process,
        ErrorDescription,
        Technical,
        Valid,
        Critical,
        Warning,
        Unknown,
        System,
        SystemException,
        /// <summary>
        /// Harmful, the last member, is 11; casting a stored number above 11 back to ErrorType
        /// gives an undefined value rather than an error.
        /// </summary>
        Harmful
    }

    /// <summary>
    /// How far a security policy is applied from a section: the section alone, its subsections, or the sections on its path.
    /// The other names are the section-alone case as the callers that set the policy of a new section name it.
    /// </summary>
    public enum DAM_SecurityPolicyLevel
    {
        /// <summary>
        /// SECTIONONLY is 0, SUBSECTIONS 1 and PATHONLY 2, so a DAM_SecurityPolicyLevel left
        /// unassigned means the section alone.
        /// </summary>
        SECTIONONLY,
        SUBSECTIONS,
        PATHONLY,
        /// <summary>
        /// These four aliases all hold 0, so they compare equal to SECTIONONLY and to each other,
        /// and a switch cannot have case labels for two of them; ToString or Enum.GetName of 0 may
        /// give any of the five names, so code that matches the name as text cannot count on
        /// getting SECTIONONLY.
        /// </summary>
        eSection = SECTIONONLY,
        Container = SECTIONONLY,
        INFRASTRUCTURE = SECTIONONLY,
        SectionSecurityPolicyLevel = SECTIONONLY
    }

    /// <summary>Whether a section configuration is set on the section alone or on its whole subtree.</summary>
    public enum DAM_AssetDescriptorLevel
    {
        /// <summary>
        /// ASSETDESCRIPTOR_LEVEL_SECTION is 0 and ASSETDESCRIPTOR_LEVEL_RECURSIVE is 1, so the
        /// unassigned default is the section-only level.
        /// </summary>
        ASSETDESCRIPTOR_LEVEL_SECTION,
        ASSETDESCRIPTOR_LEVEL_RECURSIVE
    }

    /// <summary>How a file field is handed back by a search: None (the default) or as a pointer (path) to the stored file.</summary>
    public enum OMFileTransferMode
    {
        None,
        ASPOINTER
    }
    #endregion

    #region Rights
    /// <summary>The business access rights of a security policy.</summary>
    public class RightsManager
    {
        /// <summary>
        /// Because the enum is nested in RightsManager, code outside the class names it as
        /// RightsManager.PermissionType.
        /// </summary>
        public enum PermissionType
        {
            /// <summary>
            /// The members are 0 to 5 in order, with no Flags attribute, so DW_COMPLETE_ACCESS is
            /// the single value 5, not the union of the others; combining members with | gives
            /// another member, for example DW_MODIFY_PERMISSION (1) | DW_DELETE_PERMISSION (2) is
            /// 3, which is DW_VIEW_ORIGINAL.
            /// </summary>
            DW_CREATE_PERMISSION,
            DW_MODIFY_PERMISSION,
            DW_DELETE_PERMISSION,
            DW_VIEW_ORIGINAL,
            DW_EDITSI_PERMISSION,
            DW_COMPLETE_ACCESS
        }
    }
    #endregion

    #region Error collector
    /// <summary>An error collector that can also write what it collected to the tenant's error log.</summary>
    public class ALErrorCommon : ALEngineError
    {
        /// <summary>
        /// Passes both arguments to ExceptionTracing.LogError as given and reads nothing from the
        /// collector itself, so the XML to write must come from the caller.
        /// </summary>
        public void LogError(string TenantName, string ErrorXml)
        {
            ExceptionTracing.LogError(TenantName, ErrorXml);
        }
    }
    #endregion

    #region Constants
    /// <summary>
    /// SECTION and TargetObjectTypes.ENTITY are the kind of target object and object type that
    /// SearchHelper.Init takes.
    /// </summary>
    public class TargetObjects
    {
        public const string SECTION = "SECTION";
    }

    public class TargetObjectTypes
    {
        public const string ENTITY = "ENTITY";
    }

    public class SectionErrors
    {
        /// <summary>
        /// Unlike most constants in these classes, this value is not its own name: it carries the
        /// DAMENGINE_SECTION_ prefix.
        /// </summary>
        public const string SECTIONREADNOTDONE = "DAMENGINE_SECTION_SECTIONREADNOTDONE";
    }

    public class AssetConstants
    {
        /// <summary>
        /// Several values of this class, such as DIGITALASSET, ENTITY, EQUALTO, INPUTXML and
        /// UPDATEDATA, have the same text as DigitalAssetSetting's constants of those names, so a
        /// value taken from one class compares equal to the other's.
        /// </summary>
        public const string ACTUALFILE = "ACTUALFILE";
        public const string ASSETRENDITIONID = "ASSETRENDITIONID";
        public const string CONTENTREVISIONID = "CONTENTREVISIONID";
        public const string CREATEDATA = "CREATEDATA";
        public const string DIGITALASSET = "DIGITALASSET";
        public const string DIGITALASSETID = "DIGITALASSETID";
        /// <summary>
        /// This value has the same text as
        /// WelbeZaRelationshipConstants.DIGITALASSET_CURRENTPREVIEWRENDITION, and the next line
        /// matches its thumbnail counterpart there in the same way.
        /// </summary>
        public const string DIGITALASSET_CURRENTPREVIEWRENDITION = "DIGITALASSET_CURRENTPREVIEWRENDITION";
        public const string DIGITALASSET_CURRENTTHUMBNAILRENDITION = "DIGITALASSET_CURRENTTHUMBNAILRENDITION";
        public const string ENTITY = "ENTITY";
        public const string EQUALTO = "EQUALTO";
        public const string FILESIZE = "FILESIZE";
        public const string INPUTXML = "INPUTXML";
        public const string SECTION = "SECTION";
        public const string UPDATE = "UPDATE";
        public const string UPDATEDATA = "UPDATEDATA";
        public const string USERID = "USERID";
    }

    public class ALErrorPrefixes
    {
        /// <summary>
        /// Each value is its own name, so a prefix matched as text must be spelled in full, all in
        /// upper case.
        /// </summary>
        public const string DAMENGINE_FILEWATCHER_EXCEPTION_OCCURED_WHILE_READING_UNPROCESSEDJOBS = "DAMENGINE_FILEWATCHER_EXCEPTION_OCCURED_WHILE_READING_UNPROCESSEDJOBS";
        public const string DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED = "DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED";
        public const string DAMENGINE_FILEWATCHER_FILENOTIFICATIONJOBDELETEFAILED = "DAMENGINE_FILEWATCHER_FILENOTIFICATIONJOBDELETEFAILED";
        public const string DAMENGINE_FILEWATCHER_FILENOTIFICATIONUPDATIONFAILED = "DAMENGINE_FILEWATCHER_FILENOTIFICATIONUPDATIONFAILED";
        public const string DAMENGINE_FILEWATCHER_FILEWATCHERJOBREADFAILED = "DAMENGINE_FILEWATCHER_FILEWATCHERJOBREADFAILED";
        public const string DAMENGINE_FILEWATCHER_MARKJOBASCANCELLEDFAILED = "DAMENGINE_FILEWATCHER_MARKJOBASCANCELLEDFAILED";
        public const string DAMENGINE_FILEWATCHER_SERVICE_STOPPED_BEFORE_JOB_COULD_BE_PROCESSED = "DAMENGINE_FILEWATCHER_SERVICE_STOPPED_BEFORE_JOB_COULD_BE_PROCESSED";
        public const string DAMENGINE_FILEWATCHER_SIGNOUTFAILED = "DAMENGINE_FILEWATCHER_SIGNOUTFAILED";
        public const string DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONASSOCIATIONFAILED = "DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONASSOCIATIONFAILED";
        public const string DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONNOTFOUND = "DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONNOTFOUND";
        public const string DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONREADFAILED = "DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONREADFAILED";
        public const string DAMENGINE_FILEWATCHER_USERIMPERSONATIONFAILED = "DAMENGINE_FILEWATCHER_USERIMPERSONATIONFAILED";
    }

    public class WelbeZaFileWatcherServiceConstants
    {
        public const string NETWORKFOLDERPATH = "NETWORKFOLDERPATH";
        public const string SUPPORTNETWORKFOLDER = "SUPPORTNETWORKFOLDER";
        public const string XMPSUPPORTREQUIRED = "XMPSUPPORTREQUIRED";
    }

    public class WelbeZaNotificationConstants
    {
        public const string FILENOTIFICATION_JOBERROR = "FILENOTIFICATION_JOBERROR";
    }

    public class WelbeZaOperationConstants
    {
        /// <summary>
        /// BATCHUPDATE has the same text here and in DigitalAssetSetting.
        /// </summary>
        public const string BATCHUPDATE = "BATCHUPDATE";
    }

    public class DigitalAssetSetting
    {
        public const string BATCHUPDATE = "BATCHUPDATE";
        public const string CONTENTREVISION = "CONTENTREVISION";
        public const string CONTENTREVISIONID = "CONTENTREVISIONID";
        public const string DAM = "DAM";
        public const string DAM_ENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED = "DAM_ENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED";
        public const string DAM_ENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND = "DAM_ENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND";
        public const string DAM_ENGINE_CONTENTREVISION_PARENTCONTENTREVISIONNOTFOUND = "DAM_ENGINE_CONTENTREVISION_PARENTCONTENTREVISIONNOTFOUND";
        public const string DELETE = "DELETE";
        public const string DIGITALASSET = "DIGITALASSET";
        public const string DIGITALASSETID = "DIGITALASSETID";
        public const string DIGITALASSET_LINKASSET = "DIGITALASSET_LINKASSET";
        public const string DIGITALASSET_TOPIC = "DIGITALASSET_TOPIC";
        public const string DISASSOCIATEALLINSTANCESEX = "DISASSOCIATEALLINSTANCESEX";
        public const string DISPLAYEXPANDEDBYDEFAULT = "DISPLAYEXPANDEDBYDEFAULT";
        public const string ENTITY = "ENTITY";
        public const string ENTITYID = "ENTITYID";
        public const string ENTITYTYPENAME = "ENTITYTYPENAME";
        public const string EQUALTO = "EQUALTO";
        public const string FACETTYPENAME = "FACETTYPENAME";
        public const string HASCHILDS = "HASCHILDS";
        public const string INPUTXML = "INPUTXML";
        public const string ISMANDATORYFACET = "ISMANDATORYFACET";
        public const string MARKEDASDELETED = "MARKEDASDELETED";
        public const string SHOWINDROPDOWN = "SHOWINDROPDOWN";
        /// <summary>
        /// TRUE is the same upper-case text as ALConstantsALL.TRUE, and an ordinal comparison with
        /// it fails on "true" or "True".
        /// </summary>
        public const string TRUE = "TRUE";
        public const string UPDATEDATA = "UPDATEDATA";
        /// <summary>
        /// Zero is the string "0", the one value here that is not its own name; it matches only
        /// text that is exactly "0", so "00" or " 0" do not equal it.
        /// </summary>
        public const string Zero = "0";
    }

    public class WelbeZaRelationshipConstants
    {
        public const string CART_ASSETMARKEDFORLINK = "CART_ASSETMARKEDFORLINK";
        public const string DIGITALASSET_CONTENTREVISION = "DIGITALASSET_CONTENTREVISION";
        public const string DIGITALASSET_CURRENTORIGINALRENDITION = "DIGITALASSET_CURRENTORIGINALRENDITION";
        public const string DIGITALASSET_CURRENTPREVIEWRENDITION = "DIGITALASSET_CURRENTPREVIEWRENDITION";
        public const string DIGITALASSET_CURRENTREVISION = "DIGITALASSET_CURRENTREVISION";
        public const string DIGITALASSET_CURRENTTHUMBNAILRENDITION = "DIGITALASSET_CURRENTTHUMBNAILRENDITION";
        public const string DIGITALASSET_EXPIREDBY = "DIGITALASSET_EXPIREDBY";
        public const string DIGITALASSET_FROZENBY = "DIGITALASSET_FROZENBY";
        public const string DIGITALASSET_LINKASSET = "DIGITALASSET_LINKASSET";
        public const string DIGITALASSET_LOCKEDBY = "DIGITALASSET_LOCKEDBY";
        public const string DIGITALASSET_OWNER = "DIGITALASSET_OWNER";
        public const string DIGITALASSET_RATINGINFO = "DIGITALASSET_RATINGINFO";
        public const string DIGITALASSET_REVIVEDBY = "DIGITALASSET_REVIVEDBY";
        public const string DIGITALASSET_TOPIC = "DIGITALASSET_TOPIC";
        public const string RECYCLEBIN_DIGITALASSET = "RECYCLEBIN_DIGITALASSET";
        public const string SECTION_DIGITALASSET = "SECTION_DIGITALASSET";
    }
    #endregion
}

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>What DAMJob hands to the thread that processes a job: the job id and the Windows identity to run it as.</summary>
    public struct ProcessJobInput
    {
        public string JobID;
        /// <summary>
        /// As a struct, ProcessJobInput is copied on assignment and boxed when passed as an object,
        /// but every copy refers to the same WindowsIdentity instance, since WindowsIdentity is a
        /// class.
        /// </summary>
        public System.Security.Principal.WindowsIdentity User;
    }
}
