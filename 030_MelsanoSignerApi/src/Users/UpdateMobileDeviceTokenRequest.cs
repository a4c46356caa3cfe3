/*
 * Carries a device token string; nothing marks it as required.
 */
namespace Melsano.Signer.Api.Users
{
    public class UpdateMobileDeviceTokenRequest
    {
        public string Token { get; set; }
    }
}
