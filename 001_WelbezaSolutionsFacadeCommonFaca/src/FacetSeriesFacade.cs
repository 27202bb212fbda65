/*
 * Wraps facet series Excel operations on the ALInfrastructureWS web service: building an import
 * template, building a data workbook, reading and writing a generation status log, and importing a
 * workbook. Each public method creates a new service proxy, sets its URL from the base class, and
 * attaches a header built from the session, user, language and tenant the base class holds. The
 * two generation methods then read the server file's PATH and NAME from the returned collection
 * XML and make sure the download folder exists. They rebuild the collection with a DESTINATIONPATH
 * and pass it to FileTransfer.GetFile, which copies the file locally. Exceptions are caught and
 * rethrown to the caller.
 */
using System;
using Welbeza.WebServices.ALInfrastructureWS;
using System.IO;
using System.Windows;
using System.Web;
using Welbeza.Solutions;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public class FacetSeriesFacade : BaseFacade
    {

        #region "Constructor"

        /// <summary>
        /// The identity values are passed to the base class, and getRequestHeader reads them on
        /// every call, so SessionID and UserID must be numeric strings that fit in an unsigned
        /// 64-bit value.
        /// </summary>
        public FacetSeriesFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage) :
               base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        #endregion

        #region "Public Methods"
        /// <summary>
        /// Returns the GetFile result when a template file came back, and otherwise the service's
        /// own return value; FileCollectionXML ends up null or empty if the service produced no
        /// file.
        /// </summary>
        public string GenerateImportExcelTemplateForFacetSeries(string FacetSeriesConfigXML, out string FileCollectionXML)
        {
            #region "Local Variables"

            InfrastructureService objPSR = null;
            FileTransfer objFileTransfer = null;

            string strExcelTemplateName = null;

            string strSourcePath = null;
            string strSourceFileName = null;
            string strDestinationPath = null;
            string strRetval = null;

            #endregion

            // Out parameters must be assigned on every path, so this starts as null until the
            // service call overwrites it.
            FileCollectionXML = null;

            try
            {
                objPSR = new InfrastructureService();
                objPSR.Url = base.GetWebServiceURL("ALInfrastructureWS");
                objPSR.ALServiceHeaderValue = getRequestHeader();
                // strRetval is overwritten below by GetFile when a file collection comes back, so
                // the service's return value reaches the caller only when the collection is empty.
                strRetval = objPSR.GenerateImportExcelTemplateForFacetSeries(FacetSeriesConfigXML, out FileCollectionXML);
                if (!string.IsNullOrEmpty(FileCollectionXML))
                {
                    strSourcePath = Welbeza.ALCommon.GetInnerValue(ref FileCollectionXML, "<PATH>", "</PATH>");
                    strSourceFileName = Welbeza.ALCommon.GetInnerValue(ref FileCollectionXML, "<NAME>", "</NAME>");

                    // The download name comes from the caller's config XML rather than the
                    // server's file name; for example, a sanitized form name X becomes
                    // X_FacetSeries_ImportExcelTemplate.xls.
                    strExcelTemplateName = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesConfigXML, "<FACETSERIESFORMNAME>", "</FACETSERIESFORMNAME>");
                    strExcelTemplateName = ALCommon.TrimAndReplaceSpecialCharactersForNTFSFileName(strExcelTemplateName) + "_FacetSeries_ImportExcelTemplate.xls";

                    strDestinationPath = Welbeza.Solutions.ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID);

                    // Creating the folder before the copy lets GetFile write into a tenant/session
                    // folder that may not exist yet.
                    if (!Directory.Exists(strDestinationPath))
                    {
                        Directory.CreateDirectory(strDestinationPath);
                    }

                    // The destination path and file name are joined with no separator, so this
                    // relies on GetDownloadFilePath returning a path that ends in a directory
                    // separator.
                    FileCollectionXML = "<FILECOLLECTION>" + "<FILE>" + "<PATH>" + strSourcePath +
                        "</PATH>" + "<NAME>" + strSourceFileName +
                        "</NAME>" + "<DESTINATIONPATH>" + strDestinationPath +
                        strExcelTemplateName + "</DESTINATIONPATH>" + "</FILE>" + "</FILECOLLECTION>";


                    objFileTransfer = new FileTransfer(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    strRetval = objFileTransfer.GetFile(ref FileCollectionXML);

                    if (!string.IsNullOrEmpty(FileCollectionXML))
                    {
                        // The friendly template name is added as a child just after the FILE tag,
                        // and only if GetFile left a non-empty collection; the caller can use it
                        // to offer the download.
                        strExcelTemplateName = "<EXCELTEMPLATEFILENAME>" + strExcelTemplateName + "</EXCELTEMPLATEFILENAME>";
                        FileCollectionXML = ALCommon.InsertAfter(ref FileCollectionXML, "<FILE>", ref strExcelTemplateName);
                    }
                }
            }

            catch (Exception objExp)
            {
                throw objExp;

            }

            return strRetval;
        }

        /// <summary>
        /// Uses the same fetch-and-copy flow as the template method, with three differences: a
        /// one-hour timeout, a download name of the sanitized form name plus .xls, and no
        /// EXCELTEMPLATEFILENAME element added afterwards.
        /// </summary>
        public string GenerateExcelForFacetSeries(string FacetSeriesConfigAndListDataXML, string FacetSeriesResultantDataXML, out string FileCollectionXML)
        {
            #region Local Variables

            InfrastructureService objPSR = null;
            FileTransfer objFileTransfer = null;

            string strExcelFileName = null;
            string strSourcePath = null;
            string strSourceFileName = null;
            string strDestinationPath = null;
            string strRetval = null;

            #endregion

            FileCollectionXML = null;

            try
            {
                objPSR = new InfrastructureService();
                objPSR.Url = base.GetWebServiceURL("ALInfrastructureWS");
                objPSR.ALServiceHeaderValue = getRequestHeader();
                // 3600000 ms is one hour, far above the 100-second default of a SOAP client proxy,
                // because workbook generation from list data can be slow; the template call keeps
                // the default.
                objPSR.Timeout = 3600000;
                strRetval = objPSR.GenerateExcelForFacetSeries(FacetSeriesConfigAndListDataXML, FacetSeriesResultantDataXML, out FileCollectionXML);

                if (!string.IsNullOrEmpty(FileCollectionXML))
                {
                    strSourcePath = Welbeza.ALCommon.GetInnerValue(ref FileCollectionXML, "<PATH>", "</PATH>");
                    strSourceFileName = Welbeza.ALCommon.GetInnerValue(ref FileCollectionXML, "<NAME>", "</NAME>");

                    strExcelFileName = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesConfigAndListDataXML, "<FACETSERIESFORMNAME>", "</FACETSERIESFORMNAME>");
                    strExcelFileName = ALCommon.TrimAndReplaceSpecialCharactersForNTFSFileName(strExcelFileName) + ".xls";

                    strDestinationPath = Welbeza.Solutions.ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID);

                    if (!Directory.Exists(strDestinationPath))
                    {
                        Directory.CreateDirectory(strDestinationPath);
                    }

                    // Unlike the template flow, ".xls" is added to the server-reported NAME here,
                    // so the service's NAME is expected to have no extension.
                    FileCollectionXML = "<FILECOLLECTION>" + "<FILE>" + "<PATH>" + strSourcePath +
                        "</PATH>" + "<NAME>" + strSourceFileName + ".xls" +
                        "</NAME>" + "<DESTINATIONPATH>" + strDestinationPath +
                        strExcelFileName + "</DESTINATIONPATH>" + "</FILE>" + "</FILECOLLECTION>";

                    objFileTransfer = new FileTransfer(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    strRetval = objFileTransfer.GetFile(ref FileCollectionXML);
                }
            }
            catch (Exception objExp)
            {
                throw objExp;
            }

            return strRetval;
        }

        /// <summary>
        /// Passes straight through to the service; the log XML arrives in the out parameter
        /// unchanged.
        /// </summary>
        public string GetStatusLogForFacetSeriesExcelGeneration(string FacetSeriesStatusConfigXML, out string ExcelGenerationStatusLogXML)
        {
            #region "Local Variables"

            InfrastructureService objPSR = null;

            string strRetval = null;

            #endregion

            ExcelGenerationStatusLogXML = null;

            try
            {
                objPSR = new InfrastructureService();
                objPSR.Url = base.GetWebServiceURL("ALInfrastructureWS");
                objPSR.ALServiceHeaderValue = getRequestHeader();

                strRetval = objPSR.GetStatusLogForFacetSeriesExcelGeneration(FacetSeriesStatusConfigXML, out ExcelGenerationStatusLogXML);
            }

            catch (Exception objExp)
            {
                throw objExp;
            }

            return strRetval;
        }

        /// <summary>
        /// Writes a status log entry through the service and returns its result; nothing is copied
        /// locally.
        /// </summary>
        public string SetStatusLogForFacetSeriesExcelGeneration(string FacetSeriesStatusConfigXML)
        {
            #region "Local Variables"

            InfrastructureService objPSR = null;

            string strRetval = null;

            #endregion

            try
            {
                objPSR = new InfrastructureService();
                objPSR.Url = base.GetWebServiceURL("ALInfrastructureWS");
                objPSR.ALServiceHeaderValue = getRequestHeader();

                strRetval = objPSR.SetStatusLogForFacetSeriesExcelGeneration(FacetSeriesStatusConfigXML);
            }

            catch (Exception objExp)
            {
                throw objExp;
            }

            return strRetval;
        }

        /// <summary>
        /// The caller's incoming xml_FileCollection is never read or sent, because it is passed to
        /// the service as an out argument and replaced by the service's value.
        /// </summary>
        public string ImportExcelForFacetSeries(string FacetSeriesConfigAndListDataXML, ref string xml_FileCollection)
        {
            #region "Local Variables"

            string strRetval = null;
            InfrastructureService objPSR = null;

            #endregion

            try
            {
                objPSR = new InfrastructureService();
                objPSR.Url = base.GetWebServiceURL("ALInfrastructureWS");
                // Import uses the same one-hour timeout as workbook generation.
                objPSR.Timeout = 3600000;
                objPSR.ALServiceHeaderValue = getRequestHeader();

                strRetval = objPSR.ImportExcelForFacetSeries(FacetSeriesConfigAndListDataXML, out xml_FileCollection);

            }
            catch (Exception objExp)
            {
                throw objExp;
            }

            return strRetval;

        }



        #endregion

        #region "Private Methods"

        /// <summary>
        /// A new header is built for every call; Convert.ToUInt64 throws on non-numeric or negative
        /// session or user IDs, so a bad ID fails the call before any request is sent.
        /// </summary>
        private ALServiceHeader getRequestHeader()
        {
            ALServiceHeader objALServiceHeader;

            objALServiceHeader = new ALServiceHeader();
            objALServiceHeader.SessionID = Convert.ToUInt64(this.SessionID);
            objALServiceHeader.UserID = Convert.ToUInt64(this.UserID);
            objALServiceHeader.Language = this.CurrentLanguage;
            objALServiceHeader.TenantName = this.TenantName;

            return objALServiceHeader;
        }

        #endregion

    }

}
