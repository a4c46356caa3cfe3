namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// A message relayed through the cloud between a computer and the phone; Content is encrypted
    /// with the session's key.
    /// </summary>
    public class CloudMessageModel
    {
        public string Id { get; set; }
        public CloudMessageTypes Type { get; set; }
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// A request as the phone retrieves it; HasResponse tells that it was answered already.
    /// </summary>
    public class CloudRequestMessageModel : CloudMessageModel
    {
        public bool HasResponse { get; set; }
    }
}
