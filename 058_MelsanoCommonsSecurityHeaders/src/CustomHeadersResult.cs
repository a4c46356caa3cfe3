namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// The result class for custom headers.
    /// </summary>
    public class CustomHeadersResult
    {
        /// <summary>
        /// Gets the headers set by the custom header provider where the key is the header name and the value is the header value.
        /// </summary>
        public IDictionary<string, string> SetHeaders { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets a list of headers to remove.
        /// </summary>
        public ISet<string> RemoveHeaders { get; } = new HashSet<string>();
    }
}
