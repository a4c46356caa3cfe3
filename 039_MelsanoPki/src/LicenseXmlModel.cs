using System.Xml.Serialization;

namespace Melsano.Pki {
    [XmlRoot("MelsanoPkiLicense")]
    /// <summary>
    /// This class is used to serialize the license xml file
    /// </summary>
    public class LicenseXmlModel : LicenseBaseXmlModel {

        /// <summary>
        /// Dates and limits are kept as raw strings exactly as they appear in the XML. Parsing and
        /// checking them happens outside this model.
        /// </summary>
        private string _Id;
        private string _Licensee;
        private string _IssueDate;
        private string _Expiration;
        private string _VersionNumberLimit;
        private string _VersionReleaseDateLimit;
        /// <summary>
        /// The signature is one of the serialized members, so any signing or checking has to deal
        /// with how this field is itself included in or left out of the signed data.
        /// </summary>
        private string _Signature;

        /// <summary>
        /// The license id.
        /// </summary>
        public string Id {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// The licensee.
        /// </summary>
        public string Licensee {
            get { return _Licensee; }
            set { _Licensee = value; }
        }
        
        /// <summary>
        /// The issue date.
        /// </summary>
        public string IssueDate {
            get { return _IssueDate; }
            set { _IssueDate = value; }
        }

        /// <summary>
        /// The date of expiration.
        /// </summary>
        public string Expiration {
            get { return _Expiration; }
            set { _Expiration = value; }
        }

        /// <summary>
        /// The version limit.
        /// </summary>
        public string VersionNumberLimit {
            get { return _VersionNumberLimit; }
            set { _VersionNumberLimit = value; }
        }

        /// <summary>
        /// The date limit for versions of the software.
        /// </summary>
        public string VersionReleaseDateLimit {
            get { return _VersionReleaseDateLimit; }
            set { _VersionReleaseDateLimit = value; }
        }

        /// <summary>
        /// The signature of the file.
        /// </summary>
        public string Signature {
            get { return _Signature; }
            set { _Signature = value; }
        }
    }
}
