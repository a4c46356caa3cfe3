/*
 * Holds ID resolution settings: optional xml:id inclusion, ID attributes per element, and global
 * ID attribute names.
 */
using Melsano.Pki.Xml;
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class XmlIdResolutionTableModel {
        public bool? IncludeXmlIdAttribute { get; set; }
        public List<XmlIdAttributeModel> ElementIdAttributes { get; set; }
        public List<XmlNodeNameModel> GlobalIdAttributes { get; set; }
    }
}
