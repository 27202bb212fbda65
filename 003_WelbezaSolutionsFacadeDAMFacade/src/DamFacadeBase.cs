using System;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>The base of the DAM facades: the caller's session values and the results of the last call.</summary>
    public class DamFacadeBase
    {
        #region Fields
        /// <summary>The error XML of the last call; null where it succeeded.</summary>
        public string ErrorXML;
        /// <summary>The output XML of the last call.</summary>
        public string OutputXml;
        /// <summary>The installation root the last call used.</summary>
        public string InstallationDir;
        /// <summary>The file facade of the last file download.</summary>
        public Welbeza.Solutions.Facade.CommonFacade.FileFacade ObjFileFacade;
        #endregion

        #region Properties
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string TenantName { get; set; }
        public string CurrentLanguage { get; set; }
        #endregion

        public DamFacadeBase(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.CurrentLanguage = CurrentLanguage;
        }

        /// <summary>The address of one of the product's web services.</summary>
        public string GetWebServiceURL(string WebServiceName)
        {
            return ALCommon.GetWebServiceURL(WebServiceName);
        }
    }

    /// <summary>File-name helpers of the DAM facades.</summary>
    public class DamCommon
    {
        /// <summary>The extension of a file name, without the dot; empty where it has none.</summary>
        public static string GetFileExtension(string str_FileName)
        {
            int int_Dot = str_FileName == null ? -1 : str_FileName.LastIndexOf('.');
            return int_Dot < 0 ? string.Empty : str_FileName.Substring(int_Dot + 1);
        }
    }
}
