/*
 * Builds a catalog "job" folder and hands it to the cataloger mount point. The folder sits under
 * the session's temp path, holds the asset files in one subfolder per rendition type, and has an
 * AssetInfo XML file at its root describing the target section and each digital asset. There are
 * two paths. In the interactive path the caller runs PrepareJob on files that are already
 * uploaded, with facet XML merged with additional info, and then MoveJob. In the batch path,
 * CatalogDigitalAssets starts a background thread running CatalogAssetsAsynch, which fetches
 * existing assets' renditions and metadata through search (GetFileInformation, GetFileAsynch),
 * builds the job with PrepareJobAsynch and PrepareBatchCatalogAssetInfo, then calls MoveJob. The
 * JobName and JobNamePath fields carry the current job folder between these methods. In the batch
 * path, two XML files written to the download path during the search are read back when AssetInfo
 * is written.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Threading;
using System.Configuration;
using System.Security.Principal;
using Microsoft.Win32;

using Welbeza.Solutions.Facade.DAMFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.WebServices.ALInfrastructureWS;
using Welbeza.WebServices.ALSearchWS;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// Shared members such as ErrorXML, OutputXml, InstallationDir and ObjFileFacade are not
    /// declared here and are inherited from DamFacadeBase. Because JobName and JobNamePath are
    /// instance fields that every job preparation rewrites, one instance prepares one job at a
    /// time; the AssetInfo writers and EnsureInsideJobFolder all read whatever path the last
    /// preparation left in them.
    /// </summary>
    public class DAM_CheckIn : DamFacadeBase
    {
        //Declaring member variables
        private const int MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE = 249;
        /// <summary>
        /// Full path of the current job folder, in the form TempPath\UserID\TmpJobs\JobName.
        /// PrepareJob, PrepareJobAsynch, GetJobNameifLengthyFileName and MoveJob rebuild it.
        /// PrepareAssetInfo, PrepareBatchCatalogAssetInfo and EnsureInsideJobFolder read it, so it
        /// must be set before any of them run.
        /// </summary>
        StringBuilder JobNamePath;
        /// <summary>
        /// Folder name only (no path) of the current job, built as "&lt;name&gt;_&lt;timestamp&gt;"
        /// and used as the last segment of JobNamePath and as the FOLDER Name in the hierarchy XML.
        /// </summary>
        StringBuilder JobName;
        /// <summary>
        /// Worker thread created by CatalogDigitalAssets. CatalogAssetsAsynch aborts the thread
        /// held here when it finishes, so a second CatalogDigitalAssets call on the same instance
        /// replaces the reference the first worker will abort.
        /// </summary>
        Thread ThreadCatalogAssets; 
        /// <summary>
        /// Set by PrepareJob to the uploaded original's file name with its last extension removed,
        /// so callers can read the item name after preparation.
        /// </summary>
        public string ItemName = "";
        /// <summary>
        /// Fixed subfolder under each user's temp folder into which all job folders are created.
        /// </summary>
        string TempJobFolderName = "TmpJobs";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SessionID">Current session ID</param>
        /// <param name="UserID">Current logged in user ID</param>
        /// <param name="TenantName">Name of tenant</param>
        /// <param name="CurrentLanguage">Current user's selected language Id</param>
        public DAM_CheckIn(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            // Both builders start empty so that the Remove(0, Length) resets in the preparation
            // methods and the Append calls always have an object to work on.
            JobName = new StringBuilder();
            JobNamePath = new StringBuilder();
        }

        /// <summary>
        /// Read only by PrepareAssetInfo: when false, the DIGITALASSET element is written with
        /// CheckForMandatoryFacet='False'; the batch AssetInfo writer ignores this flag.
        /// </summary>
        public bool CheckForMandatoryFacets = true;

        /// <summary>
        /// This function created the Job directory and moves the files to the Job directory
        /// </summary>
        /// <param name="FacetInformationXML">Facet Information XMl which user has entered</param>
        /// <param name="xNavigator">XML which contains the information about uploaded files</param>
        /// <param name="JobPath">Which will return back the full path of Job directory created</param>
        /// <param name="FolderHierarchy">Which will return back the XML respresenting the hierarchy of the moved files</param>
        /// <param name="AdditionalInfoXml">XMl string which contains the additional informattion like parent and child</param>
        /// <param name="DigitalAssetID">If the asset is imported from replicated system</param>
        /// <param name="ForCheckIn">Whether the asset is for check-in or not</param>
        /// <param name="Section_Path">Path of the section into which user wants to import the asset to</param>
        /// <returns>Returns Error XMl, empty string if there are no errors in execution</returns>
        public string PrepareJob(string FacetInformationXML, XPathNavigator xNavigator, ref string JobPath, ref string FolderHierarchy, string AdditionalInfoXml, string DigitalAssetID, bool ForCheckIn,string Section_Path)
        {
            // Section path, original file name and job folder are worked out first, then each
            // uploaded file is moved in, then AssetInfo is written; a failure at any step ends the
            // method with error XML rather than an exception.
            XPathNodeIterator xNodeIterator = null;
            XPathNavigator xFileNavigator = null;
            XPathNavigator xSectionNavigator = null;
            string ErrorXML = "";
            string FileName = "";
            string OriginalFileName = "";
            string OriginalFileWithExt = "";
            string NTFSFolderPath = "";
            string SectionId = "";
            string GetFilePath = "";
            string DateTimeVal = "";
            int IntVal = 0;
            string NTFSFileName = "";
            // Starts as the caller's section path; it is only replaced by a search lookup when the
            // caller passes null or empty.
            string SectionPath = Section_Path;
            bool IsJobNameWithinLimit;
            StringBuilder sbFolderHierarchy;
            try
            {
                // Without a section path the section ID comes from the UploadedFiles element; if
                // that element is missing, GetAttribute is called on null and the resulting
                // exception is turned into error XML by the outer catch.
                if (String.IsNullOrEmpty(Section_Path))
                {
                    xSectionNavigator = xNavigator.SelectSingleNode("descendant::UploadedFiles");
                    SectionId = xSectionNavigator.GetAttribute("SectionID", "");
                    SectionPath = GetSectionPath(SectionId);
                }

                // Only the first File whose RenditionType is Original names the job and the asset;
                // without one, the method returns an error before anything is created on disk.
                xFileNavigator = xNavigator.SelectSingleNode("descendant::File[@RenditionType='Original']");
                if (xFileNavigator != null)
                {
                    GetFilePath = xFileNavigator.InnerXml;
                    // Takes the text after the last backslash; when there is no backslash
                    // LastIndexOf gives -1 and the whole string is kept. Example:
                    // "C:\Up\photo.jpg" becomes "photo.jpg".
                    OriginalFileWithExt = GetFilePath.Substring(GetFilePath.LastIndexOf("\\") + 1);
                    ALSolutionCommon.DecodeSpecialCharacters(ref OriginalFileWithExt);

                    //Get extension position index and strip's off the extension from file name 
                    IntVal = OriginalFileWithExt.LastIndexOf('.');
                    // Only the last extension is removed: "archive.tar.gz" gives "archive.tar",
                    // and a name with no dot such as "README" is used unchanged.
                    if (IntVal != -1)
                    {
                        OriginalFileName = OriginalFileWithExt.Substring(0, IntVal);
                    }
                    else
                    {
                        OriginalFileName = OriginalFileWithExt;
                    }

                    ItemName = OriginalFileName;
                    // The builders are cleared because an instance may already hold a previous
                    // job's name and path.
                    JobName.Remove(0, JobName.Length);
                    JobNamePath.Remove(0, JobNamePath.Length);
                    // Year, month, day, hour, minute and second are concatenated without
                    // separators or zero padding, so the timestamp has one-second resolution and
                    // varying length.
                    DateTimeVal = System.DateTime.Now.Year + "" + System.DateTime.Now.Month + "" + System.DateTime.Now.Day + "" + System.DateTime.Now.Hour + "" + System.DateTime.Now.Minute + "" + System.DateTime.Now.Second;
                    // Job folder name is the extensionless original name plus the timestamp, for
                    // example "photo_" followed by the digits built above.
                    JobName.AppendFormat("{0}_{1}", OriginalFileName, DateTimeVal);

                    InstallationDir = ALSolutionCommon.GetInstallationDir();

                    // Job folder path is TempPath\UserID\TmpJobs\JobName; the long-name check
                    // below may rebuild it in place.
                    JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(SessionID), UserID, TempJobFolderName, JobName);
                    // The two field builders are passed in and rewritten in place when the path
                    // would reach 249 characters; false means even the shortened name is too long.
                    IsJobNameWithinLimit = GetJobNameifLengthyFileName(OriginalFileName, JobName, JobNamePath, DateTimeVal, OriginalFileWithExt);
                    if (!IsJobNameWithinLimit)
                    {
                        // The long-path error carries the code CheckIn_LongFilePath and is
                        // returned before any directory is created or file moved.
                        ErrorXML = "<ERRORCOLLECTION>\r\n                                        <ERROR>\r\n                                            <ERRORCODE>CheckIn_LongFilePath</ERRORCODE>\r\n                                        </ERROR>\r\n                                    </ERRORCOLLECTION>";
                        return ErrorXML;
                    }

                    // Directory creation has its own catch so that the caller receives a specific
                    // "Cannot create Job directory" message instead of the generic one.
                    try
                    {
                        if (!Directory.Exists(JobNamePath.ToString()))
                        {
                            Directory.CreateDirectory(JobNamePath.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        return ALSolutionCommon.PrepareErrorXML("Cannot create Job directory: " + e.Message);
                    }
                    {
                        // The job folder name is encoded before going into the Name attribute of
                        // the FOLDER element.
                        FileName = JobName.ToString();
                        ALSolutionCommon.EncodeSpecialCharacters(ref FileName);

                        // Hierarchy XML is FOLDERCOLLECTION, one FOLDER named after the job, a
                        // SUBFOLDER element per moved file and a final FILE for AssetInfo; it is
                        // handed back through FolderHierarchy for use as MoveJob's FileListXML.
                        sbFolderHierarchy = new StringBuilder();
                        sbFolderHierarchy.Append("<FOLDERCOLLECTION>");
                        sbFolderHierarchy.Append("<FOLDER Name=\"" + FileName + "\">");

                        //Get List of uploaded files and move each of them to Job directory
                        xNodeIterator = xNavigator.Select("descendant::File");
                        // Every File element is handled, the Original included; each gets its own
                        // SUBFOLDER element even when several share the same NTFSFolder.
                        foreach (XPathNavigator xFNavigator in xNodeIterator)
                        {
                            // NTFSFolder names the rendition subfolder inside the job, and
                            // SavedFilePath is where the uploaded file currently lies.
                            NTFSFolderPath = xFNavigator.GetAttribute("NTFSFolder", "");
                            NTFSFileName = xFNavigator.GetAttribute("SavedFilePath", "");

                            // The subfolder is checked before it is created, so an NTFSFolder
                            // containing ".." that resolves outside the job folder throws
                            // IOException, which the outer catch returns as error XML.
                            EnsureInsideJobFolder(JobNamePath.ToString() + "\\" + NTFSFolderPath);
                            if (!Directory.Exists(JobNamePath.ToString() + "\\" + NTFSFolderPath))
                            {
                                Directory.CreateDirectory(JobNamePath.ToString() + "\\" + NTFSFolderPath);
                            }

                            //Renditions other than the original are named after the original file
                            string RenditionFilePath = xFNavigator.InnerXml;
                            // By default the target keeps the name found after the last backslash
                            // in the File element's text.
                            string TargetFileName = RenditionFilePath.Substring(RenditionFilePath.LastIndexOf("\\") + 1);
                            // Any subfolder whose name does not contain ORIGINAL (compared in
                            // upper case) gets the original name plus the rendition's own
                            // extension. Example: original "photo.jpg" and a thumbnail "t12.png"
                            // in "Thumbnails" gives "photo.jpg.png".
                            if (!NTFSFolderPath.ToUpper().Contains("ORIGINAL"))
                            {
                                TargetFileName = OriginalFileWithExt + Path.GetExtension(RenditionFilePath);
                            }
                            ALSolutionCommon.DecodeSpecialCharacters(ref TargetFileName);
                            // Final destination is JobPath\NTFSFolder\TargetFileName.
                            string tmpFilePath = JobNamePath.ToString() + "\\" + NTFSFolderPath + "\\" + TargetFileName;

                            // Checked again on the full file path because the decoded file name
                            // itself could contain separators or ".." segments.
                            EnsureInsideJobFolder(tmpFilePath);

                            // The source path is decoded before the move so that File.Move
                            // receives the real file-system name.
                            ALSolutionCommon.DecodeSpecialCharacters(ref NTFSFileName);
                            // A move, not a copy: the uploaded file leaves its saved location, and
                            // File.Move throws IOException if the destination already exists.
                            File.Move(NTFSFileName, tmpFilePath);
                            FileName = tmpFilePath;
                            // The moved path is re-encoded for the XML; any doubled apostrophe the
                            // encoding leaves is collapsed back to a single one.
                            ALSolutionCommon.EncodeSpecialCharacters(ref FileName);
                            if (FileName.IndexOf("''") != -1)
                            {
                                FileName = FileName.Replace("''", "'");
                            }
                            sbFolderHierarchy.Append("<SUBFOLDER Name='" + NTFSFolderPath + "'>");
                            sbFolderHierarchy.Append("<FILE>" + FileName + "</FILE>");
                            sbFolderHierarchy.Append("</SUBFOLDER>");
                        }

                        //Prepare AssetInfo file and move it to Job directory
                        ErrorXML = PrepareAssetInfo(FacetInformationXML, SectionPath, OriginalFileWithExt, AdditionalInfoXml, DigitalAssetID, ForCheckIn);

                        // The hierarchy is completed even when PrepareAssetInfo returned error
                        // XML; that error is what the method finally returns, so callers must
                        // check the return value before using JobPath.
                        FileName = JobNamePath.ToString();
                        ALSolutionCommon.EncodeSpecialCharacters(ref FileName);
                        if (FileName.IndexOf("''") != -1)
                        {
                            FileName = FileName.Replace("''", "'");
                        }
                        // AssetInfo is listed directly under the job folder, not in a SUBFOLDER,
                        // matching where PrepareAssetInfo writes it.
                        sbFolderHierarchy.Append("<FILE>" + FileName + "\\AssetInfo</FILE>");
                        sbFolderHierarchy.Append("</FOLDER>");
                        sbFolderHierarchy.Append("</FOLDERCOLLECTION>");

                        // The ref outputs are assigned only on this path; on every early return
                        // they keep whatever values the caller passed in.
                        FolderHierarchy = sbFolderHierarchy.ToString();
                        JobPath = JobNamePath.ToString();
                    }
                }
                else
                {
                    // No Original rendition means no job folder is created and no files are moved.
                    ErrorXML = ALSolutionCommon.PrepareErrorXML("Original File must not be empty.");
                    return ErrorXML;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the section lookup, directory checks or file moves becomes
                // error XML; files moved before the failure stay in the job folder.
                ErrorXML = ALSolutionCommon.PrepareErrorXML(ex.Message);
                return ErrorXML;
            }
            // Empty string on success, or the AssetInfo error carried through from
            // PrepareAssetInfo.
            return ErrorXML;
        }

        /// <summary>
        /// Function which moves the Job Folder to catalog folder
        /// </summary>
        /// <param name="JobPath">Job folder to be moved</param>
        /// <param name="FileListXML">Error XMl, if there are any errors else returns empty string</param>
        /// <returns>Returns Error XMl, empty string if there are no erros in execution</returns>
        public string MoveJob(string JobPath, ref string FileListXML)
        {
            // ServerName receives the CATALOGER/MOUNTPOINT tenant setting, the root that the job
            // is moved to.
            string ServerName = "";
            string UserName = "";
            InfrastructureFacadeClass ObjInfrastructureFacade = null;
            try
            {
                // The tenant setting is read on every call instead of being cached, so a changed
                // mount point takes effect on the next job.
                ObjInfrastructureFacade = new InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                ErrorXML = ObjInfrastructureFacade.GetTenantSetting("CATALOGER/MOUNTPOINT", ref ServerName);
                // A non-empty error from the setting lookup is passed back unchanged.
                if (!String.IsNullOrEmpty(ErrorXML))
                {
                    return ErrorXML;
                }

                // A missing mount point is reported with the
                // CHECKIN_MOVEJOB_FILEWATCHERMOUNTPOINTNOTEXISTS code rather than attempting a
                // move.
                if (String.IsNullOrEmpty(ServerName))
                {
                    ErrorXML = ALSolutionCommon.PrepareErrorXML("CHECKIN_MOVEJOB_FILEWATCHERMOUNTPOINTNOTEXISTS", "");
                    return ErrorXML;
                }

                // Resolves the login name through search; GetUserName falls back to the numeric
                // UserID when the lookup fails.
                UserName = GetUserName(UserID);
                // Resets this instance's job path to the folder being moved, so later path checks
                // and writes refer to this job.
                JobNamePath.Remove(0, JobNamePath.Length);
                JobNamePath.Append(JobPath);

                //Transfer the Job folder to Catalog folder
                FileTransfer ObjFileTransfer = new FileTransfer(SessionID, UserID, TenantName, CurrentLanguage);
                // FileTransfer.MoveJob receives the hierarchy XML by ref, the mount point and the
                // user name, and its result becomes this method's result.
                ErrorXML = ObjFileTransfer.MoveJob(ref FileListXML, ServerName, UserName);
            }
            catch (Exception ex)
            {
                // Any exception is wrapped with a leading explanation and returned as error XML,
                // never thrown.
                ErrorXML = "Exception occured while moving job to catalog folder. Details are as follows,$BR$";
                ErrorXML += ex.Message;
                return ALSolutionCommon.PrepareErrorXML(ErrorXML);
            }
            return ErrorXML;
        }

        /// <summary>
        /// This function prepares the AssetInfo file
        /// </summary>
        /// <param name="FacetInformationXML"></param>
        /// <param name="SectionPath"></param>
        /// <param name="OriginalFileName"></param>
        /// <param name="AdditionalInfoXml"></param>
        /// <param name="DigitalAssetID"></param>
        /// <param name="ForCheckIn"></param>
        /// <returns></returns>
        public string PrepareAssetInfo(string FacetInformationXML, string SectionPath, string OriginalFileName, string AdditionalInfoXml, string DigitalAssetID, bool ForCheckIn)
        {
            // xmldoc holds the facet XML and xmlDocNewRecords the wrapped additional info while
            // the two are merged.
            StringBuilder strB = null;
            XmlDocument xmldoc = null;
            XmlDocument xmlDocNewRecords = null;
            StringBuilder strXML = null;
            XmlNode nde;
            string ErrorXML = "";

            try
            {
                // Merging only happens when both facet XML and additional info are supplied;
                // otherwise the facet XML is used as is, apart from removing a FACETINFORMATION
                // wrapper.
                if (!string.IsNullOrEmpty(FacetInformationXML) && !string.IsNullOrEmpty(AdditionalInfoXml))
                {
                    xmldoc = new XmlDocument();
                    // With XmlResolver set to null, DTDs and external entities in the caller's XML
                    // are not fetched while loading.
                    xmldoc.XmlResolver = null;
                    xmlDocNewRecords = new XmlDocument();
                    xmlDocNewRecords.XmlResolver = null;

                    // Facet XML must be a well-formed document with a single root element, or
                    // LoadXml throws and the catch returns error XML.
                    xmldoc.LoadXml(FacetInformationXML);

                    strXML = new StringBuilder(200);
                    // Additional info may have several top-level elements, so it is wrapped in an
                    // ADDITIONALINFO root to be loadable.
                    strXML.Append("<ADDITIONALINFO>" + AdditionalInfoXml + "</ADDITIONALINFO>");
                    xmlDocNewRecords.LoadXml(strXML.ToString());

                    // Only top-level additional info elements that carry a TYPE attribute take
                    // part in the merge; the rest pass through untouched.
                    foreach (XmlNode nd in xmlDocNewRecords.SelectNodes("/ADDITIONALINFO/*[@TYPE]"))
                    {
                        //Check if node exist in Facet information node then, need to merged up otherwise need to add new node
                        if (xmldoc.DocumentElement.SelectSingleNode(nd.Name) != null)
                        {
                            // Children of the first child of the additional node are merged into
                            // the facet node of the same names. Example: facet Rel/T holds A=1,
                            // additional Rel/T holds A=2 and B=3; afterwards facet A is 2 and B is
                            // appended.
                            foreach (XmlNode fNewNode in nd.ChildNodes[0].ChildNodes)
                            {
                                if (xmldoc.DocumentElement.SelectSingleNode(nd.Name + "/" + nd.ChildNodes[0].Name + "/" + fNewNode.Name) != null)
                                {
                                    xmldoc.DocumentElement.SelectSingleNode(nd.Name + "/" + nd.ChildNodes[0].Name + "/" + fNewNode.Name).InnerXml = fNewNode.InnerXml;
                                }
                                else
                                {
                                    xmldoc.DocumentElement.SelectSingleNode(nd.Name + "/" + nd.ChildNodes[0].Name).InnerXml += fNewNode.OuterXml;
                                }
                            }

                            // Once merged, the node is removed from the additional info so it is
                            // not written a second time below.
                            nd.ParentNode.RemoveChild(nd);
                        }
                    }

                    // Root elements are dropped and only their content is kept, because both
                    // pieces are spliced directly inside DIGITALASSET.
                    FacetInformationXML = xmldoc.DocumentElement.InnerXml;
                    AdditionalInfoXml = xmlDocNewRecords.DocumentElement.InnerXml;
                }
                else if (FacetInformationXML.IndexOf("<FACETINFORMATION>") != -1)
                {
                    // Only the FACETINFORMATION tags are removed; if FacetInformationXML is null
                    // here, IndexOf throws and the catch returns error XML.
                    FacetInformationXML = FacetInformationXML.Replace("<FACETINFORMATION>", "");
                    FacetInformationXML = FacetInformationXML.Replace("</FACETINFORMATION>", "");
                }

                // The file name is encoded for the NAME element, then doubled apostrophes are
                // collapsed back to one.
                ALSolutionCommon.EncodeSpecialCharacters(ref OriginalFileName);
                if (OriginalFileName.IndexOf("''") != -1)
                {
                    OriginalFileName = OriginalFileName.Replace("''", "'");
                }

                strB = new StringBuilder();
                // Both branches write ForCheckin='TRUE'; when ForCheckIn is false,
                // EnableVersioning='TRUE' is added as well.
                if (ForCheckIn)
                {
                    strB.Append("<ASSETINFO ForCheckin='TRUE'>");
                }
                else
                {
                    strB.Append("<ASSETINFO ForCheckin='TRUE' EnableVersioning='TRUE'>");
                }

                // The section path is encoded before going inside the double-quoted Path
                // attribute.
                ALSolutionCommon.EncodeSpecialCharacters(ref SectionPath);
                strB.AppendFormat("<SECTION Path=\"{0}\">", SectionPath);
                if (!CheckForMandatoryFacets)
                {
                    strB.Append("<DIGITALASSET CheckForMandatoryFacet='False'>");
                }
                else
                {
                    strB.Append("<DIGITALASSET>");
                }
                // NAME receives the original file name including its extension, since PrepareJob
                // passes OriginalFileWithExt.
                strB.AppendFormat("<NAME>{0}</NAME>", OriginalFileName);

                // DIGITALASSETID is written only when given, which is the case for assets coming
                // from a replicated system.
                if (!string.IsNullOrEmpty(DigitalAssetID))
                {
                    strB.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID);
                }

                if (!string.IsNullOrEmpty(FacetInformationXML))
                {
                    strB.Append(FacetInformationXML);
                }

                if (!string.IsNullOrEmpty(AdditionalInfoXml))
                {
                    strB.Append(AdditionalInfoXml);
                }

                strB.Append("</DIGITALASSET>");
                strB.Append("</SECTION>");
                // Interactive jobs always carry exactly one asset, so the count is fixed at 1.
                strB.AppendFormat("<DIGITALASSETCOUNT>1</DIGITALASSETCOUNT>");
                strB.Append("</ASSETINFO>");

                //Create the AssetInfo file in the Job folder
                StreamWriter objSW = new StreamWriter(JobNamePath.ToString() + "\\AssetInfo");
                // The file is written as "AssetInfo" with no extension in the folder currently
                // held by JobNamePath, replacing any earlier AssetInfo there.
                objSW.Write(strB.ToString());
                objSW.Close();
            }
            catch (Exception e)
            {
                ErrorXML = ALSolutionCommon.PrepareErrorXML("Error occured while preparing AssetInfo file :" + e.Message);
                return ErrorXML;
            }
            // Success always returns an empty string; only the catch produces error XML.
            return "";
        }

        /// <summary>
        /// Collects everything the worker needs into one value, because ParameterizedThreadStart
        /// passes a single object; returns at once without waiting for the catalog run or reporting
        /// its outcome.
        /// </summary>
        public void CatalogDigitalAssets(string DigitalAssetCollection, string SectionID, string AdditionalInfoXml)
        {
            CatalogDigitalAssetInput objInputParams;
            string SharedDrivePath = null;
            // The temp path is recorded in the input, while the worker decides on impersonation
            // from the SHAREDDRIVEROOT app setting.
            SharedDrivePath = ALSolutionCommon.GetTempPath(SessionID);
            objInputParams = new CatalogDigitalAssetInput();
            objInputParams.AdditionalInfoXml = AdditionalInfoXml;
            objInputParams.SectionID = SectionID;
            objInputParams.DigitalAssetCollection = DigitalAssetCollection;
            objInputParams.SharedDrivePath = SharedDrivePath;
            // The identity is captured on the caller's thread so the worker can impersonate the
            // same Windows user when it touches shared storage.
            objInputParams.User = WindowsIdentity.GetCurrent();

            ParameterizedThreadStart ptsCatalogAssetsAsynch = new ParameterizedThreadStart(CatalogAssetsAsynch);
            ThreadCatalogAssets = new Thread(ptsCatalogAssetsAsynch);
            // As a background thread the worker does not keep the process alive if the host shuts
            // down before it finishes.
            ThreadCatalogAssets.IsBackground = true;
            ThreadCatalogAssets.Name = "CatalogAssetsAsynch";
            ThreadCatalogAssets.Start(objInputParams);
        }

        /// <summary>
        /// Runs on the worker thread: look up renditions and metadata, download files, build the
        /// job, move it, then undo impersonation and end the thread. Its only result is left in the
        /// inherited ErrorXML field.
        /// </summary>
        public void CatalogAssetsAsynch(Object ObjCreateDigitalAssetInput)
        {
            XPathDocument xDoc = null;
            XPathNavigator xNavigator = null;
            StringBuilder DAList = null;
            string FileInfo = "";
            string FolderHierarchy = "";
            string JobPath = "";
            string SharedDrivePath = null;
            WindowsIdentity growIdent = null;
            bool isImpersonated = false;
            WindowsImpersonationContext growContext = null;
            // The argument is always the boxed CatalogDigitalAssetInput built by
            // CatalogDigitalAssets.
            CatalogDigitalAssetInput objInputParams = (CatalogDigitalAssetInput)ObjCreateDigitalAssetInput;

            // Impersonation happens only when SHAREDDRIVEROOT is configured; isImpersonated
            // records it so Undo is called only when Impersonate was.
            SharedDrivePath = ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
            if (!string.IsNullOrEmpty(SharedDrivePath))
            {
                growIdent = objInputParams.User;
                growContext = growIdent.Impersonate();
                isImpersonated = true;
            }

            string DigitalAssetCollection = objInputParams.DigitalAssetCollection;
            string SectionID = objInputParams.SectionID;
            string AdditionalInfoXml = objInputParams.AdditionalInfoXml;

            // ErrorXML is an inherited field that other methods here also overwrite, so it is
            // cleared before this run starts.
            ErrorXML = "";
            DAList = new StringBuilder();
            //Get all the Uploaded Files and save to Job folder
            FileInfo = GetFileInformation(DigitalAssetCollection);

            // GetFileInformation returns null on search failure and an empty string when nothing
            // was found; either way DAList stays empty and no job is built.
            if (!string.IsNullOrEmpty(FileInfo))
            {
                // The section ID travels inside the UploadedFiles attribute, where
                // PrepareJobAsynch reads it back.
                DAList.Append("<UploadedFiles SectionID='" + SectionID + "'>");
                DAList.Append(FileInfo);
                DAList.Append("</UploadedFiles>");
            }

            // Non-empty only when file information was found, because the wrapper was appended
            // only in that case.
            if (!string.IsNullOrEmpty(DAList.ToString()))
            {
                xDoc = new XPathDocument(new StringReader(DAList.ToString()));
                xNavigator = xDoc.CreateNavigator();

                //Prepare Job from UploadedFiles
                ErrorXML = PrepareJobAsynch(xNavigator, ref JobPath, ref FolderHierarchy, AdditionalInfoXml, true);

                //Move the job to catalog folder
                if (string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(FolderHierarchy))
                {
                    // Moving runs only when preparation reported no error and actually produced a
                    // hierarchy, which it does not when the section ID was empty or no Original
                    // file was listed.
                    ErrorXML = MoveJob(JobPath, ref FolderHierarchy);
                }
            }
            if (isImpersonated)
            {
                // Restores the thread's own identity before the thread ends.
                growContext.Undo();
            }
            // Aborts the thread held in ThreadCatalogAssets; when that is this worker itself, a
            // ThreadAbortException is raised here and ends it.
            ThreadCatalogAssets.Abort();
        }

        /// <summary>
        /// Reports whether a Windows service is running, checking locally when this machine is the
        /// primary cataloger and asking the cataloger's infrastructure web service otherwise.
        /// </summary>
        public bool IsServiceRunning(string ServiceName)
        {
            string IsCatalogerInstalled = null;
            string AppPoolingProtocol = null;
            string AppPoolingServer = null;
            string ServiceAddress = null;
            InfrastructureService ObjInfraSerivceWS = null;
            ALServiceHeader objAlServHdr = null;

            // Both registry values must read "1" for the local check; a missing value gives a
            // non-"1" result and selects the web service.
            IsCatalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\", "CatalogerInstalled");
            string IsPrimaryCataloger = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "IsPrimaryCataloger");
            //if catalog is installed on the same instance where system is running, check for a service running locally else hit web service.
            if (IsCatalogerInstalled == "1" && !String.IsNullOrEmpty(IsPrimaryCataloger) && IsPrimaryCataloger == "1")
            {
                // Local machine check for the named service.
                return ALCommon.IsServiceRunning(ServiceName);
            }
            else
            {
                AppPoolingProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Communication Protocol");
                AppPoolingServer = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Server Address");
                // Protocol and server values are concatenated directly, then the fixed service
                // path is appended, so the protocol value must carry its own separator.
                ServiceAddress = AppPoolingProtocol + AppPoolingServer + "/ALServices/ALInfrastructureWS.asmx";

                ObjInfraSerivceWS = new InfrastructureService();
                ObjInfraSerivceWS.Url = ServiceAddress;
                objAlServHdr = new ALServiceHeader();
                // The header IDs are parsed as unsigned 64-bit numbers; a non-numeric UserID or
                // SessionID throws FormatException, which this method does not catch.
                objAlServHdr.UserID = Convert.ToUInt64(UserID);
                objAlServHdr.SessionID = Convert.ToUInt64(SessionID);
                objAlServHdr.TenantName = TenantName;
                objAlServHdr.Language = CurrentLanguage;
                ObjInfraSerivceWS.ALServiceHeaderValue = objAlServHdr;
                return ObjInfraSerivceWS.IsServiceRunning(ServiceName);
            }
        }

        /// <summary>
        /// Gets the username for the given userID
        /// </summary>
        /// <param name="UserID">The user id</param>
        /// <returns>string containing the username</returns>
        private string GetUserName(string UserID)
        {
            // Searches the USER entity for the row whose USERID equals the given ID and returns
            // its LOGINNAME.
            Welbeza.WebServices.ALSearchWS.Search objSearchWS = null;
            string webserviceURL = "";
            XPathDocument xDoc = null;
            XPathNavigator xNavigator = null;

            StringBuilder sbSearchXML = new StringBuilder();

            sbSearchXML.Append("<INPUTXML>");
            sbSearchXML.Append("<SESSIONINFO TenantName=\"" + TenantName + "\" Language=\"" + CurrentLanguage + "\" UserID=\"" + UserID + "\" SessionID=\"" + SessionID + "\"/>");
            sbSearchXML.Append("<SEARCHCOLLECTION>");
            sbSearchXML.Append("<SEARCH>");
            sbSearchXML.Append("<TARGETOBJECT>USER</TARGETOBJECT>");
            sbSearchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            sbSearchXML.Append("<SORTCOLUMN>USERID</SORTCOLUMN>");
            sbSearchXML.Append("<SORTORDER>ASC</SORTORDER>");
            sbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearchXML.Append("<SEARCHSTRING/>");
            sbSearchXML.Append("<SEARCHALLFACETS>true</SEARCHALLFACETS>");
            sbSearchXML.Append("<FILTERMODE ApplyFilter=\"\"/>");
            sbSearchXML.Append("<FILTERLIST>");
            sbSearchXML.Append("<FILTER>");
            sbSearchXML.Append("<FIELDNAME>USERID</FIELDNAME>");
            sbSearchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            sbSearchXML.Append("<FIELDVALUE>" + UserID + "</FIELDVALUE>");
            sbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearchXML.Append("<NAVIGATIONPATH>USER</NAVIGATIONPATH>");
            sbSearchXML.Append("</FILTER>");
            sbSearchXML.Append("</FILTERLIST>");
            sbSearchXML.Append("<FIELDCOLLECTION>");
            sbSearchXML.Append("<TARGETENTITYFIELDS>");
            sbSearchXML.Append("<FIELD>USERID</FIELD>");
            sbSearchXML.Append("<FIELD>LOGINNAME</FIELD>");
            sbSearchXML.Append("</TARGETENTITYFIELDS>");
            sbSearchXML.Append("</FIELDCOLLECTION>");
            sbSearchXML.Append("</SEARCH>");
            sbSearchXML.Append("</SEARCHCOLLECTION>");
            sbSearchXML.Append("</INPUTXML>");

            objSearchWS = new Welbeza.WebServices.ALSearchWS.Search();
            // Without a configured ALSearchWS URL no search is made and the numeric UserID is
            // returned.
            webserviceURL = GetWebServiceURL("ALSearchWS");
            if (!String.IsNullOrEmpty(webserviceURL))
            {
                objSearchWS.Url = webserviceURL;
                // ErrorXML and OutputXml are inherited fields, so this call overwrites whatever
                // the calling method had stored in them.
                ErrorXML = objSearchWS.DoSearch(sbSearchXML.ToString(), ref OutputXml);

                if (String.IsNullOrEmpty(ErrorXML))
                {
                    xDoc = new XPathDocument(new StringReader(OutputXml));
                    xNavigator = xDoc.CreateNavigator();

                    // Takes the first LOGINNAME element anywhere in the result.
                    xNavigator = xNavigator.SelectSingleNode("descendant::LOGINNAME");
                    if (xNavigator != null)
                    {
                        return xNavigator.Value;
                    }
                }
            }
            // Fallback for a missing URL, a search error or no matching user: the ID itself is
            // used as the user name.
            return UserID;
        }

        /// <summary>
        /// Function which returns the path of given section id
        /// </summary>
        /// <param name="SectionID">Section Id whose path needs to be returned</param>
        /// <returns>path of the section</returns>
        private string GetSectionPath(string SectionID)
        {
            // Resolves a section ID to its PATH through one search call, returning an empty string
            // when the search errors or finds no PATH.
            SearchConfiguration ObjSearch = null;
            XPathDocument xDoc = null;
            XPathNavigator xNavigator = null;
            XPathNavigator xPathNavigator = null;
            StringReader stringReader = null;
            
            string output = "";
            string ErrorXML = "";

            try
            {
                ObjSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                //Call web service of ALSearchWS to get the path information
                ErrorXML = ObjSearch.DoSearch(PrepareSerchXml(SectionID), ref output);
                // A non-empty error from DoSearch is not raised; the method simply falls through
                // to return an empty section path.
                if (String.IsNullOrEmpty(ErrorXML))
                {

                    stringReader = new StringReader(output);
                    xDoc = new XPathDocument(stringReader);
                    xNavigator = xDoc.CreateNavigator();

                    // The first PATH element anywhere in the output is taken as the section's
                    // path.
                    xPathNavigator = xNavigator.SelectSingleNode("descendant::PATH");
                    if (xPathNavigator != null)
                    {
                        return xPathNavigator.Value;
                    }
                }
            }
            catch(Exception ex)
            { 
                // Exceptions are passed on: PrepareJob's catch turns them into error XML, while
                // PrepareJobAsynch rethrows them too.
                throw ex;
            }
            return "";
        }

        /// <summary>
        /// Prepares search XML to get the path information of the given section
        /// </summary>
        /// <param name="SectinID">Section Id for which path information needs to be retrieved</param>
        /// <returns>Search Xml</returns>
        private string PrepareSerchXml(string SectinID)
        {
            // Search request for the SECTION entity filtered on SECTIONID equal to the given ID,
            // returning the SECTIONID and PATH fields.
            StringBuilder strB = new StringBuilder();
            strB.Append("<INPUTXML>");
            strB.Append("<SESSIONINFO TenantName=\"" + TenantName + "\" Language=\"" + CurrentLanguage + "\" UserID=\"" + UserID + "\" SessionID=\"" + SessionID + "\"/>");
            strB.Append("<SEARCHCOLLECTION>");
            strB.Append("<SEARCH>");
            strB.Append("<TARGETOBJECT>SECTION</TARGETOBJECT>");
            strB.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            strB.Append("<SORTCOLUMN>SECTIONID</SORTCOLUMN>");
            strB.Append("<SORTORDER>ASC</SORTORDER>");
            strB.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            strB.Append("<SEARCHSTRING/>");
            strB.Append("<SEARCHALLFACETS>true</SEARCHALLFACETS>");
            strB.Append("<FILTERMODE ApplyFilter=\"\"/>");
            strB.Append("<FILTERLIST>");
            strB.Append("<FILTER>");
            strB.Append("<FIELDNAME>SECTIONID</FIELDNAME>");
            strB.Append("<OPERATOR>EQUALTO</OPERATOR>");
            strB.Append("<FIELDVALUE>" + SectinID + "</FIELDVALUE>");
            strB.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            strB.Append("<NAVIGATIONPATH>SECTION</NAVIGATIONPATH>");
            strB.Append("</FILTER>");
            strB.Append("</FILTERLIST>");
            strB.Append("<FIELDCOLLECTION>");
            strB.Append("<TARGETENTITYFIELDS>");
            strB.Append("<FIELD>SECTIONID</FIELD>");
            strB.Append("<FIELD>PATH</FIELD>");
            strB.Append("</TARGETENTITYFIELDS>");
            strB.Append("</FIELDCOLLECTION>");
            strB.Append("</SEARCH>");
            strB.Append("</SEARCHCOLLECTION>");
            strB.Append("</INPUTXML>");
            return strB.ToString();
        }

        /// <summary>
        /// Function which returns the registry key
        /// </summary>
        /// <param name="Key">Key name of the registry</param>
        /// <param name="StringKey">Root key name</param>
        /// <returns>Value of the registry key as a string</returns>
        public string ReadRegistryKey(string Key, string StringKey)
        {
            // Reads a value under HKEY_LOCAL_MACHINE and returns it as text; null when either
            // argument is null, the key does not exist or the value is absent.
            RegistryKey CurrentRegistryKey = null;
            string sReturnVal = null;
            object objvalue = null;
            try
            {
                if ((Key == null) || (StringKey == null))
                {
                    return null;
                }

                CurrentRegistryKey = Registry.LocalMachine.OpenSubKey(Key);
                if (CurrentRegistryKey == null)
                {
                    return null;
                }

                objvalue = CurrentRegistryKey.GetValue(StringKey);
                if (objvalue == null)
                {
                    return null;
                }

                // Convert.ToString turns any value kind into text; a DWORD value of 1 becomes "1".
                sReturnVal = Convert.ToString(objvalue);
                CurrentRegistryKey.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sReturnVal;
        }

        /// <summary>
        /// Batch counterpart of PrepareJob. It names the job "CatalogJob_&lt;timestamp&gt;", does
        /// no long-path check, takes file names from each File's OriginalFileName attribute and
        /// source paths from the element text, and writes AssetInfo through
        /// PrepareBatchCatalogAssetInfo.
        /// </summary>
        private string PrepareJobAsynch(XPathNavigator xNavigator, ref string JobPath, ref string FolderHierarchy, string AdditionalInfoXml, bool ForCheckIn)
        {

            XPathNodeIterator xNodeIterator = null;
            XPathNavigator xFileNavigator = null;
            XPathNavigator xSectionNavigator = null;
            string ErrorXML = "";
            string FileName = "";
            string OriginalFileName = "";
            string NTFSFolderPath = "";
            string SectionId = "";
            string SectionPath = "";
            string GetFilePath = "";
            string DateTimeVal = "";
            StringBuilder sbFolderHierarchy;
            try
            {
                // The UploadedFiles element must exist; its SectionID attribute decides whether
                // any work is done at all.
                xSectionNavigator = xNavigator.SelectSingleNode("descendant::UploadedFiles");
                SectionId = xSectionNavigator.GetAttribute("SectionID", "");
                // An empty section ID skips everything and returns an empty string with JobPath
                // and FolderHierarchy untouched, which makes CatalogAssetsAsynch skip MoveJob.
                if (!String.IsNullOrEmpty(SectionId))
                {
                    SectionPath = GetSectionPath(SectionId);

                    //Get the Original file which uploaded
                    xFileNavigator = xNavigator.SelectSingleNode("descendant::File[@RenditionType='Original']");
                    if (xFileNavigator != null)
                    {
                        GetFilePath = xFileNavigator.InnerXml;
                        // Text after the last backslash of the Original file's path, decoded, as
                        // in PrepareJob.
                        OriginalFileName = GetFilePath.Substring(GetFilePath.LastIndexOf("\\") + 1);

                        ALSolutionCommon.DecodeSpecialCharacters(ref OriginalFileName);

                        // Batch jobs hold many assets, so the job takes a fixed base name instead
                        // of a file name.
                        FileName = "CatalogJob";
                        JobName.Remove(0, JobName.Length);
                        JobNamePath.Remove(0, JobNamePath.Length);
                        // Same unpadded year-month-day-hour-minute-second timestamp as PrepareJob.
                        DateTimeVal = System.DateTime.Now.Year + "" + System.DateTime.Now.Month + "" + System.DateTime.Now.Day + "" + System.DateTime.Now.Hour + "" + System.DateTime.Now.Minute + "" + System.DateTime.Now.Second;
                        JobName.AppendFormat("{0}_{1}", FileName, DateTimeVal);

                        InstallationDir = ALSolutionCommon.GetInstallationDir();

                        // Same folder layout as PrepareJob: TempPath\UserID\TmpJobs\JobName.
                        JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(SessionID), UserID, TempJobFolderName, JobName);

                        // Directory creation failures get their own error XML message; all other
                        // exceptions here are rethrown.
                        try
                        {
                            if (!Directory.Exists(JobNamePath.ToString()))
                            {
                                Directory.CreateDirectory(JobNamePath.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            return ALSolutionCommon.PrepareErrorXML("Cannot create Job directory: " + e.Message);
                        }

                        FileName = JobName.ToString();
                        ALSolutionCommon.EncodeSpecialCharacters(ref FileName);

                        sbFolderHierarchy = new StringBuilder();
                        sbFolderHierarchy.Append("<FOLDERCOLLECTION>");
                        sbFolderHierarchy.Append("<FOLDER Name=\"" + FileName + "\">");

                        //Get List of uploaded files and move each of them to Job directory
                        xNodeIterator = xNavigator.Select("descendant::File");
                        foreach (XPathNavigator xFNavigator in xNodeIterator)
                        {
                            // NTFSFolder is the rendition type with an "s" appended by
                            // PrepareFileInformationXml, so Original files land in "Originals".
                            NTFSFolderPath = xFNavigator.GetAttribute("NTFSFolder", "");

                            // The subfolder must resolve inside the job folder or
                            // EnsureInsideJobFolder throws IOException.
                            EnsureInsideJobFolder(JobNamePath.ToString() + "\\" + NTFSFolderPath);
                            if (!Directory.Exists(JobNamePath.ToString() + "\\" + NTFSFolderPath))
                            {
                                Directory.CreateDirectory(JobNamePath.ToString() + "\\" + NTFSFolderPath);
                            }

                            // The target name comes from the OriginalFileName attribute, which may
                            // carry a "1_"-style prefix for duplicate names.
                            FileName = xFNavigator.GetAttribute("OriginalFileName", "");

                            ALSolutionCommon.DecodeSpecialCharacters(ref FileName);
                            string tmpFilePath = JobNamePath.ToString() + "\\" + NTFSFolderPath + "\\" + FileName;

                            EnsureInsideJobFolder(tmpFilePath);
                            // The element's string value is the downloaded file path; the file is
                            // moved out of the download folder into the job.
                            File.Move(xFNavigator.Value, tmpFilePath);
                            FileName = tmpFilePath;
                            ALSolutionCommon.EncodeSpecialCharacters(ref FileName);
                            // Unlike PrepareJob, the encoded path is not passed through the
                            // apostrophe collapse before going into the hierarchy.
                            sbFolderHierarchy.Append("<SUBFOLDER Name='" + NTFSFolderPath + "'>");
                            sbFolderHierarchy.Append("<FILE>" + FileName + "</FILE>");
                            sbFolderHierarchy.Append("</SUBFOLDER>");
                        }

                        //Prepare AssetInfo file and move it to Job directory
                        ErrorXML = PrepareBatchCatalogAssetInfo(SectionPath, AdditionalInfoXml, xNavigator, ForCheckIn);

                        // The AssetInfo entry is added even if PrepareBatchCatalogAssetInfo
                        // returned error XML; that error is what the method returns.
                        FileName = JobNamePath.ToString();
                        ALSolutionCommon.EncodeSpecialCharacters(ref FileName);
                        sbFolderHierarchy.Append("<FILE>" + FileName + "\\AssetInfo</FILE>");
                        sbFolderHierarchy.Append("</FOLDER>");
                        sbFolderHierarchy.Append("</FOLDERCOLLECTION>");

                        FolderHierarchy = sbFolderHierarchy.ToString();
                        JobPath = JobNamePath.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed on to the caller; CatalogAssetsAsynch has no handler of
                // its own.
                throw ex;
            }
            return ErrorXML;
        }

        /// <summary>
        /// Function which reads the XML passed and prepares another XML which contains the information like file name, rendition type etc...
        /// </summary>
        /// <param name="AssetIDList">XML which contains list of Digital Asset Id's</param>
        /// <returns>XML containing the information like file name, rendition type etc..</returns>
        private string GetFileInformation(string AssetIDList)
        {
            // Builds one search request holding two SEARCH blocks, one for current revisions with
            // their renditions and one for asset metadata, then returns File elements for every
            // downloaded rendition and stores the metadata to disk.
            StringBuilder sbGetFileInfoSearch = null;
            string strOutput = "";
            string strError = "";
            SearchConfiguration objSearchWS = null;
            XmlDocument xdoc = null;
            XmlNode xnode = null;
            XmlNode xNodeRendition = null;
            XmlNodeList xmlNodeAssetList = null;
            XmlNode xNodeDigitalAsset = null;
            XmlNode xNodeAssetRendition = null;
            string OriginalfileName = "";
            string fileExtension = "";
            string DigitalAssetID = "";
            StringBuilder sbFileInfo = null;
            // Counts repeated asset names with upper-cased keys so that names differing only in
            // case count as duplicates.
            Hashtable htFilenames = new Hashtable();
            int occurenceCntr = 0;
            string fileInfo = null;
            try
            {
                //Prepare search related input xml
                sbGetFileInfoSearch = new StringBuilder();
                sbGetFileInfoSearch.Append("<INPUTXML>");
                // The session info is passed inside the request XML as well as being used to
                // construct the search facade.
                sbGetFileInfoSearch.AppendFormat("<SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>", TenantName, CurrentLanguage, UserID, SessionID);
                sbGetFileInfoSearch.Append("<SEARCHCOLLECTION>");
                sbGetFileInfoSearch.Append("<SEARCH>");
                sbGetFileInfoSearch.Append("<TARGETOBJECT>CONTENTREVISION</TARGETOBJECT>");
                sbGetFileInfoSearch.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                sbGetFileInfoSearch.Append("<SORTCOLUMN>CONTENTREVISIONID</SORTCOLUMN>");
                sbGetFileInfoSearch.Append("<SORTORDER>ASC</SORTORDER>");
                sbGetFileInfoSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbGetFileInfoSearch.Append("<SEARCHSTRING/>");
                sbGetFileInfoSearch.Append("<SEARCHALLFACETS>true</SEARCHALLFACETS>");
                sbGetFileInfoSearch.Append("<FILTERMODE ApplyFilter=''/>");
                sbGetFileInfoSearch.Append("<FILTERLIST>");
                sbGetFileInfoSearch.Append("<FILTER>");
                sbGetFileInfoSearch.Append("<FIELDNAME>DIGITALASSETID</FIELDNAME>");
                sbGetFileInfoSearch.Append("<OPERATOR>IN</OPERATOR>");
                // The ID list is placed verbatim between parentheses for the IN operator.
                sbGetFileInfoSearch.AppendFormat("<FIELDVALUE>({0})</FIELDVALUE>", AssetIDList);
                sbGetFileInfoSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbGetFileInfoSearch.Append("<NAVIGATIONPATH>CONTENTREVISION.DIGITALASSET_CURRENTREVISION</NAVIGATIONPATH>");
                sbGetFileInfoSearch.Append("</FILTER>");
                sbGetFileInfoSearch.Append("<FILTER>");
                // Three RENDITIONTYPE filters cover Thumbnail, Original and Preview, the only
                // renditions handled below.
                sbGetFileInfoSearch.Append("<FIELDNAME>RENDITIONTYPE</FIELDNAME>");
                sbGetFileInfoSearch.Append("<OPERATOR>LIKE</OPERATOR>");
                sbGetFileInfoSearch.Append("<FIELDVALUE>Thumbnail</FIELDVALUE>");
                sbGetFileInfoSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbGetFileInfoSearch.Append("<NAVIGATIONPATH>CONTENTREVISION.CONTENTREVISION_RENDITION</NAVIGATIONPATH>");
                sbGetFileInfoSearch.Append("</FILTER>");
                sbGetFileInfoSearch.Append("<FILTER>");
                sbGetFileInfoSearch.Append("<FIELDNAME>RENDITIONTYPE</FIELDNAME>");
                sbGetFileInfoSearch.Append("<OPERATOR>LIKE</OPERATOR>");
                sbGetFileInfoSearch.Append("<FIELDVALUE>Original</FIELDVALUE>");
                sbGetFileInfoSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbGetFileInfoSearch.Append("<NAVIGATIONPATH>CONTENTREVISION.CONTENTREVISION_RENDITION</NAVIGATIONPATH>");
                sbGetFileInfoSearch.Append("</FILTER>");
                sbGetFileInfoSearch.Append("<FILTER>");
                sbGetFileInfoSearch.Append("<FIELDNAME>RENDITIONTYPE</FIELDNAME>");
                sbGetFileInfoSearch.Append("<OPERATOR>LIKE</OPERATOR>");
                sbGetFileInfoSearch.Append("<FIELDVALUE>Preview</FIELDVALUE>");
                sbGetFileInfoSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbGetFileInfoSearch.Append("<NAVIGATIONPATH>CONTENTREVISION.CONTENTREVISION_RENDITION</NAVIGATIONPATH>");
                sbGetFileInfoSearch.Append("</FILTER>");
                sbGetFileInfoSearch.Append("</FILTERLIST>");
                sbGetFileInfoSearch.Append("<FIELDCOLLECTION>");
                sbGetFileInfoSearch.Append("<TARGETENTITYFIELDS>");
                sbGetFileInfoSearch.Append("<FIELD>CONTENTREVISIONID</FIELD>");
                sbGetFileInfoSearch.Append("</TARGETENTITYFIELDS>");
                // Rendition fields requested here (NAME, RENDITIONTYPE, FILEFORMAT and the file
                // references) are what PrepareFileInformationXml and GetFileAsynch later read from
                // each ASSETRENDITION.
                sbGetFileInfoSearch.Append("<RELATEDENTITYFIELDS NavigationPath='CONTENTREVISION.CONTENTREVISION_RENDITION'>");
                sbGetFileInfoSearch.Append("<FIELD>ASSETRENDITIONID</FIELD>");
                sbGetFileInfoSearch.Append("<FIELD>NAME</FIELD>");
                sbGetFileInfoSearch.Append("<FIELD>RENDITIONTYPE</FIELD>");
                sbGetFileInfoSearch.Append("<FIELD>FILENAME</FIELD>");
                sbGetFileInfoSearch.Append("<FIELD>ACTUALFILE</FIELD>");
                sbGetFileInfoSearch.Append("<FIELD>FILEFORMAT</FIELD>");
                sbGetFileInfoSearch.Append("<FIELD>FILESIZE</FIELD>");
                sbGetFileInfoSearch.Append("</RELATEDENTITYFIELDS>");
                sbGetFileInfoSearch.Append("<RELATEDENTITYFIELDS NavigationPath='CONTENTREVISION.DIGITALASSET_CURRENTREVISION'>");
                sbGetFileInfoSearch.Append("<FIELD>DIGITALASSETID</FIELD>");
                sbGetFileInfoSearch.Append("<FIELD>NAME</FIELD>");
                sbGetFileInfoSearch.Append("</RELATEDENTITYFIELDS>");
                sbGetFileInfoSearch.Append("</FIELDCOLLECTION>");
                sbGetFileInfoSearch.Append("</SEARCH>");

                //Add additional search xml, this is to preapre XML which contains metadata information
                string strXML = PrepareSearchXMLForMetaData(AssetIDList);

                if (!string.IsNullOrEmpty(strXML))
                {
                    sbGetFileInfoSearch.Append(strXML);
                }

                sbGetFileInfoSearch.Append("</SEARCHCOLLECTION>");
                sbGetFileInfoSearch.Append("</INPUTXML>");

                sbFileInfo = new StringBuilder();

                //Call the serach web service to get the information about the file
                objSearchWS = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                strError = objSearchWS.DoSearch(sbGetFileInfoSearch.ToString(), ref strOutput);
                // Null signals failure to CatalogAssetsAsynch, both for a search error and for
                // empty output.
                if (String.IsNullOrEmpty(strError) && !String.IsNullOrEmpty(strOutput))
                {
                    xdoc = new XmlDocument();
                    xdoc.LoadXml(strOutput);
                    // One CONTENTREVISION per asset, since the filter follows each asset's current
                    // revision.
                    xmlNodeAssetList = xdoc.SelectNodes("descendant::CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                    for (int i = 0; i < xmlNodeAssetList.Count; i++)
                    {
                        OriginalfileName = "";
                        xNodeDigitalAsset = xmlNodeAssetList[i];
                        // Every revision must carry its asset's DIGITALASSETID; if it is missing,
                        // the exception makes the method return null.
                        DigitalAssetID = xNodeDigitalAsset.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET/DIGITALASSETID").InnerText;
                        if (xNodeDigitalAsset.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET/NAME") != null)
                        {
                            OriginalfileName = xNodeDigitalAsset.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET/NAME").InnerText;
                            // A name without any dot gets the Original rendition's FILEFORMAT as
                            // extension, so "Sunset" with format "jpg" becomes "Sunset.jpg".
                            if (OriginalfileName.IndexOf(".") == -1)
                            {
                                xnode = xNodeDigitalAsset.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Original']/FILEFORMAT");
                                if (xnode != null)
                                {
                                    fileExtension = xnode.InnerText;
                                    OriginalfileName = OriginalfileName + "." + fileExtension;
                                }
                            }
                        }

                        // The first occurrence of a name gets counter 0 and later ones 1, 2 and so
                        // on. Example: "a.jpg", "A.JPG", "a.jpg" give 0, 1, 2, and the later two
                        // are prefixed "1_" and "2_".
                        if (!htFilenames.Contains(OriginalfileName.ToUpper()))
                        {
                            htFilenames.Add(OriginalfileName.ToUpper(), 0);
                            occurenceCntr = 0;
                        }
                        else
                        {
                            occurenceCntr = (int)htFilenames[OriginalfileName.ToUpper()];
                            occurenceCntr++;
                            htFilenames[OriginalfileName.ToUpper()] = occurenceCntr;
                        }

                        //Get Original file
                        xNodeAssetRendition = xNodeDigitalAsset.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Original']");
                        // Renditions are appended in the fixed order Original, Preview, Thumbnail;
                        // a missing rendition is skipped.
                        if (xNodeAssetRendition != null)
                        {
                            fileInfo = PrepareFileInformationXml(xNodeAssetRendition, OriginalfileName, occurenceCntr, DigitalAssetID);
                            sbFileInfo.Append(fileInfo);
                        }

                        //Get Preview file
                        xNodeAssetRendition = xNodeDigitalAsset.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Preview']");
                        if (xNodeAssetRendition != null)
                        {
                            fileInfo = PrepareFileInformationXml(xNodeAssetRendition, OriginalfileName, occurenceCntr, DigitalAssetID);
                            sbFileInfo.Append(fileInfo);
                        }

                        //Get Thumbnail file
                        xNodeAssetRendition = xNodeDigitalAsset.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Thumbnail']");
                        if (xNodeAssetRendition != null)
                        {
                            fileInfo = PrepareFileInformationXml(xNodeAssetRendition, OriginalfileName, occurenceCntr, DigitalAssetID);
                            sbFileInfo.Append(fileInfo);
                        }
                    }

                    //Prepare XML about metadata information
                    xNodeDigitalAsset = xdoc.SelectSingleNode("descendant::DIGITALASSETCOLLECTION");
                    // Metadata from the second SEARCH block is saved as
                    // <SessionID>_AssetMetaData.xml in the download path for
                    // PrepareBatchCatalogAssetInfo to read back.
                    if (xNodeDigitalAsset != null)
                    {
                        string strXMLFile = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + SessionID + "_AssetMetaData.xml";
                        StreamWriter objSW = new StreamWriter(strXMLFile);
                        objSW.Write(xNodeDigitalAsset.OuterXml);
                        objSW.Close();
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed download folder write, makes the method return
                // null.
                return null;
            }
            return sbFileInfo.ToString();
        }

        /// <summary>
        /// Turns one ASSETRENDITION node into a File element whose text is a local copy of the
        /// rendition; returns an empty string when the node has no FILESYSTEM or the file could not
        /// be obtained.
        /// </summary>
        private string PrepareFileInformationXml(XmlNode RenditionNode, string OriginalFileName, int occurenceCntr, string DigitalAssetID)
        {
            XmlNode FileSystemNode = null;
            XmlNode fileFormatNode = null;
            string strFileInfo = "";
            string RenditionType = "";
            string fileExtension = "";
            StringBuilder sbFileInfo = new StringBuilder(100);
            string ActualFileName = null;
            if (RenditionNode.SelectSingleNode("RENDITIONTYPE") != null)
            {
                RenditionType = RenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText;
            }

            fileFormatNode = RenditionNode.SelectSingleNode("FILEFORMAT");
            if (fileFormatNode != null)
            {
                fileExtension = fileFormatNode.InnerText;
            }

            FileSystemNode = RenditionNode.SelectSingleNode("FILESYSTEM");
            if (FileSystemNode != null)
            {
                string FileNameBeingProcessed = "";

                // Non-original renditions are named after the original plus their own format, so a
                // Preview with format "png" of "Sunset.jpg" becomes "Sunset.jpg.png"; the Original
                // keeps "Sunset.jpg".
                if (!RenditionType.ToUpper().Equals("ORIGINAL"))
                {
                    FileNameBeingProcessed = OriginalFileName + "." + fileExtension;
                }
                else
                {
                    FileNameBeingProcessed = OriginalFileName;
                }
                // ActualFileName keeps the name before any duplicate prefix, for use as the
                // asset's display name.
                ActualFileName = FileNameBeingProcessed;

                if (occurenceCntr > 0)
                {
                    // Duplicates get a counter prefix, for example the second "Sunset.jpg" becomes
                    // "1_Sunset.jpg".
                    FileNameBeingProcessed = String.Format("{0}_{1}", occurenceCntr.ToString(), FileNameBeingProcessed);
                }

                // The local file name is OBJECTID plus the extension of the stored NAME, the same
                // name GetFileAsynch downloads to.
                string strFilepath = FileSystemNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + DamCommon.GetFileExtension(FileSystemNode.FirstChild.SelectSingleNode("NAME").InnerText);
                string strPathForServer = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + strFilepath;

                // A file already in the download path is reused; otherwise it is downloaded now.
                if (!File.Exists(strPathForServer))
                {
                    strFileInfo = GetFileAsynch(FileSystemNode, RenditionType, FileNameBeingProcessed);
                }
                else
                {
                    strFileInfo = strPathForServer;
                }
                if (!String.IsNullOrEmpty(strFileInfo))
                {
                    // NTFSFolder is the rendition type with "s" appended, for example "Originals";
                    // the element text is the local path of the file.
                    sbFileInfo.AppendFormat("<File RenditionType='{0}' NTFSFolder='{0}s' DigitalAssetID='{1}' OriginalFileName='{2}' ActualFileName='{3}'>", RenditionType, DigitalAssetID, ALSolutionCommon.TrimAndReplaceSpecialChars(FileNameBeingProcessed), ALSolutionCommon.TrimAndReplaceSpecialChars(ActualFileName));
                    sbFileInfo.Append(ALSolutionCommon.TrimAndReplaceSpecialChars(strFileInfo));
                    sbFileInfo.Append("</File>");
                }
            }
            return sbFileInfo.ToString();
        }

        /// <summary>
        /// Downloads the file described by a FILESYSTEM node and returns its local path, or an
        /// empty string on any failure.
        /// </summary>
        public string GetFileAsynch(XmlNode FileSystemNode, string RenditionType, string GetFileName)
        {
            string strGetFileInputXML = null;
            XmlNode objAL_BinderNameNode = null;
            XmlNode objALObjectID = null;
            FileTransfer ObjFileTransfer = null;
            string DownloadFilePath = null;
            bool UseMediaServer = false;
            try
            {
                if (FileSystemNode != null)
                {
                    ErrorXML = null;
                    // ObjFileFacade is an inherited field, replaced on every call.
                    ObjFileFacade = new FileFacade(SessionID, UserID, TenantName, CurrentLanguage);

                    //Set fileRequired attribute.
                    ((XmlElement)FileSystemNode.FirstChild).SetAttribute("FileRequired", "YES");

                    //Get ObjectID
                    objALObjectID = FileSystemNode.SelectSingleNode("descendant::OBJECTID");
                    // The object ID is copied onto the FILESYSTEM element itself; this changes the
                    // caller's search-result node in place.
                    if (objALObjectID != null)
                    {
                        ((XmlElement)FileSystemNode).SetAttribute("ObjectID", objALObjectID.InnerText);
                    }

                    //Call FileFacade GetFile method
                    strGetFileInputXML = FileSystemNode.OuterXml;
                    // GetFile rewrites the XML passed by ref with the file's storage details; any
                    // non-empty error ends the method with an empty string.
                    ErrorXML = ObjFileFacade.GetFile(ref strGetFileInputXML);
                    if (ErrorXML != null && ErrorXML != "")
                        return "";


                    //serialise strOutputXml to an XmlDocument
                    XmlDocument objOutputXmlDocument = new XmlDocument();
                    // The rewritten XML is parsed again and FILESYSTEM is looked up in the new
                    // document, not in the node passed in.
                    objOutputXmlDocument.LoadXml(strGetFileInputXML);

                    //Get File details.
                    FileSystemNode = objOutputXmlDocument.SelectSingleNode("//FILESYSTEM");

                    //Add file path.
                    objAL_BinderNameNode = FileSystemNode.OwnerDocument.CreateElement("SOURCEPATH");
                    // SOURCEPATH is added as a copy of the stored PATH, so the transfer step gets
                    // the source location under that element name.
                    objAL_BinderNameNode.InnerText = FileSystemNode.FirstChild.SelectSingleNode("PATH").InnerText;
                    FileSystemNode.FirstChild.AppendChild(objAL_BinderNameNode);

                    //Get the Download location 
                    DownloadFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName);

                    //Set file Server.
                    if (FileSystemNode.FirstChild.SelectSingleNode("ONMEDIASERVER") != null)
                    {
                        // ONMEDIASERVER must read "True" or "False" (case-insensitive); any other
                        // text throws, and the catch returns an empty string.
                        UseMediaServer = bool.Parse(FileSystemNode.FirstChild.SelectSingleNode("ONMEDIASERVER").InnerText);
                    }

                    ObjFileTransfer = new FileTransfer(SessionID, UserID, TenantName, CurrentLanguage);

                    ObjFileTransfer.GetFilePath = DownloadFilePath;

                    ObjFileTransfer.UseMediaServer = UseMediaServer;

                    OutputXml = FileSystemNode.OuterXml;

                    ErrorXML = null;
                    // Downloads to OBJECTID plus extension, matching the name
                    // PrepareFileInformationXml checks for an existing copy.
                    ObjFileTransfer.DownloadFileName = FileSystemNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + DamCommon.GetFileExtension(FileSystemNode.FirstChild.SelectSingleNode("NAME").InnerText);

                    ErrorXML = ObjFileTransfer.GetFile(ref OutputXml);

                    // Only a null result means success; an empty-string error also leads to
                    // returning an empty string.
                    if (ErrorXML == null)
                    {
                        return DownloadFilePath + FileSystemNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + DamCommon.GetFileExtension(FileSystemNode.FirstChild.SelectSingleNode("NAME").InnerText);
                    }

                }
            }
            catch (Exception ex)
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// Writes the batch AssetInfo file listing one DIGITALASSET per Original file, each filled
        /// from the saved metadata and merged with the caller's additional info through the
        /// relationship types listed in FacetsForDigitalAsset.xml.
        /// </summary>
        public string PrepareBatchCatalogAssetInfo(string SectionPath, string AdditionalInfoXml, XPathNavigator xNavigator, bool ForCheckIn)
        {
            StringBuilder strB = null;
            XmlDocument xmldoc = null;
            XPathDocument xmlDocFacetInfo = null;
            XmlNode nde = null;
            XmlNode nde1 = null;
            XmlNode nde2 = null;
            XPathNavigator nav = null;
            XPathNodeIterator nd = null;
            XPathNodeIterator ndAssetFiles = null;
            string DigitalAssetId = "";
            string OriginalFileName = "";
            XmlNode relaNodeAdditional = null;
            string relationshipName = "";
            string typeName = "";
            string primaryKey = "";
            string ErrorXML = "";
            XmlDocument xmldocFacetInfo = null;
            StringBuilder strBFacetRelatedInfo = null;
            XmlNodeList nNodeList = null;
            XmlNodeList nNodeList1 = null;
            string installationPath = null;
            installationPath = ALSolutionCommon.GetInstallationDir();
            // Both files are produced earlier in the same run: the metadata by GetFileInformation
            // and the facet types by PrepareSearchXMLForMetaData.
            string strFacetInfoPath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "\\" + SessionID + "_AssetMetaData.xml";
            string strFacetInfoPathTypes = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "\\" + "FacetsForDigitalAsset.xml";
            StreamWriter objSW;
            try
            {
                // Relationship merging needs the facet types file; without it nav, xmldoc and the
                // additional-info builder stay null and the merge block below is skipped.
                if (File.Exists(strFacetInfoPathTypes))
                {
                    xmlDocFacetInfo = new XPathDocument(strFacetInfoPathTypes);
                    nav = xmlDocFacetInfo.CreateNavigator();
                    if (nav != null)
                    {
                        xmldoc = new XmlDocument();
                        xmldoc.XmlResolver = null;
                        strBFacetRelatedInfo = new StringBuilder(200);
                        strBFacetRelatedInfo.Append("<ADDITIONALINFO>" + AdditionalInfoXml + "</ADDITIONALINFO>");
                    }
                }

                // The metadata file is needed: without it nde stays null and the SelectNodes call
                // below throws, producing error XML.
                if (File.Exists(strFacetInfoPath))
                {
                    xmldocFacetInfo = new XmlDocument();
                    xmldocFacetInfo.Load(strFacetInfoPath);
                    nde = xmldocFacetInfo.SelectSingleNode("DIGITALASSETCOLLECTION");
                }

                // Each Original File element becomes one DIGITALASSET, and their count is written
                // as DIGITALASSETCOUNT.
                ndAssetFiles = xNavigator.Select("descendant::UploadedFiles/File[@RenditionType='Original']");

                ALSolutionCommon.EncodeSpecialCharacters(ref OriginalFileName);
                strB = new StringBuilder();
                // Unlike PrepareAssetInfo, a false ForCheckIn writes ForCheckin='FALSE' and no
                // versioning attribute.
                if (ForCheckIn)
                {
                    strB.Append("<ASSETINFO ForCheckin='TRUE'>");
                }
                else
                {
                    strB.Append("<ASSETINFO ForCheckin='FALSE'>");
                }
                ALSolutionCommon.EncodeSpecialCharacters(ref SectionPath);
                strB.AppendFormat("<SECTION Path=\"{0}\">", SectionPath);

                // For each binder FILE under any asset rendition, PATH gets its FILEID appended:
                // PATH "store\a" with FILEID "42" becomes "store\a\42".
                nNodeList = nde.SelectNodes("DIGITALASSET/*/*/FILESYSTEM/BINDER/FILE");
                foreach (XmlNode nNode in nNodeList)
                {
                    if (nNode.SelectSingleNode("FILEID") != null)
                    {
                        nNode.SelectSingleNode("PATH").InnerText = nNode.SelectSingleNode("PATH").InnerText + "\\" + nNode.SelectSingleNode("FILEID").InnerText;
                    }
                }

                // The same rewrite for FILE elements that sit directly under FILESYSTEM without a
                // BINDER.
                nNodeList1 = nde.SelectNodes("DIGITALASSET/*/*/FILESYSTEM/FILE");
                foreach (XmlNode nNode in nNodeList1)
                {
                    if (nNode.SelectSingleNode("FILEID") != null)
                    {
                        nNode.SelectSingleNode("PATH").InnerText = nNode.SelectSingleNode("PATH").InnerText + "\\" + nNode.SelectSingleNode("FILEID").InnerText;
                    }
                }

                foreach (XPathNavigator nd1 in ndAssetFiles)
                {
                    DigitalAssetId = nd1.GetAttribute("DigitalAssetID", "");
                    OriginalFileName = nd1.GetAttribute("OriginalFileName", "");
                    string ActualFileName = nd1.GetAttribute("ActualFileName", "");
                    strB.Append("<DIGITALASSET>");
                    // NAME holds the possibly prefixed file name (for example "1_Sunset.jpg"),
                    // while ASSETDISPLAYNAME holds the unprefixed one.
                    strB.AppendFormat("<NAME ASSETDISPLAYNAME=\"{1}\">{0}</NAME>", ALSolutionCommon.TrimAndReplaceSpecialChars(OriginalFileName), ALSolutionCommon.TrimAndReplaceSpecialChars(ActualFileName));
                    if (nde != null)
                    {
                        // The metadata asset is found by matching the text of its DIGITALASSETID
                        // element to this file's DigitalAssetID attribute.
                        nde1 = nde.SelectSingleNode("descendant::DIGITALASSETID[text()='" + DigitalAssetId + "']");
                        if (nde1 != null)
                        {                            
                            nde2 = nde1.ParentNode;
                            // DESCRIPTION and EXPIRYDATE must both exist on the metadata asset, or
                            // the exception turns the whole call into error XML.
                            strB.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALSolutionCommon.TrimAndReplaceSpecialChars(nde2.SelectSingleNode("DESCRIPTION").InnerText));
                            strB.AppendFormat("<EXPIRYDATE>{0}</EXPIRYDATE>", nde2.SelectSingleNode("EXPIRYDATE").InnerXml);
                            if (nav != null)
                            {
                                // The additional info is reloaded for every asset, because
                                // processing removes matched relation nodes from this document.
                                xmldoc.LoadXml(strBFacetRelatedInfo.ToString());
                                // Each TYPE gives a relationship name, its type element name and
                                // the primary key field that is dropped before writing.
                                nd = nav.Select("TYPEINFOCOLLECTION/TYPE");
                                foreach (XPathNavigator TypeNav in nd)
                                {
                                    relationshipName = TypeNav.GetAttribute("RelationshipName", "");
                                    typeName = TypeNav.SelectSingleNode("TYPENAME").Value;
                                    primaryKey = TypeNav.SelectSingleNode("PRIMARYKEY").Value;

                                    //Need to process child node of those relation node which is exist in Facet informationXML also exists in additional info
                                    //tehn need to remove comman node from additional info and child node from facetinfromation tehn add remain xml
                                    relaNodeAdditional = xmldoc.SelectSingleNode("ADDITIONALINFO/" + relationshipName);

                                    // When the additional info names this relationship, its values
                                    // win over the stored ones; the merge works as in
                                    // PrepareAssetInfo.
                                    if (relaNodeAdditional != null)
                                    {
                                        XmlNode relaNodeFacetsInfo = nde2.SelectSingleNode(relationshipName);
                                        if (relaNodeFacetsInfo != null)
                                        {
                                            foreach (XmlNode chldNode in relaNodeAdditional.ChildNodes[0].ChildNodes)
                                            {
                                                if (relaNodeFacetsInfo.SelectSingleNode(relaNodeAdditional.ChildNodes[0].Name + "/" + chldNode.Name) != null)
                                                {
                                                    relaNodeFacetsInfo.SelectSingleNode(relaNodeAdditional.ChildNodes[0].Name + "/" + chldNode.Name).InnerXml = chldNode.InnerXml;
                                                }
                                                else
                                                {
                                                    relaNodeFacetsInfo.SelectSingleNode(relaNodeAdditional.ChildNodes[0].Name).InnerXml += chldNode.OuterXml;
                                                }
                                            }

                                            // The primary key child is removed before writing, so
                                            // only the merged facet values remain in the relation.
                                            nde1 = relaNodeFacetsInfo.SelectSingleNode(relaNodeAdditional.ChildNodes[0].Name + "/" + primaryKey);
                                            if (nde1 != null)
                                            {
                                                nde1.ParentNode.RemoveChild(nde1);                                                
                                            }
                                            ((XmlElement)relaNodeFacetsInfo).SetAttribute("TYPE", "RELATION");
                                            strB.Append(relaNodeFacetsInfo.OuterXml);
                                        }
                                        else
                                        {
                                            // If the asset has no stored value for this
                                            // relationship, the additional info node is written as
                                            // supplied.
                                            strB.Append(relaNodeAdditional.OuterXml);
                                        }

                                        // Removed so that what remains in the additional info
                                        // afterwards is only what no relationship consumed.
                                        relaNodeAdditional.ParentNode.RemoveChild(relaNodeAdditional);
                                    }
                                    else
                                    {
                                        // Without additional info, a stored relationship is
                                        // written only when its Relationship/Type/PrimaryKey path
                                        // exists. Example: "AssetBrand/BRAND/BRANDID".
                                        nde1 = nde2.SelectSingleNode(relationshipName + "/" + typeName + "/" + primaryKey);
                                        if (nde1 != null)
                                        {
                                            //Creating child nodes even if the parent node has no child node
                                            relaNodeAdditional = nde1.ParentNode;
                                            relaNodeAdditional.RemoveChild(nde1);

                                            ((XmlElement)relaNodeAdditional.ParentNode).SetAttribute("TYPE", "RELATION");
                                            // The whole relationship node, key removed and marked
                                            // RELATION, is appended.
                                            strB.Append(relaNodeAdditional.ParentNode.OuterXml);
                                        }
                                    }
                                }
                                // What remains of the additional info replaces AdditionalInfoXml
                                // and feeds the step below.
                                AdditionalInfoXml = xmldoc.DocumentElement.InnerXml;
                            }
                        }
                    }

                    // Leftover additional info is folded into this asset by re-parsing everything
                    // written so far.
                    if (!string.IsNullOrEmpty(AdditionalInfoXml))
                    {
                        //Need to process Not related node which is exist in FacetinformationXml as per dts solution
                        string sAssetXml = "";
                        XmlDocument xmlDocNewFileInfo = new XmlDocument();
                        xmlDocNewFileInfo.XmlResolver = null;
                        // Closing tags are appended temporarily only to make the partial output
                        // parse as one document.
                        xmlDocNewFileInfo.LoadXml(strB.ToString() + "</DIGITALASSET></SECTION></ASSETINFO>");

                        XPathNodeIterator xNodeL = xmlDocNewFileInfo.CreateNavigator().Select("ASSETINFO/SECTION/DIGITALASSET");
                        bool bNodeFound = false;

                        while (xNodeL.MoveNext())
                        {
                            // The first DIGITALASSET whose NAME equals this file's
                            // OriginalFileName receives the leftover additional info.
                            if (xNodeL.Current.SelectSingleNode("NAME").Value == OriginalFileName)
                            {
                                sAssetXml = ProcessAdditionalInfoNode(xNodeL.Current.OuterXml, "<ADDITIONALINFO>" + AdditionalInfoXml + "</ADDITIONALINFO>");
                                xNodeL.Current.InnerXml = sAssetXml;
                                bNodeFound = true;
                                break;
                            }
                        }

                        //If asset found then only add it to file AssetInfo
                        if (bNodeFound)
                        {
                            // The builder is replaced by the re-serialised document cut at the
                            // last "</SECTION>", leaving the section open and this asset closed.
                            strB.Remove(0, strB.Length);
                            sAssetXml = xmlDocNewFileInfo.OuterXml;

                            //Remove parent tag node as we already append it
                            sAssetXml = sAssetXml.Remove(sAssetXml.LastIndexOf("</SECTION>"));
                            strB.Append(sAssetXml);
                        }
                    }
                    else
                    {
                        // With nothing left to merge, the asset is closed directly.
                        strB.Append("</DIGITALASSET>");
                    }
                }
                strB.Append("</SECTION>");
                // Counts the Original files found, not the DIGITALASSET elements actually written.
                strB.AppendFormat("<DIGITALASSETCOUNT>" + ndAssetFiles.Count + "</DIGITALASSETCOUNT>");
                strB.Append("</ASSETINFO>");

                //Create an "AssetInfo" file in the Job folder
                objSW = new StreamWriter(JobNamePath.ToString() + "\\AssetInfo");
                // Written to the folder held in JobNamePath, which PrepareJobAsynch set just
                // before calling this method.
                objSW.Write(strB.ToString());
                objSW.Close();
            }
            catch (Exception e)
            {
                ErrorXML = ALSolutionCommon.PrepareErrorXML("Error occured while preparing AssetInfo file :" + e.Message);
                return ErrorXML;
            }
            return "";
        }

        /// <summary>
        /// Merges an additional-info document into one DIGITALASSET element and returns the
        /// element's new inner XML.
        /// </summary>
        private string ProcessAdditionalInfoNode(string TmpAssetInfo, string AddInfoXML)
        {
            XmlDocument XmlDocmntAssetNodes;
            XmlDocument XmlDocmntAdditionalNodes;
            XmlNodeList relativeNodesAdditionalInfo;
            //This node list contains all the nodes defined in additinal info xml.
            XmlNodeList AdditionalInfoNodeList;

            XmlDocmntAssetNodes = new XmlDocument();
            XmlDocmntAssetNodes.XmlResolver = null;
            XmlDocmntAssetNodes.LoadXml(TmpAssetInfo);

            XmlDocmntAdditionalNodes = new XmlDocument();
            XmlDocmntAdditionalNodes.XmlResolver = null;
            XmlDocmntAdditionalNodes.LoadXml(AddInfoXML);

            // Only the direct children of ADDITIONALINFO are handled in the first pass.
            AdditionalInfoNodeList = XmlDocmntAdditionalNodes.SelectSingleNode("ADDITIONALINFO").ChildNodes;
            // Relation nodes are found at any depth, with TYPE spelled either "RELATION" or
            // "Relation".
            relativeNodesAdditionalInfo = XmlDocmntAdditionalNodes.DocumentElement.SelectNodes("//* [@TYPE='RELATION'] | //* [@TYPE='Relation']");

            foreach (XmlNode AdditionalInfoNode in AdditionalInfoNodeList)
            {
                // Untyped nodes contribute only their inner XML, either into an existing child of
                // the same name or straight into DIGITALASSET. Example: KEYWORDS holding K nodes
                // adds those K nodes.
                if (AdditionalInfoNode.Attributes["TYPE"] == null)
                {
                    if (XmlDocmntAssetNodes.SelectSingleNode("DIGITALASSET/" + AdditionalInfoNode.Name) != null)
                    {
                        XmlDocmntAssetNodes.SelectSingleNode("DIGITALASSET/" + AdditionalInfoNode.Name).InnerXml += AdditionalInfoNode.InnerXml;
                    }
                    else
                    {
                        XmlDocmntAssetNodes.SelectSingleNode("DIGITALASSET").InnerXml += AdditionalInfoNode.InnerXml;
                    }
                }
            }

            foreach (XmlNode nde in relativeNodesAdditionalInfo)
            {
                if (XmlDocmntAssetNodes.SelectSingleNode(nde.Name) == null)
                {
                    // Relation nodes are appended whole, including their TYPE attribute.
                    XmlDocmntAssetNodes.SelectSingleNode("DIGITALASSET").InnerXml += nde.OuterXml;
                }
            }

            // The caller assigns this as the InnerXml of the matching asset node, so the
            // DIGITALASSET wrapper itself is not returned.
            return XmlDocmntAssetNodes.DocumentElement.InnerXml;
        }

        /// <summary>
        /// Returns a SEARCH block for DIGITALASSET rows with IDs in the list, asking for
        /// DESCRIPTION, EXPIRYDATE and every facet relationship of the asset type.
        /// </summary>
        private string PrepareSearchXMLForMetaData(string AssetIDList)
        {
            StringBuilder sbSearchXML = null;
            TMFacade objTMFacade = null;
            string strError = "";
            XPathDocument xDoc = null;
            XPathNavigator xNavigator = null;
            XPathNodeIterator xNodeIter = null;
            string strTypeName = "";
            string strOutputXML = "";
            sbSearchXML = new StringBuilder();

            sbSearchXML.Append("<SEARCH>");
            sbSearchXML.Append("<TARGETOBJECT>DIGITALASSET</TARGETOBJECT>");
            sbSearchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            sbSearchXML.Append("<SORTCOLUMN>DIGITALASSETID</SORTCOLUMN>");
            sbSearchXML.Append("<SORTORDER>ASC</SORTORDER>");
            sbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearchXML.Append("<SEARCHSTRING/>");
            sbSearchXML.Append("<FILTERMODE ApplyFilter=\"\"/>");
            sbSearchXML.Append("<FILTERLIST>");
            sbSearchXML.Append("<FILTER>");
            sbSearchXML.Append("<FIELDNAME>DIGITALASSETID</FIELDNAME>");
            sbSearchXML.Append("<OPERATOR>IN</OPERATOR>");
            sbSearchXML.Append("<FIELDVALUE>(" + AssetIDList + ")</FIELDVALUE>");
            sbSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            sbSearchXML.Append("<NAVIGATIONPATH>DIGITALASSET</NAVIGATIONPATH>");
            sbSearchXML.Append("</FILTER>");
            sbSearchXML.Append("</FILTERLIST>");
            sbSearchXML.Append("<FIELDCOLLECTION>");
            sbSearchXML.Append("<TARGETENTITYFIELDS>");
            sbSearchXML.Append("<FIELD>DIGITALASSETID</FIELD>");
            sbSearchXML.Append("<FIELD>DESCRIPTION</FIELD>");
            sbSearchXML.Append("<FIELD>EXPIRYDATE</FIELD>");
            sbSearchXML.Append("</TARGETENTITYFIELDS>");

            objTMFacade = new TMFacade(SessionID, UserID, TenantName, CurrentLanguage);
            // Fetches the facet schema for DIGITALASSET; its TYPE elements list the relationships
            // to request.
            strError = objTMFacade.GetAssociatedSchemaByName("ENTITY", "DIGITALASSET", "FACET", "DESCENDENT", ref strOutputXML);

            if (String.IsNullOrEmpty(strError) && !String.IsNullOrEmpty(strOutputXML))
            {
                string typesfile = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "\\" + "FacetsForDigitalAsset.xml";
                // The schema is saved as FacetsForDigitalAsset.xml so PrepareBatchCatalogAssetInfo
                // can walk the same types; when the call fails the file is not written.
                File.WriteAllText(typesfile, strOutputXML);

                xDoc = new XPathDocument(new StringReader(strOutputXML));
                xNavigator = xDoc.CreateNavigator();
                xNodeIter = xNavigator.Select("descendant::TYPE");
                foreach (XPathNavigator nav in xNodeIter)
                {
                    strTypeName = nav.GetAttribute("RelationshipName", "");
                    // Each relationship becomes a RELATEDFACETFIELDS request with navigation path
                    // "DIGITALASSET.<RelationshipName>".
                    sbSearchXML.Append("<RELATEDFACETFIELDS NavigationPath=\"DIGITALASSET." + strTypeName + "\"/>");
                }
            }
            sbSearchXML.Append("</FIELDCOLLECTION>");
            sbSearchXML.Append("</SEARCH>");
            return sbSearchXML.ToString();
        }
        /// <summary>
        /// Throws IOException unless TargetPath resolves to the job folder itself or to something
        /// inside it.
        /// </summary>
        private void EnsureInsideJobFolder(string TargetPath)
        {
            // Both paths are made absolute (which resolves ".." segments) and given exactly one
            // trailing separator, so "...\CatalogJob_1\" is not treated as a prefix of
            // "...\CatalogJob_12\x\".
            string jobFolder = Path.GetFullPath(JobNamePath.ToString()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullTarget = Path.GetFullPath(TargetPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case.
            if (!fullTarget.StartsWith(jobFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path is outside the job folder: " + TargetPath);
            }
        }

        /// <summary>
        /// Shortens JobName and JobNamePath in place when the temp job path or the mount-point path
        /// plus the file name would reach 249 characters; returns false when even the short name
        /// does not fit. The builder parameters are the instance fields passed in by PrepareJob.
        /// </summary>
        private bool GetJobNameifLengthyFileName(string m_ItemName, StringBuilder JobName, StringBuilder JobNamePath, string str_Dttime, string OriginalFileName)
        {
            int Subitemcount = 0;
            bool IsJobNameWithinLimit = true;
            string strTempPath;
            InfrastructureFacadeClass ObjInfra; ;
            string ServerName = null;
            string strMountPoint;
            string UserName;

            // At most the first 11 characters of the item name are kept when shortening.
            if (m_ItemName.Length > 11)
            {
                Subitemcount = 11;
            }
            else
            {
                Subitemcount = m_ItemName.Length;
            }

            // Example: item "QuarterlyReportFinal" on a long path becomes "QuarterlyRe.._"
            // followed by the timestamp.
            if ((JobNamePath.ToString().Length + OriginalFileName.Length) >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
            {
                JobName.Remove(0, JobName.Length);
                JobName.AppendFormat("{0}.._{1}", m_ItemName.Substring(0, Subitemcount), str_Dttime);

                JobNamePath.Remove(0, JobNamePath.Length);
                JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(SessionID), UserID, TempJobFolderName, JobName);

                // The recheck adds the "\Originals\" subfolder, where the file will actually sit.
                strTempPath = String.Format(@"{0}\{1}\{2}\{3}\Originals\", ALSolutionCommon.GetTempPath(SessionID), UserID, TempJobFolderName, JobName);
                if ((strTempPath.Length + OriginalFileName.Length) >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
                {
                    IsJobNameWithinLimit = false;
                }
            }
            // The mount-point path is checked as well, since the job is later moved there under
            // the user's login name.
            if (IsJobNameWithinLimit)
            {
                ObjInfra = new InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                // ErrorXML is overwritten here; only an empty ServerName skips the mount-point
                // check.
                ErrorXML = ObjInfra.GetTenantSetting("CATALOGER/MOUNTPOINT", ref ServerName);
                if (!String.IsNullOrEmpty(ServerName))
                {
                    strMountPoint = ServerName;
                    UserName = GetUserName(UserID);

                    // Mount-point layout is MountPoint\UserName\JobName\Originals\ followed by the
                    // file name.
                    strTempPath = String.Format(@"{0}\{1}\{2}\Originals\", strMountPoint, UserName, JobName);
                    if ((strTempPath.Length + OriginalFileName.Length) >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
                    {
                        // Shortens again even if the first check already did; the result is the
                        // same short form.
                        JobName.Remove(0, JobName.Length);
                        JobName.AppendFormat("{0}.._{1}", m_ItemName.Substring(0, Subitemcount), str_Dttime);

                        JobNamePath.Remove(0, JobNamePath.Length);
                        JobNamePath.AppendFormat("{0}\\{1}\\{2}\\{3}", ALSolutionCommon.GetTempPath(SessionID), UserID, TempJobFolderName, JobName);

                        strTempPath = String.Format(@"{0}\{1}\{2}\Originals\", strMountPoint, UserName, JobName);
                        // If the short name still reaches 249 characters at the mount point,
                        // PrepareJob reports CheckIn_LongFilePath.
                        if ((strTempPath.Length + OriginalFileName.Length) >= MAX_ALLOWED_CHAR_FOR_CATALOGJOB_FILE)
                        {
                            IsJobNameWithinLimit = false;
                        }
                    }
                }
            }
            return IsJobNameWithinLimit;
        }

        #region "Structures"
        /// <summary>
        /// Carries the worker's inputs across the thread boundary as a single boxed value.
        /// </summary>
        public struct CatalogDigitalAssetInput
        {          
            /// <summary>
            /// Asset ID list inserted into the IN filters of the searches.
            /// </summary>
            public string DigitalAssetCollection;
            public string SectionID;
            /// <summary>
            /// Additional info merged into every asset of the batch AssetInfo.
            /// </summary>
            public string AdditionalInfoXml;
            public string SharedDrivePath;
            /// <summary>
            /// Identity captured on the starting thread; the worker impersonates it when
            /// SHAREDDRIVEROOT is set.
            /// </summary>
            public WindowsIdentity User;
        }
	    #endregion      
    }
}
