/*
 * Minimal reference to a SAF entity: Id, type, name and numeric code.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Saf
{
    public class SafEntitySummary
    {
        public Guid Id { get; set; }

        public SafEntityTypes Type { get; set; }

        public string Name { get; set; }

        public int Code { get; set; }
    }
}
