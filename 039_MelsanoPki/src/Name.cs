using System;
using System.Collections.Generic;
using System.Linq;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Utilities;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;

using Org.BouncyCastle.Asn1.Cms;

namespace Melsano.Pki {
	/// <summary>
	/// An ASN.1 distinguished name.
	/// </summary>
	public class Name {

		/// <summary>
		/// Contains OIDs of used name attributes.
		/// </summary>
		public static class Oids {

			/// <summary>
			/// Type OID for Common Name (CN, "nome", 2.5.4.3)
			/// </summary>
			public const string CommonName = "2.5.4.3";

			/// <summary>
			/// Type OID for Surname (SN, "Sobrenome", 2.5.4.4)
			/// </summary>
			public const string Surname = "2.5.4.4";

			/// <summary>
			/// Type OID for Serial Number (2.5.4.5)
			/// </summary>
			public const string SerialNumber = "2.5.4.5";

			/// <summary>
			/// Type OID for Country (C, "País", 2.5.4.6)
			/// </summary>
			public const string Country = "2.5.4.6";

			/// <summary>
			/// Type OID for Locality (L, "Localidade", 2.5.4.7)
			/// </summary>
			public const string Locality = "2.5.4.7";

			/// <summary>
			/// Type OID for Estate/Province (ST, "Estado/Província", 2.5.4.8)
			/// </summary>
			public const string StateName = "2.5.4.8";

			/// <summary>
			/// Type OID for StreetAddress (street, "endereço", 2.5.4.9)
			/// </summary>
			public const string StreetAddress = "2.5.4.9";

			/// <summary>
			/// Type OID for Organization (O, "Organização", 2.5.4.10)
			/// </summary>
			public const string Organization = "2.5.4.10";

			/// <summary>
			/// Type OID for Organizationl Unit (OU, "Unidade Organizacional", 2.5.4.11)
			/// </summary>
			public const string OrganizationalUnit = "2.5.4.11";

			/// <summary>
			/// Type OID for Title (T, "Título", 2.5.4.12)
			/// </summary>
			public const string Title = "2.5.4.12";

			/// <summary>
			/// Type OID for Description (2.5.4.13)
			/// </summary>
			public const string Description = "2.5.4.13";

			/// <summary>
			/// Type OID for Business Category (2.5.4.15)
			/// </summary>
			public const string BusinessCategory = "2.5.4.15";

			/// <summary>
			/// Type OID for Postal Code (2.5.4.17, "CEP")
			/// </summary>
			public const string PostalCode = "2.5.4.17";

			/// <summary>
			/// Type OID for Telephone Number (2.5.4.20, "Telefone")
			/// </summary>
			public const string TelephoneNumber = "2.5.4.20";


			/// <summary>
			/// Type OID for Name (2.5.4.41, "Nome")
			/// </summary>
			public const string Name = "2.5.4.41";


			/// <summary>
			/// Type OID for Given Name (2.5.4.42, "givenName", "Nome dado")
			/// </summary>
			public const string GivenName = "2.5.4.42";


			/// <summary>
			/// Type OID for Initials (2.5.4.43, "Iniciais", "initials")
			/// </summary>
			public const string Initials = "2.5.4.43";


			/// <summary>
			/// Type OID for Generation Qualifier (2.5.4.44, "Geração", "generationQualifier"). Example: "Jr" for "John Doe Jr".
			/// </summary>
			public const string GenerationQualifier = "2.5.4.44";


			/// <summary>
			/// Type OID for Distinguished Name qualifier (2.5.4.46, "Qualificador do nome distinto", "dnQualifier").
			/// </summary>
			public const string DNQualifier = "2.5.4.46";

			/// <summary>
			/// Type OID for House Identifier (2.5.4.51, "Identificador do imóvle", "houseIdentifier"). The house number.
			/// </summary>
			public const string HouseIdentifier = "2.5.4.51";

			/// <summary>
			/// Type OID for Pseudonym (2.5.4.65, "Pseudônimo")
			/// </summary>
			public const string Pseudonym = "2.5.4.65";


			/// <summary>
			/// Type OID for Organization Identifier (2.5.4.97, "Identificador da organização", "organizationIdentifier"). This field is recommended to always have the format "XXX:value", where:<para>
			/// - "XXX" is a 3-letter identifier of the type of document that identifies the organization; and<para>
			/// - "value" is the value of the document, in string form.</para></para>
			/// For example, for an organization with a Brazilian CNPJ, this field would contain the string "NTRBR:00000000000000", where "NTR" stands for "national trade register".</summary>
			public const string OrganizationIdentifier = "2.5.4.97";


