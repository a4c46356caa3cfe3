using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Melsano.Pki.Util.Licensing {
	/// <summary>
	/// A signed license record with binary and XML encodings. Both encodings verify against the
	/// same binary body produced by writeBinaryBody.
	/// </summary>
	internal class License {

		#region Fields

		private int _version;
		private Guid _id;
		private string _licensee;
		private DateTimeOffset _issueDate;
		private DateTimeOffset? _expiration;
		private Version _versionNumberLimit;
		private DateTimeOffset? _versionReleaseDateLimit;
		private List<string> _restrictedToProducts;
		private byte[] _signature;
		private Features _features;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Starts with an empty product list, so callers can test it without a null check. It is
		/// private so instances come only from Create or the decoders.
		/// </summary>
		private License() {
			RestrictedToProducts = new List<string>();
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// RSA public key in CSP blob form, used to verify license signatures.
		/// </summary>
		public static readonly byte[] PublicKeyContent = Convert.FromBase64String("BwIAAACkAABSU0EyAAgAAAEAAQCrlGIrXZMtJyXHSB9cdtH8JeNs6RuDJ0Cv22V/dkmzzjUSvfsTY162697mrJS4CE3yjSHAtCq/t7kpijCiWqKnUsWpT2GndjTzdyFG5w90UTSmXBAH9fsmmKNBZ3JfBxOD/JVXXUc5KZ2N4EIRkiSBqlGVyZtKkH2he0u9oDlIBVlg3EafaiSrAekh70B/wo9QNHffPNa9v1UjXOsfbe68c9aFIYPdqeEIdplDnozJZD8OeOH6uspj2FB7Z6ktqa+zvu9V30fS1SY5ernbxRhdxKZcSDji4YOC4WXY6ziS7BtWdyZs/+SFVWKlpv+HevMadTQHQqHTqonDN6i6wHApOsuXZV52b4g9CEhQpBJbgV4JRQp/ot2jALQOsZG/IpBpkrM1hPyKyPISowRwf6HfPgIwl2eAJPGOl8XDQXpUVARKp0M11JEvWC3u5B9TsSy7tZdx97+4x/J4e+J+KpQrGt5V5CDvdLPU9bPSYOe0s6jLjF8BInxOoPhFUWYDe0SklsWc7DGJJL/cHQfmrPvRHwScfLsXHF3JPkY9fpwGPUitgz5aKulKgO3h3defyP8NIyMOeil+UYIuSRHNR+6En6k1dug+sSADBmV7F4IlBdlnrD/87+BXsi5GGeFEH/hkI8WF9qPAXNntQ7+8Z0vFSzWf0fea7GUY7G83LxSwF4wqah0=");

		private readonly static int _versionNumber_v1 = 1;
		private readonly static int _versionNumber_v3 = 3;

		/// <summary>
		/// Gets the license version.
		/// </summary>
		/// <returns>The license version.</returns>
		public int Version {
			get { return _version; }
		}
		private void SetVersion(int value) { _version = value; } // Necessary for internal consistency of serialization/deserialization.

		/// <summary>
		/// Gets the license ID. This is a GUID that unequivocally identifies the license.
		/// </summary>
		/// <returns>The license ID.</returns>
		public Guid Id {
			get { return _id; }
		}
		private void SetId(Guid value) { _id = value; } // Necessary for internal consistency of serialization/deserialization.

		/// <summary>
		/// Gets the license's licensee.
		/// </summary>
		/// <returns>The license's licensee.</returns>
		public string Licensee {
			get { return _licensee; }
		}
		private void SetLicensee(string value) { _licensee = value; } // Necessary for internal consistency of serialization/deserialization.

		/// <summary>
		/// Gets the date and time the license was issued.
		/// </summary>
		/// <returns>The date and time the license was issued.</returns>
		public DateTimeOffset IssueDate {
			get { return _issueDate; }
		}
		private void SetIssueDate(DateTimeOffset value) { _issueDate = value; } // Necessary for internal consistency of serialization/deserialization.
		
		/// <summary>
		/// Gets or sets the license's expiration date and time.
		/// </summary>
		/// <returns>The license's expiration date and time.</returns>
		public DateTimeOffset? Expiration {
			get { return _expiration; }
			set { _expiration = value; }
		}

		/// <summary>
		/// Gets or sets the license's version limit number.
		/// </summary>
		/// <returns>The license's version limit number.</returns>
		public Version VersionNumberLimit {
			get { return _versionNumberLimit; }
			set { _versionNumberLimit = value; }
		}

		/// <summary>
		/// Gets or sets the release date limit (inclusive) for versions allowed to run by this license.
		/// </summary>
		/// <returns>The release date limit.</returns>
		public DateTimeOffset? VersionReleaseDateLimit {
			get { return _versionReleaseDateLimit; }
			set { _versionReleaseDateLimit = value; }
		}

		/// <summary>
		/// Gets a list of product names that this license is restricted to.
		/// </summary>
		/// <returns>A List(of string) of product names.</returns>
		public List<string> RestrictedToProducts {
			get { return _restrictedToProducts; }
			set { _restrictedToProducts = value; }
		}

		/// <summary>
		/// Gets the license's digital signature.
		/// </summary>
		/// <returns>The license's digital signature.</returns>
		public byte[] Signature {
			get { return _signature; }
		}
		private void SetSignatureValue(byte[] value) { _signature = value; } // Necessary for internal consistency of serialization/deserialization.

		/// <summary>
		/// Gets or sets the license's permitted features flags.
		/// </summary>
		/// <returns>The license's permitted features flags.</returns>
		public Features Features {
			get { return _features; }
			set { _features = value; }
		}

		#endregion Properties

		#region Creation Methods

		/// <summary>
		/// Creates a new unsigned license object with the current version.
		/// </summary>
		/// <param name="licensee">The licensee name.</param>
		/// <returns>Returns the License object created.</returns>
		public static License Create(string licensee) {
			// Null or empty licensees are rejected, because the binary encoding writes an empty
			// string as a null value and ReadString would then throw.
			if (string.IsNullOrEmpty(licensee))
				throw new ArgumentException("Licensee must not be empty!");

			var license = new License();
			license.SetVersion(_versionNumber_v3);
			license.SetId(Guid.NewGuid());
			license.SetLicensee(licensee);
			license.SetIssueDate(PkiTimeProvider.Now);

			return license;
		}

		/// <summary>
		/// Decodes the binary encoded representation of a License.
		/// </summary>
		/// <param name="encoded">The encoding License.</param>
		/// <returns>The decoded License.</returns>
		public static License DecodeBinary(byte[] encoded) {

			if (encoded == null || encoded.Length == 0)
				throw new ArgumentException();

			var license = new License();

			using (var stream = new MemoryStream(encoded)) {

				// ReadByte returns -1 on an empty stream, which checkDecodingLicenseVersion then
				// rejects.
				license.SetVersion(stream.ReadByte());

				checkDecodingLicenseVersion(license.Version);

				license.SetId(LicenseEncoding.ReadGuid(stream));
				license.SetLicensee(LicenseEncoding.ReadString(stream));
				license.SetIssueDate(LicenseEncoding.ReadDateTimeOffset(stream));
				license.Expiration = LicenseEncoding.ReadDateTimeOffset(stream, true);
				license.VersionNumberLimit = LicenseEncoding.ReadVersion(stream, true);
				license.VersionReleaseDateLimit = LicenseEncoding.ReadDateTimeOffset(stream, true);

				// Version 1 bodies have no product list; version 2 adds the comma-joined product
				// list; version 3 also adds the Features integer. A reader that skips this gating
				// would misread the signature as a field.
				if (license.Version > 1) {
					var restrictedToProductsValue = LicenseEncoding.ReadString(stream, true);
					// A product list written as empty or null comes back as a zero-length length
					// prefix, so RestrictedToProducts stays as the empty list from the
					// constructor.
					if (!string.IsNullOrEmpty(restrictedToProductsValue)) {
						license.RestrictedToProducts = restrictedToProductsValue.Split(new [] { ',' }).ToList();
					}

					if (license.Version > 2) {
						license.Features = (Features)LicenseEncoding.ReadInt(stream);
					}
				}

				// The signature comes last and is not part of the signed body.
				license.SetSignatureValue(LicenseEncoding.Read(stream));
			}

			return license;
		}

		/// <summary>
		/// Decodes the XML encoded representation of a License.
		/// </summary>
		/// <param name="encoded">The encoding License.</param>
		/// <returns>The decoded License.</returns>
		public static License DecodeXml(byte[] encoded) {

			// The XML is deserialized twice: first into the base model only to learn the version,
			// then into the model type for that version.
			LicenseXmlModel obj;
			int version;
			using (var stream = new MemoryStream(encoded)) {
				var baseSerializer = new XmlSerializer(typeof(LicenseBaseXmlModel));
				version = ((LicenseBaseXmlModel)baseSerializer.Deserialize(stream)).Version;
			}
			// Rejects versions outside 1 to 3 before the switch, so the default branch is reached
			// only if the two range checks ever diverge.
			checkDecodingLicenseVersion(version);

			Type type = null;
			switch (version) {
				case 1: type = typeof(LicenseXmlModel); break;
				case 2: type = typeof(LicenseXmlModel2); break;
				case 3: type = typeof(LicenseXmlModel3); break;
				default: throw new Exception("Invalid license version " + version);
			}

			var license = new License();

			var serializer = new XmlSerializer(type);
			using (var stream = new MemoryStream(encoded)) {
				obj = (LicenseXmlModel)serializer.Deserialize(stream);

				license.SetVersion(obj.Version);

				license.SetId(new Guid(obj.Id));
				license.SetLicensee(obj.Licensee);
				// Dates are written as "yyyy-MM-dd HH:mm:sszzz", so parsing keeps the offset.
				// Seconds precision matches what Normalize keeps in the binary body.
				license.SetIssueDate(DateTimeOffset.Parse(obj.IssueDate));

				if (!string.IsNullOrEmpty(obj.Expiration)) {
					license.Expiration = DateTimeOffset.Parse(obj.Expiration);
				}

				if (!string.IsNullOrEmpty(obj.VersionNumberLimit)) {
					license.VersionNumberLimit = new Version(obj.VersionNumberLimit);
				}

				if (!string.IsNullOrEmpty(obj.VersionReleaseDateLimit)) {
					license.VersionReleaseDateLimit = DateTimeOffset.Parse(obj.VersionReleaseDateLimit);
				}

				if (license.Version > 1) {
					// The cast through object relies on the serializer having produced the derived
					// model type chosen above for this version.
					var obj2 = (LicenseXmlModel2)(object)obj;

					if (!string.IsNullOrEmpty(obj2.RestrictedToProducts)) {
						license.RestrictedToProducts = obj2.RestrictedToProducts.Split(new [] { ',' }).ToList();
					}

					if (license.Version > 2) {
						var obj3 = (LicenseXmlModel3)(object)obj;
						license.Features = (Features)obj3.Features;
					}
				}

				// Throws FormatException if the stored signature is not valid Base64.
				license.SetSignatureValue(Convert.FromBase64String(obj.Signature));
			}

			return license;
		}

		/// <summary>
		/// Accepts only versions 1 to 3 inclusive. For example, 0, 4 and -1 (from an empty stream)
		/// all throw.
		/// </summary>
		private static void checkDecodingLicenseVersion(int version) {
			if (version < _versionNumber_v1 || version > _versionNumber_v3) {
				throw new Exception("Invalid license version " + version);
			}
		}

		/// <summary>
		/// Gets the binary encoded representation of this License object. This method should be called only after the license signature is defined.
		/// </summary>
		/// <returns>The binary encoded representation.</returns>
		public byte[] GetBinaryEncoded() {
			if (Signature == null) {
				throw new Exception("The license must have a signature to be encoded.");
			}

			using (var stream = new MemoryStream()) {
				writeBinaryBody(stream);
				LicenseEncoding.Write(stream, Signature);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Gets the XML encoded representation of this License object. This method should be called only after the license signature is defined.
		/// </summary>
		/// <returns>The XML encoded representation.</returns>
		public byte[] GetXmlEncoded() {

			if (Signature == null) {
				throw new Exception("The license must have a signature to be encoded.");
			}

			// XML output always uses the version 3 model, but Version keeps the license's own
			// value, so the signed binary body still follows that version's layout.
			var obj = new LicenseXmlModel3 {
				Version = Version,
				Id = Id.ToString(),
				Licensee = Licensee,
				IssueDate = LicenseEncoding.Normalize(IssueDate).ToString("yyyy-MM-dd HH:mm:sszzz"),
				Signature = Convert.ToBase64String(Signature),
			};

			if (Expiration != null) {
				obj.Expiration = LicenseEncoding.Normalize(Expiration.Value).ToString("yyyy-MM-dd HH:mm:sszzz");
			}

			if (VersionNumberLimit != null) {
				obj.VersionNumberLimit = VersionNumberLimit.ToString();
			}

			if (VersionReleaseDateLimit != null) {
				obj.VersionReleaseDateLimit = LicenseEncoding.Normalize(VersionReleaseDateLimit.Value).ToString("yyyy-MM-dd HH:mm:sszzz");
			}

			// Omitted when the list is empty. On decode, that leaves the empty list, and the
			// binary body again writes a null prefix.
			if (RestrictedToProducts.ListAny()) {
				obj.RestrictedToProducts = String.Join(",", RestrictedToProducts);
			}

			obj.Features = (int)Features;

			using (var stream = new MemoryStream()) {
				var serializer = new XmlSerializer(typeof(LicenseXmlModel3));
				serializer.Serialize(stream, obj);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Returns the exact bytes covered by the signature: the body without the trailing
		/// signature field.
		/// </summary>
		public byte[] GetToSign() {
			using (var stream = new MemoryStream()) {
				writeBinaryBody(stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Verifies immediately, so a signature that does not match the public key is never kept
		/// silently. The signature is still stored before the throw.
		/// </summary>
		public void SetSignature(byte[] signature) {
			this.SetSignatureValue(signature);
			if (!VerifySignature()) {
				throw new Exception("Internal error!");
			}
		}

		public bool VerifySignature() {
			return this.verifySignature(PublicKeyContent);
		}

		private bool verifySignature(byte[] pubKeyBlob) {
			// The public key is imported from a CSP blob. VerifyData hashes the body with SHA-256
			// and checks the PKCS#1 signature.
			var rsa = new RSACryptoServiceProvider(2048);
			rsa.ImportCspBlob(pubKeyBlob);
			return rsa.VerifyData(GetToSign(), "SHA256", Signature);
		}

		private void writeBinaryBody(Stream stream) {

			// The version is written as one byte, so values above 255 would be truncated. Readers
			// accept only 1 to 3.
			stream.WriteByte((byte)Version);

			LicenseEncoding.Write(stream, Id);
			LicenseEncoding.Write(stream, Licensee);
			LicenseEncoding.Write(stream, IssueDate);
			LicenseEncoding.Write(stream, Expiration);
			LicenseEncoding.Write(stream, VersionNumberLimit);
			LicenseEncoding.Write(stream, VersionReleaseDateLimit);

			if (Version > 1) {
				// An empty list joins to "", which Write(string) encodes as a null prefix. It
				// decodes back to an empty list.
				LicenseEncoding.Write(stream, string.Join(",", RestrictedToProducts));

				if (Version > 2) {
					LicenseEncoding.Write(stream, (int)this.Features);
				}
			}
		}
		#endregion

	}
}
