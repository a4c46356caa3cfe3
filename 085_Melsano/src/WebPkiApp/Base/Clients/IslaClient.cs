/*
 * Sends a record of a completed signature, with the signer's certificate thumbprint, the device
 * platform and an optional position, to a service whose address and access key come from
 * WebPkiAppConnector.Configuration. One shared instance holds a single HttpClient, and the post is
 * sent through helpers inherited from BaseClient.
 */
using System;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Melsano.Isla.Api.Requests;
using Melsano.Pki;
using Melsano.Isla.Api.Models;
using Melsano.Xam.XLogger;
using System.Threading.Tasks;
using System.Net.Http;

namespace Melsano.WebPkiApp.Base.Clients
{
    public class IslaClient: BaseClient
    {
        private static IslaClient instance = null;

        HttpClient client { get; set; }

        public static IslaClient Instance
        {
            get
            {
                // The first access creates the instance, and every later access returns that same
                // object and its HttpClient.
                return instance ?? (instance = new IslaClient());
            }
        }

        /// <summary>
        /// Reads the configured address, so the configuration must be set before Instance is first
        /// used.
        /// </summary>
        private IslaClient()
        {
            client = new HttpClient
            {
                BaseAddress = new Uri(WebPkiAppConnector.Configuration.IslaAddress)
            };
        }

        public async Task PostSignatureInfo(PKCertificate signer, byte[] signature, Location location)
        {
            // Only a SHA-256 digest of the signature is sent. The platform name becomes Unknown
            // when it matches no OperatingSystems member, a missing accuracy is sent as -1, and a
            // null location gives a default PositionModel.
            var request = new PostSignatureLocationRequest
            {
                SignatureDigest = DigestAlgorithm.SHA256.ComputeHash(signature),
                CertificateThumbprint = signer.ThumbprintSHA256,
                OS = Enum.TryParse(Xamarin.Essentials.DeviceInfo.Platform.ToString(), out OperatingSystems os) ? os : OperatingSystems.Unknown,
                Position = location == null ? default(PositionModel) : new PositionModel
                {
                    Accuracy = location.Accuracy ?? -1,
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    Timestamp = location.Timestamp
                }
            };
            
            Logger.Debug($"Posting Isla data");
            // BuildContent runs inside the lambda, so each time the delegate is invoked it builds
            // fresh content.
            await HandleResponse(() => RequestWithAttempts(() => client.PostAsync($"api/certificates/signature?code={WebPkiAppConnector.Configuration.IslaAccessKey}", BuildContent(request)), 3, 1500));            
        }
    }
}
