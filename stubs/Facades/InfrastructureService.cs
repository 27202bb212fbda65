// Stand-in for the infrastructure web service's proxy (Welbeza.WebServices.ALInfrastructureWS): hands each call to the
// infrastructure engine (part 008) in this process, as the header's user and tenant.
using System;
using Welbeza.Services.Engines.InfrastructureEngine;

namespace Welbeza.WebServices.ALInfrastructureWS
{
    /// <summary>The SOAP header of the infrastructure web service.</summary>
    public class ALServiceHeader
    {
        public ulong UserID;
        public ulong SessionID;
        public string Language;
        public string TenantName;
    }

    /// <summary>The infrastructure web service; each method answers as the engine does.</summary>
    public class InfrastructureService
    {
        public string Url;
        public int Timeout = 100000;
        public ALServiceHeader ALServiceHeaderValue;

        private FacetSeries Engine()
        {
            return new FacetSeries(ALServiceHeaderValue.SessionID, ALServiceHeaderValue.UserID, ALServiceHeaderValue.Language, ALServiceHeaderValue.TenantName);
        }

        public string GenerateImportExcelTemplateForFacetSeries(string FacetSeriesConfigXML, out string FileCollectionXML)
        {
            return Engine().GenerateImportExcelTemplateForFacetSeries(FacetSeriesConfigXML, out FileCollectionXML);
        }

        public string GenerateExcelForFacetSeries(string FacetSeriesConfigAndListDataXML, string FacetSeriesResultantDataXML, out string FileCollectionXML)
        {
            return Engine().GenerateExcelForFacetSeries(FacetSeriesConfigAndListDataXML, FacetSeriesResultantDataXML, out FileCollectionXML);
        }

        public string GetStatusLogForFacetSeriesExcelGeneration(string FacetSeriesStatusConfigXML, out string ExcelGenerationStatusLogXML)
        {
            return Engine().GetStatusLogForFacetSeriesExcelGeneration(FacetSeriesStatusConfigXML, out ExcelGenerationStatusLogXML);
        }

        public string SetStatusLogForFacetSeriesExcelGeneration(string FacetSeriesStatusConfigXML)
        {
            return Engine().SetStatusLogForFacetSeriesExcelGeneration(FacetSeriesStatusConfigXML);
        }

        public string ImportExcelForFacetSeries(string FacetSeriesConfigAndListDataXML, out string FileCollectionXML)
        {
            FileCollectionXML = null;
            return Engine().ImportExcelForFacetSeries(FacetSeriesConfigAndListDataXML, ref FileCollectionXML);
        }

        /// <summary>Whether a service of the machine the web service runs on (this one) runs.</summary>
        public bool IsServiceRunning(string ServiceName)
        {
            return ALCommon.IsServiceRunning(ServiceName);
        }
    }
}
