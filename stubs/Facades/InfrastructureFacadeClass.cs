// Stand-in for the infrastructure solution's facade (Welbeza.Solutions.Facade.InfrastructureFacade): tenant settings
// from the tenant configuration, object-ID series from the infrastructure engine (part 008), in this process.
using System;
using Welbeza.Services.Engines.InfrastructureEngine;

namespace Welbeza.Solutions.Facade.InfrastructureFacade
{
    /// <summary>The infrastructure facade; each method returns null or error XML.</summary>
    public class InfrastructureFacadeClass
    {
        private string str_SessionID;
        private string str_UserID;
        private string str_TenantName;
        private string str_Language;

        public InfrastructureFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            str_SessionID = SessionID;
            str_UserID = UserID;
            str_TenantName = TenantName;
            str_Language = CurrentLanguage;
        }

        /// <summary>A setting of the tenant configuration (a name or a path such as CATALOGER/MOUNTPOINT).</summary>
        public string GetTenantSetting(string SettingKey, ref string SettingValue)
        {
            string str_Value;
            string str_Error = new ALCommon().GetTenantSetting(str_TenantName, SettingKey, out str_Value);
            SettingValue = str_Value;
            return str_Error;
        }

        /// <summary>The next number of an object-ID series, by the series' key.</summary>
        public string GetNextIDInSeriesByID(string ObjectIDSeriesID, ref string NextID)
        {
            ulong ulng_SessionID, ulng_UserID;
            ulong.TryParse(str_SessionID, out ulng_SessionID);
            ulong.TryParse(str_UserID, out ulng_UserID);
            return new InfrastructureEngineClass(ulng_SessionID, ulng_UserID, str_Language, str_TenantName).GetNextIDInSeriesByID(ObjectIDSeriesID, out NextID);
        }
    }
}
