/*
 * Digital signature settings: whether to collect evidences and whether geolocation is required.
 */
namespace Melsano.Signer.Api.Settings
{
    public class DigitalSignatureConfigModel
    {
        public bool CollectEvidences { get; set; }

        public bool IsGeolocationRequired { get; set; }
    }
}
