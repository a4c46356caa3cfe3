/*
 * Encrypts data protection key XML with a configured symmetric key and restores it. Encrypt
 * serializes the key element to UTF-8 bytes, encrypts them through ISymmetricEncryptor, and wraps
 * the Base64 ciphertext in a SymmetricCipher element with version 1. Decrypt checks the element
 * name and version, then reverses those steps. The key string from XmlEncryptorOptions is decoded
 * once at construction, so Encrypt and Decrypt share the same key bytes.
 */
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Signer.Site.Services;
using Melsano.Pki;

namespace Melsano.Signer.Site.DataProtection
{
    public class XmlEncryptorOptions
    {
        public string EncryptionKey { get; set; }
    }

    public class XmlEncryptor : IXmlEncryptor, IXmlDecryptor
    {
        private readonly byte[] encryptionKey;
        private const int Ver1 = 1;
        private readonly ISymmetricEncryptor symmetricEncryptor;

        public XmlEncryptor(IServiceProvider services)
        {
            var options = services.GetRequiredService<IOptions<XmlEncryptorOptions>>();
            // Decoding here makes a missing or malformed key fail when the encryptor is built, not
            // on first use; a null key throws ArgumentNullException.
            this.encryptionKey = decodeHexOrBase64String(options.Value.EncryptionKey);
            this.symmetricEncryptor = services.GetRequiredService<ISymmetricEncryptor>();
        }

        public EncryptedXmlInfo Encrypt(XElement keyElement)
        {
            byte[] keyContent;
            using (var keyContentStream = new MemoryStream())
            {
                using (var xmlWriter = new XmlTextWriter(keyContentStream, Encoding.UTF8))
                {
                    keyElement.WriteTo(xmlWriter);
                }
                // ToArray runs after the writer is disposed, so the writer has already flushed its
                // buffered output into the stream.
                keyContent = keyContentStream.ToArray();
            }

            var cipher = symmetricEncryptor.Encrypt(keyContent, this.encryptionKey);

            // Return signed XML
            var signedXml = new XElement(
                XmlSyntax.SymmetricCipher,
                new XAttribute(XmlSyntax.VersionAttribute, Ver1),
                Convert.ToBase64String(cipher));
            // Passing GetType() records this class as the decryptor type for the stored key
            // element.
            return new EncryptedXmlInfo(signedXml, GetType());
        }

        public XElement Decrypt(XElement cipherElement)
        {
            if (cipherElement.Name != XmlSyntax.SymmetricCipher)
            {
                throw new FormatException(string.Format("Unexpected element: {0}", cipherElement.Name));
            }

            // Read version
            var verAttrValue = cipherElement.Attribute(XmlSyntax.VersionAttribute).Value;
            // Only an integer version is accepted; "1" goes on to decryptVer1, while a value such
            // as "2" reaches the unrecognized-version error.
            if (!int.TryParse(verAttrValue, out var ver))
            {
                throw new FormatException("Bad SymmetricCipher version: " + verAttrValue);
            }

            if (ver == Ver1)
            {
                return decryptVer1(cipherElement);
            }
            else
            {
                throw new FormatException(string.Format("Unrecognized KeyInfo version: {0}", ver));
            }
        }

        private XElement decryptVer1(XElement cipherElement)
        {
            // Read cipher data
            var cipher = Convert.FromBase64String(cipherElement.Value);
            // A ciphertext that is not authentic raises CryptographicException, as the
            // ISymmetricEncryptor contract states.
            var plaintext = symmetricEncryptor.Decrypt(cipher, this.encryptionKey);

            using (var plaintextStream = new MemoryStream(plaintext))
            {
                // The plaintext is the UTF-8 XML written by Encrypt, and its root element is
                // returned as the restored key.
                var document = XDocument.Load(plaintextStream);
                return document.Root;
            }
        }

        private static class XmlSyntax
        {
            public static readonly XNamespace Namespace = "http://lacunasoftware.com/xmlenc";
            public static readonly XName SymmetricCipher = Namespace + "SymmetricCipher";
            /// <summary>
            /// The version attribute has no namespace, unlike the SymmetricCipher element name.
            /// </summary>
            public static readonly XName VersionAttribute = "version";
        }

        private static byte[] decodeHexOrBase64String(string s)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            // Trimming removes surrounding whitespace from the configured value before either
            // decoder sees it.
            s = s.Trim();

            Exception hexException, b64Exception;

            // Hex is tried first, so any string that PkiUtil.DecodeHexString accepts is taken as
            // hex even if it is also valid Base64.
            try
            {
                return PkiUtil.DecodeHexString(s);
            }
            catch (Exception e)
            {
                hexException = e;
            }

            try
            {
                return Convert.FromBase64String(s);
            }
            catch (Exception e)
            {
                b64Exception = e;
            }

            // Both decoding failures are kept in the AggregateException so either cause can be
            // inspected.
            throw new FormatException("The input is not a valid hex string nor a valid Base64 string", new AggregateException(hexException, b64Exception));
        }
    }
}
