/*
 * Exception carrying the id that several XML elements share, along with those elements, both
 * exposed as read-only properties set once by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Melsano.Pki {
    public class AmbiguousXmlReference : Exception {
        private string _referencedId;
        private List<XmlElement> _matchedElements;

		public AmbiguousXmlReference(string referencedId, IEnumerable<XmlElement> matches)
			: base("Ambiguous XML reference: several elements have the id \"" + referencedId) {
			ReferencedId = referencedId;
			// The matches are copied into a new list, so later changes to the passed sequence do
			// not appear here.
			MatchedElements = new List<XmlElement>(matches);
		}

        public string ReferencedId {
            get { return _referencedId; }
            private set { _referencedId = value; }
        }

		public List<XmlElement> MatchedElements {
			get { return _matchedElements; }
			private set { _matchedElements = value; }
		}
	}
}
