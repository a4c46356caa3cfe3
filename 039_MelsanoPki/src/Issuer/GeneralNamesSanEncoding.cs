using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;
using System.Net;

namespace Melsano.Pki.Issuer {

	/// <summary>
	/// Represents the SAN (Subject Alternative Name) extension encoding for GeneralNames.
	/// </summary>
	public class GeneralNamesSanEncoding : ISanEncoding {

		/// <summary>
		/// Gets or sets the list of DNS names in the SAN extension.
		/// </summary>
		public List<string> DnsNames {
			get; set;
		}

		/// <summary>
		/// Gets or sets the list of RFC 822 names (email addresses) in the SAN extension.
		/// </summary>
		public List<string> Rfc822Names {
			get; set;
		}

		/// <summary>
		/// Gets or sets the list of directory names in the SAN extension.
		/// </summary>
		public List<Name> DirectoryNames {
			get; set;
		}

		/// <summary>
		/// Gets or sets the list of URIs in the SAN extension.
		/// </summary>
		public List<Uri> Uris {
			get; set;
		}

		/// <summary>
		/// Gets or sets the list of IP addresses in the SAN extension.
		/// </summary>
		public List<IPAddress> IPAddresses {
			get; set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneralNamesSanEncoding"/> class.
		/// </summary>
		public GeneralNamesSanEncoding() {
			this.DnsNames = new List<string>();
			this.Rfc822Names = new List<string>();
			this.DirectoryNames = new List<Name>();
			this.Uris = new List<Uri>();
			this.IPAddresses = new List<IPAddress>();
		}

		/// <summary>
		/// DNS names, email addresses and URIs must be IA5 (7-bit ASCII). The exception message
		/// ends with the string that failed the check.
		/// </summary>
		private void checkIA5String(string s) {
			if (!DerIA5String.IsIA5String(s)) {
				throw new ArgumentException(t.A(1625922339) + s);
			}
		}

		/// <summary>
		/// Encodes the SAN extension using the fields provided.
		/// </summary>
		/// <returns>The DER-encoding of the SAN extension.</returns>
		public byte[] Encode() {
			// Names are encoded grouped by kind in a fixed order: DNS, email, directory, URI, then
			// IP, regardless of the order in which they were added.
			var ev = new Asn1EncodableVector();

			foreach (var dns in DnsNames) {
				checkIA5String(dns);
				ev.Add(new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.DnsName, new DerIA5String(dns)));
			}

			foreach (var email in Rfc822Names) {
				checkIA5String(email);
				ev.Add(new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.Rfc822Name, new DerIA5String(email)));
			}

			foreach (var dn in DirectoryNames) {
				ev.Add(new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.DirectoryName, dn.Asn1Object));
			}

			foreach (var uri in Uris) {
				// AbsoluteUri is checked rather than the original string, because that is the form
				// that gets encoded.
				checkIA5String(uri.AbsoluteUri);
				ev.Add(new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.UniformResourceIdentifier, new DerIA5String(uri.AbsoluteUri)));
			}

			foreach (var ip in IPAddresses) {
				// The IP is passed as text so that GeneralName converts it to the address bytes.
				ev.Add(new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.IPAddress, ip.ToString()));
			}

			// With all lists empty, this produces an empty SEQUENCE.
			var seq = new DerSequence(ev);

			return seq.GetDerEncoded();
		}
	}
}
