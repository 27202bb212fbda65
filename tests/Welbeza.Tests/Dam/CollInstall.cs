using System;
using System.IO;
using Welbeza.Tests.Infra;

namespace Welbeza.Tests.Dam
{
    /// <summary>
    /// A temporary install (InfraInstall) whose tenant Acme holds a DefaultSP policy, a root section of vault Main (mounted in
    /// the temporary folder) with two assets (one linked to the other, one with a revision and its original rendition) and a
    /// collection, a second section, the administrator's cart with both assets and a user who is no administrator; runs
    /// part 002's engine classes through the engine example.
    /// </summary>
    public sealed class CollInstall : IDisposable
    {
        public const string NONADMIN = "2006";
        public readonly InfraInstall Install = new InfraInstall();

        private const string FIXTURE =
            "<SECURITYPOLICY><SECURITYPOLICYID>2000</SECURITYPOLICYID><POLICYNAME>DefaultSP</POLICYNAME><POLICYDETAILS><SECURITYPOLICY>" +
            "<OWNER_PERMISSION OMAccessRightValue='DW_COMPLETE_ACCESS'/><EVERYONE_PERMISSION OMAccessRightValue='DW_READ_PERMISSION'/>" +
            "<DW_COMPLETE_ACCESS OMAccessRightValue='DW_COMPLETE_ACCESS'/></SECURITYPOLICY></POLICYDETAILS></SECURITYPOLICY>" +
            "<SECTION><SECTIONID>2001</SECTIONID><NAME>Main</NAME><PATH>Main</PATH><ISROOTSECTION>1</ISROOTSECTION><MARKEDASDELETED>0</MARKEDASDELETED>" +
            "<ISSYSTEMVAULT>0</ISSYSTEMVAULT><SECTION_VAULT TYPE='RELATION'>2</SECTION_VAULT><SECTION_OWNER TYPE='RELATION'>102</SECTION_OWNER>" +
            "<SECTION_SECURITYPOLICY TYPE='RELATION'>2000</SECTION_SECURITYPOLICY><SECTION_DIGITALASSET TYPE='RELATION'>2002</SECTION_DIGITALASSET>" +
            "<SECTION_DIGITALASSET TYPE='RELATION'>2003</SECTION_DIGITALASSET><SECTION_COLLECTION TYPE='RELATION'>2004</SECTION_COLLECTION></SECTION>" +
            "<DIGITALASSET><DIGITALASSETID>2002</DIGITALASSETID><NAME>Sunrise.jpg</NAME><MARKEDASDELETED>0</MARKEDASDELETED><ASSETEXPIRED>0</ASSETEXPIRED>" +
            "<HASCHILDS>0</HASCHILDS><NEXTVERSIONNUMBER>2</NEXTVERSIONNUMBER><DATECATALOGED/><DIGITALASSET_LINKASSET TYPE='RELATION'>2003</DIGITALASSET_LINKASSET>" +
            "<DIGITALASSET_CONTENTREVISION TYPE='RELATION'>2010</DIGITALASSET_CONTENTREVISION><DIGITALASSET_CURRENTREVISION TYPE='RELATION'>2010</DIGITALASSET_CURRENTREVISION>" +
            "<DIGITALASSET_CURRENTORIGINALRENDITION TYPE='RELATION'>2011</DIGITALASSET_CURRENTORIGINALRENDITION></DIGITALASSET>" +
            "<CONTENTREVISION><CONTENTREVISIONID>2010</CONTENTREVISIONID><VERSIONNUMBER>1</VERSIONNUMBER><COMMENTS>first</COMMENTS>" +
            "<CONTENTREVISION_RENDITION TYPE='RELATION'>2011</CONTENTREVISION_RENDITION></CONTENTREVISION>" +
            "<ASSETRENDITION><ASSETRENDITIONID>2011</ASSETRENDITIONID><NAME>Sunrise.jpg</NAME><RENDITIONTYPE>ORIGINAL</RENDITIONTYPE><FILESIZE>5</FILESIZE>" +
            "<FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><PATH>Sunrise.jpg</PATH><NAME>Sunrise.jpg</NAME></FILE></FILESYSTEM></ASSETRENDITION>" +
            "<DIGITALASSET><DIGITALASSETID>2003</DIGITALASSETID><NAME>Harbour.jpg</NAME><MARKEDASDELETED>0</MARKEDASDELETED></DIGITALASSET>" +
            "<COLLECTION><COLLECTIONID>2004</COLLECTIONID><NAME>Seaside</NAME><MARKEDASDELETED>0</MARKEDASDELETED><COLLECTION_OWNER TYPE='RELATION'>102</COLLECTION_OWNER></COLLECTION>" +
            "<CART><CARTID>2005</CARTID><CART_DIGITALASSET TYPE='RELATION'>2002</CART_DIGITALASSET><CART_DIGITALASSET TYPE='RELATION'>2003</CART_DIGITALASSET></CART>" +
            "<USER><USERID>2006</USERID><LOGINNAME>jdoe</LOGINNAME><STATUS>Active</STATUS></USER>" +
            "<SECTION><SECTIONID>2007</SECTIONID><NAME>Archive</NAME><PATH>Main\\Archive</PATH><MARKEDASDELETED>0</MARKEDASDELETED><ISSYSTEMVAULT>0</ISSYSTEMVAULT>" +
            "<SECTION_VAULT TYPE='RELATION'>2</SECTION_VAULT><SECTION_OWNER TYPE='RELATION'>102</SECTION_OWNER><SECTION_SECURITYPOLICY TYPE='RELATION'>2000</SECTION_SECURITYPOLICY></SECTION>";

        public CollInstall()
        {
            string str_Path = Install.InstallDir + "Acme/Data/EntityStore.xml";
            string str_Store = File.ReadAllText(str_Path);
            str_Store = str_Store.Replace("<USERID>102</USERID>", "<USERID>102</USERID><USER_CART TYPE='RELATION'>2005</USER_CART>").Replace("</STORE>", FIXTURE + "</STORE>")
                .Replace("<MOUNTPOINT>Vaults/Main</MOUNTPOINT>", "<MOUNTPOINT>" + Install.Root + "/vaults/Main</MOUNTPOINT><TOTALUSEDSPACE>100</TOTALUSEDSPACE>");
            File.WriteAllText(str_Path, str_Store);
        }

        /// <summary>Runs a method of a DAM engine class as the administrator (102) and gives the example's output.</summary>
        public string Dam(string str_Class, params string[] args)
        {
            return RunAs(null, str_Class, args);
        }

        /// <summary>Runs a method of a DAM engine class as a user (null: the administrator).</summary>
        public string RunAs(string str_User, string str_Class, params string[] args)
        {
            return Install.RunAs(str_User, InfraInstall.DAM, str_Class, args);
        }

        public string Store { get { return Install.Store; } }

        public void Dispose()
        {
            Install.Dispose();
        }
    }
}
