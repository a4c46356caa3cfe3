/*
 * Describes an XML signature as a list of signer models.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi
{
    public class XmlSignatureModel
    {
        public List<XmlSignerModel> Signers { get; set; }
    }
}
