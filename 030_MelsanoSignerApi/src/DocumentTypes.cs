namespace Melsano.Signer.Api
{
    /// <summary>
    /// Kind of document (members as the site uses them).
    /// </summary>
    public enum DocumentTypes
    {
        CLOUDHUB
    }
}
