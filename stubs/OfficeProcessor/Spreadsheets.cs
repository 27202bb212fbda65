namespace Welbeza.WebServices.ALMSOfficeProcessorWS
{
    public partial class ALMSOfficeProcessorWS
    {
        private const string NOT_DONE = "The Office-processor stand-in does not do spreadsheet work yet.";

        public string GenerateImportExcelTemplateForEntity(string ConfigFilePath, ref string FileCollectionXML) { return NOT_DONE; }
        public string GetExcelRecordCountForFacetSeries(string InputXML, ref string RecordCountXML) { return NOT_DONE; }
        public string ImportExcelForFacetSeries(string InputXML, string GeneratedIDsXML, ref string FileCollectionXML) { return NOT_DONE; }
        public string GenerateImportExcelTemplateForFacetSeries(string ConfigFilePath, ref string FileCollectionXML) { return NOT_DONE; }
        public string GenerateExcelForFacetSeries(string ConfigFilePath, string DataFilePath, ref string FileCollectionXML) { return NOT_DONE; }
    }
}
