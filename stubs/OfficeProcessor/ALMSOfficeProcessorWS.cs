// Stand-in for the Office-processor web service's proxy (Welbeza.WebServices.ALMSOfficeProcessorWS): does the
// spreadsheet work in process.
namespace Welbeza.WebServices.ALMSOfficeProcessorWS
{
    /// <summary>The Office processor: spreadsheet templates, exports, imports and row counts. An empty answer means success.</summary>
    public partial class ALMSOfficeProcessorWS
    {
        public string Url;
        public int Timeout = 100000;
    }
}
