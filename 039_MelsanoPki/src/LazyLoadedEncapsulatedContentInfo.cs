using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using System;

namespace Melsano.Pki {
	/// <summary>
	/// Represents a lazily loaded CMS ContentInfo.
	/// </summary>
	internal class LazyLoadedEncapsulatedContentInfo : Asn1Encodable, IDisposable {

		private CmsContentType _ContentType;
		private LazyLoadedOctetString _Content;
		private ContentInfo _cms;

		/// <summary>
		/// Creates a LazyLoadedContentInfo from an existing BouncyCastle CMS ContentInfo.
		/// </summary>
		/// <param name="cms">The BouncyCastle CMS ContentInfo</param>
		public LazyLoadedEncapsulatedContentInfo(ContentInfo cms) {
			_cms = cms;
		}

		/// <summary>
		/// Gets the type of the CMS.
		/// </summary>
		public CmsContentType ContentType {
			get {
				if (_ContentType == null)
					_ContentType = CmsContentType.GetInstanceByOid(_cms.ContentType.Id);
				return _ContentType;
			}
		}

		/// <summary>
		/// Gets the content of the CMS.
		/// </summary>
		public LazyLoadedOctetString Content {
			get {
				// A detached signature has no encapsulated content, and this returns null in that
				// case.
				if (_cms.Content == null)
					return null;
				if (_Content == null)
					_Content = new LazyLoadedOctetString(((Asn1OctetString)_cms.Content).GetOctets());
				return _Content;
			}
		}

		/// <summary>
		/// Disposes this object.
		/// </summary>
		public void Dispose() {
		}

		/// <summary>
		/// Returns the ASN.1 object representation of this object.
		/// </summary>
		/// <returns>The ASN.1 object</returns>
		public override Asn1Object ToAsn1Object() {
			return _cms.ToAsn1Object();
		}
	}
}
