/*
 * Extension and helper methods that do PKCS#11 work on an open session through the Pkcs11Interop
 * high-level API. They list certificates and public, private and secret keys by object class,
 * generate RSA key pairs and AES keys, import AES keys and certificates, sign, decrypt with RSA,
 * encrypt and decrypt with AES-CBC, and build a CSR signed on the token. Every object attribute
 * and mechanism is built through the shared Factories instance. The listings fill TokenCertificate
 * and TokenPrivateKey values whose Id and RSA modulus are later used by GetCertificateByIdOrKey
 * and ImportCertificate to pair certificates with keys. Generated and imported objects get a new
 * GUID as CKA_ID, and the GUID's string as label when no label is given.
 */
using Melsano.Pki.Pkcs11.Exceptions;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Numerics;
using Net.Pkcs11Interop.HighLevelAPI.MechanismParams;
using System.Security.Cryptography;
using System.IO;

namespace Melsano.Pki.Pkcs11
{

    /// <summary>
    ///		Package-private utilities for Pkcs11 package operations
    /// </summary>
    internal static class InternalUtil
    {

        // Pkcs11Interop HighLevelAPI Object Instance factories
        public static Pkcs11InteropFactories Factories { get; private set; } = new Pkcs11InteropFactories();

        /// <summary>
        ///     Get certificates in the current token
        /// </summary>
        /// <param name="session"></param>
        public static List<TokenCertificate> GetCertificates(this ISession session)
        {
            var certificates = new List<TokenCertificate>();

            // The filter matches objects whose CKA_CLASS is certificate, so FindAllObjects returns
            // every certificate object the session can see. The using block disposes the attribute
            // once the search and all reads are done.
            using (var filter = Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE))
            {
                foreach (var objectHandle in session.FindAllObjects(new List<IObjectAttribute>() { filter }))
                {
                    // A failure while reading any certificate's attributes is logged and rethrown,
                    // so one unreadable object ends the whole listing and no partial list is
                    // returned.
                    try
                    {

                        var tokenCertificate = new TokenCertificate();

                        // All three attributes are fetched in one call. The loop branches on each
                        // attribute's type rather than its position, so the order in which the
                        // token returns them does not matter.
                        foreach (var attribute in session.GetAttributeValue(objectHandle, new List<CKA>() { CKA.CKA_ID, CKA.CKA_LABEL, CKA.CKA_VALUE }))
                        {

                            var type = (CKA)attribute.Type;

                            if (type == CKA.CKA_LABEL)
                            {

                                // Certificate label

                                tokenCertificate.Label = attribute.GetValueAsString();

                            }
                            else if (type == CKA.CKA_VALUE)
                            {

                                // Decoding errors are caught here rather than by the outer
                                // handler. An object whose value is not a parsable certificate is
                                // still listed with Certificate left null, and
                                // GetCertificateByIdOrKey skips such entries.
                                try
                                {

                                    // Certificate content

                                    var encodedValue = attribute.GetValueAsByteArray();
                                    tokenCertificate.Certificate = PKCertificate.Decode(encodedValue);
                                }
                                catch (Exception ex)
                                {

                                    // This is not a certificate
                                    Logger.Warning(ex, "Error while decoding a token certificate");
                                }

                            }
                            else if (type == CKA.CKA_ID)
                            {

                                // Certificate ID

                                tokenCertificate.Id = attribute.GetValueAsByteArray();
                            }
                        }

                        // The handle is set after the attribute loop, so every listed entry
                        // carries it whether or not decoding succeeded.
                        tokenCertificate.Handle = objectHandle;

                        // Each object found is added, so the list has one entry per certificate
                        // object on the token.
                        certificates.Add(tokenCertificate);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error while listing token certificates");
                        throw;
                    }

                }
            }

            // The list is empty when the token holds no certificate objects.
            return certificates;

        }


