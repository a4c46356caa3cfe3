using Melsano.Pki.BrazilTrustServices.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Pki.BrazilTrustServices
{
    /// <summary>
    /// Represents an authenticated session in a Trust Service.
    /// Can be serialized to allow it to be persisted in an external storage facility.
    /// </summary>
    public class TrustServiceSession
    {
        private readonly BaseTrustServicesManager manager;

        internal TrustServiceSession(BaseTrustServicesManager manager, TrustServiceName service, 
            TrustServiceSessionTypes type, string accessToken, int expiresIn, 
            string customState = null, string username = null)
        {
            // The manager performs every remote call, so a session is only usable with the manager
            // that created or loaded it.
            this.manager = manager;
            Service = service;
            Type = type;
            AccessToken = accessToken;
            // Expiry is fixed at construction from the local clock, so expiresIn of 3600 gives a
            // time one hour after the session object was created, not after the token was issued.
            ExpiresOn = DateTimeOffset.Now + TimeSpan.FromSeconds(expiresIn);
            CustomState = customState;
            Username = username;
        }

        internal TrustServiceSession(BaseTrustServicesManager manager, string serializedState)
        {
            // The string is plain JSON from Serialize; any protection is applied and removed by
            // the manager around this call, not here.
            var deserializedState = JsonConvert.DeserializeObject<SessionState>(serializedState);

            this.manager = manager;
            // The service is stored by name and cast back, so renaming a TrustServiceName breaks
            // sessions already saved under the old name.
            Service = (TrustServiceName)deserializedState.Service;
            Type = deserializedState.Type;
            AccessToken = deserializedState.AccessToken;
            ExpiresOn = deserializedState.ExpiresOn;
            CustomState = deserializedState.CustomState;
            // The signature counter survives a save and load, so a reloaded session continues
            // counting from where it stopped.
            SignatureOperations = deserializedState.SignatureOperations;
            Username = deserializedState.Username;
        }

        /// <summary>
        /// Gets the Trust Service that provides this session.
        /// </summary>
        public TrustServiceName Service { get; }

        /// <summary>
        /// Gets the type of this session.
        /// </summary>
        public TrustServiceSessionTypes Type { get; }

        /// <summary>
        /// Gets the time the session expires.
        /// </summary>
        public DateTimeOffset ExpiresOn { get; }

        /// <summary>
        /// Gets the access token used by this session.
        /// </summary>
        internal string AccessToken { get; }

        /// <summary>
        /// Gets a counter for hash signing operations performed in this session.
        /// </summary>
        internal int SignatureOperations { get; set; }

        /// <summary>
        /// Gets a custom state associated with the session.
        /// </summary>
        public string CustomState { get; }

        /// <summary>
        /// Gets the username used in this session.
        /// Returns null for sessions where the username was not specified.
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Gets a list of the certificates available in the session.
        /// </summary>
        public Task<List<TrustServicePKCertificate>> GetCertificatesAsync()
        {
            return manager.GetCertificatesAsync(this);
        }

        /// <summary>
        /// Gets a list of the certificates available in the session with an associated
        /// <see cref="TrustServicePKCertificateWithKey"/> object for signatures.
        /// </summary>
        public Task<List<TrustServicePKCertificateWithKey>> GetCertificatesWithKeyAsync()
        {
            return manager.GetCertificatesWithKeyAsync(this);
        }

        /// <summary>
        /// Authenticates an end user with a certificate.
        /// </summary>
        /// <param name="certificateWithKey">Certificate to use to perform authentication.</param>
        /// <param name="trustArbitrator">Trust arbitartor to use to validate the certificate.</param>
        /// <returns>The validation results.</returns>
        public Task<ValidationResults> AuthenticateSubjectAsync(
            TrustServicePKCertificateWithKey certificateWithKey, ITrustArbitrator trustArbitrator)
        {
            var options = new CertificateValidationOptions(trustArbitrator);
            return AuthenticateSubjectAsync(certificateWithKey, options);
        }

        /// <summary>
        /// Authenticates an end user with a certificate.
        /// </summary>
        /// <param name="certificateWithKey">Certificate to use to perform authentication.</param>
        /// <param name="validationOptions">Options to customize how the validation is to be performed.</param>
        /// <returns>The validation results.</returns>
        public Task<ValidationResults> AuthenticateSubjectAsync(
            TrustServicePKCertificateWithKey certificateWithKey, CertificateValidationOptions validationOptions)
        {
            return manager.AuthenticateSubjectAsync(this, certificateWithKey, validationOptions);
        }

        /// <summary>
        /// Signs a hash using a given certificate, by specifying the
        /// associated <see cref="TrustServicePKCertificateWithKey"/> object.
        /// </summary>
        /// <param name="certificateWithKey">The certificate to use to perform the signature.</param>
        /// <param name="hash">Hash to be signed.</param>
        /// <param name="digestAlgorithm">The digest algorithm used to calculate the hash.</param>
        /// <returns>A byte array with the hash signed.</returns>
        public Task<byte[]> SignHashAsync(TrustServicePKCertificateWithKey certificateWithKey, byte[] hash, DigestAlgorithm digestAlgorithm)
        {
            // Only the alias is sent; the key object itself is not needed for signing.
            return SignHashAsync(certificateWithKey.Alias, hash, digestAlgorithm);
        }

        /// <summary>
        /// Signs a hash using a given certificate, by specifying its alias.
        /// </summary>
        /// <param name="certificateAlias">Alias of the certificate to use to perform the signature.</param>
        /// <param name="hash">Hash to be signed.</param>
        /// <param name="digestAlgorithm">The digest algorithm used to calculate the hash.</param>
        /// <returns>A byte array with the hash signed.</returns>
        public Task<byte[]> SignHashAsync(string certificateAlias, byte[] hash, DigestAlgorithm digestAlgorithm)
        {
            return manager.SignHashAsync(this, certificateAlias, hash, digestAlgorithm);
        }

        /// <summary>
        /// Signs several hashes using a given certificate.
        /// </summary>
        /// <param name="certificateAlias">Alias of the certificate to use to perform the signatures.</param>
        /// <param name="hashes">Hashes to be signed.</param>
        /// <param name="digestAlgorithm">The digest algorithm used to calculate the hashes.</param>
        /// <returns>A list of byte arrays with the hashes signed.</returns>
        public Task<List<byte[]>> SignHashBatchAsync(string certificateAlias, IEnumerable<byte[]> hashes, DigestAlgorithm digestAlgorithm)
        {
            // Every hash in the batch gets the same digest algorithm; use the other overload to
            // mix algorithms.
            return SignHashBatchAsync(certificateAlias, hashes.Select(h => new DigestAlgorithmAndValue(digestAlgorithm, h)));
        }

        /// <summary>
        /// Signs several hashes using a given certificate.
        /// </summary>
        /// <param name="certificateAlias">Alias of the certificate to use to perform the signatures.</param>
        /// <param name="hashes">A sequence of <see cref="DigestAlgorithmAndValue"/> objects
        /// to be signed. Each item may use a different digest algorithm than others.</param>
        /// <returns>A list of byte arrays with the hashes signed.</returns>
        public Task<List<byte[]>> SignHashBatchAsync(string certificateAlias, IEnumerable<DigestAlgorithmAndValue> hashes)
        {
            return manager.SignHashBatchAsync(this, certificateAlias, hashes);
        }

        /// <summary>
        /// Serializes this session as a string.
        /// It can be given in a ActionLink URL, saved in a database or stored in a ASP.NET Session object.
        /// To describilize it, use <see cref="ITrustServicesManager.LoadSession(string)"/>.
        /// </summary>
        public string Save()
        {
            // Saving goes through the manager rather than calling Serialize directly, so the
            // result carries whatever protection the manager applies.
            return manager.SaveSession(this);
        }

        /// <summary>
        /// Produces unprotected JSON that includes the access token, so it must not leave the
        /// library without passing through the manager.
        /// </summary>
        internal string Serialize()
        { 
            var state = new SessionState
            {
                Service = Service.Name,
                Type = Type,
                AccessToken = this.AccessToken,
                ExpiresOn = ExpiresOn,
                CustomState = CustomState,
                SignatureOperations = SignatureOperations,
                Username = Username
            };

            return JsonConvert.SerializeObject(state);
        }

        /// <summary>
        /// The property names here are the saved JSON keys; renaming them makes previously saved
        /// sessions load with empty values.
        /// </summary>
        class SessionState
        {
            public string Service { get; set; }
            public TrustServiceSessionTypes Type { get; set; }
            public string AccessToken { get; set; }
            public DateTimeOffset ExpiresOn { get; set; }
            public string CustomState { get; set; }
            public int SignatureOperations { get; set; }
            public string Username { get; set; }
        };
    }
}
