/*
 * A single entry of a SecurityContext: either a trusted root certificate or a trust service list
 * reference, told apart by Type, with certificate bytes always required. SecurityContext reads
 * root items' CertificateContent as the root itself, and combines TSL items' TslUri with
 * CertificateContent to build a TrustServiceList.
 */
using Melsano.CommonEntityFramework;
using Melsano.CommonWebApi;
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using API = Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes
{
    public class SecurityContextItem
    {
        public Guid Id { get; set; }

        public Guid SecurityContextId { get; set; }
        public virtual SecurityContext SecurityContext { get; set; }

        public API.SecurityContextItemTypes Type { get; set; }

        [Required]
        public byte[] CertificateContent { get; set; }

        /// <summary>
        /// Stored as plain text; TslUri converts it on each access.
        /// </summary>
        public string TslUrl { get; set; }

        [NotMapped]
        public Uri TslUri
        {
            get
            {
                if (this.TslUrl == null)
                {
                    return null;
                }
                else
                {
                    // new Uri throws when the stored text is not an absolute URI.
                    return new Uri(this.TslUrl);
                }
            }
            set
            {
                // AbsoluteUri normalizes the value, so the stored text can differ from the text
                // given, e.g. an upper-case host is stored in lower case.
                this.TslUrl = value != null ? value.AbsoluteUri : null;
            }
        }

        /// <summary>
        /// Assigns only a new Id; the parent link, Type and content are left for the caller to set.
        /// </summary>
        public static SecurityContextItem Create()
        {
            var instance = new SecurityContextItem()
            {
                Id = Guid.NewGuid()
            };
            return instance;
        }
    }
}
