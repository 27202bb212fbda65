using System;
using System.Xml;
using Welbeza.Services.Engines.InfrastructureEngine;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The licence state of one product as the licence check gave it (the ProductLicense element of the
    /// infrastructure engine's LicenseInfo answer), kept in CacheManager under the product's name (MOMFDN, MOMSDM).
    /// </summary>
    public class LicenseInformation
    {
        #region Constants
        private const string cStr_LicenseRequest = "<ProductLicenseRequest><ProductNumber>804</ProductNumber><ProductNumber>959</ProductNumber></ProductLicenseRequest>";
        #endregion

        /// <summary>"true" while the product is licensed, else "false".</summary>
        public string IsLicensed { get; set; }

        /// <summary>
        /// Asks the licence check (LicenseInfo) about the products MOMFDN and MOMSDM and keeps the answer of each in
        /// CacheManager; a product the check does not report licensed is kept as not licensed. Returns the check's error XML.
        /// </summary>
        public static string CacheProductLicenses(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            ulong ulng_SessionID, ulng_UserID;
            ulong.TryParse(SessionID, out ulng_SessionID);
            ulong.TryParse(UserID, out ulng_UserID);
            string str_LicenseXml;
            string str_Error = new LicenseInfo(ulng_SessionID, ulng_UserID, CurrentLanguage, TenantName).GetProductLicenseInfo(cStr_LicenseRequest, out str_LicenseXml);
            XmlDocument xd_Licenses = new XmlDocument();
            if (!string.IsNullOrEmpty(str_LicenseXml)) xd_Licenses.LoadXml(str_LicenseXml);
            foreach (string str_Product in new string[] { "MOMFDN", "MOMSDM" })
            {
                XmlNode xn_Licensed = xd_Licenses.SelectSingleNode("ProductLicenseResponse/ProductLicense[ProductName='" + str_Product + "']/Licensed");
                LicenseInformation obj_Licence = new LicenseInformation();
                obj_Licence.IsLicensed = xn_Licensed != null && xn_Licensed.InnerText == "true" ? "true" : "false";
                CacheManager.AddCacheItem(str_Product, obj_Licence);
            }
            return str_Error;
        }
    }
}
