/*
 * XML namespace binding of a prefix to a URI, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    public class XmlNamespaceModel
    {
        [Required]
        public string Prefix { get; set; }

        [Required]
        public string Uri { get; set; }
    }
}
