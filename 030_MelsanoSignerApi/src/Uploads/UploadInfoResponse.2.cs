namespace Melsano.Signer.Api.Uploads
{
    /// <summary>
    /// Location of the stored upload together with its length.
    /// </summary>
    public class UploadInfoResponse
    {

        /// <summary>
        /// Caminho no servidor
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Length in bytes.
        /// </summary>
        public long FileLength { get; set; }

    }

}
