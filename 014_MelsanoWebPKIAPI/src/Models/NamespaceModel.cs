/*
 * Pairs an XML namespace prefix with its URI; SignXmlRequest.Namespaces holds a list of these.
 */
using System;

namespace Melsano.WebPKI.API.Models {
    public class NamespaceModel {
        public string Prefix { get; set; }

        public string Uri { get; set; }
    }
}
