namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Base for hashed artifacts that also return their binary content.
    /// </summary>
    public class HashContent : HashModel
    {
        /// <summary>
        /// Binary content returned based on the preferedFormat in the Accept Header (professional version only) or based on URI convention (MIME type).
        /// </summary>
        public byte[] Content { get; set; }
    }
}