			/// <summary>
			/// Type OID for Email Address (1.2.840.113549.1.9.1, "Endereço de email", "emailAddress", ,"e")
			/// </summary>
			public const string EmailAddress = "1.2.840.113549.1.9.1";


			/// <summary>
			/// Type OID for Unstructured Address (1.2.840.113549.1.9.8, "Endereço não estruturado", "unstructuredAddress")
			/// </summary>
			public const string UnstructuredAddress = "1.2.840.113549.1.9.8";


			/// <summary>
			/// Type OID for User Id (0.9.2342.19200300.100.1.1, "Id do usuário", "userid", "uid").
			/// </summary>
			public const string UserId = "0.9.2342.19200300.100.1.1";


			/// <summary>
			/// Type OID for Domain Component (0.9.2342.19200300.100.1.25, "Componente de Domínio", "DC")
			/// </summary>
			public const string DomainComponent = "0.9.2342.19200300.100.1.25";


			/// <summary>
			/// Type OID for the Personal ID Number of member of the Spanish Public Administration (1.3.6.1.4.1.18838.1.1, "Número de identificação pessoal do Soanish Public Administration", "O número de identificação pessoal do membro do Soanish Public Administration")
			/// </summary>
			public const string PkiSpainNif = "1.3.6.1.4.1.18838.1.1";

			/// <summary>
			/// Type OID for Extended Validation Jurisdiction of Incorporation Locality Name (1.3.6.1.4.1.311.60.2.1.1, "Nome da localidade da jurisdição Extended Validation of Incorporation")
			/// </summary>
			public const string EVJurisdictionOfIncorporationLocalityName = "1.3.6.1.4.1.311.60.2.1.1";


			/// <summary>
			/// Type OID for Extended Validation Jurisdiction of Incorporation State or Province Name (1.3.6.1.4.1.311.60.2.1.2, "Estado ou província da jurisdição Extended Validation of Incorporation")
			/// </summary>
			public const string EVJurisdictionOfIncorporationStateOrProvinceName = "1.3.6.1.4.1.311.60.2.1.2";


			/// <summary>
			/// Type OID for Extended Validation Jurisdiction of Incorporation Country Name (1.3.6.1.4.1.311.60.2.1.3, "País da jurisdição Extended Validation of Incorporation")
			/// </summary>
			public const string EVJurisdictionOfIncorporationCountryName = "1.3.6.1.4.1.311.60.2.1.3";

		}

		/// <summary>
		/// Cached DER encoding, filled on first use of EncodedValue.
		/// </summary>
		byte[] _encodedValue;

		/// <summary>
		/// Never reassigned after construction, so the cached encoding stays valid.
		/// </summary>
		X509Name _asn1Name;

		/// <summary>
		/// Not assigned in the code shown here.
		/// </summary>
		LazyLoadedValue _displayName;



		private Name(X509Name asn1Name) {
			_asn1Name = asn1Name;
		}


		#region Factory methods


		/// <summary>
		/// Decodes a DER-encoded Name.
		/// </summary>
		/// <param name="x509NameDerEncoded">The DER-encoded name.</param>
		/// <returns>A <see cref="Name"/>.</returns>
		public static Name Decode(byte[] x509NameDerEncoded) {
			// Parses the bytes and then wraps the resulting structure.
			return GetInstance(InternalUtil.ToAsn1Object(x509NameDerEncoded));
		}


		/// <summary>
		/// Gets the underlying BC object.
		/// </summary>
		internal X509Name Asn1Object {
			get { return _asn1Name; }
		}


		/// <summary>
		/// Gets a <see cref="Name"/> instance from the given ASN.1 object.
		/// </summary>
		/// <param name="asn1Object">The ASN.1 object.</param>
		/// <returns>A <see cref="Name"/>.</returns>
		internal static Name GetInstance(Asn1Encodable asn1Object) {
			// Accepts any encodable that X509Name can recognise as a name.
			return GetInstance(X509Name.GetInstance(asn1Object));
		}


		/// <summary>
		///  Gets a <see cref="Name"/> instance from the given parameters.
		/// </summary>
		/// <param name="asn1Name">The ASN.1 name.</param>
		/// <returns>A <see cref="Name"/>.</returns>
		internal static Name GetInstance(X509Name asn1Name) {
			return new Name(asn1Name);
		}


