/*
 * Refers to a private key in the Android keystore by alias alone, holding no key material; each
 * call to GetSignatureCsp returns a new MobileSignatureCsp bound to that alias and the requested
 * digest.
 */
using System;

using Melsano.CrossPki.Exceptions;
using Melsano.InternalBC;
using Melsano.Pki;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkcs;
using Java.Security;
using Java.Lang;
using Java.IO;

using Exception = System.Exception;

namespace Melsano.CrossPki.Droid
{
    class MobilePrivateKey : IPrivateKey
    {
        string alias;

        public MobilePrivateKey(string keyAlias)
        {
            this.alias = keyAlias;
        }

        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            return new MobileSignatureCsp(digestAlgorithm, alias);
        }
    }
}