        /// <summary>
        ///     List all public keys
        /// </summary>
        /// <returns></returns>
        public static List<TokenObject> GetPublicKeys(this ISession session)
        {
            var keys = new List<TokenObject>();

            using (var filter = Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY))
            {
                foreach (var objectHandle in session.FindAllObjects(new List<IObjectAttribute>() { filter }))
                {

                    // Id and label start as null and stay null when the token returns no value for
                    // them. There is no try block here, so an exception from the attribute read
                    // reaches the caller without being logged.
                    byte[] keyId = null;
                    string keyLabel = null;


                    foreach (var attribute in session.GetAttributeValue(objectHandle, new List<CKA>() { CKA.CKA_ID, CKA.CKA_LABEL }))
                    {
                        var type = (CKA)attribute.Type;
                        if (type == CKA.CKA_LABEL)
                        {
                            keyLabel = attribute.GetValueAsString();
                        }
                        else if (type == CKA.CKA_ID)
                        {
                            keyId = attribute.GetValueAsByteArray();
                        }
                    }


                    // Every public key found is added with only its handle, Id and label. Its key
                    // type and key material are never read.
                    keys.Add(new TokenObject()
                    {
                        Handle = objectHandle,
                        Id = keyId,
                        Label = keyLabel,
                    });
                }
            }

