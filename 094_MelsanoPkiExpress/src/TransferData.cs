/*
 * Holds what is needed to continue a signature in the chosen format: signer certificate, policy,
 * data to sign, the library's transfer state and TSA settings. Encode packs it as GZip-compressed
 * UTF-8 JSON, and Decode reverses those steps.
 */
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Melsano.PkiExpress {
    internal class TransferData {
        public enum Formats {
            Cades,
            Pades,
            Xml
        }

        public TransferData() { }

        public Formats Format { get; set; }
        public byte[] Certificate { get; set; }
        public string Policy { get; set; }

        public byte[] ToSignData { get; set; }
        public bool Detached { get; set; }

        public byte[] PkiTransferData { get; set; }

        public string XmlElementId { get; set; }

        public string TsaUrl { get; set; }
        public string TsaBasicAuth { get; set; }
        public string TsaSSLThumbprint { get; set; }
        /// <summary>
        /// OAuth bearer token (as obtained from the IdP).
        /// If set, "Authorization: Bearer [token]" will be sent to the TSA URL when using
        /// timestamps.
        /// </summary>
        public string TsaToken { get; set; }

        public double? TimestampRequestTimeout { get; set; }

        public byte[] Encode() {
            // Json.NET writes the byte-array properties as Base64 strings and the Formats enum as
            // its number.
            string contentJson = JsonConvert.SerializeObject(this);
            byte[] jsonBytes = Encoding.UTF8.GetBytes(contentJson);

            // Compress the byte array with GZip
            using (var ms = new MemoryStream()) {
                // The GZip stream must be disposed before reading ms, because disposing writes the
                // final block and trailer. ms.ToArray still works after the GZip stream closes ms.
                using (var gzs = new GZipStream(ms, CompressionMode.Compress)) {
                    gzs.Write(jsonBytes, 0, jsonBytes.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Input must be GZip data such as Encode produces; other bytes make GZipStream throw while
        /// copying.
        /// </summary>
        public static TransferData Decode(byte[] content) {
            byte[] jsonBytes;
            using (var outputMs = new MemoryStream()) {
                using (var inputMs = new MemoryStream(content))
                using (var gzs = new GZipStream(inputMs, CompressionMode.Decompress)) {
                    gzs.CopyTo(outputMs);
                }
                jsonBytes = outputMs.ToArray();
            }
            string contentJson = Encoding.UTF8.GetString(jsonBytes);
            return JsonConvert.DeserializeObject<TransferData>(contentJson);
        }
    }
}
