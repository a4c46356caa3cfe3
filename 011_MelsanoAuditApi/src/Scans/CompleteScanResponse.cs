/*
 * Returns a single identifier for the completed scan.
 */
using System;

namespace Melsano.Audit.Api.Scans
{
    public class CompleteScanResponse
    {
        public Guid Id { get; set; }
    }
}
