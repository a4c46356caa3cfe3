using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using System;
using System.IO;

namespace Melsano.Pki {

    /// <summary>
    /// This class is like a .NET StreamReader it allows the 1st level of a decoding of a CMS ASN1. Normally when you decode a CMS ASN1 you load all the objects that the cms has
    /// but here similar to the StreamReader only the 1st level of the CMS is loaded. Making easier to examine the contents of the cms ASN1.
    /// </summary>
    internal class LazyLoadedContentInfo : Asn1Encodable, IDisposable {

        private CmsContentType _ContentType;
        private ContentInfo _cms;

        /// <summary>
        /// Creates a LazyLoadedContentInfo, loading the cms from the provided stream, unlike asn1 decoding it does not load everything in the cms and all of its cms.
        /// </summary>
        /// <param name="stream">The stream containing the cms</param>
        public LazyLoadedContentInfo(Stream stream) {
            // Only the outer ContentInfo structure is parsed here. The inner content stays as the
            // generic ASN.1 object until GetSignedData wraps it.
            _cms = ContentInfo.GetInstance(Asn1Object.FromStream(stream));
        }

        /// <summary>
        /// Gets the content type pf the cms.
        /// </summary>
        public CmsContentType ContentType {
            get {
                if (_ContentType == null)
                    _ContentType = CmsContentType.GetInstanceByOid(_cms.ContentType.Id);
                return _ContentType;
            }
        }

        /// <summary>
        /// Returns the signed data object for this cms. The signed data is mostly like a .NET StreamReader.
        /// </summary>
        /// <returns>A LazyLoadedSignedData for this cms.</returns>
        public LazyLoadedSignedData GetSignedData() {
            // Comparison is by reference on CmsContentType, so GetInstanceByOid must return the
            // shared SignedData instance for this check to pass.
            if (ContentType != CmsContentType.SignedData) {
                throw new Exception(t.A(1625966187) /* "ContentType is not SignedData." */);
            }
            return new LazyLoadedSignedData(_cms.Content);
        }

        /// <summary>
        /// Provides a dispose function when used as a using (){}. At the moment it has no support for dispose.
        /// </summary>
        public void Dispose() {
        }

        /// <summary>
        /// Returns the ASN1 object which originated this LazyLoadedContentInfo.
        /// </summary>
        /// <returns>The ASN1 object</returns>
        public override Asn1Object ToAsn1Object() {
            return _cms.ToAsn1Object();
        }
    }
}