		#endregion


		/// <summary>
		/// Gets the value of the Country attribute
		/// </summary>
		public string Country {
			get { return this.getValue(Oids.Country); }
		}


		/// <summary>
		/// Gets the value of the Organization attribute
		/// </summary>
		public string Organization {
			get { return this.getValue(Oids.Organization); }
		}


		/// <summary>
		/// Gets the value of the OrganizationIdentifier attribute.
		/// </summary>
		public string OrganizationIdentifier {
			get { return this.getValue(Oids.OrganizationIdentifier); }
		}


		/// <summary>
		/// Gets the value of the OrganizationUnit attribute
		/// </summary>
		public string OrganizationUnit {
			get { return this.getValue(Oids.OrganizationalUnit); }
		}


		/// <summary>
		/// Gets the value of the DNQualifier attribute, in ASCII.
		/// </summary>
		public string DNQualifier {
			get { return this.getValue(Oids.DNQualifier); }
		}


		/// <summary>
		/// Gets the value of the StateName attribute
		/// </summary>
		public string StateName {
			get { return this.getValue(Oids.StateName); }
		}


		/// <summary>
		/// Gets the value of the CommonName attribute
		/// </summary>
		public string CommonName {
			get { return this.getValue(Oids.CommonName); }
		}


		/// <summary>
		/// Gets the value of the SerialNumber attribute
		/// </summary>
		public string SerialNumber {
			get { return this.getValue(Oids.SerialNumber); }
		}


		/// <summary>
		/// Gets the value of the Locality attribute
		/// </summary>
		public string Locality {
			get { return this.getValue(Oids.Locality); }
		}


		/// <summary>
		/// Gets the value of the Title attribute
		/// </summary>
		public string Title {
			get { return this.getValue(Oids.Title); }
		}


		/// <summary>
		/// Gets the value of the Surname attribute
		/// </summary>
		public string Surname {
			get { return this.getValue(Oids.Surname); }
		}


		/// <summary>
		/// Gets the value of the GivenName attribute
		/// </summary>
		public string GivenName {
			get { return this.getValue(Oids.GivenName); }
		}


		/// <summary>
		/// Gets the value of the Initials attribute
		/// </summary>
		public string Initials {
			get { return this.getValue(Oids.Initials); }
		}


		/// <summary>
		/// Gets the value of the Pseudonym attribute
		/// </summary>
		public string Pseudonym {
			get { return this.getValue(Oids.Pseudonym); }
		}


		/// <summary>
		/// Gets the value of the GenerationQualifier attribute
		/// </summary>
		public string GenerationQualifier {
			get { return this.getValue(Oids.GenerationQualifier); }
		}


		/// <summary>
		/// Gets the value of the EmailAddress attribute
		/// </summary>
		public string EmailAddress {
			get { return this.getValue(Oids.EmailAddress); }
		}


		/// <summary>
		/// Gets the value of the DomainComponent attribute
		/// </summary>
		public string DomainComponent {
			get { return this.getValue(Oids.DomainComponent); }
		}


		/// <summary>
		/// Gets the value of the UserId attribute
		/// </summary>
		public string UserId {
			get { return this.getValue(Oids.UserId); }
		}


		/// <summary>
		/// Gets the value of the PostalCode attribute
		/// </summary>
		public string PostalCode {
			get { return this.getValue(Oids.PostalCode); }
		}


		/// <summary>
		/// Gets the value of the StreetAddress attribute
		/// </summary>
		public string StreetAddress {
			get { return this.getValue(Oids.StreetAddress); }
		}


		/// <summary>
		/// Gets the value of an arbitrary attribute from its type OID.
		/// </summary>
		public string this[string typeOid] {
			// Unlike the named properties, this goes through the public GetValue, with the same
			// joining of repeated attributes.
			get { return GetValue(typeOid); }
		}


		#region Misc

		/// <summary>
		/// Gets the DER-encoded form of this name.
		/// </summary>
		public byte[] EncodedValue {
			get {
				if (_encodedValue == null) {
					// Computed once and then cached; callers get the same array instance each
					// time, so changing it changes what later callers see.
					_encodedValue = _asn1Name.GetDerEncoded();
				}
				return _encodedValue;
			}
		}


