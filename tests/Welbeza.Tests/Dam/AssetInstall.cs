using System;
using System.IO;
using Welbeza.Tests.Infra;

namespace Welbeza.Tests.Dam
{
    /// <summary>
    /// A temporary install (InfraInstall) whose Acme store also holds what the DAM asset jobs read, stored as the platform
    /// stand-in stores it: a root section "Library" (21) owned by the administrator with a security policy (20) and the vault
    /// (2), the recycle bin, the administrator's cart (25) and a plain user jane (103); the DAM message board and forum are Acme's own.
    /// </summary>
    public sealed class AssetInstall : IDisposable
    {
        public readonly InfraInstall Install = new InfraInstall();

        private const string SEED =
            "<USER><USERID>103</USERID><LOGINNAME>jane</LOGINNAME><STATUS>Active</STATUS></USER>"
            + "<SECURITYPOLICY><SECURITYPOLICYID>20</SECURITYPOLICYID><POLICYDETAILS><SECURITYPOLICY><DW_VIEW_ORIGINAL BussinessAccessRightValue=\"20\"/>"
            + "<DW_CREATE_PERMISSION BussinessAccessRightValue=\"30\"/><DW_EDITSI_PERMISSION BussinessAccessRightValue=\"40\"/>"
            + "<DW_MODIFY_PERMISSION BussinessAccessRightValue=\"50\"/><DW_DELETE_PERMISSION BussinessAccessRightValue=\"60\"/>"
            + "<OWNER_PERMISSION BussinessAccessRightValue=\"100\"/><EVERYONE_PERMISSION BussinessAccessRightValue=\"10\"/></SECURITYPOLICY></POLICYDETAILS></SECURITYPOLICY>"
            + "<SECTION><SECTIONID>21</SECTIONID><NAME>Library</NAME><PATH>Library</PATH><ISROOTSECTION>1</ISROOTSECTION><MARKEDASDELETED>0</MARKEDASDELETED>"
            + "<ASSETCOUNTINSECTION>0</ASSETCOUNTINSECTION><ASSETCOUNTINPATH>0</ASSETCOUNTINPATH><SECTION_OWNER TYPE=\"RELATION\">102</SECTION_OWNER>"
            + "<SECTION_SECURITYPOLICY TYPE=\"RELATION\">20</SECTION_SECURITYPOLICY><SECTION_VAULT TYPE=\"RELATION\">2</SECTION_VAULT></SECTION>"
            + "<RECYCLEBIN><RECYCLEBINID>24</RECYCLEBINID><NAME>RECYCLEBIN</NAME></RECYCLEBIN><CART><CARTID>25</CARTID></CART>";

        /// <summary>The install as described; with bln_Seeded false, the fresh copy of install/ alone.</summary>
        public AssetInstall(bool bln_Seeded = true)
        {
            if (!bln_Seeded) return;
            string str_Store = Install.InstallDir + "Acme/Data/EntityStore.xml";
            File.WriteAllText(str_Store, File.ReadAllText(str_Store).Replace("<USERID>102</USERID>", "<USERID>102</USERID><USER_CART TYPE=\"RELATION\">25</USER_CART>")
                .Replace("</STORE>", SEED + "</STORE>"));
            Directory.CreateDirectory(Install.InstallDir + "Data");
            File.WriteAllText(Install.InstallDir + "Data/UniqueID.txt", "30");
        }

        /// <summary>Runs a DigitalAsset method through the engine example (as user 102, or --user first) and gives RETURN.</summary>
        public string Da(params string[] args)
        {
            bool bln_User = args.Length > 1 && args[0] == "--user";
            string[] arr_Rest = new string[bln_User ? args.Length - 2 : args.Length];
            Array.Copy(args, args.Length - arr_Rest.Length, arr_Rest, 0, arr_Rest.Length);
            Last = Install.RunAs(bln_User ? args[1] : null, InfraInstall.DAM, "DigitalAsset", arr_Rest);
            return InfraInstall.Value(Last, "RETURN");
        }

        public string Last;

        /// <summary>The XML of a new asset in section 21, its renditions' files written under in/ first; children go inside.</summary>
        public string AssetXml(string str_Name, string str_Extra = "")
        {
            string str_In = Install.Root + "/in/";
            Directory.CreateDirectory(str_In);
            File.WriteAllText(str_In + str_Name, "content of " + str_Name);
            return "<DIGITALASSET><SECTION_DIGITALASSET TYPE=\"RELATION\" PARENTID=\"TRUE\">21</SECTION_DIGITALASSET><NAME>" + str_Name + "</NAME>" + str_Extra
                + "<DIGITALASSET_CONTENTREVISION><CONTENTREVISION><CONTENTREVISION_RENDITION><ASSETRENDITION><NAME>" + str_Name + "</NAME><RENDITIONTYPE>Original</RENDITIONTYPE>"
                + "<FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><NAME>" + str_Name + "</NAME><PATH>" + str_In + str_Name + "</PATH></FILE></FILESYSTEM></ASSETRENDITION>"
                + "</CONTENTREVISION_RENDITION></CONTENTREVISION></DIGITALASSET_CONTENTREVISION></DIGITALASSET>";
        }

        /// <summary>Creates an asset through the example; gives its new DIGITALASSETID.</summary>
        public string Create(string str_Xml)
        {
            string str_Return = Da("CreateDigitalAsset", "true", str_Xml);
            if (str_Return != "(null)") throw new InvalidOperationException(Last);
            System.Xml.XmlDocument xDoc_Asset = new System.Xml.XmlDocument();
            xDoc_Asset.LoadXml(InfraInstall.Value(Last, "DigitalAssetXML"));
            System.Xml.XmlNodeList xnl_IDs = xDoc_Asset.SelectNodes("DIGITALASSET/DIGITALASSETID");
            return xnl_IDs[xnl_IDs.Count - 1].InnerText;
        }

        /// <summary>An ID list as the jobs take it.</summary>
        public static string Ids(string str_Root, params string[] arr_IDs)
        {
            string str_Out = "<" + str_Root + ">";
            foreach (string str_ID in arr_IDs) str_Out += "<DIGITALASSET><DIGITALASSETID>" + str_ID + "</DIGITALASSETID></DIGITALASSET>";
            return str_Out + "</" + str_Root + ">";
        }

        /// <summary>A later search through the platform's search engine: the asset with all its fields and the relations asked for.</summary>
        public string Asset(string str_ID, params string[] arr_Relationships)
        {
            string str_Search = "<SEARCH><TARGETOBJECT>DIGITALASSET</TARGETOBJECT><TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>DIGITALASSETID</EXPRESSION>"
                + "<OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + str_ID + "</EXPRESSIONVALUE></FILTER></FILTERLIST>";
            foreach (string str_Rel in arr_Relationships) str_Search += "<RELATIONSHIP NAME=\"" + str_Rel + "\"/>";
            return InfraInstall.Value(Install.Run("Welbeza.Platform", "WelbezaSearch", "GetHierarchialData", str_Search + "</TARGETENTITY></SEARCH>", ""), "OutputXml");
        }

        public void Dispose()
        {
            Install.Dispose();
        }
    }
}
