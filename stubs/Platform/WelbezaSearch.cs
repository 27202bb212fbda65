// Stand-in for the platform's search engine (and its SOAP proxy, the parameterless form): hands the search to the
// object manager's search over the tenant's entity store.
using Welbeza.Framework;

namespace Welbeza
{
    /// <summary>The search engine; the tenant comes from the constructor or from the search's SESSIONINFO.</summary>
    public partial class WelbezaSearch
    {
        private OMInterface obj_OM;

        public WelbezaSearch()
        {
            obj_OM = new OMInterface(0, null, null);
        }

        public WelbezaSearch(ulong UserID, string Language, string TenantName)
        {
            obj_OM = new OMInterface(UserID, Language, TenantName);
        }

        /// <summary>Runs a &lt;SEARCH&gt;; the result is &lt;TARGETCOLLECTION&gt;&lt;TARGET&gt;...; returns null or error XML.</summary>
        public string GetHierarchialData(string SearchXml, ref string OutputXml)
        {
            return obj_OM.GetHierarchialData(SearchXml, ref OutputXml);
        }
    }
}
