using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Utilities;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using Melsano.Pki.Issuer;

namespace Melsano.Pki {

	/// <summary>
	/// Helper class for .NET <see cref="Name"/> construction from several sources.
	/// </summary>
	public class NameGenerator {

		#region Object identifiers

		static DerObjectIdentifier _Description = new DerObjectIdentifier("2.5.4.13");
		static DerObjectIdentifier _OrganizationIdentifier = new DerObjectIdentifier("2.5.4.97");

		#endregion

		/// <summary>
		/// Generates a <see cref="Name"/> instance containing only the Common Name attribute.
		/// </summary>
		/// <param name="commonName">Common Name.</param>
		/// <param name="typePolicy">Defines in which types a name attribute will be encoded.</param>
		/// <returns>The <see cref="Name"/> instance.</returns>
		public static Name GenerateWithCommonNameOnly(string commonName, NameGeneratorTypePolicies typePolicy = NameGeneratorTypePolicies.PrintableStringsOnly) {
			var nm = new NameModel();
			nm.CommonName = commonName;
			return GenerateFromModel(nm, typePolicy);
		}

		/// <summary>
		/// Generates a <see cref="Name"/> instance based on a string in DN format.
		/// </summary>
		/// <param name="dnString">Distinguished Name.</param>
		/// <param name="typePolicy">Defines in which types a name attribute will be encoded.</param>
		/// <returns>The <see cref="Name"/> instance.</returns>
		public static Name GenerateFromDNString(string dnString, NameGeneratorTypePolicies typePolicy) {

			// The DN string is parsed with the given type policy applied to each value.
			var n2 = Name.GetInstance(new X509Name(dnString, new TypePolicyEntryConverter(typePolicy)));
			return checkName(n2);

		}


		/// <summary>
		/// Generates a <see cref="Name"/> instance based on a <see cref="NameModel"/>.
		/// </summary>
		/// <param name="nameModel">The <see cref="NameModel">name model</see> that describes the Name to be created.</param>
		/// <param name="typePolicy">Defines in which types a name attribute will be encoded.</param>
		/// <returns>The <see cref="Name"/> instance.</returns>
		public static Name GenerateFromModel(NameModel nameModel, NameGeneratorTypePolicies typePolicy = NameGeneratorTypePolicies.PrintableStringsOnly) {

			var oids = new List<DerObjectIdentifier>();
			var values = new List<string>();

			// The order of these calls is the order of attributes in the encoded name; changing it
			// changes the DER bytes and the default string form.
			addField(oids, values, X509Name.EmailAddress, nameModel.EmailAddress);
			addField(oids, values, X509Name.DnQualifier, nameModel.DNQualifier);
			addField(oids, values, X509Name.DC, nameModel.DomainComponent);
			addField(oids, values, X509Name.C, nameModel.Country);
			addField(oids, values, X509Name.PostalCode, nameModel.PostalCode);
			addField(oids, values, X509Name.ST, nameModel.StateName);
			addField(oids, values, X509Name.L, nameModel.Locality);
			addField(oids, values, X509Name.Street, nameModel.StreetAddress);
			addField(oids, values, X509Name.BusinessCategory, nameModel.BusinessCategory);
			addField(oids, values, X509Name.UnstructuredAddress, nameModel.UnstructuredAddress);
			addField(oids, values, X509Name.O, nameModel.Organization);
			addField(oids, values, _OrganizationIdentifier, nameModel.OrganizationIdentifier);

			// OUs are added in reverse, so the last element of the model's list comes first in the
			// encoded name.
			if (nameModel.OrganizationalUnit != null) { // from most general to most specific
				foreach (var ou in nameModel.OrganizationalUnit.Reverse()) {
					addField(oids, values, X509Name.OU, ou);
				}
			}

			addField(oids, values, X509Name.TelephoneNumber, nameModel.TelephoneNumber);
			addField(oids, values, X509Name.T, nameModel.Title);
			addField(oids, values, _Description, nameModel.Description);
			addField(oids, values, X509Name.UID, nameModel.UserId);
			addField(oids, values, X509Name.Generation, nameModel.GenerationQualifier);
			addField(oids, values, X509Name.Pseudonym, nameModel.Pseudonym);
			addField(oids, values, X509Name.Surname, nameModel.Surname);
			addField(oids, values, X509Name.GivenName, nameModel.GivenName);
			addField(oids, values, X509Name.Initials, nameModel.Initials);
			addField(oids, values, X509Name.CN, nameModel.CommonName);
			addField(oids, values, X509Name.SerialNumber, nameModel.SerialNumber);
			// The converter is applied per attribute when the name is built, so the whole model is
			// checked against the chosen type policy.
			var n2 = Name.GetInstance(new X509Name(oids, values, new TypePolicyEntryConverter(typePolicy)));
			return checkName(n2);

		}


		/// <summary>
		/// Generates a <see cref="Name"/> instance based on a <see cref="NameValueCollection"/> containing pairs of type OID and values.
		/// </summary>
		/// <param name="oidsAndValues">A collection containing pairs of type OID and values.</param>
		/// <param name="typePolicy">Defines in which types a name attribute will be encoded.</param>
		/// <returns>The <see cref="Name"/> instance.</returns>
		public static Name GenerateFromOidsAndValues(NameValueCollection oidsAndValues, NameGeneratorTypePolicies typePolicy) {

			var oids = new List<DerObjectIdentifier>();
			var values = new List<string>();

			// AllKeys comes from the collection's own key order; every value under a key becomes a
			// separate attribute of that type.
			foreach (var oid in oidsAndValues.AllKeys) {
				// A key that is not a valid dotted OID throws here.
				var derOid = new DerObjectIdentifier(oid);
				foreach (var oidValue in oidsAndValues.GetValues(oid)) {
					addField(oids, values, derOid, oidValue);
				}
			}

			var n2 = Name.GetInstance(new X509Name(oids, values, new TypePolicyEntryConverter(typePolicy)));
			return checkName(n2);
		}

