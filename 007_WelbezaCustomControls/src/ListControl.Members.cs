using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>The handlers behind the typed events of the list, and the hook a subclass may override.</summary>
    public partial class ListControl
    {
        /// <summary>Handlers of onAddRowsClick.</summary>
        private AddRowsEventHandler AddRowsClickHandlers;
        /// <summary>Handlers of onCopyRowsClick.</summary>
        private CopyRowsEventHandler CopyRowsClickHandlers;
        /// <summary>Handlers of onDeleteRowsClick.</summary>
        private DeleteRowsEventHandler DeleteRowsClickHandlers;
        /// <summary>Handlers of onImportFromXlsDone.</summary>
        private UpdateSourceDocEventHandler ImportFromXlsDoneHandlers;
        /// <summary>Handlers of onEditDone.</summary>
        private UpdateSourceDocEventHandler EditDoneHandlers;
        /// <summary>Handlers of onManageAssetDone.</summary>
        private UpdateAssetEventHandler ManageAssetDoneHandlers;
        /// <summary>Handlers of onSortColumnClick.</summary>
        private SortColumnEventHandler SortColumnClickHandlers;
    
        /// <summary>
        /// The SelectionValue of every row of the list, comma separated: what BatchDownloadDigitalAssets
        /// works on when no row is selected. A subclass that knows its target objects overrides it.
        /// </summary>
        public virtual string GetAllTargetObjectPrimaryKey()
        {
            string str_Source = (string)ViewState["Source"];
            if (string.IsNullOrEmpty(str_Source)) return string.Empty;
            XmlDocument obj_Doc = new XmlDocument();
            if (InputType == SourceType.XMLPath)
                obj_Doc.Load(str_Source.Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
            else
                obj_Doc.LoadXml(str_Source);
            StringBuilder obj_Keys = new StringBuilder();
            foreach (XmlElement xe_Row in obj_Doc.SelectNodes("List/Data//Row[@SelectionValue]"))
            {
                if (obj_Keys.Length > 0) obj_Keys.Append(",");
                obj_Keys.Append(xe_Row.GetAttribute("SelectionValue"));
            }
            return obj_Keys.ToString();
        }
    }
}
