/*
 * A certificate policy made of a required dotted-number OID, an optional statement URL and a list
 * of user notice texts, with value equality over all three.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Melsano.Amplia.Api.Orders
{
    public class CertificatePolicyModel
    {
        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a subclass instance never equals a base
            // instance.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var p = (CertificatePolicyModel)obj;
            // Notices count as equal when both are null, when both are the same list, or when both
            // hold the same strings in the same order.
            return (Oid == p.Oid) && (StatementUrl == p.StatementUrl)
                && (UserNotices == p.UserNotices || (UserNotices != null && p.UserNotices != null && UserNotices.SequenceEqual(p.UserNotices)));
        }

        /// <summary>
        /// The hash covers Oid and StatementUrl only, so equal objects holding different
        /// UserNotices list instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return new { Oid, StatementUrl }.GetHashCode();
        }

        /// <summary>
        /// The pattern accepts OIDs such as 2.16.76 (first arc 0 to 2, later arcs without leading
        /// zeros) and rejects 1.01.
        /// </summary>
        [Required]
        [MaxLength(50)]
        [RegularExpression(@"^([0-2])((\.0)|(\.[1-9][0-9]*))*$")]
        public string Oid { get; set; }
        [Url]
        [MaxLength(200)]
        public string StatementUrl { get; set; }
        public List<string> UserNotices { get; set; }
    }
}
