/*
 * Holder-type row: id, certification authority id, name, code, creation date and disabled flag.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeSummary
    {
        public Guid Id { get; set; }
        public Guid CertificationAuthorityId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public bool IsDisabled { get; set; }
    }
}
