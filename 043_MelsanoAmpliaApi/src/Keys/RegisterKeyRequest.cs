using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// The request for registering an external key.
    /// </summary>
    public class RegisterKeyRequest
    {
        /// <summary>
        /// The key name.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The key parameters.
        /// </summary>
        [Required]
        public KeyParametersModel Parameters { get; set; }
    }
}
