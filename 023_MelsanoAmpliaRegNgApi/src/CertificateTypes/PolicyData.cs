/*
 * Certificate policy in a request: an OID, a statement URL and user notices.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class PolicyData
    {
        [MaxLength(50)]
        [Oid]
        public string Oid { get; set; }

        [MaxLength(200)]
        [Url]
        public string StatementUrl { get; set; }

        /// <summary>
        /// Caps the notice count at 20, not the length of each notice.
        /// </summary>
        [MaxLength(20)]
        public List<string> UserNotices { get; set; }
    }
}
