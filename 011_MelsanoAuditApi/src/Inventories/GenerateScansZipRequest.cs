/*
 * Optional lower and upper date bounds for a generated scans zip.
 */
using System;

namespace Melsano.Audit.Api.Inventories
{
    public class GenerateScansZipRequest
    {
        public DateTimeOffset? MinDate { get; set; }
        public DateTimeOffset? MaxDate { get; set; }
    }
}
