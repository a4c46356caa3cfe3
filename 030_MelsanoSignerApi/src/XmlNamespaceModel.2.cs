using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// A single XML namespace declaration; the prefix and uri are both required.
    /// </summary>
    public class XmlNamespaceModel
    {

        /// <summary>
        /// The prefix was defined in xmlns:prefix="uri".
        /// </summary>
        [Required]
        public string Prefix { get; set; }

        /// <summary>
        /// The uri was defined in xmlns:prefix="uri".
        /// </summary>
        [Required]
        public string Uri { get; set; }

    }
}
