/*
 * Represents a signed product license and converts it between a length-prefixed binary form
 * carried as base64, a JSON form and in-memory fields, checking its RSA signature against an
 * embedded public key. Export and the signature check share one canonical body built by
 * writeBinaryBody: a format byte, then the fields in fixed order with domain lists sorted. A new
 * license comes from the public constructor. Its canonical body is handed out by GetToSign, the
 * resulting signature is stored by SetSignature, which verifies it, and only then can the license
 * be exported. Existing licenses are read through GetInstance, which picks the binary or JSON
 * reader by input type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPKI.API
{
    public class License
    {
        /// <summary>
        /// Format version
        /// </summary>
        public int Format { get; private set; }

        /// <summary>
        /// Domains that are allowed to use this license
        /// </summary>
        public List<string> AllowedDomains { get; private set; }
        
        /// <summary>
        /// Alternate domains for homologation, for the same products.
        /// </summary>
        public List<string> HomologDomains { get; private set; }

        /// <summary>
        /// The license expiration date in UTC.
        /// </summary>
        /// <value>
        /// The expiration.
        /// </value>
        public DateTimeOffset? Expiration { get; private set; }

        /// <summary>
        /// The product level.
        /// </summary>
        /// <value>
        /// The product level.
        /// </value>
        public ProductLevels ProductLevel { get; private set; }

        /// <summary>
        /// The license signature
        /// </summary>
        /// <value>
        /// The signature.
        /// </value>
        public byte[] Signature { get; private set; }

        /// <summary>
        /// The public key of for license verification.
        /// </summary>
        private readonly byte[] publicKeyContent = Convert.FromBase64String(
            "BgIAAACkAABSU0ExAAgAAAEAAQBn7ke/szMrbPz59bY552uF49mOENCzH2ko9laM"
            + "i5J2wEQXnZj1xIQ1df8W/P4bVjmPehY0r1qNdA6OBeiPMGE75C+ibHf5GyiEWMfC"
            + "0wcCQx0u7e/SEFel6BOajTYYsMVRPvKzYLOVJwvdFEnD+xiQc8MOnmtnlqqrfRG3"
            + "k0khUm2ejDPgegvN9yH+aqRzKO/D5uNpzzAAtBcD+sVm9r7Shep0RtUvyeVFhYJX"
            + "irgmlyW5ooFaCpb6wdfTO+Q0BCm77kYCVjawWxot1RqgN4vG6RmFZFkVIFAFgzvl"
            + "Qt10PkEHNsi76bqEOll8ho6zX7qQ9I4UqCgqXyOky2jYaFjt");

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        /// <param name="domains">The domains.</param>
        public License(IEnumerable<string> domains, IEnumerable<string> homologDomains, ProductLevels level, DateTimeOffset? expiration)
        {
            // Copies the inputs into new lists, so later changes to the caller's sequences do not
            // reach the license; a null sequence throws here.
            this.AllowedDomains = new List<string>(domains);
            this.Expiration = expiration;
            this.HomologDomains = new List<string>(homologDomains);
            this.ProductLevel = level;
            // Licenses built here use format 2, whose signed body also covers homologation domains
            // and product level.
            Format = 2;
        }

        public static License GetInstance(Object obj)
        {
            // A string is read as the base64 binary form and a JToken as the JSON form; null and
            // any other type match neither test and end in the exception below.
            if (obj is string)
                return new License((string)obj);
            if (obj is Newtonsoft.Json.Linq.JToken)
                return new License((Newtonsoft.Json.Linq.JToken)obj);
            throw new WebPkiException("Invalid license (unrecognized data type)", ErrorCodes.LicenseInvalid);
        }

        protected License(string s)
        {
            // Lists start empty, so fields absent from the data leave empty lists rather than
            // null.
            this.AllowedDomains = new List<string>();
            this.HomologDomains = new List<string>();
            try
            {
                if (string.IsNullOrEmpty(s))
                    throw new WebPkiException("empty string", ErrorCodes.LicenseInvalid);

                byte[] data;
                try
                {
                    data = Convert.FromBase64String(s);
                }
                catch
                {
                    throw new WebPkiException("not a valid base64 string", ErrorCodes.LicenseInvalid);
                }

                // Layout: one format byte, then length-prefixed elements in the order
                // writeBinaryBody writes them, with the signature as the last element. Format 1
                // holds domains, expiration and signature. Format 2 adds homologation domains and
                // the product level.
                using (MemoryStream mem = new MemoryStream(data))
                {

                    // version
                    this.Format = mem.ReadByte();

                    // ReadByte returns -1 when there is no data, which falls through to the
                    // unknown format branch.
                    if (this.Format == 1)
                    {
                        // domains
                        byte[] domainsS = readElement(mem);
                        string domainsStr = Encoding.UTF8.GetString(domainsS);
                        this.AllowedDomains = domainsStr.Split(new char[] { ',' }).ToList();

                        // expiration
                        byte[] exp = readElement(mem);
                        // A zero-length element means no expiration. Otherwise the element is
                        // eight bytes of UTC ticks, read back at offset zero, so the instant
                        // matches what UtcTicks wrote.
                        if (exp != null)
                        {
                            long expLong = BitConverter.ToInt64(exp, 0);
                            Expiration = new DateTimeOffset(expLong, TimeSpan.Zero);
                        }

                        // signature
                        this.Signature = readElement(mem);

                        // Format 1 carries no product level, so it is fixed to Standard.
                        ProductLevel = ProductLevels.Standard;
                    }
                    else if (this.Format == 2)
                    {
                        // allowed domains
                        byte[] domains = readElement(mem);
                        // An empty domain list is written as length zero and read back as null, so
                        // the list stays empty instead of holding one empty string.
                        if (domains != null)
                            this.AllowedDomains = Encoding.UTF8.GetString(domains).Split(new char[] { ',' }).ToList();

                        // homolog domains
                        byte[] homologDomains = readElement(mem);
                        if (homologDomains != null)
                            this.HomologDomains = Encoding.UTF8.GetString(homologDomains).Split(new char[] { ',' }).ToList();

                        // product level
                        byte[] productLevelBytes = readElement(mem);
                        // The level is stored as the member name text produced by
                        // ProductLevel.ToString() when writing.
                        this.ProductLevel = (ProductLevels) Enum.Parse(typeof(ProductLevels), Encoding.UTF8.GetString(productLevelBytes));

                        // expiration
                        byte[] exp = readElement(mem);
                        if (exp != null)
                        {
                            long expLong = BitConverter.ToInt64(exp, 0);
                            Expiration = new DateTimeOffset(expLong, TimeSpan.Zero);
                        }

                        // signature
                        this.Signature = readElement(mem);
                    }
                    else
                    {
                        throw new WebPkiException("unknown format: " + this.Format, ErrorCodes.LicenseInvalid);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including the WebPkiExceptions thrown above, is rethrown as one
                // LicenseInvalid exception whose message carries the inner message and the whole
                // input string.
                throw new WebPkiException(String.Format("Invalid license ({0}): \"{1}\"", e.Message, s), ErrorCodes.LicenseInvalid);
            }
        }

        protected License(Newtonsoft.Json.Linq.JToken token)
        {
            this.AllowedDomains = new List<string>();
            this.HomologDomains = new List<string>();
            try
            {
                // Maps through LicenseModel, the same model GetJsonLicense serializes.
                var license = token.ToObject<LicenseModel>();

                this.Format = license.Format;
                this.AllowedDomains = license.AllowedDomains;
                if (!string.IsNullOrEmpty(license.Expiration))
                    this.Expiration = DateTimeOffset.Parse(license.Expiration);
                this.Signature = license.Signature;
                // Format 1 JSON has no level or homologation domains, so Standard is used and
                // HomologDomains stays the empty list.
                this.ProductLevel = ProductLevels.Standard;

                if (this.Format >= 2)
                {
                    this.ProductLevel = (ProductLevels)
                        Enum.Parse(typeof(ProductLevels), license.ProductLevel);
                    this.HomologDomains = license.HomologDomains;
                }
            }
            catch (Exception e)
            {
                // Unlike the string reader, this keeps the cause as the inner exception and does
                // not echo the input.
                throw new WebPkiException("Invalid license (error while decoding license)", e, ErrorCodes.LicenseInvalid);
            }
        }

        /// <summary>
        /// Returns a license compatible with previous versions of the COM and PHL tools.
        /// </summary>
        public String GetBinaryLicense()
        {
            // Only the readers or SetSignature assign a signature, so a freshly built license
            // cannot be exported before signing.
            if(this.Signature == null)
                throw new InvalidOperationException("Signature not computed");

            using (MemoryStream mem = new MemoryStream())
            {
                writeBinaryBody(mem);
                // Writes the canonical body followed by the signature element, the layout the
                // string constructor reads, so the result can be read back through GetInstance.
                writeElement(mem, this.Signature);

                return Convert.ToBase64String(mem.ToArray());
            }
        }

        public string GetJsonLicense()
        {
            if (this.Signature == null)
                throw new InvalidOperationException("Signature not computed");

            // Expiration uses the "u" format, UTC with a trailing Z, which DateTimeOffset.Parse in
            // the JSON constructor reads back. Json.NET writes the Signature byte array as a
            // base64 string.
            var model = new LicenseModel()
            {
                Format = this.Format,
                AllowedDomains = AllowedDomains,
                HomologDomains = HomologDomains,
                Expiration = Expiration.HasValue ? Expiration.Value.ToString("u") : null,
                ProductLevel = ProductLevel.ToString(),
                Signature = Signature
            };

            // Property names come out in camel case, such as allowedDomains.
            return Newtonsoft.Json.JsonConvert.SerializeObject(model, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
            });
        }

        /// <summary>
        /// Verifies the signature of this license.
        /// </summary>
        public bool VerifySignature()
        {
            // The key size given here is replaced by the key that ImportCspBlob loads from
            // publicKeyContent.
            var key = new RSACryptoServiceProvider(2048);
            key.ImportCspBlob(this.publicKeyContent);

            // The body is rebuilt from the current fields rather than taken from the parsed bytes.
            // Any field change after signing breaks verification, while sorting keeps the order of
            // the domain lists out of it.
            byte[] body = this.getCanonicBody();
            // RSACryptoServiceProvider.VerifyData checks a PKCS#1 v1.5 signature over the SHA-256
            // hash of the body.
            return key.VerifyData(body, "SHA256", this.Signature);
        }

        /// <summary>
        /// Gets the canonical body of this license, which should be signed by Melsano's Root CA.
        /// </summary>
        public byte[] GetToSign()
        {
            // The caller signs these bytes with the matching private key and passes the result to
            // SetSignature.
            return this.getCanonicBody();
        }

        public void SetSignature(byte[] signature)
        {
            // Assigned before the check because VerifySignature reads the signature from this
            // field.
            this.Signature = signature;
            if (!this.VerifySignature())
                throw new WebPkiException("The given signature does not verify", ErrorCodes.LicenseInvalid);
        }

        #region Private methods

        /// <summary>
        /// Constructs an (un-)serialized form of this license, suitable for signing by Melsano's Root server.
        /// </summary>
        private byte[] getCanonicBody()
        {
            using (MemoryStream mem = new MemoryStream())
            {
                writeBinaryBody(mem);
                return mem.ToArray();
            }
        }

        /// <summary>
        /// Writes the binary body of the license to the stream, according to its format and
        /// suitable for signing.
        /// </summary>
        /// <param name="stream"></param>
        private void writeBinaryBody(Stream stream)
        {
            // The format byte comes first so readers can pick the layout. Each field is one
            // length-prefixed element, and the signature is never part of this body. Format 1
            // writes only domains and expiration.
            if (this.Format == 1)
            {
                // version
                stream.WriteByte((byte)1);

                // domains
                string domainsStr = string.Join(",", this.AllowedDomains.OrderBy(d => d));
                // Sorting before joining gives the same bytes for the same set in any input order;
                // ["b","a"] becomes "a,b".
                byte[] domainsB = Encoding.UTF8.GetBytes(domainsStr);
                writeElement(stream, domainsB);

                // expiration
                if (!this.Expiration.HasValue)
                    writeElement(stream, null);
                else
                {
                    // UtcTicks gives the instant regardless of offset, written as eight bytes in
                    // machine byte order.
                    byte[] exp = BitConverter.GetBytes(this.Expiration.Value.UtcTicks);
                    writeElement(stream, exp);
                }
            }
            else if (this.Format == 2)
            {
                // version
                stream.WriteByte((byte)2);

                // domains
                string domainsStr = string.Join(",", AllowedDomains.OrderBy(d => d));
                byte[] domainsB = Encoding.UTF8.GetBytes(domainsStr);
                writeElement(stream, domainsB);

                // homolg domains
                string homologDomainsStr = string.Join(",", HomologDomains.OrderBy(d => d));
                byte[] homologDomainsB = Encoding.UTF8.GetBytes(homologDomainsStr);
                writeElement(stream, homologDomainsB);

                // product level
                writeElement(stream, Encoding.UTF8.GetBytes(ProductLevel.ToString()));

                // expiration
                if (!this.Expiration.HasValue)
                    writeElement(stream, null);
                else
                {
                    // Same eight-byte UTC tick encoding as format 1, so the readers share one
                    // decoding.
                    byte[] exp = BitConverter.GetBytes(this.Expiration.Value.UtcTicks);
                    writeElement(stream, exp);
                }
            }
        }

        private static byte[] readElement(Stream stream)
        {
            byte[] lenBytes = new byte[2];
            // Every element starts with a two-byte length.
            if (stream.Read(lenBytes, 0, 2) < 2)
                throw new WebPkiException("unexpected end of stream", ErrorCodes.IoError);

            // Read as a signed 16-bit value in machine byte order. Zero marks an absent element,
            // which writeElement produces for both null and an empty array.
            short len = BitConverter.ToInt16(lenBytes, 0);
            if (len == 0)
                return null;

            // Prefix bytes 05 00 on a little-endian machine give len 5, so five payload bytes
            // follow.
            byte[] element = new byte[len];
            if (stream.Read(element, 0, len) < len)
                throw new WebPkiException("unexpected end of stream", ErrorCodes.IoError);

            return element;
        }

        private static void writeElement(Stream stream, byte[] element)
        {
            if (element == null)
            {
                // Null becomes a zero length with no payload.
                byte[] zero = new byte[2];
                stream.Write(zero, 0, zero.Length);
                return;
            }

            // An eight-byte expiration is written as 08 00 on a little-endian machine, followed by
            // the ticks.
            byte[] len = BitConverter.GetBytes((short)element.Length);

            stream.Write(len, 0, len.Length);
            stream.Write(element, 0, element.Length);
        }

        #endregion
    }
}
