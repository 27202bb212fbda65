namespace Welbeza
{
    /// <summary>The encryption of stored secrets and passwords; the same cipher as ALCommon.Encrypt/Decrypt.</summary>
    public class Encryption
    {
        public static string Decrypt(string CipherText)
        {
            return ALCommon.Decrypt(CipherText);
        }
    }
}
