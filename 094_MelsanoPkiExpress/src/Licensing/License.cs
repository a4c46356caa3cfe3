/*
 * Models a signed license with two encodings: a compact binary form made of length-prefixed
 * elements, and XML whose schema grows by version. Version 1 has the base fields, version 2 adds
 * restricted products, and version 3 adds features. Decoders accept versions 1 to 3 and read the
 * extra fields only for versions that have them, mirroring the writers. writeBinaryBody produces
 * both the bytes that are signed and the start of the binary encoding, with the signature appended
 * as the last element. A license from Create has no signature until SetSignature succeeds, and
 * both encoders refuse unsigned licenses.
 */
using af.O;
using StringResources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Melsano.PkiExpress.Licensing
{
    /// <summary>
    /// For compatiblity, in case classes used by XmlSerializer are renamed. Strings in XmlRoot attribute should not be changed.
    /// </summary>
    [XmlRoot("MelsanoPkiLicense")]
    public class LicenseBaseXmlModel
    {
        /// <summary>
        /// DecodeXml deserializes only this base model first to learn Version. All models share the
        /// same XmlRoot, so the same bytes can then be read again as the matching subclass.
        /// </summary>
        public int Version { get; set; }
    }

    [XmlRoot("MelsanoPkiLicense")]
    public class LicenseXmlModel : LicenseBaseXmlModel
    {
        /// <summary>
        /// Unique identifier of this license.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The name of the entity to which this license was issued.
        /// </summary>
        public string Licensee { get; set; }

        /// <summary>
        /// The date this license was issued.
        /// </summary>
        public string IssueDate { get; set; }

        /// <summary>
        /// The expiration date of this license.
        /// </summary>
        public string Expiration { get; set; }

        /// <summary>
        /// The maximum version number this license is valid for.
        /// </summary>
        public string VersionNumberLimit { get; set; }

        /// <summary>
        /// The maximum release date for a version this license is valid for.
        /// </summary>
        public string VersionReleaseDateLimit { get; set; }

        /// <summary>
        /// Signature of the license.
        /// </summary>
        public string Signature { get; set; }
    }

    [XmlRoot("MelsanoPkiLicense")]
    public class LicenseXmlModel2 : LicenseXmlModel
    {
        /// <summary>
        /// A comma separated list of products this license is restricted to.
        /// </summary>
        public string RestrictedToProducts { get; set; }
    }

    [XmlRoot("MelsanoPkiLicense")]
    public class LicenseXmlModel3 : LicenseXmlModel2
    {
        /// <summary>
        /// Features enabled on this license
        /// </summary>
        public int Features { get; set; }
    }

    /// <summary>
    /// Specifies a valid combination of Product, Version and License that can be used in certain SDKs.
    /// </summary>
    internal class License
    {
        /// <summary>
        /// Initializes class
        /// </summary>
        private License()
        {
            // Starting with an empty list means string.Join in writeBinaryBody always has a list,
            // even when no products were decoded.
            RestrictedToProducts = new List<string>();
        }

        /// <summary>
        /// RSA public key as a CSP blob, loaded once when the type is initialized. It verifies
        /// license signatures here and activation signatures in SignedActivation.Active.
        /// </summary>
        public static readonly byte[] PublicKeyContent = Convert.FromBase64String(StringTable.GetString(487301386));

        /// <summary>
        /// Minimum acceptable version for decoding.
        /// </summary>
        private static readonly int minVersion = 1;

        /// <summary>
        /// Maximum acceptable version for decoding.
        /// </summary>
        private static readonly int maxVersion = 3;

        public int Version { get; private set; }

        /// <summary>
        /// Unique identifier of this license.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// The name of the entity to which this license was issued.
        /// </summary>
        public string Licensee { get; private set; }

        /// <summary>
        /// The date this license was issued.
        /// </summary>
        public DateTimeOffset IssueDate { get; private set; }

        /// <summary>
        /// The expiration date of this license.
        /// </summary>
        public DateTimeOffset? Expiration { get; set; }

        /// <summary>
        /// The maximum version number this license is valid for.
        /// </summary>
        public Version VersionNumberLimit { get; set; }

        /// <summary>
        /// The maximum release date for a version this license is valid for.
        /// </summary>
        public DateTimeOffset? VersionReleaseDateLimit { get; set; }

        /// <summary>
        /// A list of products this license is restricted to.
        /// </summary>
        public List<string> RestrictedToProducts { get; set; }

        /// <summary>
        /// Signature of the license.
        /// </summary>
        public byte[] Signature { get; private set; }

        /// <summary>
        /// The features of this license
        /// </summary>
        public Features Features { get; set; }

        /// <summary>
        /// Creates an unsigned version 3 license with a fresh Guid and the current time; Features
        /// stays zero and the encoders throw until SetSignature is called.
        /// </summary>
        public static License Create(string licensee)
        {
            if (string.IsNullOrEmpty(licensee))
            {
                throw new ArgumentException("Licensee is required");
            }

            return new License()
            {
                Version = 3,
                Id = Guid.NewGuid(),
                Licensee = licensee,
                IssueDate = DateTimeOffset.Now
            };
        }

        /// <summary>
        /// Reads fields in exactly the order writeBinaryBody writes them. Expiration, version limit
        /// and release-date limit may be null elements; the product list exists only from version 2
        /// and features only from version 3.
        /// </summary>
        public static License DecodeBinary(byte[] content)
        {
            if (content == null || content.Length == 0)
            {
                throw new ArgumentException();
            }

            License license = new License();
            using (MemoryStream stream = new MemoryStream(content))
            {
                // The first byte is the format version, 0 to 255. Anything outside 1..3 throws
                // before further fields are read.
                license.Version = stream.ReadByte();
                checkDecodingLicenseVersion(license.Version);
                license.Id = LicenseEncoding.ReadGuid(stream);
                license.Licensee = LicenseEncoding.ReadString(stream);
                license.IssueDate = LicenseEncoding.ReadDateTimeOffset(stream);
                license.Expiration = LicenseEncoding.ReadDateTimeOffset(stream, true);
                license.VersionNumberLimit = LicenseEncoding.ReadVersion(stream, true);
                license.VersionReleaseDateLimit = LicenseEncoding.ReadDateTimeOffset(stream, true);
                if (license.Version > 1)
                {
                    string restrictedToProducts = LicenseEncoding.ReadString(stream, true);
                    if (!string.IsNullOrEmpty(restrictedToProducts))
                    {
                        // A null or empty product element keeps the empty list from the
                        // constructor; otherwise "a,b" becomes two entries.
                        license.RestrictedToProducts = restrictedToProducts.Split(',').ToList();
                    }
                    if (license.Version > 2)
                    {
                        license.Features = (Features)LicenseEncoding.ReadInt(stream);
                    }
                }
                // The signature is the final element and must be non-empty, since Read is called
                // without acceptNull.
                license.Signature = LicenseEncoding.Read(stream);
            }

            return license;
        }

        /// <summary>
        /// Parses the XML twice: first as the base model to read Version, then as the model type
        /// for that version, each time from a fresh stream over the same bytes.
        /// </summary>
        public static License DecodeXml(byte[] content)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LicenseBaseXmlModel));
            int version;
            using (MemoryStream stream = new MemoryStream(content))
            {
                version = ((LicenseBaseXmlModel)serializer.Deserialize(stream)).Version;
            }
            checkDecodingLicenseVersion(version);
            Type modelType = null;
            switch (version)
            {
                case 1:
                    modelType = typeof(LicenseXmlModel);
                    break;
                case 2:
                    modelType = typeof(LicenseXmlModel2);
                    break;
                case 3:
                    modelType = typeof(LicenseXmlModel3);
                    break;
                default:
                    throw new Exception("Invalid license version: " + version);
            }

            License license = new License();
            serializer = new XmlSerializer(modelType);
            using (MemoryStream stream = new MemoryStream(content))
            {
                // The cast to LicenseXmlModel holds for every chosen type because LicenseXmlModel2
                // and LicenseXmlModel3 derive from it.
                var model = (LicenseXmlModel)serializer.Deserialize(stream);

                license.Version = model.Version;
                license.Id = new Guid(model.Id);
                license.Licensee = model.Licensee;
                license.IssueDate = DateTimeOffset.Parse(model.IssueDate);
                if (!string.IsNullOrEmpty(model.Expiration))
                {
                    license.Expiration = DateTimeOffset.Parse(model.Expiration);
                }
                if (!string.IsNullOrEmpty(model.VersionNumberLimit))
                {
                    license.VersionNumberLimit = new Version(model.VersionNumberLimit);
                }
                if (!string.IsNullOrEmpty(model.VersionReleaseDateLimit))
                {
                    license.VersionReleaseDateLimit = DateTimeOffset.Parse(model.VersionReleaseDateLimit);
                }
                if (license.Version > 1)
                {
                    // The casts through object to subclasses succeed because modelType was picked
                    // from the same version checked here.
                    if (!string.IsNullOrEmpty(((LicenseXmlModel2)(object)model).RestrictedToProducts))
                    {
                        license.RestrictedToProducts = ((LicenseXmlModel2)(object)model).RestrictedToProducts.Split(',').ToList();
                    }
                    if (license.Version > 2)
                    {
                        license.Features = (Features)((LicenseXmlModel3)(object)model).Features;
                    }
                }

                license.Signature = Convert.FromBase64String(model.Signature);
            }

            return license;
        }

        private static void checkDecodingLicenseVersion(int version)
        {
            if (version < minVersion || version > maxVersion)
            {
                throw new Exception("Invalid license version: " + version);
            }
        }

        /// <summary>
        /// Produces the form DecodeBinary reads: the signed body followed by the signature as one
        /// more length-prefixed element.
        /// </summary>
        public byte[] GetBinaryEncoded()
        {
            if (this.Signature == null)
            {
                throw new Exception("License not signed");
            }
            using (MemoryStream stream = new MemoryStream())
            {
                this.writeBinaryBody(stream);
                LicenseEncoding.Write(stream, this.Signature);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Always serializes as LicenseXmlModel3 but writes the license's own Version, so DecodeXml
        /// reads it back with the model for that version. Dates are normalized and written in
        /// round-trip "o" format.
        /// </summary>
        public byte[] GetXmlEncoded()
        {
            if (this.Signature == null)
            {
                throw new Exception("License not signed");
            }
            LicenseXmlModel3 model = new LicenseXmlModel3
            {
                Version = this.Version,
                Id = this.Id.ToString(),
                Licensee = this.Licensee,
                IssueDate = LicenseEncoding.Normalize(this.IssueDate).ToString("o"),
                Signature = Convert.ToBase64String(this.Signature)
            };
            if (Expiration != null)
            {
                model.Expiration = LicenseEncoding.Normalize(this.Expiration.Value).ToString("o");
            }
            if (VersionNumberLimit != null)
            {
                model.VersionNumberLimit = VersionNumberLimit.ToString();
            }
            if (VersionReleaseDateLimit != null)
            {
                model.VersionReleaseDateLimit = LicenseEncoding.Normalize(this.VersionReleaseDateLimit.Value).ToString("o");
            }
            // An empty product list is left out, so it decodes back as the default empty list.
            if (Optimized.ListAny(RestrictedToProducts))
            {
                model.RestrictedToProducts = string.Join(",", this.RestrictedToProducts);
            }
            model.Features = (int)this.Features;
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LicenseXmlModel3));
                serializer.Serialize(stream, model);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// These are the exact bytes covered by the signature. Any change to writeBinaryBody
        /// changes them, and existing signatures stop verifying.
        /// </summary>
        public byte[] GetToSign()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                this.writeBinaryBody(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Stores the signature, then verifies it against the embedded public key, throwing if it
        /// does not match.
        /// </summary>
        public void SetSignature(byte[] signature)
        {
            this.Signature = signature;
            if (!VerifySignature())
            {
                throw new Exception("Invalid signature");
            }
        }

        public bool VerifySignature()
        {
            return this.verifySignature(PublicKeyContent);
        }

        private bool verifySignature(byte[] publicKeyContent)
        {
            // ImportCspBlob replaces the provider's key with the imported public key. VerifyData
            // hashes GetToSign with SHA-256 and compares the result against Signature.
            RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(2048);
            rsaCsp.ImportCspBlob(publicKeyContent);
            return rsaCsp.VerifyData(this.GetToSign(), "SHA256", this.Signature);
        }

        /// <summary>
        /// Write body of license to a stream. It is used for obtaining the data to be signed and for writing the encoded license.
        /// </summary>
        /// <param name="stream">Destination stream.</param>
        private void writeBinaryBody(Stream stream)
        {
            // The version goes out as a single byte, matching the ReadByte in DecodeBinary. Field
            // order here must stay in step with DecodeBinary.
            stream.WriteByte((byte)this.Version);
            LicenseEncoding.Write(stream, this.Id);
            LicenseEncoding.Write(stream, this.Licensee);
            LicenseEncoding.Write(stream, this.IssueDate);
            LicenseEncoding.Write(stream, this.Expiration);
            LicenseEncoding.Write(stream, this.VersionNumberLimit);
            LicenseEncoding.Write(stream, this.VersionReleaseDateLimit);
            if (Version > 1)
            {
                // An empty product list joins to "", which Write(string) emits as a null element;
                // DecodeBinary reads it with acceptNull and keeps the empty list.
                LicenseEncoding.Write(stream, string.Join(",", this.RestrictedToProducts));
                if (Version > 2)
                {
                    LicenseEncoding.Write(stream, (int)Features);
                }
            }
        }

    }
}