		/// <summary>
		/// The common name, or the whole name when it has none.
		/// </summary>
		public string DisplayName => _displayName.GetValue(getDisplayName);

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <returns></returns>
		private string getDisplayName() {
			// Reads CommonName twice, each read searching the name again; an empty CN falls back
			// to the full DN string.
			if (!string.IsNullOrEmpty(CommonName)) {
				return CommonName;
			}

			return ToString();
		}

		#endregion


		#region Searching values by OID

		/// <summary>
		/// Gets the value of an arbitrary attribute from its type OID.
		/// </summary>
		/// <param name="oid">The OID of the attribute.</param>
		public string GetValue(string oid) {
			return getValue(new DerObjectIdentifier(oid));
		}


		/// <summary>
		/// Gets all values of an attribute (some attributes may have more than one value).
		/// </summary>
		/// <param name="oid">The OID of the attribute.</param>
		public List<string> GetValues(string oid) {
			// Values come back in the order they appear in the name, duplicates included.
			return _asn1Name.GetValues(new DerObjectIdentifier(oid)).Cast<string>().ToList();
		}


		/// <summary>
		/// Gets all attribute type OIDs.
		/// </summary>
		public List<string> GetTypeOids() {
			// Distinct so that a repeated attribute, such as several OU entries, is listed once.
			return _asn1Name.GetOidList().Cast<DerObjectIdentifier>().Select( k => k.Id).Distinct().ToList();
		}


		/// <summary>
		/// Gets a dictionary containing all attributes present in this name, with their OIDs mapping to the list of values.
		/// </summary>
		public Dictionary<string, List<string>> GetAllValues() {
			// Each key gets every value of its type, so no value is lost as it would be by
			// string-joining.
			return GetTypeOids().ToDictionary(k => k, k => GetValues(k));
		}

		private string getValue(string oid) {
			return getValue(new DerObjectIdentifier(oid));
		}


		private string getValue(DerObjectIdentifier oid) {
			// Each value is cast to string, so an attribute value that is not a string makes the
			// cast throw.
			var values = _asn1Name.GetValues(oid).Cast<string>().ToList();
			if (values.Count == 0) {
				// A missing attribute gives null, not an empty string.
				return null;
			} else if (values.Count == 1) {
				return values.First();
			} else {
				// Multiple values are joined with ", ", for example two OU values "A" and "B" give
				// "A, B"; a value that itself holds ", " cannot then be told apart.
				return string.Join(", ", values);
			}

		}

		#endregion


		/// <summary>
		/// Check this name is equivalent to another. Uses the default RFC 2253 reverse order to the DN string representation when comparing.
		/// </summary>
		public bool IsEquivalent(Name other) {
			if (other == null) {
				return false;
			} else if (Object.ReferenceEquals(this, other)) {
				return true;
			}

			// Equivalent compares attributes by value, so names encoded with different string
			// types can still match; IsEncodingIdentical is the byte-exact test.
			return _asn1Name.Equivalent(other._asn1Name);
		}



		/// <summary>
		/// Check this name is encoded identically to another.
		/// </summary>
		public bool IsEncodingIdentical(Name other) {
			if (other == null) {
				return false;
			} else if (Object.ReferenceEquals(this, other)) {
				return true;
			}

			// Encodes both names on every call rather than using the cached EncodedValue.
			return InternalUtil.ByteArraySequenceEqual(
				_asn1Name.GetDerEncoded(),
				other._asn1Name.GetDerEncoded()
			);
		}


		/// <summary>
		/// Returns a string representation of this object.
		/// 
		/// Ordering of fields will be re-arranged to match the behavior of the RFC2253 specification or not, as specified globally in <see cref="PkiConfig.ReverseX509Names"/>.
		/// </summary>
		/// <returns>A string representation of this value.</returns>
		public override string ToString() {
			// The field order therefore follows a global setting, and the same name may print
			// differently if that setting changes.
			return ToString(PkiConfig.ReverseX509Names);
		}

		/// <summary>
		/// Returns a string representation of this object, possibly re-arranging the order of fields to match the RFC 2253 definition of a DN.
		/// </summary>
		/// <param name="reverse">If <b>true</b>, re-arrange fields to match the RFC 2253 DN string format.</param>
		public string ToString(bool reverse) {
			// The reverse flag only changes the printed order, never the encoding.
			return this._asn1Name.ToString(reverse, X509Name.DefaultSymbols);
		}
	}
}
