using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// What we need to act when the batch is complete.
    /// </summary>
    public enum BatchCompletionTypes
    {
        /// <summary>
        /// Normal
        /// </summary>
        Standard,
        /// <summary>
        /// Initialise Session and Start AuthSign session as specified in CSC API.
        /// </summary>
        Csc
    }
}
