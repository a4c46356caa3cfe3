using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;

namespace Melsano.Pki {
    /// <summary>
    /// This class allows one to save memory when decoding a CMS SignedData. Usually bouncy castle will decode everything even objects that are useful most of the time.
    /// This class allows the programmer to decode the CMS instance but will not decode the signed data content which can have thousand of entries of a CRL leading to a big memory usage.
    /// 
    /// After you use EncapsulatedContentInfo when you want to actually read the content you use either Content.ComputeDigest or Content.Write().
    /// </summary>
    internal class LazyLoadedSignedData : Asn1Encodable, System.IDisposable {
        private LazyLoadedEncapsulatedContentInfo _Encap;
        SignedData _signedCms;

        /// <summary>
        /// Creates a LazyLoadedSignedData with a signed cms in a Asn1Encodable object.
        /// </summary>
        /// <param name="signedCms">The signed cms</param>
        public LazyLoadedSignedData(Asn1Encodable signedCms) {
            // Only the SignedData sequence is wrapped. Encapsulated content is turned into a
            // LazyLoadedEncapsulatedContentInfo only when EncapsulatedContentInfo is first read.
            _signedCms = SignedData.GetInstance(signedCms);
        }

        /// <summary>
        /// Gets the content of the CRLs.
        /// </summary>
        public Asn1Set Crls {
            get {
                return _signedCms.CRLs;
            }
        }

        /// <summary>
        /// Gets the embeded certificates inside the CMS file.
        /// </summary>
        public Asn1Set Certificates {
            get {
                return _signedCms.Certificates;
            }
        }

        /// <summary>
        /// Gets the list of the signer infos in the CMS file.
        /// </summary>
        public Asn1Set SignerInfos {
            get {
                return _signedCms.SignerInfos;
            }
        }

        /// <summary>
        /// Gets the list of digest algorithm used by this signed data.
        /// </summary>
        public Asn1Set DigestAlgorithms {
            get {
                return _signedCms.DigestAlgorithms;
            }
        }

        /// <summary>
        /// Gets the signed data version.
        /// </summary>
        public DerInteger Version {
            get {
                return _signedCms.Version;
            }
        }

        /// <summary>
        /// Gets the encapsulated content info in this signed data.
        /// </summary>
        public ContentInfo EncapContentInfo {
            get {
                return _signedCms.EncapContentInfo;
            }
        }

        /// <summary>
        /// Returns the encapsulated data in a LazyLoadedEncapsulatedContentInfo.
        /// </summary>
        public LazyLoadedEncapsulatedContentInfo EncapsulatedContentInfo {
            get {
                if (_Encap == null) {
                    // The wrapper is created once and reused, so repeated reads share one
                    // LazyLoadedOctetString.
                    _Encap = new LazyLoadedEncapsulatedContentInfo(_signedCms.EncapContentInfo);

                }
                return _Encap;
            }
        }

        /// <summary>
        /// Disposes the signed data object.
        /// </summary>
        public void Dispose() {
        }

        /// <summary>
        /// Returns the ASN1 object for this signed data.
        /// </summary>
        /// <returns>The ASN1 object</returns>
        public override Asn1Object ToAsn1Object() {
            return _signedCms.ToAsn1Object();
        }
    }
}
