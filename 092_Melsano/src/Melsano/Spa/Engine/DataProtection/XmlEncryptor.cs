/*
 * Plugs into ASP.NET Core Data Protection as both the key encryptor and the key decryptor. Encrypt
 * serializes the key element to UTF-8 bytes, encrypts them with ISymmetricEncryptor, and wraps the
 * base64 ciphertext in a versioned SymmetricCipher element. Decrypt checks the element name and
 * version, then reverses those steps with the same key.
 */
using System;
using System.Buffers.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Services;

namespace Melsano.Spa.Engine.DataProtection;

/// <summary>
/// Encrypts and decrypts data protection key XML with the symmetric key from the encryptor options.
/// </summary>
public class XmlEncryptor : IXmlEncryptor, IXmlDecryptor
{
    /// <summary>
    /// Decoded once in the constructor and shared by Encrypt and Decrypt, so an envelope written
    /// under one key can only be read back with that same key.
    /// </summary>
    private readonly byte[] encryptionKey;

    private const int Ver1 = 1;
    private readonly ISymmetricEncryptor symmetricEncryptor;

    /// <summary>
    /// Takes only IServiceProvider because EncryptedXmlInfo records this class as the decryptor,
    /// and Data Protection later creates it from the service provider.
    /// </summary>
    public XmlEncryptor(IServiceProvider services)
    {
        var options = services.GetRequiredService<IOptions<XmlEncryptorOptions>>();

        encryptionKey = EngineUtil.DecodeHexOrBase64String(options.Value.EncryptionKey);

        symmetricEncryptor = services.GetRequiredService<ISymmetricEncryptor>();
    }


    public EncryptedXmlInfo Encrypt(XElement keyElement)
    {
        // Serialize
        byte[] xmlBytes;
        using (var stream = new MemoryStream())
        {
            using (var writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
            {
                keyElement.WriteTo(writer);
            }
            // Disposing the writer flushes it before ToArray. MemoryStream.ToArray still works
            // after the writer has closed the stream.
            xmlBytes = stream.ToArray();
        }

        // Encrypt
        var encryptedBlob = symmetricEncryptor.Encrypt(xmlBytes, encryptionKey);

        // Build envelope
        var encryptedKeyEl = new XElement(XmlSyntax.SymmetricCipher,
            new XAttribute(XmlSyntax.VersionAttribute, Ver1),
            Convert.ToBase64String(encryptedBlob));

        return new EncryptedXmlInfo(encryptedKeyEl, GetType());
    }

    public XElement Decrypt(XElement cipherElement)
    {
        if (cipherElement.Name != XmlSyntax.SymmetricCipher)
            throw new FormatException($"Unexpected element: {cipherElement.Name}");

        string versionStr = cipherElement.Attribute(XmlSyntax.VersionAttribute)!.Value;

        // For example, version="1" selects decryptVer1, while "2" parses but falls through to the
        // unrecognized-version error.
        if (!int.TryParse(versionStr, out int version))
            throw new FormatException("Bad SymmetricCipher version: " + versionStr);

        if (version == Ver1)
            return decryptVer1(cipherElement);

        throw new FormatException($"Unrecognized KeyInfo version: {version}");
    }

    private XElement decryptVer1(XElement cipherElement)
    {
        var blob = Convert.FromBase64String(cipherElement.Value);
        var plainXmlBytes = symmetricEncryptor.Decrypt(blob, encryptionKey);

        using var outputStream = new MemoryStream(plainXmlBytes);
        return XDocument.Load(outputStream).Root!;
    }

    private static class XmlSyntax
    {
        public static readonly XNamespace Namespace = "http://lanleno.com/xmlenc";
        public static readonly XName SymmetricCipher = Namespace + "SymmetricCipher";
        public static readonly XName VersionAttribute = "version";
    }
}
