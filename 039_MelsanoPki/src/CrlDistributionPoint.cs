using System;
using System.Collections.Generic;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Represents a distribution point of a CRL (Certificate Revocation List)
	/// </summary>
	public class CrlDistributionPoint {

		private GeneralNames _fullName;
		private List<RevocationReasons> _reasons;
		private Name _issuer;

		private LazyLoadedValue _loadedUri;

		/// <summary>
		/// Throws on unsupported shapes rather than returning a partial point: relative names,
		/// several or non-directory CRL issuers.
		/// </summary>
		private CrlDistributionPoint(BC.Asn1.X509.DistributionPoint distPoint) {
			if(distPoint.DistributionPointName.PointType != BC.Asn1.X509.DistributionPointName.FullName) {
				throw new NotSupportedException(
					Resources.ErrorDistributionPointNotFullName
				);
			}
			this.FullName = GeneralNames.GetInstance(
				BC.Asn1.X509.GeneralNames.GetInstance(distPoint.DistributionPointName.Name)
			);
			if(distPoint.Reasons != null) {
				this.Reasons = distPoint.Reasons.ToRevocationReasonList();
			}
			if(distPoint.CrlIssuer != null) {
				var names = distPoint.CrlIssuer.GetNames();
				// Exactly one CRL issuer name is accepted; zero or several names throw.
				if(names.Length != 1) {
					throw new NotSupportedException(
						Resources.ErrorMultipleOrInvalidNameForDPIssuer
					);
				}
				var name = names[0];
				if(name.TagNo != BC.Asn1.X509.GeneralName.DirectoryName) {
					throw new NotSupportedException(
						Resources.ErrorIssuerOfDPNotDirName
					);
				}
				this.Issuer = Name.GetInstance(name.Name);
			}
		}

		/// <summary>
		/// The full name for this distribution point
		/// </summary>
		public GeneralNames FullName {
			get { return _fullName; }
			private set { _fullName = value; }
		}
		/// <summary>
		/// The revocation reasons applicable to this distribution point (null if this distribution
		/// point may be used without restrictions)
		/// </summary>
		public List<RevocationReasons> Reasons {
			get { return _reasons; }
			private set { _reasons = value; }
		}
		/// <summary>
		/// The name of the Certificate Revocation List (CRL) issuer associated with this distribution point
		/// (null when the distribution point corresponds to a direct CRL)
		/// </summary>
		public Name Issuer {
			get { return _issuer; }
			private set { _issuer = value; }
		}
			
		private readonly static string UrnType = Resources.lblUrn;

		/// <summary>
		/// The first URI of the distribution point's full name that is not a URN, or null.
		/// </summary>
		public Uri Uri => _loadedUri.GetValue(getUri);

		private Uri getUri() {
			List<Uri> uris;
			if(this.FullName.TryGetUris(out uris)) {
				// Returns the first URI whose scheme differs from the URN label, or null when the
				// full name holds only URNs or no URIs.
				return uris.FirstOrDefault(x => x.Scheme != UrnType);
			}
			return null;
		}

		internal static CrlDistributionPoint GetInstance(BC.Asn1.X509.DistributionPoint distPoint) {
			return new CrlDistributionPoint(distPoint);
		}
	}
}
