namespace Melsano.Signer.Api
{
    /// <summary>
    /// Kind of document (members as the site uses them).
    /// </summary>
    public enum DocumentTypes
    {
        CLOUDHUB,
        // Members the site uses that this version lacked (appended).
        ICP_Brasil_Telrivik
    }
}
