/*
 * Accepts a compact JWS whose x5c header carries the signer certificate and whose payload
 * describes a new client. GetDataFromJwsAsync first validates the certificate against the trust
 * arbitrator. It then checks the signature with that certificate's public key, deserializes the
 * payload, and checks the payload's redirect URIs against the certificate. Any failed check throws
 * before data is returned.
 */
using Melsano.Commons.TrustArbitrator;
using Melsano.Pki;
using Melsano.Psc.Api;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Psc.Site.Error;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelsanoPkiCertificate = Melsano.Pki.PKCertificate;

namespace Melsano.Psc.Site.Business
{
    public class JwsService
    {
        private readonly ExceptionBuilder exception;
        private readonly ITrustArbitratorService trustArbitratorService;
        private readonly CertificateService certificateService;
        /// <summary>
        /// The digest is fixed to SHA-256 for the signature check, and a new instance is fetched on
        /// each access.
        /// </summary>
        private DigestAlgorithm digestAlgorithm => DigestAlgorithm.GetInstanceByHashAlgorithmName(System.Security.Cryptography.HashAlgorithmName.SHA256);

        public JwsService(
            ExceptionBuilder exception, 
            ITrustArbitratorService trustArbitratorService,
            CertificateService certificateService)
        {
            this.exception = exception;
            this.trustArbitratorService = trustArbitratorService;
            this.certificateService = certificateService;
        }

        public async Task<(NewClientWithCertificateData, MelsanoPkiCertificate)> GetDataFromJwsAsync(string encodedJWS)
        {
            var jwtHandler = new JwtSecurityTokenHandler();
            // ReadJwtToken only parses the token; trust and signature are checked by the steps
            // below.
            var jws = jwtHandler.ReadJwtToken(encodedJWS);

            //Validate Certificate
            var cert = await getJwsCertificateAsync(jws);

            //Verify Signature
            verifyJwsSignature(jws, cert);

            //Payload
            var data = deserializeJwsPayload(jws);

            //Verify redirect uris
            certificateService.VerifyRedirectUris(data.RedirectURIs, cert);

            return (data, cert);
        }

        private async Task<MelsanoPkiCertificate> getJwsCertificateAsync(JwtSecurityToken token)
        {
            // x5c is a JSON array of base64 DER certificates. Only the first entry is decoded and
            // validated, and the other entries are ignored.
            var certBase64 = JsonConvert.DeserializeObject<List<string>>(token.Header.X5c).First();
            var certificate = MelsanoPkiCertificate.Decode(certBase64);

            var trustArbitrator = await trustArbitratorService.GetTrustArbitratorAsync();

            var validationResult = certificate.Validate(trustArbitrator);
            if (!validationResult.IsValid)
            {
                // All validation errors are joined into the Message detail of the
                // InvalidCertificate error.
                throw exception.Api(ErrorCodes.InvalidCertificate, new { Message = validationResult.Errors.AggregateErrorMessages() });
            }

            return certificate;
        }

        private NewClientWithCertificateData deserializeJwsPayload(JwtSecurityToken token)
        {
            // The payload is decoded from base64url, read as UTF-8 JSON, and mapped onto
            // NewClientWithCertificateData with Json.NET.
            var decodedBytes = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.DecodeBytes(token.EncodedPayload);
            var decodedPayload = Encoding.UTF8.GetString(decodedBytes);
            return JsonConvert.DeserializeObject<NewClientWithCertificateData>(decodedPayload);
        }

        private void verifyJwsSignature(JwtSecurityToken token, MelsanoPkiCertificate certificate)
        {
            var signature = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.DecodeBytes(token.RawSignature);
            // The signing input is the ASCII bytes of the header and payload exactly as encoded,
            // joined by a dot. That input is hashed, and the hash is verified against the
            // base64url-decoded signature.
            var base64EncodedSigningData = Encoding.ASCII.GetBytes(token.EncodedHeader + '.' + token.EncodedPayload);
            var signerCertificateHash = digestAlgorithm.ComputeHash(base64EncodedSigningData);

            // Proceed with signature validation
            var verify = certificate.SubjectPublicKey.VerifyHash(digestAlgorithm, signerCertificateHash, signature);
            if (!verify)
            {
                // A signature that does not verify is reported as InvalidOrMalformedCertificate.
                throw exception.Api(ErrorCodes.InvalidOrMalformedCertificate);
            }
        }
    }
}
