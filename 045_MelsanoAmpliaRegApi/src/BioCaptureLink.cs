/*
 * Parses and builds biometric capture links. The link's path holds a target scheme, a version and
 * version-specific arguments, and its host and port become the target authority. Parse checks the
 * URI and the version, then passes the arguments to parseV1, the only version handled. TryParse
 * turns Parse's FormatException into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.AmpliaReg.Api
{
    public class BioCaptureLink
    {
        public const string ProtocolName = "ampliabio";

        public Uri Endpoint { get; set; }
        public Guid OrderId { get; set; }
        public string AccessTicket { get; set; }

        public static BioCaptureLink Parse(string link)
        {
            if (!Uri.TryCreate(link, UriKind.Absolute, out var uri))
            {
                throw new FormatException("The biometric capture link is not in the expected format");
            }

            var segments = new List<string>();

            // Uri.Segments begins with "/" for the root, so the loop starts at 1; trailing slashes
            // are trimmed, so "https/", "1/" become "https", "1".
            for (var i = 1; i < uri.Segments.Count(); i++)
            {
                var seg = uri.Segments[i];
                segments.Add(seg.EndsWith("/") ? seg.Substring(0, seg.Length - 1) : seg);
            }

            if (segments.Count < 3)
            {
                throw new FormatException($"Bad URL segment count: {segments.Count} (expected at least 3)");
            }

            // The first argument determines the endpoint protocol
            var endpointProtocol = segments[0];

            var versionSegment = segments[1];
            var args = segments.Skip(2).ToList();

            // Only the link's authority (host and port) is kept; any query or fragment is dropped.
            var endpoint = new Uri($"{endpointProtocol}://{uri.Authority}");

            // A non-numeric value or one below 1 fails here; 2 and above pass this check and are
            // rejected as unsupported further down.
            if (!int.TryParse(versionSegment, out var version) || version < 1)
            {
                throw new FormatException("Bad biometric capture link version: " + versionSegment);
            }

            if (version == 1)
            {
                return parseV1(endpoint, args);
            }

            throw new FormatException($"Biometric capture link version not supported: {version}");
        }

        private static BioCaptureLink parseV1(Uri endpoint, List<string> arguments)
        {
            // Version 1 needs exactly two arguments, an order GUID and then a ticket; a path of
            // three or five segments therefore fails here.
            if (arguments.Count != 2)
            {
                throw new FormatException($"Bad argument count: {arguments.Count} (expected 2)");
            }

            if (!Guid.TryParse(arguments[0], out var orderId))
            {
                throw new FormatException("The order ID is not in the expected format");
            }

            return new BioCaptureLink
            {
                Endpoint = endpoint,
                OrderId = orderId,
                AccessTicket = arguments[1]
            };
        }

        /// <summary>
        /// Catches only FormatException, which covers every rejection Parse raises.
        /// </summary>
        public static bool TryParse(string link, out BioCaptureLink parsedLink)
        {
            try
            {
                parsedLink = BioCaptureLink.Parse(link);
                return true;
            }
            catch (FormatException)
            {
                parsedLink = null;
                return false;
            }
        }

        public string Encode()
        {
            // Uses Parse's layout: the scheme becomes the first path segment, followed by version
            // 1, the order GUID in default format, and the ticket.
            return $"{ProtocolName}://{Endpoint.Authority}/{Endpoint.Scheme}/1/{OrderId}/{AccessTicket}";
        }
    }
}
