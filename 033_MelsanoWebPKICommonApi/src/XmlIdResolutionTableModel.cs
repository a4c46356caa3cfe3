/*
 * Holds ID attribute lists, per element and global, and a nullable flag that stays null when
 * unset.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi
{
    public class XmlIdResolutionTableModel
    {
        public bool? IncludeXmlIdAttribute { get; set; }
        public List<XmlIdAttributeModel> ElementIdAttributes { get; set; }
        public List<XmlNodeNameModel> GlobalIdAttributes { get; set; }
    }
}
