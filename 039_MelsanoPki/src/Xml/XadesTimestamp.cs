/*
 * Wraps one timestamp from an XML signature: its XML element, the canonicalization applied to the
 * data it covers, and the CadesTimestamp it encapsulates. The internal constructor sets all three
 * once, and the public properties have private setters reached only through the private Set
 * methods, so code outside the assembly can read them but not replace them.
 */
using Melsano.Pki.Cades;

namespace Melsano.Pki.Xml
{
    public class XadesTimestamp
    {
        private readonly System.Xml.XmlElement _timestampElement;

        /// <summary>
        /// Gets the timestamp element.
        /// </summary>
        internal System.Xml.XmlElement TimestampElement
        {
            get { return _timestampElement; }
        }

        /// <summary>
        /// Gets the canonicalization applied to the timestamped data.
        /// </summary>
        public XmlTransformation Canonicalization { get; private set; }

        private void SetCanonicalization(XmlTransformation value)
        {
            Canonicalization = value;
        }

        /// <summary>
        /// Gets the encapsulated timestamp.
        /// </summary>
        public CadesTimestamp EncapsulatedTimestamp { get; private set; }

        private void SetEncapsulatedTimestamp(CadesTimestamp value)
        {
            EncapsulatedTimestamp = value;
        }

        internal XadesTimestamp(XmlTransformation canonicalization, CadesTimestamp timestamp,
                System.Xml.XmlElement timestampElement)
        {
            SetCanonicalization(canonicalization);
            SetEncapsulatedTimestamp(timestamp);
            // Stored as given, with no null check; TimestampElement is internal, so only this
            // assembly sees the raw element.
            _timestampElement = timestampElement;
        }
    }
}
