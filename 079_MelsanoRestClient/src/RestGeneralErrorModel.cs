namespace Melsano.RestClient
{
    /// <summary>
    /// Base of every error payload. Its Message is what CheckResponse tries when a specific shape
    /// yields nothing.
    /// </summary>
    public class RestGeneralErrorModel
    {
        /// <summary>
        /// General error message.
        /// </summary>
        public string Message { get; set; }
    }
}