		private static Name checkName(Name edn) {
			// Encoding is forced here only so that conversion errors, such as a FormatException
			// from the type policy, surface at generation time instead of on later use.
			edn.Asn1Object.GetDerEncoded();
			return edn;
		}


		private static void addField(List<DerObjectIdentifier> oids, List<string> values, DerObjectIdentifier identifier, string value) {
			// Null and empty values are silently skipped, so an empty field never produces an
			// attribute.
			if (!string.IsNullOrEmpty(value)) {
				oids.Add(identifier);
				values.Add(value);
			}
		}

		#region Custom options for name generation

		/// <summary>
		/// ICP-Brasil name attribute types.
		/// </summary>
		private static class PkiBrazil {
			internal static class Oids {
				/// <summary>
				/// The CEI (INSS registration) number, 2.16.76.1.3.6.
				/// </summary>
				internal static readonly string CEI = Melsano.Pki.Oids.IcpBrasil.Prefix + Melsano.Pki.Oids.IcpBrasil.PrefixCertificateA3 + ".6";
			}
		}

		/// <summary>
		/// Custom X509NameEntryConverter that allows the user to force recognized attributes to be created in pure Ascii (PrintableString) or UTF8 encoding,
		/// as well as selecting UTF8 instead of Ascii when it's not possible to encode them otherwise. All other attributes are not touched.
		/// </summary>
		private sealed class TypePolicyEntryConverter : X509NameEntryConverter {

			/// <summary>
			/// Attributes whose string type is fixed whatever the policy: these are always
			/// PrintableString or IA5String and throw if the value does not fit, even under the
			/// UTF-8 policies.
			/// </summary>
			static Dictionary<string, Func<string, string, Asn1Object>> _oidStringConversionOverrides = new Dictionary<string, Func<string, string, Asn1Object>> {
				{ Name.Oids.Country, printableStringCreator }, // C
				{ Name.Oids.SerialNumber, printableStringCreator }, // SERIALNUMBER
				{ Name.Oids.DNQualifier, printableStringCreator }, // DNQUALIFIER
				{ PkiBrazil.Oids.CEI, printableStringCreator }, // PkiBrazil CEI
				{ Name.Oids.EmailAddress, ia5StringCreator }, // EmailAddress
				{ Name.Oids.DomainComponent, ia5StringCreator }, // DC
			};


			NameGeneratorTypePolicies _typePolicy;

			public TypePolicyEntryConverter(NameGeneratorTypePolicies typePolicy) {
				this._typePolicy = typePolicy;
			}

			/// <summary>
			/// Converts the given value to an Asn1 object, forcing Ascii or UTF8 format when necessary.
			/// </summary>
			/// <param name="oid">The attribute type OID.</param>
			/// <param name="value">The value to be converted</param>
			public override Asn1Object GetConvertedValue(DerObjectIdentifier oid, string value) {

				// Utf8StringsOnly and Utf8StringsWhenPossible behave identically here; any other
				// policy value throws.
				switch (_typePolicy) {
					case NameGeneratorTypePolicies.PrintableStringsOnly:
						return getPrintableStringWhenPossible(oid.ToString(), value);
					case NameGeneratorTypePolicies.Utf8StringsOnly:
					case NameGeneratorTypePolicies.Utf8StringsWhenPossible:
						return getUtf8EncodingWhenPossible(oid.ToString(), value);
					case NameGeneratorTypePolicies.Utf8StringsWhenNecessary:
						// Printable values keep PrintableString; anything else, such as accented
						// letters, falls back to UTF-8.
						if (CanBePrintable(value)) {
							return getPrintableStringWhenPossible(oid.ToString(), value);
						} else {
							return getUtf8EncodingWhenPossible(oid.ToString(), value);
						}
					default:
						throw new NotSupportedException();
				}

			}


			private Asn1Object getPrintableStringWhenPossible(string oid, string value) {

				// Overrides are checked first, so for these OIDs the override's own check and
				// message apply instead of the general one.
				if (_oidStringConversionOverrides.ContainsKey(oid)) {
					return _oidStringConversionOverrides[oid](oid, value);
				}

				if (!CanBePrintable(value)) {
					// Under PrintableStringsOnly a non-printable value, for example one with "ç",
					// fails rather than being switched to UTF-8.
					throw new FormatException("Cannot encode string '" + value + "' using PrintableString");
				}

				return new DerPrintableString(value);
			}


			private Asn1Object getUtf8EncodingWhenPossible(string oid, string value) {
				// Even under UTF-8 policies, the fixed types above still apply to their OIDs.
				if (_oidStringConversionOverrides.ContainsKey(oid)) {
					return _oidStringConversionOverrides[oid](oid, value);
				}

				return new DerUtf8String(value);
			}


			private static DerPrintableString printableStringCreator(string oid, string value) {
				if (DerPrintableString.IsPrintableString(value)) {
					return new DerPrintableString(value);
				} else {
					throw new FormatException("Cannot encode " + oid + ": '" + value + "' using PrintableString");
				}
			}


			private static DerIA5String ia5StringCreator(string oid, string value) {
				// IA5Strings must be in ASCII
				if (DerIA5String.IsIA5String(value)) {
					return new DerIA5String(value);
				} else {
					throw new FormatException("Cannot encode " + oid + ": '" + value + "' using IA5String");
				}
			}

			#endregion

		}

	}
}
