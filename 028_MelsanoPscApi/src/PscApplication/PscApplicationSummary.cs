/*
 * Short application view holding a Guid id and a display name.
 */
using System;

namespace Melsano.Psc.Api.PscApplication
{
    public class PscApplicationSummary
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }

    }
}