            return keys;
        }


        /// <summary>
        ///     List all private keys
        /// </summary>
        /// <returns></returns>
        public static List<TokenPrivateKey> GetPrivateKeys(this ISession session)
        {

            var keys = new List<TokenPrivateKey>();

            using (var filter = Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY))
            {
                foreach (var objectHandle in session.FindAllObjects(new List<IObjectAttribute>() { filter }))
                {
                    try
                    {

                        // These stay null for any attribute the token does not return.
                        byte[] keyId = null;
                        string keyLabel = null;
                        // The type is nullable so that a key whose CKA_KEY_TYPE was not returned
                        // can be told apart from a real key type.
                        CKK? type = null;

                        foreach (var attribute in session.GetAttributeValue(objectHandle, new List<CKA>() { CKA.CKA_ID, CKA.CKA_LABEL, CKA.CKA_KEY_TYPE }))
                        {
                            var attributeType = (CKA)attribute.Type;

                            if (attributeType == CKA.CKA_LABEL)
                            {
                                keyLabel = attribute.GetValueAsString();
                            }
                            else if (attributeType == CKA.CKA_KEY_TYPE)
                            {
                                // The raw numeric attribute value is cast straight to the CKK
                                // enumeration.
                                type = (CKK)attribute.GetValueAsUlong();
                            }
                            else if (attributeType == CKA.CKA_ID)
                            {
                                keyId = attribute.GetValueAsByteArray();
                            }
                        }


                        // Objects without a key type are skipped silently rather than listed.
                        if (type == null)
                            continue;


                        // Only RSA keys are added to the result. A private key of any other type,
                        // such as EC, passes the check above but is left out of the returned list.
                        if (type == CKK.CKK_RSA)
                        {
                            var tokenPkey = new TokenRsaPrivateKey()
                            {
                                Id = keyId,
                                Label = keyLabel,
                                Type = type.Value,
                                Handle = objectHandle,
                            };

                            // Modulus and exponent are read in a second attribute call, made after
                            // the type is known to be RSA.
                            byte[] modulus = null;
                            byte[] publicExponent = null;
                            // This may not work on a few tokens (IDProtect Key v3.05)
                            foreach (var attribute in session.GetAttributeValue(objectHandle, new List<CKA>() { CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT }))
                            {
                                var attributeType = (CKA)attribute.Type;
                                if (attributeType == CKA.CKA_MODULUS)
                                {
                                    modulus = attribute.GetValueAsByteArray();
                                }
                                else if (attributeType == CKA.CKA_PUBLIC_EXPONENT)
                                {
                                    publicExponent = attribute.GetValueAsByteArray();
                                }
                            }

                            // PublicParameters is assigned only when both values came back.
                            // Otherwise it is left unset, and a null Modulus means
                            // GetCertificateByIdOrKey and ImportCertificate never match this key
                            // by modulus.
                            if (modulus != null && publicExponent != null)
                            {
                                tokenPkey.PublicParameters = getRsaPublicKeyParams(modulus, publicExponent);
                            }

                            keys.Add(tokenPkey);


                        }

                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and rethrown, so one failing key aborts the
                        // listing.
                        Logger.Error(ex, "Error while listing token private keys");
                        throw;
                    }

                }
            }

            return keys;

        }

        /// <summary>
        ///     List all secret keys
        /// </summary>
        /// <returns></returns>
        public static List<TokenSecretKey> GetSecretKeys(this ISession session)
        {

            var keys = new List<TokenSecretKey>();

            using (var filter = Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY))
            {
                foreach (var objectHandle in session.FindAllObjects(new List<IObjectAttribute>() { filter }))
                {
                    try
                    {

                        byte[] keyId = null;
                        string keyLabel = null;
                        CKK? type = null;

                        foreach (var attribute in session.GetAttributeValue(objectHandle, new List<CKA>() { CKA.CKA_ID, CKA.CKA_LABEL, CKA.CKA_KEY_TYPE }))
                        {
                            var attributeType = (CKA)attribute.Type;

                            if (attributeType == CKA.CKA_LABEL)
                            {
                                keyLabel = attribute.GetValueAsString();
                            }
                            else if (attributeType == CKA.CKA_KEY_TYPE)
                            {
                                type = (CKK)attribute.GetValueAsUlong();
                            }
                            else if (attributeType == CKA.CKA_ID)
                            {
                                keyId = attribute.GetValueAsByteArray();
                            }
                        }


                        // Secret keys with no key type are skipped. All others are listed whatever
                        // their type, AES or not, and their key material is never read.
                        if (type == null)
                            continue;


                        var tokenSkey = new TokenSecretKey()
                        {
                            Id = keyId,
                            Label = keyLabel,
                            Type = type.Value,
                            Handle = objectHandle,
                        };

                        keys.Add(tokenSkey);
                    }
                    catch (Exception ex)
                    {
                        // As in the private-key listing, the error is logged and rethrown, ending
                        // the listing at the first failing object.
                        Logger.Error(ex, "Error while listing token private keys");
                        throw;
                    }

                }
            }

            return keys;

        }




        // Try Load pksc11 library
        public static bool TryLoadPkcs11(string library, out IPkcs11Library p11)
        {
            // The out value is set first so that it is null on every failure path.
            p11 = null;

            try
            {
                // The library is loaded with the multi-threaded application type. Any exception
                // from loading is logged below and turned into a false result rather than
                // propagated.
                p11 = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, library, AppType.MultiThreaded);
                return p11 != null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not load PKCS#11 library " + library);
                return false;
            }

        }

        /// <summary>
        ///     Gets the visible certificate that matches a given private key.<br />
        /// 
        ///     This is done by searching certificates by its Id, and falling back to checking the public
        ///     key parameters.
        /// </summary>
        /// <param name="certificates"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TokenCertificate GetCertificateByIdOrKey(IEnumerable<TokenCertificate> certificates, TokenPrivateKey key)
        {

            // First, search by ID
            if (key.Id != null)
            {

                // The ID pass returns the first certificate whose CKA_ID bytes equal the key's Id,
                // compared element by element with SequenceEqual. ImportCertificate stores
                // certificates under their private key's Id, so certificates imported that way are
                // found here.
                foreach (var cert in certificates)
                {
                    if (cert.Id != null && cert.Id.SequenceEqual(key.Id))
                    {
                        if (cert.Certificate != null)
                        {
                            return cert;
                        }
                        else
                        {
                            // An ID match whose certificate could not be decoded is only logged.
                            // The search continues through the remaining IDs and then by public
                            // key.
                            Logger.Warning("Found by ID but certificate is null");
                        }
                    }
                }
            }

            // Second, look for certificates with the same public key
            // NOTE: this is expensive and most cards may not support this.
            foreach (var cert in certificates)
            {
                // Entries whose certificate failed to decode are skipped in this pass as well.
                if (cert.Certificate != null)
                {
                    // Only certificates with an RSA public key take part. Moduli are compared as
                    // values through ParseInteger, so a leading zero byte present on one side and
                    // not the other does not prevent a match.
                    if (cert.Certificate.SubjectPublicKey is RSAPublicKey rsaPublicKey)
                    {
                        // The cast to TokenRsaPrivateKey is only reached when the key type is RSA,
                        // because the && short-circuits. PublicParameters may hold a null Modulus
                        // when the modulus could not be read from the token, and such a key then
                        // matches no certificate.
                        if (key.Type == CKK.CKK_RSA && ((TokenRsaPrivateKey)key).PublicParameters.Modulus != null &&
                                                       ParseInteger(rsaPublicKey.RSAParameters.Modulus) ==
                                                       ParseInteger(((TokenRsaPrivateKey)key).PublicParameters.Modulus))
                        {
                            // The first certificate whose modulus equals the key's wins, even when
                            // several share it.
                            return cert;
                        }
                    }
                }
            }

            // Returns null when neither pass finds a match, including when the certificate list is
            // empty.
            return null;

        }

        /// <summary>
        ///     Gets the signature mechanism info of the given key. Returns null if not supported
        /// </summary>
        /// <param name="token"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static IMechanismInfo GetKeyMechanismInfo(Pkcs11Token token, TokenPrivateKey key)
        {

            // This is the same mechanism SignHash would use for this key, so the answer from the
            // token's mechanism list concerns exactly the operation SignHash performs.
            var mech = KeyTypeToSignMechanism(key.Type);
            if (mech == null)
            {
                // Key types other than RSA and EC have no signing mechanism here, so null is
                // returned without consulting the token.
                return null;
            }

            return token.Mechanisms.GetMechanismInfo(mech.Value);
        }

        /// <summary>
        ///     Gets the signature mechanism for a given key type, or null if not supported.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static CKM? KeyTypeToSignMechanism(CKK type)
        {
            switch (type)
            {
                // RSA
                case CKK.CKK_RSA:
                {
                    // CKM_RSA_PKCS applies PKCS#1 v1.5 padding to bytes supplied by the caller.
                    // That is why SignHash passes a ready DigestInfo rather than raw data.
                    return CKM.CKM_RSA_PKCS;
                }
                case CKK.CKK_EC:
                {
                    // EC keys map to the raw ECDSA mechanism, which takes input the caller has
                    // already hashed.
                    return CKM.CKM_ECDSA;
                }
            }


            // Every other key type, including AES and other secret-key types, has no signing
            // mechanism and yields null.
            return null;

        }

        /// <summary>
        ///     Sign a given PKCS#1 DigestInfo
        /// </summary>
        /// <param name="session"></param>
        /// <param name="tokenPrivateKey"></param>
        /// <param name="toSignHash">The hash content to be encoded in PKCS#1 v1.5 DigestInfo.</param>
        /// <param name="digestAlg">The digest algorithm of <paramref name="toSignHash"/>.</param>
        /// <returns></returns>
        public static byte[] SignHash(this ISession session, TokenPrivateKey tokenPrivateKey, byte[] toSignHash, DigestAlgorithm digestAlg)
        {

            var mech = KeyTypeToSignMechanism(tokenPrivateKey.Type);
            if (mech == null)
            {
                // The check runs before any token work, so an unsupported key type fails without
                // touching the session.
                throw new Pkcs11NotSupportedException(String.Format("The signature mechanism of key type {0} is not supported", tokenPrivateKey.Type));
            }

            // The hash is wrapped in a DER DigestInfo that names digestAlg. toSignHash must
            // therefore already be a digest computed with digestAlg, as GenerateRsaKeyPair does
            // with SHA-256.
            var digestInfo = DigestInfo.Encode(digestAlg, toSignHash);


            // A new mechanism object is created for each call. For RSA keys the returned signature
            // is as long as the modulus in bytes.
            var signature = session.Sign(Factories.MechanismFactory.Create(mech.Value), tokenPrivateKey.Handle, digestInfo);

            return signature;

        }


        /// <summary>
        /// Decrypt bytes encrypted with the public key
        /// </summary>
        /// <param name="session"></param>
        /// <param name="tokenPrivateKey"></param>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public static byte[] Decrypt(this ISession session, TokenPrivateKey tokenPrivateKey, byte[] cipherText, PaddingAlgorithms padding = PaddingAlgorithms.Default)
        {
            // The mechanism is chosen from the key type and the padding. A non-RSA key throws
            // before the token is used.
            var mech = createEncryptionMechanism(tokenPrivateKey, padding);
            // The whole ciphertext is passed in one call, and the recovered plaintext bytes come
            // back from the token.
            return session.Decrypt(mech, tokenPrivateKey.Handle, cipherText);
        }


        #region key encryption and authenticity

        /// <summary>
        /// Create encryption mechanism
        /// </summary>
        /// <param name="tokenPrivateKey"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        private static IMechanism createEncryptionMechanism(TokenPrivateKey tokenPrivateKey, PaddingAlgorithms padding)
        {

            // Only RSA private keys can decrypt here. Any other key type throws
            // Pkcs11NotSupportedException.
            if (tokenPrivateKey.Type != CKK.CKK_RSA)
                throw new Pkcs11NotSupportedException(String.Format("The encryption mechanism of key type {0} is not supported", tokenPrivateKey.Type));


            // Starts as null and stays null for a padding value that no case below handles.
            IMechanism mech = null;
            switch (padding)
            {
                case PaddingAlgorithms.Pkcs1:
                    {
                        // Pkcs1 uses PKCS#1 v1.5 encryption padding and needs no mechanism
                        // parameters.
                        mech = Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS);
                        break;
                    }
                case PaddingAlgorithms.OaepSHA1:
                    {
                        // OAEP needs a parameter block. Its four arguments are the hash, the
                        // mask-generation function, the label source and the label data, and the
                        // label data is null in every case here.
                        mech = Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_OAEP, Factories.MechanismParamsFactory.CreateCkRsaPkcsOaepParams(0x220, 0x1, 0x1, null));
                        break;
                    }
                // Default falls through to the OaepSHA256 case, so callers that omit padding get
                // that OAEP setting rather than PKCS#1 v1.5.
                case PaddingAlgorithms.Default:
                case PaddingAlgorithms.OaepSHA256:
                    {
                        mech = Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_OAEP, Factories.MechanismParamsFactory.CreateCkRsaPkcsOaepParams(0x250, 0x2, 0x1, null));
                        break;
                    }// default SHA256
                case PaddingAlgorithms.OaepSHA384:
                    {
                        mech = Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_OAEP, Factories.MechanismParamsFactory.CreateCkRsaPkcsOaepParams(0x260, 0x3, 0x1, null));
                        break;
                    }
                case PaddingAlgorithms.OaepSHA512:
                    {
                        mech = Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_OAEP, Factories.MechanismParamsFactory.CreateCkRsaPkcsOaepParams(0x270, 0x4, 0x1, null));
                        break;
                    }
            }
            // Returns the mechanism for the chosen padding.
            return mech;
        }
        #endregion


        #region Custom Pkcs11Interop methods

        /// <summary>
        /// Converts a big-endian unsigned byte array, the form RSAParameters and the PKCS#11
        /// modulus attribute use, into a BigInteger so moduli can be compared by value.
        /// </summary>
        public static BigInteger ParseInteger(byte[] content)
        {
            // A single zero byte is placed in front before reversing. BigInteger reads
            // little-endian two's complement, so after reversal that zero is the most significant
            // byte and keeps the value non-negative.
            var arrayBI = new byte[1];
            // Example: {0x80} becomes {0x00, 0x80}, which reverses to {0x80, 0x00} and reads as
            // 128; without the extra zero it would read as -128. An empty array gives {0x00},
            // which is zero.
            return new BigInteger(Enumerable.Concat(arrayBI, content).Reverse().ToArray());
        }

        /// <summary>
        ///     Creates an RSA key pair, that is permanent and with verify and encryption capabilities.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="keySize"></param>
        /// <returns></returns>
        public static TokenRsaPrivateKey GenerateRsaKeyPairTK(this ISession session, int keySize, string keyLabel = null)
        {
            // The public key handle is filled by GenerateKeyPair but not returned.
            IObjectHandle publicKeyHandle;
            IObjectHandle privateKeyHandle;

            // One GUID supplies both the CKA_ID given to the public and the private key, which
            // links the pair, and the default label.
            var id = Guid.NewGuid();
            // A null or empty label is replaced by the GUID's string form.
            keyLabel = string.IsNullOrEmpty(keyLabel) ? id.ToString() : keyLabel;

            // The public key is stored on the token, readable without login, and may encrypt,
            // verify and wrap; its size comes from keySize and its exponent from the three-byte
            // big-endian array below. The private key is stored on the token, private and
            // sensitive, and may decrypt, sign and unwrap.
            List<IObjectAttribute> publicKeyAttributes;
            List<IObjectAttribute> privateKeyAttributes;

            // Specify public key attributes
            publicKeyAttributes = new List<IObjectAttribute>()
            {
                Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, false),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, keyLabel),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id.ToByteArray()),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_ENCRYPT, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_VERIFY, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_VERIFY_RECOVER, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_WRAP, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_MODULUS_BITS, (UInt64)keySize),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 0x01, 0x00, 0x01 }),
            };

            // Specify private key attributes
            privateKeyAttributes = new List<IObjectAttribute>()
            {
                Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, keyLabel),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id.ToByteArray()),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_SENSITIVE, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_DECRYPT, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_SIGN, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_SIGN_RECOVER, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_UNWRAP, true)
            };

            // Generate key pair
            session.GenerateKeyPair(Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN), publicKeyAttributes, privateKeyAttributes,
                out publicKeyHandle, out privateKeyHandle);

            // Only the private key handle is returned. The public parameters are read back from
            // the private key object, so they are filled only if the token exposes CKA_MODULUS and
            // CKA_PUBLIC_EXPONENT on private keys.
            return new TokenRsaPrivateKey()
            {
                Handle = privateKeyHandle,
                Id = id.ToByteArray(),
                Label = keyLabel,
                Type = CKK.CKK_RSA,

                // Initialize RSAParameters
                PublicParameters = getRsaPublicKeyParams(session, privateKeyHandle),
            };
        }


        /// <summary>
        ///     Creates an RSA key pair based on CsrGenerator.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="keySize"></param>
        /// <param name="keyLabel"></param>
        /// <param name="csrSubject"></param>
        /// <returns></returns>

        public static Csr GenerateRsaKeyPair(this ISession session, int keySize, string keyLabel = null, Name csrSubject = null)
        {

            // The key pair is created on the token first. Its modulus and exponent then go into
            // the CSR, and its handle signs it.
            var privateKey = GenerateRsaKeyPairTK(session, keySize, keyLabel);

            // Without a subject, the CSR gets a name holding only the common name "Undefined".
            var csrGenerator = new CsrGenerator
            {
                Subject = csrSubject ?? NameGenerator.GenerateWithCommonNameOnly("Undefined", NameGeneratorTypePolicies.PreferPrintableString),
            };

            // Add RSA public key parameters
            csrGenerator.SetPublicKeyParameters(privateKey.PublicParameters);

            // Compute the to-be-signed data
            var toSignBytes = csrGenerator.GetToSignBytes();


            // Use Pkcs11 to sign
            var signature = SignHash(session, privateKey, (DigestAlgorithm.SHA256.ComputeHash(toSignBytes)), DigestAlgorithm.SHA256);


            // Create & Set options
            csrGenerator.SetPrecomputedSignature(SignatureAlgorithm.SHA256WithRSA, signature, toSignBytes);

            // The steps run in a fixed order. The public key parameters are set before
            // GetToSignBytes so the signed bytes contain them. Those bytes are hashed with SHA-256
            // and signed on the token through SignHash as a PKCS#1 v1.5 DigestInfo. Finally, the
            // signature and the same bytes are handed back before GenerateCsr builds the result.
            var result = csrGenerator.GenerateCsr(true);

            return result;
        }

        /// <summary>
        ///     Creates an AES key pair that is permanent and with encryption and decryption capabilities.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="keySize"></param>
        /// <returns></returns>
        public static TokenSecretKey GenerateAesKey(this ISession session, int keySize, string keyLabel = null)
        {
            // CKA_VALUE_LEN is in bytes while keySize is in bits. Integer division truncates, so
            // 256 gives 32 and 128 gives 16.
            int keySizeInBytes = keySize / 8;


            // As with RSA pairs, a fresh GUID serves as CKA_ID and, when no label is given, as the
            // label.
            var id = Guid.NewGuid();
            keyLabel = string.IsNullOrEmpty(keyLabel) ? id.ToString() : keyLabel;


            List<IObjectAttribute> keyAttributes = new List<IObjectAttribute>()
            {
                Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_AES),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_VALUE_LEN, (ulong)keySizeInBytes),

                Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, keyLabel),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id.ToByteArray()),

                Factories.ObjectAttributeFactory.Create(CKA.CKA_ENCRYPT, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_DECRYPT, true),
            };

            // The key is generated inside the token with encrypt and decrypt allowed. Only its
            // handle and the values chosen here are returned, never the key bytes.
            var keyH = session.GenerateKey(Factories.MechanismFactory.Create(CKM.CKM_AES_KEY_GEN), keyAttributes);

            return new TokenSecretKey()
            {
                Handle = keyH,
                Id = id.ToByteArray(),
                Label = keyLabel,
                Type = CKK.CKK_AES,
            };
        }

        /// <summary>
        ///     Imports an AES key.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TokenSecretKey ImportAesKey(this ISession session, byte[] key, string keyLabel = null)
        {
            // A fresh GUID again serves as CKA_ID and, when no label is given, as the label.
            var id = Guid.NewGuid();
            keyLabel = string.IsNullOrEmpty(keyLabel) ? id.ToString() : keyLabel;


            // The raw key bytes go into CKA_VALUE, and no CKA_VALUE_LEN is set, so the key length
            // is the length of that array.
            List<IObjectAttribute> keyAttributes = new List<IObjectAttribute>()
            {
                Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_AES),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, keyLabel),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id.ToByteArray()),

                Factories.ObjectAttributeFactory.Create(CKA.CKA_VALUE, key),

                Factories.ObjectAttributeFactory.Create(CKA.CKA_ENCRYPT, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_DECRYPT, true),
            };

            // CKA_TOKEN is true, so the key is stored as a permanent token object. A key length
            // the token rejects makes CreateObject throw.
            var keyH = session.CreateObject(keyAttributes);

            return new TokenSecretKey()
            {
                Handle = keyH,
                Id = id.ToByteArray(),
                Label = keyLabel,
                Type = CKK.CKK_AES,
            };
        }


        /// <summary>
        ///     Encrypts input with AES CBC
        /// </summary>
        /// <returns></returns>
        public static byte[] EncryptAes(this ISession session, TokenSecretKey key, byte[] iv, byte[] plaintext)
        {

            // CKM_AES_CBC_PAD takes the IV as its parameter, one 16-byte block, and adds PKCS
            // padding. The ciphertext is therefore always a multiple of 16 bytes and longer than
            // the plaintext: 20 bytes of input give 32, and 32 give 48.
            var mech = Factories.MechanismFactory.Create(CKM.CKM_AES_CBC_PAD, iv);
            // The streams let the session pass the data to the token in parts. The output is read
            // out with ToArray before the stream is disposed.
            using (var plainIs = new MemoryStream(plaintext))
            {
                using (var cipherOs = new MemoryStream())
                {
                    session.Encrypt(mech, key.Handle, plainIs, cipherOs);
                    return cipherOs.ToArray();
                }
            }
        }

        /// <summary>
        ///     Decrypts input with AES CBC
        /// </summary>
        /// <returns></returns>
        public static byte[] DecryptAes(this ISession session, TokenSecretKey key, byte[] iv, byte[] ciphertext)
        {
            // Decryption needs the same key and IV that were used to encrypt. The token removes
            // the padding, so the result has the original plaintext length.
            var mech = Factories.MechanismFactory.Create(CKM.CKM_AES_CBC_PAD, iv);
            using (var cipherIs = new MemoryStream(ciphertext))
            {
                using (var plainOs = new MemoryStream())
                {
                    // A ciphertext whose padding does not check out makes the token report an
                    // error, which surfaces as an exception from this call.
                    session.Decrypt(mech, key.Handle, cipherIs, plainOs);
                    return plainOs.ToArray();
                }
            }
        }

        /// <summary>
        /// Wraps modulus and exponent bytes that were already read into an RSAParameters that holds
        /// no private fields.
        /// </summary>
        private static RSAParameters getRsaPublicKeyParams(byte[] modulus, byte[] publicExpoent)
        {
            return new RSAParameters()
            {
                Modulus = modulus,
                Exponent = publicExpoent,
            };
        }

        /// <summary>
        /// Reads modulus and exponent from a key object in one attribute call. Any attribute the
        /// token does not return leaves that field null.
        /// </summary>
        private static RSAParameters getRsaPublicKeyParams(ISession session, IObjectHandle KeyHandle)
        {
            var parameters = new RSAParameters();

            foreach (var attribute in session.GetAttributeValue(KeyHandle, new List<CKA>() { CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT }))
            {
                var attributeType = (CKA)attribute.Type;
                if (attributeType == CKA.CKA_MODULUS)
                {
                    parameters.Modulus = attribute.GetValueAsByteArray();
                }
                else if (attributeType == CKA.CKA_PUBLIC_EXPONENT)
                {
                    parameters.Exponent = attribute.GetValueAsByteArray();
                }
            }

            return parameters;
        }


        /// <summary>
        ///     Import a certificate and match its public key with the corresponding private key
        /// </summary>
        /// <param name="session"></param>
        /// <param name="tokenInfo"></param>
        /// <param name="certificate"></param>
        /// <param name="certificateLabel"></param>
        /// <param name="privateKeys"></param>
        public static TokenCertificate ImportCertificate(this ISession session, Pkcs11TokenInfo tokenInfo, PKCertificate certificate, string certificateLabel, IEnumerable<TokenPrivateKey> privateKeys)
        {

            // Only certificates with an RSA public key are accepted, because the matching below
            // relies on the RSA modulus.
            if (!(certificate.SubjectPublicKey is RSAPublicKey rsaPublicKey))
            {
                throw new Pkcs11NotSupportedException("Certificate public key algorithm not supported");
            }

            // Using the Modulus, we can check if a TokenPrivateKey (retrieved from the Pkcs11 interface) has the corresponding key
            TokenRsaPrivateKey privateKey = null;
            // The first private key that has a non-null Id and a modulus equal to the
            // certificate's wins. Keys without an Id are skipped, since the certificate is stored
            // under that Id.
            foreach (var key in privateKeys)
            {
                if (key.Id != null && key is TokenRsaPrivateKey rsaPrivateKey)
                {
                    var keyModulus = rsaPrivateKey.PublicParameters.Modulus;
                    if (keyModulus != null && ParseInteger(rsaPublicKey.RSAParameters.Modulus) ==
                        ParseInteger(keyModulus))
                    {
                        privateKey = rsaPrivateKey;
                        break;
                    }
                }
            }

            // When no key matches, nothing is written to the token and Pkcs11KeyNotFoundException
            // is thrown.
            if (privateKey == null)
                throw new Pkcs11KeyNotFoundException(
                    $"Could not find corresponding private key for certificate {certificate.SubjectDisplayName} in token {tokenInfo.Label}");

            // The certificate reuses the private key's CKA_ID, so GetCertificateByIdOrKey later
            // pairs them by ID without comparing moduli.
            var certBytes = privateKey.Id;

            // Store the certificate
            return AddCertificate(session, certificate, certBytes, certificateLabel);
        }




        /// <summary>
        ///     Add the given certificate to the Pkcs11 interface
        /// </summary>
        /// <param name="session"></param>
        /// <param name="certificate"></param>
        /// <param name="certId"></param>
        /// <returns></returns>
        public static TokenCertificate AddCertificate(this ISession session, PKCertificate certificate, byte[] certId = null, string certificateLabel = null)
        {

            // Without an ID, a new 16-byte GUID is used, and the certificate is then linked to no
            // key by ID.
            certId = certId ?? Guid.NewGuid().ToByteArray();

            // A null or empty label falls back to the certificate's subject display name.
            certificateLabel = string.IsNullOrEmpty(certificateLabel) ? certificate.SubjectDisplayName : certificateLabel;

            // The object is stored on the token as an X.509 certificate holding the encoded
            // subject name and the full encoded certificate. GetCertificates later decodes it from
            // CKA_VALUE.
            var objectAttributes = new List<IObjectAttribute>()
            {
                Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_SUBJECT, certificate.SubjectName.EncodedValue),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, certificateLabel),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_VALUE, certificate.EncodedValue),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, certId),
            };

            // The new object's handle is returned inside a TokenCertificate that reuses the
            // certificate object passed in.
            var objectHandle = session.CreateObject(objectAttributes);


            return new TokenCertificate()
            {
                Certificate = certificate,
                Handle = objectHandle,
                Id = certId,
                Label = certificateLabel,
            };
        }
        #endregion


        #region FindAllObjects extensions

