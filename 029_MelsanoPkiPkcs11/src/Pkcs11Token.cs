using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Pki.Pkcs11.Exceptions;
using Melsano.Pki.Stores;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Represents a PKCS#11 cryptographic token.
    /// </summary>
    public class Pkcs11Token : IDisposable, Stores.ICertificateStore
    {
        /// <summary>
        /// Gets the token information.
        /// </summary>
        public Pkcs11TokenInfo TokenInfo { get; private set; }
        
        /// <summary>
        /// Gets the slot information.
        /// </summary>
        public Pkcs11SlotInfo SlotInfo { get; private set; }

        /// <summary>
        /// Gets the supported PKCS#11 mechanisms.
        /// </summary>
        public Pkcs11Mechanisms Mechanisms { get; private set; }

        /// <summary>
        /// Gets the full path to the PKCS#11 lib.
        /// </summary>
        public string Library { get; private set; }

        /// <summary>
        /// SHA-256 over the sorted certificate thumbprints. Pkcs11Cache compares it with the copy
        /// on disk.
        /// </summary>
        private LazyLoadedValue _tokenDigest;
        
        internal byte[] TokenDigest
        {
            get {
                return _tokenDigest.GetValue(computeTokenDigest, false);
            }
        }

        private LazyLoadedValue _tokenCertificates;
        
        private IEnumerable<TokenCertificate> tokenCertificates
        {
            get
            {
                return _tokenCertificates.GetValue(() => InternalUtil.GetCertificates(getOrOpenSession()), false);
            }
        }

        private LazyLoadedValue _tokenPrivateKeys;
        
        private IEnumerable<TokenPrivateKey> tokenPrivateKeys
        {
            get
            {
                // Login comes first because private objects are visible only to a logged-in
                // session.
                return _tokenPrivateKeys.GetValue(() =>
                {
                    login();
                    return InternalUtil.GetPrivateKeys(getOrOpenSession());
                }, true);
            }
        }
        
        private LazyLoadedValue _tokenSecretKeys;

        private IEnumerable<TokenSecretKey> tokenSecretKeys
        {
            get
            {
                return _tokenSecretKeys.GetValue(() =>
                {
                    login();
                    return InternalUtil.GetSecretKeys(getOrOpenSession());
                }, true);
            }
        }

        private LazyLoadedValue _tokenPublicKeys;
        
        private IEnumerable<TokenObject> tokenPublicKeys
        {
            get
            {
                return _tokenPublicKeys.GetValue(() =>
                {
                    login();
                    return InternalUtil.GetPublicKeys(getOrOpenSession());
                }, false);
            }
        }

        /// <summary>
        /// Result read from the token itself. It is set by getCertificatesWithKey and cleared by
        /// resetHandledObject.
        /// </summary>
        private IEnumerable<PKCertificateWithKey> certificatesWithKey;

        private LazyLoadedValue _cachedCertificatesWithKey;

        private IEnumerable<PKCertificateWithKey> cachedCertificatesWithKey
        {
            get { return _cachedCertificatesWithKey.GetValue(() => Pkcs11Cache.Instance.GetCertificatesWithKeyForToken(this), false); }
        }

        private LazyLoadedValue _memoryCertificateStore;
        
        private MemoryCertificateStore memoryCertificateStore
        {
            // Built from the certificates on first use. resetHandledObject does not reset it, so
            // it keeps the certificates of that first build.
            get { return _memoryCertificateStore.GetValue(() => new MemoryCertificateStore(GetCertificates()), false); }
        }

        private ISlot slot;
        private ITokenInfo tokenInfo;
        private ISession session;
        private SessionType? openedType;
        private IPkcs11LoginProvider loginProvider;
        private bool loggedIn;
        private bool disposed;

        /// <summary>
        /// Only the info wrappers are built here. No session is opened until first use.
        /// </summary>
        internal Pkcs11Token(string library, ISlot slot, ITokenInfo tokenInfo, IPkcs11LoginProvider loginProvider)
        {
            this.slot = slot;
            this.tokenInfo = tokenInfo;
            this.TokenInfo = new Pkcs11TokenInfo(tokenInfo);
            this.SlotInfo = new Pkcs11SlotInfo(slot);
            this.Mechanisms = new Pkcs11Mechanisms(slot);
            this.loginProvider = loginProvider;
            this.Library = library;
        }

        /// <summary>
        /// Gets the certificates within this token.
        /// </summary>
        /// <returns>A list of certificates.</returns>
        public List<PKCertificate> GetCertificates()
        {
            return tokenCertificates
                .Select(t => t.Certificate)
                .Where(c => c != null)
                .ToList();
        }

        /// <summary>
        /// Gets the certificates which have a matching key within this token.
        /// </summary>
        /// <returns>A list of certificates ready for signature or decryption.</returns>
        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            // False lets the disk cache answer, so this can return certificates with key promises
            // without a login.
            return GetCertificatesWithKey(false).ToList();
        }
        
        /// <summary>
        /// Gets the private keys within this token.
        /// </summary>
        /// <returns>A list of private keys.</returns>
        public List<TokenPrivateKey> GetPrivateKeys()
        {
            return tokenPrivateKeys.ToList();
        }
        
        /// <summary>
        /// Gets the AES keys within this token.
        /// </summary>
        /// <returns>A list of AES keys.</returns>
        public List<TokenSecretKey> GetSecretKeys()
        {
            return tokenSecretKeys.ToList();
        }

        /// <summary>
        /// Generates a RSA key pair, within this token, and returns a <see cref="Csr"/>.
        /// </summary>
        /// <param name="keySize">The key size in bits.</param>
        /// <param name="keyLabel">The key label attribute, or null for none.</param>
        /// <param name="csrSubject">The CSR subject, or null for an empty subject.</param>
        /// <exception cref="Pkcs11NotSupportedException">Thrown when the token does not support the requested key size.</exception>
        /// <returns>The generated CSR.</returns>
        public Csr GenerateRsaKeyPair(int keySize, string keyLabel = null, Name csrSubject = null)
        {
            if (!Mechanisms.RsaGenerateKeyPair)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support RSA key pair generation");
            }

            // Both bounds are inclusive.
            if (keySize < Mechanisms.RsaMinKeySize || keySize > Mechanisms.RsaMaxKeySize)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support the key size " + keySize);
            }

            // Creating objects needs a read-write session. login reopens the session if only a
            // read-only one is open.
            login(SessionType.ReadWrite);
            var csr = InternalUtil.GenerateRsaKeyPair(getOrOpenSession(), keySize, keyLabel, csrSubject);
            
            // The cached object lists and the digest no longer match the token contents, so they
            // are dropped.
            resetHandledObject();
            
            return csr;
        }

        /// <summary>
        /// Generates a RSA key pair, within this token, and returns a reference to the private key object.
        /// </summary>
        /// <param name="keySize">The key size in bits.</param>
        /// <param name="keyLabel">The key label attribute, or null for none.</param>
        /// <exception cref="Pkcs11NotSupportedException">Thrown when the token does not support the requested key size.</exception>
        /// <returns>The <see cref="TokenRsaPrivateKey"/> for the generated key pair.</returns>
        public TokenRsaPrivateKey GenerateRsaKeyPairObject(int keySize, string keyLabel = null)
        {
            if (!Mechanisms.RsaGenerateKeyPair)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support RSA key pair generation");
            }

            if (keySize < Mechanisms.RsaMinKeySize || keySize > Mechanisms.RsaMaxKeySize)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support the key size " + keySize);
            }
            
            login(SessionType.ReadWrite);
            var tokenKey = InternalUtil.GenerateRsaKeyPairTK(getOrOpenSession(), keySize, keyLabel);
            
            // get the key again
            var keyId = tokenKey.Id;
            
            resetHandledObject();
            
            // The private keys are re-read, logging in if needed, and matched by Id. The result is
            // null if none matches. The cast throws if the match is not a TokenRsaPrivateKey.
            return (TokenRsaPrivateKey)tokenPrivateKeys.FirstOrDefault(k => k.Id.SequenceEqual(keyId));
        }

        /// <summary>
        /// Generates an AES key within this token.
        /// </summary>
        /// <param name="keySize">The key size in bits.</param>
        /// <param name="keyLabel">The key label attribute, or null for none.</param>
        /// <exception cref="Pkcs11NotSupportedException">Thrown when the token does not support the requested key size.</exception>
        /// <returns>The reference to the generated <see cref="TokenSecretKey"/>.</returns>
        public TokenSecretKey GenerateAesKey(int keySize, string keyLabel = null)
        {
            if (!Mechanisms.AesGenerateKey)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support AES key generation");
            }
            
            login(SessionType.ReadWrite);
            var tokenKey = InternalUtil.GenerateAesKey(getOrOpenSession(), keySize, keyLabel);
            
            resetHandledObject();
            
            return tokenKey;
        }

        /// <summary>
        /// Imports an AES key within this token.
        /// </summary>
        /// <param name="key">The AES key.</param>
        /// <param name="keyLabel">The key label attribute, or null for none.</param>
        /// <exception cref="Pkcs11NotSupportedException">Thrown when the token does not support AES key import.</exception>
        /// <returns>The reference to the imported <see cref="TokenSecretKey"/>.</returns>
        public TokenSecretKey ImportAesKey(byte[] key, string keyLabel = null)
        {
            // Import is gated on the same flag as AES generation.
            if (!Mechanisms.AesGenerateKey)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support AES key importation");
            }
            
            login(SessionType.ReadWrite);
            var tokenKey = InternalUtil.ImportAesKey(getOrOpenSession(), key, keyLabel);
            
            resetHandledObject();
            
            return tokenKey;
        }

        /// <summary>
        /// Encrypts the provided plaintext using an AES key within this token.
        /// </summary>
        /// <param name="key">The AES key reference.</param>
        /// <param name="iv">The encryption initialization vector.</param>
        /// <param name="plaintext">The plaintext to encrypt.</param>
        /// <exception cref="Pkcs11NotSupportedException">Thrown when the token does not support AES encryption.</exception>
        /// <returns>The encrypted data.</returns>
        public byte[] EncryptAes(TokenSecretKey key, byte[] iv, byte[] plaintext) {
            
            if (!Mechanisms.AesEncryptDecrypt)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support AES encryption");
            }
            
            // Encryption and decryption also open a read-write session and drop the cached lists
            // afterwards.
            login(SessionType.ReadWrite);
            var ciphertext = InternalUtil.EncryptAes(getOrOpenSession(), key, iv, plaintext);
            
            resetHandledObject();
            
            return ciphertext;
        }

        /// <summary>
        /// Decrypts the provided ciphertext using an AES key within this token.
        /// </summary>
        /// <param name="key">The AES key reference.</param>
        /// <param name="iv">The encryption initialization vector.</param>
        /// <param name="ciphertext">The ciphertext to decrypt.</param>
        /// <exception cref="Pkcs11NotSupportedException">Thrown when the token does not support AES decryption.</exception>
        /// <returns>The decrypted data.</returns>
        public byte[] DecryptAes(TokenSecretKey key, byte[] iv, byte[] ciphertext) {
            
            if (!Mechanisms.AesEncryptDecrypt)
            {
                throw new Exceptions.Pkcs11NotSupportedException("The selected token does not support AES decryption");
            }
            
            login(SessionType.ReadWrite);
            var plaintext = InternalUtil.DecryptAes(getOrOpenSession(), key, iv, ciphertext);
            
            resetHandledObject();
            
            return plaintext;
        }

        /// <summary>
        /// Imports the certificate to the token, if there is no equal certificate.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when one of the required parameters is null.</exception>
        public void ImportCertificate(PKCertificate certificate, string certificateLabel = null)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            
            // The duplicate check uses PKCertificate equality and reads the certificates before
            // the read-write login.
            if (GetCertificates().Contains(certificate))
            {
                Logger.Info("Certificate already exist in token. Skip import: " + certificate.SubjectDisplayName);
                return;
            }

            login(SessionType.ReadWrite);
            InternalUtil.ImportCertificate(getOrOpenSession(), TokenInfo, certificate, certificateLabel, tokenPrivateKeys);

            resetHandledObject();
        }

        /// <summary>
        /// Adds trustees certificates store in the token. Do not add any private key.
        /// If the certificate already exists in the token, it is skipped. 
        /// </summary>
        /// <param name="caCertificates">An enumeration of CA certificates.</param>
        public void AddCaCertificates(IEnumerable<PKCertificate> caCertificates) 
        {
            if (caCertificates == null || !caCertificates.Any())
            {
                Logger.Info("caCertificates is null or empty. Ignore add");
                return;
            }

            // A copy that grows during the loop, so a certificate passed twice is added only once.
            var currentCerts = new List<PKCertificate>(GetCertificates());

            login(SessionType.ReadWrite);
            
            foreach (var certificate in caCertificates) {
                
                if (currentCerts.Contains(certificate)) 
                {
                    Logger.Info("Certificate already exist in token. Skip add CA: " + certificate.SubjectDisplayName);
                    continue;
                }
                
                InternalUtil.AddCertificate(getOrOpenSession(), certificate, null, null);

                currentCerts.Add(certificate);
            }

            resetHandledObject();
        }

        /// <summary>
        /// Erases all PKI-related objects within the token.
        /// </summary>
        public void ErasePkiObjects()
        {
            login(SessionType.ReadWrite);
            
            // Each list is materialized before destroying. Order is certificates, then public
            // keys, then private keys. Secret keys are left on the token.
            tokenCertificates.ToList().ForEach(c => getOrOpenSession().DestroyObject(c.Handle));
            tokenPublicKeys.ToList().ForEach(p => getOrOpenSession().DestroyObject(p.Handle));
            tokenPrivateKeys.ToList().ForEach(k => getOrOpenSession().DestroyObject(k.Handle));

            resetHandledObject();
        }

        /// <summary>
        /// Signs a hash using the specified private key.
        /// </summary>
        /// <param name="tokenPrivateKey">The token private key.</param>
        /// <param name="toSignHash">The hash to be signed.</param>
        /// <param name="digestAlgorithm">The digest algorithm.</param>
        /// <returns>The signature value.</returns>
        public byte[] SignHash(TokenPrivateKey tokenPrivateKey, byte[] toSignHash, DigestAlgorithm digestAlgorithm) 
        {
            // login with the default type does not downgrade an already open read-write session.
            login();
            return InternalUtil.SignHash(getOrOpenSession(), tokenPrivateKey, toSignHash, digestAlgorithm);
        }

        /// <summary>
        /// Decrypts a ciphertext using the specified private key.
        /// </summary>
        /// <param name="tokenPrivateKey">The token private key.</param>
        /// <param name="cipherText">The ciphertext to be decrypted.</param>
        /// <param name="padding">The padding algorithm.</param>
        /// <returns>The plain text.</returns>
        public byte[] Decrypt(TokenPrivateKey tokenPrivateKey, byte[] cipherText, PaddingAlgorithms padding) 
        {
            login();
            return InternalUtil.Decrypt(getOrOpenSession(), tokenPrivateKey, cipherText, padding);
        }

        /// <summary>
        /// The in-memory result comes first, then the disk cache unless avoidCache is set, then a
        /// full read of the token, which may require login.
        /// </summary>
        internal IEnumerable<PKCertificateWithKey> GetCertificatesWithKey(bool avoidCache)
        {
            if (certificatesWithKey != null) return certificatesWithKey;
            if (!avoidCache && cachedCertificatesWithKey != null) return cachedCertificatesWithKey;

            return getCertificatesWithKey();
        }

        private IEnumerable<PKCertificateWithKey> getCertificatesWithKey()
        {
            if (certificatesWithKey != null) return certificatesWithKey;
            
            var result = new List<PKCertificateWithKey>();

            foreach (var key in tokenPrivateKeys)
            {
                // Private keys without a matching certificate are left out.
                var cert = InternalUtil.GetCertificateByIdOrKey(tokenCertificates, key);
                
                if (cert == null)
                {
                    Logger.Info("No certificate found for private key " + key.Label);
                    continue;
                }
                
                // A null certificate yields a null public key instead of an exception.
                result.Add(new PKCertificateWithKey(cert.Certificate, new Pkcs11PrivateKey(this, key, cert.Certificate?.SubjectPublicKey)));
            }
            
            certificatesWithKey = result;

            // Pkcs11Cache skips the write when the stored digest already matches.
            Pkcs11Cache.Instance.CacheTokenCertificatesWithKey(this, certificatesWithKey);
            
            return certificatesWithKey;
        }

        private ISession getOrOpenSession(SessionType sessionType = SessionType.ReadOnly)
        {
            if (disposed) throw new ObjectDisposedException(tokenInfo.Label);

            // Relies on ReadWrite comparing greater than ReadOnly, so a read-write session also
            // serves read-only requests.
            if (session != null && openedType != null && openedType.Value >= sessionType)
            {
                return session;
            }

            if (session != null)
            {
                // Login belongs to the closed session, so the next login call must authenticate
                // again.
                loggedIn = false;
                session.CloseSession();
                session.Dispose();
            }

            session = slot.OpenSession(sessionType);
            openedType = sessionType;
            
            // Cached lists are dropped so they are re-read through the new session.
            resetHandledObject();
            
            return session;
        }

        private void resetHandledObject()
        {
            _tokenCertificates.Reset();
            _tokenPublicKeys.Reset();
            _tokenPrivateKeys.Reset();
            _tokenSecretKeys.Reset();
            
            // Both the in-memory result and the disk-cache result are dropped. The files on disk
            // are kept.
            certificatesWithKey = null;
            _cachedCertificatesWithKey.Reset();
            
            _tokenDigest.Reset();
        }

        /// <summary>
        /// The session is opened first because reopening it clears loggedIn.
        /// </summary>
        private void login(SessionType sessionType = SessionType.ReadOnly)
        {
            getOrOpenSession(sessionType);
            
            if (loggedIn) return;
            
            // When the token does not require login, loggedIn stays false and this check runs on
            // every call.
            if (TokenInfo.LoginRequired)
            {
                // The provider receives a way to re-read token info and a callback that logs in
                // with a given PIN.
                loginProvider.Login(refreshTokenInfo, pin =>
                    Pkcs11LoginHandler.HandleLoginExecution(() =>
                    {
                        getOrOpenSession().Login(CKU.CKU_USER, pin);
                    })
                );
                
                // Set only after Login returns. If it throws, the flag stays false and the next
                // call retries.
                loggedIn = true;
            }           
        }

        private Pkcs11TokenInfo refreshTokenInfo()
        {
            // Replaces the public TokenInfo. The private tokenInfo field keeps the value read at
            // construction.
            TokenInfo = new Pkcs11TokenInfo(slot.GetTokenInfo());
            return TokenInfo;
        }

        private byte[] computeTokenDigest()
        {
            // Sorting makes the digest independent of the order the token returns objects. For
            // example, 3 certificates give 96 thumbprint bytes hashed to 32.
            var hashableList = GetCertificates().OrderBy(c => Convert.ToBase64String(c.ThumbprintSHA256));
            
            using (var ms = new System.IO.MemoryStream())
            {
                foreach (var cert in hashableList)
                {
                    ms.Write(cert.ThumbprintSHA256, 0, cert.ThumbprintSHA256.Length);
                }

                return DigestAlgorithm.SHA256.ComputeHash(ms.ToArray());    
            }
       }

        /// <summary>
        /// A second call does nothing. An invalid-session-handle error while closing is ignored.
        /// Any other error propagates and leaves disposed false.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            if (session != null )
            {
                try
                {
                    session.CloseSession();
                    session.Dispose();
                }
                catch (Pkcs11Exception ex)
                {
                    // Ignore invalid session handle exception
                    if (ex.RV != CKR.CKR_SESSION_HANDLE_INVALID)
                    {
                        throw;
                    }
                }
            }
            this.disposed = true;
        }

        /// <summary>
        /// Lookups go through the memory store built from the first certificate listing.
        /// </summary>
        public PKCertificate GetCertificate(Name issuerName, System.Numerics.BigInteger serialNumber)
        {
            return memoryCertificateStore.GetCertificate(issuerName, serialNumber);
        }

        public PKCertificate GetCertificate(byte[] keyIdentifier)
        {
            return memoryCertificateStore.GetCertificate(keyIdentifier);
        }

        public List<PKCertificate> GetCertificates(Name subjectName)
        {
            return memoryCertificateStore.GetCertificates(subjectName);
        }
    }
}
