namespace Melsano.Signer.Api
{
    /// <summary>
    /// Kind of document (members as the site uses them).
    /// </summary>
    public enum DocumentTypes
    {
        [Melsano.DataAnnotations.Code("CLO")]
        CLOUDHUB,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("IBT")]
        ICP_Brasil_Telrivik
    }
}
