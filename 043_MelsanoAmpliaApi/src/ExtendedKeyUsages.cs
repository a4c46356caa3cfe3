namespace Melsano.Amplia.Api
{
    /// <summary>
    /// The numbers start at zero and are explicit, so the first member is also the default value.
    /// </summary>
    public enum ExtendedKeyUsages
    {
        ClientAuth = 0,
        ServerAuth = 1,
        CodeSigning = 2,
        EmailProtection = 3,
        TimeStamping = 4,
        OcspSigning = 5,
        IpsecEndSystem = 6,
        IpsecTunnel = 7,
        IpsecUser = 8,
        Any = 9,
        // Names used by the clients of other versions; aliases share the value of the name they repeat.
        ClientAuthentication = ClientAuth,
        ServerAuthentication = ServerAuth,
    }
}
