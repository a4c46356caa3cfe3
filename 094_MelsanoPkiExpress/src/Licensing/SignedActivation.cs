using Melsano.Pki;
using StringResources;
using System;
using System.IO;
using System.Text;

namespace Melsano.PkiExpress.Licensing
{
    internal class SignedActivation
    {
        /// <summary>
        /// Current version.
        /// </summary>
        private const int Format = 1;

        /// <summary>
        /// Text in the PEM label.
        /// </summary>
        private const string PemHeader = "ACTIVATION CODE";

        // Sequence expected at the beginning of an activation code
        private static readonly byte[] Header = Convert.FromBase64String(StringTable.GetString(487303058));

        /// <summary>
        /// ToBeSigned activation code.
        /// </summary>
        public TbsActivation TbsActivation { get; set; }

        /// <summary>
        /// ID that identifies the key that was used to sign this activation code.
        /// </summary>
        public string SigningKeyId { get; set; }

        /// <summary>
        /// Digest algorithm used on the signature.
        /// </summary>
        public string DigestAlgorithm { get; set; }

        /// <summary>
        /// Signature value of the code in binary format.
        /// </summary>
        public byte[] Signature { get; set; }


        /// <summary>
        /// Gets a string in PEM format representing the Activation.
        /// </summary>
        public string GetPemEncoded()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Header
                stream.Write(Header, 0, Header.Length);

                // Format
                LicenseEncoding.Write(stream, Format);

                TbsActivation.WriteBody(stream);
                LicenseEncoding.Write(stream, this.SigningKeyId);
                LicenseEncoding.Write(stream, this.DigestAlgorithm);
                LicenseEncoding.Write(stream, this.Signature);

                return PemConvert.ToString(stream.ToArray(), PemHeader);
            }
        }

        /// <summary>
        /// Decodes an activation code from PEM format.
        /// </summary>
        /// <param name="code">Activation code to decode.</param>
        /// <returns>The activation code object corresponding to the received string in PEM format.</returns>
        public static SignedActivation Decode(string code)
        {
            using (MemoryStream stream = new MemoryStream(PemConvert.FromString(code)))
            {
                if (!LicenseEncoding.ReadAndCheckHeader(stream, Header))
                {
                    throw new FormatException("A license file was expected");
                }
                var format = LicenseEncoding.ReadInt(stream);
                if (format != Format)
                {
                    throw new NotSupportedException($"Unknown activation code format: {format}");
                }

                return new SignedActivation
                {
                    TbsActivation = TbsActivation.DecodeBody(stream),
                    SigningKeyId = LicenseEncoding.ReadString(stream),
                    DigestAlgorithm = LicenseEncoding.ReadString(stream),
                    Signature = LicenseEncoding.Read(stream)
                };
            }
        }
    }
}
