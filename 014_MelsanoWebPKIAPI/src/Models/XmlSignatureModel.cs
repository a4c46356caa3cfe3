/*
 * Holds a list of XML signer models.
 */
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class XmlSignatureModel {
        public List<XmlSignerModel> Signers { get; set; }
    }
}
