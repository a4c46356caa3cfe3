using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Device token for mobile notifications. It is not marked as required.
    /// </summary>
    public class UpdateMobileDeviceTokenRequest
    {
        /// <summary>
        /// Identificador unico generado pelo app
        /// </summary>        
        public string Token { get; set; }

    }
}
