/*
 * Signed wrapper around a TbsActivation, stored as PEM. Its bytes are a fixed header, a format
 * number, the to-be-signed body, the signing key id, the digest algorithm name and the signature,
 * in that order. Decode reverses this and rejects a wrong header or format. Active checks the
 * signature, then the embedded license, then the match with this machine.
 */
using Melsano.Pki;
using StringResources;
using System;
using System.IO;
using System.Linq;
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
            // Writes fields in the order Decode reads them; the signature covers only the body,
            // which TbsActivation.GetEncodedBody reproduces.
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
            // The PEM text is turned into bytes, and the header and format are checked before
            // anything else is parsed.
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

                // Object initializer assignments run in the order written, so the fields are read
                // from the stream in the order GetPemEncoded wrote them.
                return new SignedActivation
                {
                    TbsActivation = TbsActivation.DecodeBody(stream),
                    SigningKeyId = LicenseEncoding.ReadString(stream),
                    DigestAlgorithm = LicenseEncoding.ReadString(stream),
                    Signature = LicenseEncoding.Read(stream)
                };
            }
        }

        /// <summary>
        /// Checks the activation: it must be signed with the vendor's key, carry a licence that is
        /// itself validly signed, not expired and usable by this version, and have been issued for
        /// this machine (name and at least one of its network cards); otherwise NotActive, or Stale
        /// when only the machine differs.
        /// </summary>
        public ActivationStates Active()
        {
            // Missing pieces give NotActive instead of an exception.
            if (TbsActivation == null || Signature == null || string.IsNullOrEmpty(DigestAlgorithm))
            {
                return ActivationStates.NotActive;
            }
            using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                // The activation is verified with the license public key over the re-encoded body,
                // using the digest algorithm named inside the activation.
                rsa.ImportCspBlob(License.PublicKeyContent);
                if (!rsa.VerifyData(TbsActivation.GetEncodedBody(), DigestAlgorithm, Signature))
                {
                    return ActivationStates.NotActive;
                }
            }

            // Exceptions from decoding the embedded license are not caught here and reach the
            // caller.
            var license = License.DecodeBinary(TbsActivation.License);
            // Example: an expiration of yesterday, or an assembly version of 2.1 against a limit
            // of 2.0, gives NotActive.
            if (!license.VerifySignature()
                || (license.Expiration != null && license.Expiration < DateTimeOffset.Now)
                || (license.VersionNumberLimit != null && Util.GetAssemblyVersion(typeof(SignedActivation).Assembly) > license.VersionNumberLimit))
            {
                return ActivationStates.NotActive;
            }

            // Unlike the list sent in requests, this local list keeps loopback and tunnel
            // interfaces; only those without an address are dropped.
            var localInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => new NetworkInterfaceModel(n))
                .Where(m => !string.IsNullOrEmpty(m.PhysicalAddress))
                .ToList();
            // The machine name is compared without regard to case, and at least one stored
            // interface must equal a local one by address and type. If either test fails, a
            // validly signed activation is Stale.
            if (!string.Equals(TbsActivation.MachineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || !TbsActivation.NetworkInterfaces.Any(n => localInterfaces.Contains(n)))
            {
                return ActivationStates.Stale;
            }
            return ActivationStates.Active;
        }
    }
}
