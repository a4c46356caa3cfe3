using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509.Qualified;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki {
    /// <summary>
    /// Indicates the legislation countries of the certificate.
    /// </summary>
    public class LegislationCountriesQualifiedCertificateStatement : QualifiedCertificateStatement {

        /// <summary>
        /// Initializes a new instance of the <see cref="LegislationCountriesQualifiedCertificateStatement"/> class.
        /// </summary>
        /// <param name="countryCodes">The country codes.</param>
        public LegislationCountriesQualifiedCertificateStatement(IEnumerable<string> countryCodes)
            : base(t.A(1625919947) /* "0.4.0.1862.1.5" */) {
            // The codes are copied, so later changes to the caller's sequence do not affect this
            // statement.
            CountryCodes = new List<string>(countryCodes);
        }

        internal LegislationCountriesQualifiedCertificateStatement(QCStatement statement)
            : this(decodeStatementInfo(statement.StatementInfo)) {
        }

        /// <summary>
        /// Gets or sets the country codes.
        /// </summary>
        public List<string> CountryCodes { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="LegislationCountriesQualifiedCertificateStatement" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="LegislationCountriesQualifiedCertificateStatement" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="LegislationCountriesQualifiedCertificateStatement" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other) {
            var o = other as LegislationCountriesQualifiedCertificateStatement;
            // Order matters: ["BR","PT"] does not equal ["PT","BR"]. CountryCodes must not be null
            // on either side.
            return (o != null) && o.CountryCodes.SequenceEqual(CountryCodes);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code of the country codes</returns>
        public override int GetHashCode() {
            // Joining with "," keeps the hash consistent with the order-sensitive Equals: equal
            // sequences give equal strings.
            return string.Join(t.A(1626032314) /* "," */, CountryCodes).GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            return t.A(1625919964) /* "Legislation " */ + (CountryCodes.Count > 1 ? t.A(1625919773) /* "countries " */ : t.A(1625919763) /* "country " */) + t.A(1626016267) /* "[" */ + string.Join(t.A(1626032314) /* "," */, CountryCodes) + "]";
        }

        internal override Asn1Encodable GetStatementInfoAsn1Object() {
            // Each code is encoded as a PrintableString, so characters outside that set fail when
            // the statement is encoded.
            var countryCodeObjects = CountryCodes.Select(c => new DerPrintableString(c)).ToArray();
            return new DerSequence(countryCodeObjects);
        }

        private static List<string> decodeStatementInfo(Asn1Encodable statementInfoObject) {
            var countryCodes = new List<string>();
            // Decoding expects a SEQUENCE of PrintableString. Any other element type throws.
            foreach (var countryCodeObject in Asn1Sequence.GetInstance(statementInfoObject)) {
                countryCodes.Add(DerPrintableString.GetInstance(countryCodeObject).GetString());
            }
            return countryCodes;
        }
    }
}
