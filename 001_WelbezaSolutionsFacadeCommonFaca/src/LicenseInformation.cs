namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The licence state of one product as the licence check gave it (the ProductLicense element of the
    /// infrastructure engine's LicenseInfo answer), kept in CacheManager under the product's name (MOMFDN, MOMSDM).
    /// </summary>
    public class LicenseInformation
    {
        /// <summary>The product's name.</summary>
        public string ProductName { get; set; }
        /// <summary>"true" while the product is licensed, else "false".</summary>
        public string IsLicensed { get; set; }
    }
}
