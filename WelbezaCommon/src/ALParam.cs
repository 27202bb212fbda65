namespace Welbeza.Solutions
{
    /// <summary>The session values of a request: session, user, tenant and language.</summary>
    public class ALParam
    {
        public string SessionID;
        public string UserID;
        public string TenantName;
        public string Language;
    }
}
