using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Xsl;
using Microsoft.Win32;

namespace Welbeza
{
    /// <summary>
    /// Installation paths, tenant configuration paths and the encryption of stored secrets,
    /// shared by the engines, the facades and the utilities.
    /// </summary>
    public partial class ALCommon
    {
        #region Constants
        /// <summary>The product's registry key under HKEY_LOCAL_MACHINE.</summary>
        public const string REGISTRY_KEY = @"SOFTWARE\WELBEZA";
        /// <summary>The registry value that holds the installation root.</summary>
        public const string INSTALLATION_DIR_VALUE = "InstallationDir";
        private const string CRYPTO_PASS_PHRASE = "Welbeza.ALCommon.StoredSecret";
        #endregion

        #region Registry
        /// <summary>Reads a value of a key under HKEY_LOCAL_MACHINE; null where the key or the value is absent.</summary>
        public static string ReadRegistryValue(string str_KeyPath, string str_ValueName)
        {
            using (RegistryKey obj_Key = Registry.LocalMachine.OpenSubKey(str_KeyPath.TrimEnd('\\')))
            {
                object obj_Value = obj_Key == null ? null : obj_Key.GetValue(str_ValueName);
                return obj_Value == null ? null : obj_Value.ToString();
            }
        }
        #endregion

        #region Paths
        /// <summary>The installation root, read from the registry; it always ends with a separator.</summary>
        public static string GetInstallationDir()
        {
            string str_Dir = ReadRegistryValue(REGISTRY_KEY, INSTALLATION_DIR_VALUE);
            if (string.IsNullOrEmpty(str_Dir))
            {
                throw new InvalidOperationException("The registry value HKLM\\" + REGISTRY_KEY + "\\" + INSTALLATION_DIR_VALUE + " is not set.");
            }
            return str_Dir.EndsWith("\\") || str_Dir.EndsWith("/") ? str_Dir : str_Dir + "\\";
        }

        /// <summary>The folder of a tenant: &lt;install&gt;&lt;tenant&gt;, with no trailing separator.</summary>
        public static string GetTenantPath(string str_TenantName)
        {
            return GetInstallationDir() + str_TenantName;
        }

        /// <summary>The tenant's configuration folder: &lt;install&gt;&lt;tenant&gt;\Configuration\XML, with no trailing separator.</summary>
        public static string GetTenantConfigurationPath(string str_TenantName)
        {
            return GetTenantPath(str_TenantName) + "\\Configuration\\XML";
        }

        /// <summary>The tenant's configuration XML: &lt;install&gt;&lt;tenant&gt;\Configuration\XML\&lt;tenant&gt;.xml.</summary>
        public static string GetTenantXMLPath(string str_TenantName)
        {
            return GetTenantConfigurationPath(str_TenantName) + "\\" + str_TenantName + ".xml";
        }

        /// <summary>The product's configuration folder, &lt;install&gt;Configuration\XML\, ending with a separator.</summary>
        public static string GetConfigurationXMLPath()
        {
            return GetInstallationDir() + "Configuration\\XML\\";
        }
        #endregion

        #region Strings and XML
        /// <summary>Trims a value and XML-escapes it for element text or an attribute.</summary>
        public static string TrimAndReplaceSpecialChars(string str_Value)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_Value);
        }

        /// <summary>The text between the first start tag and the next end tag after it; empty where either is absent.</summary>
        public static string GetInnerValue(ref string str_Xml, string str_StartTag, string str_EndTag)
        {
            int int_Start = str_Xml == null ? -1 : str_Xml.IndexOf(str_StartTag, StringComparison.Ordinal);
            if (int_Start < 0) return string.Empty;
            int_Start += str_StartTag.Length;
            int int_End = str_Xml.IndexOf(str_EndTag, int_Start, StringComparison.Ordinal);
            return int_End < 0 ? string.Empty : str_Xml.Substring(int_Start, int_End - int_Start);
        }

        private static readonly Dictionary<string, XslCompiledTransform> dic_XslCache = new Dictionary<string, XslCompiledTransform>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A compiled XSLT for a file, loaded once and kept for later calls.</summary>
        public static XslCompiledTransform GetXslCompiledTransformObject(string str_XsltPath)
        {
            lock (dic_XslCache)
            {
                XslCompiledTransform obj_Xslt;
                if (!dic_XslCache.TryGetValue(str_XsltPath, out obj_Xslt))
                {
                    obj_Xslt = new XslCompiledTransform();
                    obj_Xslt.Load(str_XsltPath, new XsltSettings(true, true), new System.Xml.XmlUrlResolver());
                    dic_XslCache[str_XsltPath] = obj_Xslt;
                }
                return obj_Xslt;
            }
        }
        #endregion

        #region Encryption
        /// <summary>Encrypts a secret (a connection string, a password) for storing in configuration; Decrypt reverses it.</summary>
        public static string Encrypt(string str_PlainText)
        {
            if (str_PlainText == null) return null;
            using (SymmetricAlgorithm obj_Aes = CreateCipher())
            using (ICryptoTransform obj_Transform = obj_Aes.CreateEncryptor())
            {
                byte[] arr_Plain = Encoding.UTF8.GetBytes(str_PlainText);
                return Convert.ToBase64String(obj_Transform.TransformFinalBlock(arr_Plain, 0, arr_Plain.Length));
            }
        }

        /// <summary>Decrypts a value written by Encrypt.</summary>
        public static string Decrypt(string str_CipherText)
        {
            if (str_CipherText == null) return null;
            using (SymmetricAlgorithm obj_Aes = CreateCipher())
            using (ICryptoTransform obj_Transform = obj_Aes.CreateDecryptor())
            {
                byte[] arr_Cipher = Convert.FromBase64String(str_CipherText.Trim());
                return Encoding.UTF8.GetString(obj_Transform.TransformFinalBlock(arr_Cipher, 0, arr_Cipher.Length));
            }
        }

        private static SymmetricAlgorithm CreateCipher()
        {
            Aes obj_Aes = Aes.Create();
            using (SHA256 obj_Sha = SHA256.Create())
            {
                byte[] arr_Hash = obj_Sha.ComputeHash(Encoding.UTF8.GetBytes(CRYPTO_PASS_PHRASE));
                obj_Aes.Key = arr_Hash;
                byte[] arr_IV = new byte[16];
                Array.Copy(arr_Hash, arr_IV, 16);
                obj_Aes.IV = arr_IV;
            }
            return obj_Aes;
        }
        #endregion
    }
}