#pragma warning disable 1591

        public static string TrimEndNull(this string name)
        {
            // Strips trailing NUL characters, so "Token" followed by two NULs gives "Token". A
            // null string stays null.
            return name?.TrimEnd('\0');
        }


        /// <summary>
        ///     Print an object
        /// </summary>
        /// <returns></returns>
        public static string ToString(object o)
        {
            StringBuilder sb = new StringBuilder();

            // Only public properties marked with PrintableAttribute are printed, and the attribute
            // search includes inherited attributes.
            var printableProperties = o.GetType().GetProperties().ToList().FindAll(p => p.GetCustomAttributes(typeof(PrintableAttribute), true).Any());

            // When there is no such property, the type's full name is returned instead.
            if (printableProperties == null || !printableProperties.Any())
            {
                return o.GetType().ToString();
            }

            // Values line up in one column because each name is padded to the longest name's
            // length. With Id and Label, Id gets three extra spaces, giving "Id:    x" and "Label:
            // y".
            var maxPropLength = printableProperties.Max(n => n.Name.Length);

            foreach (var p in printableProperties)
            {
                // A null property value prints as (null).
                var propValue = p.GetValue(o, null)?.ToString() ?? "(null)";

                // Each property goes on its own line, so the result ends with a line break.
                sb.AppendLine(p.Name + ": " + new string(' ', maxPropLength - p.Name.Length) + propValue);
            }

            return sb.ToString();
        }
#pragma warning restore 1591
        #endregion
    }
}
