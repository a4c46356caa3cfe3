using System;
using System.Xml.Serialization;

namespace Melsano.Pki {
    /// <summary>
    /// All license model versions share this root name, so one file can be read through any model
    /// level.
    /// </summary>
    [XmlRoot("MelsanoPkiLicense")]
    /// <summary>
    /// This class is used to serialize the license xml file
    /// </summary>
    public class LicenseBaseXmlModel {

        private int _Version;

	    /// <summary>
        /// The license version. Must be 1 for now.
        /// </summary>
        public int Version {
            get { return _Version; }
            set { _Version = value; }
        }
    }
}
