/*
 * A local name paired with an optional namespace, used as a dictionary key and as a list entry by
 * XmlIdResolutionTable. Two instances are equal when both strings match with ordinal string
 * equality, where null matches only null. The hash combines whichever parts are non-null.
 */
using System.Collections.Generic;

namespace Melsano.Pki.Xml
{
    internal class XmlNodeName
    {
        private string _localName;

        private string _namespace;

        public XmlNodeName(string localName, string @namespace = null)
        {
            this.LocalName = localName;
            this.Namespace = @namespace;
        }

        public string LocalName
        {
            get { return _localName; }

            set { _localName = value; }
        }

        public string Namespace
        {
            get { return _namespace; }

            set { _namespace = value; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(obj, this)) return true;

            if (!(obj is XmlNodeName)) return false;

            var other = (XmlNodeName)obj;

            return LocalName == other.LocalName && Namespace == other.Namespace;
        }

        public bool Equals(XmlNodeName other)
        {
            if (other == null) return false;

            if (ReferenceEquals(other, this)) return true;

            return LocalName == other.LocalName && Namespace == other.Namespace;
        }

        public override int GetHashCode()
        {
            var hashes = new List<int>();

            // Skipping null parts gives ("a", null) and (null, "a") the same hash input, which
            // only costs a collision because Equals still tells them apart.
            if (this.LocalName != null) hashes.Add(this.LocalName.GetHashCode());
            if (this.Namespace != null) hashes.Add(this.Namespace.GetHashCode());

            return InternalUtil.CombineHashCodes(hashes);
        }
    }
}
