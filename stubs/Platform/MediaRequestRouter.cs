// Stand-in for the platform's media request router: the roots of a storage area, read from the router configuration
// <install>Configuration\XML\MediaRequestRouter.xml (<MEDIAPROCESSORS><AREA Name LocalPath NetworkPath/>...).
using System.Xml;

namespace Welbeza
{
    /// <summary>The media request router of a tenant, user, session, language and solution.</summary>
    public partial class MediaRequestRouter
    {
        private string str_TenantName;
        private string str_UserID;
        private string str_SessionID;
        private string str_Language;
        private string str_SolutionName;

        public MediaRequestRouter(string TenantName, string UserID, string SessionID, string Language, string SolutionName)
        {
            str_TenantName = TenantName;
            str_UserID = UserID;
            str_SessionID = SessionID;
            str_Language = Language;
            str_SolutionName = SolutionName;
        }

        /// <summary>The local and network roots of an area; null or error XML where the area is not configured.</summary>
        public string GetNetworkPath(string AreaName, ref string LocalPath, ref string NetworkPath)
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.Load(ALCommon.GetConfigurationXMLPath() + "MediaRequestRouter.xml");
            XmlElement xe_Area = (XmlElement)obj_Doc.SelectSingleNode("MEDIAPROCESSORS/AREA[@Name='" + AreaName + "']");
            if (xe_Area == null) return ALEngineError.PrepareErrorXML("The media request router has no area " + AreaName + ".");
            LocalPath = Rooted(xe_Area.GetAttribute("LocalPath"));
            NetworkPath = Rooted(xe_Area.GetAttribute("NetworkPath"));
            return null;
        }

        private static string Rooted(string str_Path)
        {
            return System.IO.Path.IsPathRooted(str_Path) || str_Path.StartsWith("\\\\") ? str_Path : ALCommon.GetInstallationDir() + str_Path;
        }
    }
}
