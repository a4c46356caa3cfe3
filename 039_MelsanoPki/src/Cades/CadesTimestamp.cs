using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using System;
using System.IO;

namespace Melsano.Pki.Cades {

    /// <summary>
    /// A CAdES timestamp token.
    /// </summary>
    public partial class CadesTimestamp : CadesSignature {

        /// <summary>
        /// The parsed TstInfo (cache).
        /// </summary>
        LazyLoadedValue<TstInfo> tstInfo;

        /// <summary>
        /// The TAC in the TST (cache).
        /// </summary>
        LazyLoadedValue<AttributeCertificate> tac;

        internal CadesTimestamp(LazyLoadedContentInfo asn1Encodable, bool checkSignature = false)
            : base(asn1Encodable, checkSignature) {
        }

        /// <summary>
        /// Decodes a CAdES timestamp from the specified encoded contents.
        /// </summary>
        /// <param name="content">The encoded contents.</param>
        /// <returns>The decoded Cades Timestamp.</returns>
        public static new CadesTimestamp Open(byte[] content) {
            // The result is null when the content decodes to a signature that is not a
            // CadesTimestamp, because of the as-cast.
            return CadesSignature.Open(content) as CadesTimestamp;
        }

        /// <summary>
        /// Decodes a CAdES timestamp from the signature using a stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The decoded Cades Timestamp.</returns>
        public static new CadesTimestamp Open(Stream stream) {
            return CadesSignature.Open(stream) as CadesTimestamp;
        }

        /// <summary>
        /// Gets the generation time of the timestamp.
        /// </summary>
        /// <value>The generation time of the timestamp.</value>
        public DateTimeOffset GenTime {
            // TstInfo is decoded from the encapsulated content on first access, so a malformed
            // token fails here and not when it is opened.
            get { return TstInfo.GenTime; }
        }

        /// <summary>
        /// The TSTInfo of the token.
        /// </summary>
        public TstInfo TstInfo {
            get {
                if (!tstInfo.IsLoaded) {
                    tstInfo.Value = getTstInfo();
                }
                return tstInfo.Value;
            }
        }

        /// <summary>
        /// The attribute certificate of the TSA carried in the token, or null.
        /// </summary>
        public AttributeCertificate Tac {
            get {
                if (!tac.IsLoaded) {
                    tac.Value = getTac();
                }
                return tac.Value;
            }
        }

        AttributeCertificate getTac() {
            var certificates = this.SignedData.Certificates;
            foreach (object certificate in certificates) {
                // Only tagged entries in the certificates set are tried as attribute certificates;
                // plain certificates are skipped.
                if (!(certificate is Asn1TaggedObject taggedCert)) {
                    continue;
                }
                try {
                    // The first tagged entry that decodes is returned. Entries that fail to decode
                    // are logged, and the search moves on to the next entry.
                    return AttributeCertificate.Decode(taggedCert.GetObject().GetDerEncoded(), null);
                } catch (Exception ex) {
                    Logger.Warning(ex, t.A(1625978121));
                }
            }
            return null;
        }

        TstInfo getTstInfo() {
            return TstInfo.Decode(GetEncapsulatedContent());
        }
    }
}
