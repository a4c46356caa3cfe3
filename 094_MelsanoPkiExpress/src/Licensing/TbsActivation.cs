/*
 * The unsigned content of an activation: license id, binary license, activation date, machine name
 * and network interfaces. WriteBody defines the bytes that get signed and embedded in a
 * SignedActivation. GetPemEncoded wraps those bytes in a separate request-code header and format
 * number. DecodePem and DecodeBody reverse these encodings.
 */
using Melsano.Pki;
using StringResources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Melsano.PkiExpress.Licensing
{
    /// <summary>
    /// To-be-signed activation code.
    /// </summary>
    public class TbsActivation
    {
        /// <summary>
        /// Current version.
        /// </summary>
        private const int Format = 1;

        /// <summary>
        /// Text in the PEM label.
        /// </summary>
        private const string PemHeader = "REQUEST CODE";

        // Sequence expected at the beginning of a request code
        private static readonly byte[] Header = Convert.FromBase64String(StringTable.GetString(487302672));

        /// <summary>
        /// The ID of the license being used for activation.
        /// </summary>
        public string LicenseId { get; set; }

        /// <summary>
        /// The license being used for activation.
        /// </summary>
        public byte[] License { get; set; }


        /// <summary>
        /// Name of the computer.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Network interfaces of the machine.
        /// </summary>
        public List<NetworkInterfaceModel> NetworkInterfaces { get; set; }

        /// <summary>
        /// The exact date and time the request was made.
        /// </summary>
        public DateTimeOffset ActivationDate { get; set; }

        /// <summary>
        /// Returns a text representation of this instance in PEM format.
        /// </summary>
        public string GetPemEncoded()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Header
                stream.Write(Header, 0, Header.Length);

                // Format
                LicenseEncoding.Write(stream, Format);

                this.WriteBody(stream);

                return PemConvert.ToString(stream.ToArray(), PemHeader);
            }
        }

        /// <summary>
        /// Returns an array containing the encoded body of this instance.
        /// </summary>
        public byte[] GetEncodedBody()
        {
            // These bytes must match what was signed exactly; SignedActivation.Active recomputes
            // them to verify the signature.
            using (MemoryStream stream = new MemoryStream())
            {
                this.WriteBody(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the body of the object to a stream. This is used by the encoding methods and for the signed activation code.
        /// </summary>
        /// <param name="stream">Stream where the object's body will be written.</param>
        public void WriteBody(Stream stream)
        {
            // DecodeBody reads the id, license and machine name without acceptNull, so each must
            // be non-empty to decode back.
            LicenseEncoding.Write(stream, this.LicenseId);
            LicenseEncoding.Write(stream, this.License);
            LicenseEncoding.Write(stream, this.ActivationDate);
            LicenseEncoding.Write(stream, this.MachineName);
            // The interface count comes first as an int, then an address and type pair for each
            // interface.
            LicenseEncoding.Write(stream, this.NetworkInterfaces.Count);
            // Sorting by address here means the order of the list does not affect the encoded
            // bytes or the signature.
            foreach (var nic in this.NetworkInterfaces.OrderBy(n => n.PhysicalAddress))
            {
                LicenseEncoding.Write(stream, nic.PhysicalAddress);
                LicenseEncoding.Write(stream, (int)nic.Type);
            }
        }

        /// <summary>
        /// Decodes an activation code from PEM format.
        /// </summary>
        /// <param name="code">PEM formatted activation code.</param>
        /// <returns>An parsed activation code.</returns>
        public static TbsActivation DecodePem(string code)
        {
            // Checks the request-code header and format before decoding the body.
            using (MemoryStream stream = new MemoryStream(PemConvert.FromString(code)))
            {
                if (!LicenseEncoding.ReadAndCheckHeader(stream, Header))
                {
                    throw new Exception("Header not found in activation code file");
                }
                var format = LicenseEncoding.ReadInt(stream);
                if (format != Format)
                {
                    throw new NotSupportedException($"Unknown activation code format: {format}");
                }
                return DecodeBody(stream);
            }
        }

        /// <summary>
        /// Decodes an activation code from a stream.
        /// </summary>
        /// <param name="stream">The stream from which the code will be read.</param>
        /// <returns>An parsed activation code.</returns>
        public static TbsActivation DecodeBody(Stream stream)
        {
            TbsActivation activation = new TbsActivation();
            activation.LicenseId = LicenseEncoding.ReadString(stream);
            activation.License = LicenseEncoding.Read(stream);
            activation.ActivationDate = LicenseEncoding.ReadDateTimeOffset(stream);
            activation.MachineName = LicenseEncoding.ReadString(stream);
            // The count drives the loop; zero gives an empty list, and any pair missing from the
            // stream makes Read throw.
            var nicCount = LicenseEncoding.ReadInt(stream);
            activation.NetworkInterfaces = new List<NetworkInterfaceModel>();
            for (var n = 0; n < nicCount; n++)
            {
                NetworkInterfaceModel nic = new NetworkInterfaceModel();
                // Read without acceptNull, so an interface with an empty address cannot be
                // decoded; the request side filters those out.
                nic.PhysicalAddress = LicenseEncoding.ReadString(stream);
                nic.Type = (System.Net.NetworkInformation.NetworkInterfaceType)LicenseEncoding.ReadInt(stream);
                activation.NetworkInterfaces.Add(nic);
            }

            return activation;
        }
    }
}
