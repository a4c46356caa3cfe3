using System;
using System.IO;
using System.Security.Cryptography;

namespace Melsano.Pki.Util.Licensing {
	/// <summary>
	/// A signed answer from the revocation service about one license. It is binary only, and the
	/// signature covers writeBody output.
	/// </summary>
	internal class LicenseRevocationStatusResponse {

		#region Fields

		private int _version;
		private Guid _licenseId;
		private bool _licenseIsRevoked;
		private DateTimeOffset _issueDate;
		private byte[] _signature;

		#endregion Fields

		#region Constructors

		private LicenseRevocationStatusResponse() {
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Checked with the same RSA CSP-blob and SHA-256 scheme as License.
		/// </summary>
		public static readonly byte[] PublicKeyContent = Convert.FromBase64String("BwIAAACkAABSU0EyAAgAAAEAAQCrlGIrXZMtJyXHSB9cdtH8JeNs6RuDJ0Cv22V/dkmzzjUSvfsTY162697mrJS4CE3yjSHAtCq/t7kpijCiWqKnUsWpT2GndjTzdyFG5w90UTSmXBAH9fsmmKNBZ3JfBxOD/JVXXUc5KZ2N4EIRkiSBqlGVyZtKkH2he0u9oDlIBVlg3EafaiSrAekh70B/wo9QNHffPNa9v1UjXOsfbe68c9aFIYPdqeEIdplDnozJZD8OeOH6uspj2FB7Z6ktqa+zvu9V30fS1SY5ernbxRhdxKZcSDji4YOC4WXY6ziS7BtWdyZs/+SFVWKlpv+HevMadTQHQqHTqonDN6i6wHApOsuXZV52b4g9CEhQpBJbgV4JRQp/ot2jALQOsZG/IpBpkrM1hPyKyPISowRwf6HfPgIwl2eAJPGOl8XDQXpUVARKp0M11JEvWC3u5B9TsSy7tZdx97+4x/J4e+J+KpQrGt5V5CDvdLPU9bPSYOe0s6jLjF8BInxOoPhFUWYDe0SklsWc7DGJJL/cHQfmrPvRHwScfLsXHF3JPkY9fpwGPUitgz5aKulKgO3h3defyP8NIyMOeil+UYIuSRHNR+6En6k1dug+sSADBmV7F4IlBdlnrD/87+BXsi5GGeFEH/hkI8WF9qPAXNntQ7+8Z0vFSzWf0fea7GUY7G83LxSwF4wqah0=");

		private readonly static int _versionNumber_v1 = 1;

		/// <summary>
		/// Gets the revocation status version.
		/// </summary>
		/// <returns>The revocation status version.</returns>
		public int Version {
			get { return _version; }
		}
		private void SetVersion(int value) { _version = value; } // Necessary for internal consistency of serialization/deserialization.

		/// <summary>
		/// Gets the license ID. This is a GUID that unequivocally identifies the license.
		/// </summary>
		/// <returns>The license ID.</returns>
		public Guid LicenseId {
			get { return _licenseId; }
		}
		private void SetLicenseId(Guid value) { _licenseId = value; } // Necessary for internal consistency of serialization/deserialization.

		public bool LicenseIsRevoked {
			get { return _licenseIsRevoked; }
		}
		private void SetLicenseIsRevoked(bool value) { _licenseIsRevoked = value; }

		public DateTimeOffset IssueDate {
			get { return _issueDate; }
		}
		private void SetIssueDate(DateTimeOffset value) { _issueDate = value; }

		/// <summary>
		/// Gets the revocation status' digital signature.
		/// </summary>
		/// <returns>The revocation status' digital signature.</returns>
		public byte[] Signature {
			get { return _signature; }
		}
		private void SetSignatureValue(byte[] value) { _signature = value; } // Necessary for internal consistency of serialization/deserialization.

		#endregion Properties

		#region Creation Methods

		/// <summary>
		/// Creates a new unsigned LicenseRevocationStatusResponse object with the current version.
		/// </summary>
		/// <param name="licenseId">The license ID.</param>
		/// <param name="licenseIsRevoked">Whether the license is revoked.</param>
		/// <param name="issueDate">The issue date; the current time if not given.</param>
		/// <returns>Returns the LicenseRevocationStatusResponse object created.</returns>
		public static LicenseRevocationStatusResponse Create(Guid licenseId, bool licenseIsRevoked, DateTimeOffset? issueDate = null) {
			var obj = new LicenseRevocationStatusResponse();
			obj.SetVersion(_versionNumber_v1);
			obj.SetLicenseId(licenseId);
			obj.SetLicenseIsRevoked(licenseIsRevoked);
			obj.SetIssueDate(issueDate ?? PkiTimeProvider.Now);
			return obj;
		}

		/// <summary>
		/// Decodes the binary encoded representation of a LicenseRevocationStatusResponse.
		/// </summary>
		/// <param name="encoded">The encoded revocation status.</param>
		/// <returns>The decoded revocation status.</returns>
		public static LicenseRevocationStatusResponse Decode(byte[] encoded) {
			if (encoded == null || encoded.Length == 0) {
				throw new ArgumentException();
			}

			// The first byte selects the format. Only version 1 is known.
			var version = encoded[0];
			if (version == _versionNumber_v1) {
				return decodeBinaryV1(encoded);
			}

			throw new Exception(String.Format(@"Unknown license revocation status version {0}", version));
		}

		private static LicenseRevocationStatusResponse decodeBinaryV1(byte[] encoded) {

			var obj = new LicenseRevocationStatusResponse();

			using (var stream = new MemoryStream(encoded)) {

				// Repeats the version check from Decode, so this method is safe to call directly.
				var version = stream.ReadByte();
				if (version != 1) {
					throw new Exception("Invalid version number");
				}

				obj.SetLicenseId(LicenseEncoding.ReadGuid(stream));
				obj.SetLicenseIsRevoked(LicenseEncoding.ReadBool(stream));
				// The issue date is required here; a null field throws.
				obj.SetIssueDate(LicenseEncoding.ReadDateTimeOffset(stream));
				// The signature is the last field and is excluded from GetToSign.
				obj.SetSignatureValue(LicenseEncoding.Read(stream));
			}

			return obj;
		}

		/// <summary>
		/// Gets the binary encoded representation of this object. This method should be called only after
		/// the signature is defined.
		/// </summary>
		/// <returns>The binary encoded representation.</returns>
		public byte[] GetEncoded() {
			if (Signature == null) {
				throw new Exception("The license must have a signature to be encoded.");
			}

			using (var stream = new MemoryStream()) {
				writeBody(stream);
				LicenseEncoding.Write(stream, Signature);
				return stream.ToArray();
			}
		}

		public byte[] GetToSign() {
			using (var stream = new MemoryStream()) {
				writeBody(stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The signature is verified on assignment, so a mismatched signature throws.
		/// </summary>
		public void SetSignature(byte[] signature) {
			this.SetSignatureValue(signature);
			if (!VerifySignature()) {
				throw new Exception("Internal error!");
			}
		}

		public bool VerifySignature() {
			var rsa = new RSACryptoServiceProvider(2048);
			rsa.ImportCspBlob(PublicKeyContent);
			return rsa.VerifyData(GetToSign(), "SHA256", Signature);
		}

		private void writeBody(Stream stream) {
			// Always writes version 1, whatever Version holds. Create and decodeBinaryV1 only
			// produce version 1, so the signed bytes match what was read.
			stream.WriteByte((byte)_versionNumber_v1);
			LicenseEncoding.Write(stream, LicenseId);
			LicenseEncoding.Write(stream, LicenseIsRevoked);
			LicenseEncoding.Write(stream, IssueDate);
		}
		#endregion

	}
}
