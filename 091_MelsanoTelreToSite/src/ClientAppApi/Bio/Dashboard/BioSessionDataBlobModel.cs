/*
 * Metadata for a stored data blob of a session: type and content type, version, creation date,
 * digest and length of the raw content, and optional match level and 2D liveness result.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioSessionDataBlobModel
    {
        public Guid Id { get; set; }
        public BioSessionDataBlobTypes Type { get; set; }
        public string ContentType { get; set; }
        public int Version { get; set; }
        public int? MatchLevel { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public bool? Liveness2dPass { get; set; }
        public string RawContentDigest { get; set; }
        public int? RawContentLength { get; set; }
    }
}
