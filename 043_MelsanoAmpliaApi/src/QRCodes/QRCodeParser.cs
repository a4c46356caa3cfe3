/*
 * Turns a scanned QR code string into typed data. Parse reads the string as an absolute URI and
 * maps its authority to an API endpoint. It then reads the path as type, version and arguments.
 * Only type ic, version 1, with exactly one argument produces a result, a
 * CertificateIssueQRCodeData. Errors arrive as QRCodeParseException subtypes, which TryParse turns
 * into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Amplia.Api.QRCodes
{
    public class QRCodeParser
    {
        /// <summary>
        /// Keyed by URI authority, which is the host plus the port when the port is not the
        /// default. The dictionary is exposed, so entries can be added or replaced after
        /// construction.
        /// </summary>
        public Dictionary<string, Uri> KnownEndpoints { get; private set; }

        public QRCodeParser()
        {
            this.KnownEndpoints = new Dictionary<string, Uri>
            {
                { "w.issuer-portal.example", new Uri("https://ca.issuer-portal.example/") },
                { "s.issuer-portal.example", new Uri("https://ca-hml.issuer-portal.example/") },
                { "localhost:44305", new Uri("https://localhost:44305/") },
            };
        }

        public QRCodeData Parse(string code)
        {
            if (!Uri.TryCreate(code, UriKind.Absolute, out var uri))
                throw new UnrecognizedQRCodeException("The QR Code is not in the expected format");

            // An unknown authority still yields an endpoint: the https scheme with the same host
            // and port, at the root path.
            if (!KnownEndpoints.TryGetValue(uri.Authority, out var endpoint))
                endpoint = new Uri("https://" + uri.Authority + "/");

            // assert that this is an issue request qr code of version 1
            var segments = new List<string>();
            // Uri.Segments keeps trailing slashes: /ic/1/abc gives "/", "ic/", "1/", "abc". The
            // loop therefore skips index 0 and trims each slash, leaving ic, 1, abc.
            for (var i = 1; i < uri.Segments.Count(); i++) // skips segment[0] == "/"
            {
                var s = uri.Segments[i];
                segments.Add(s.EndsWith("/") ? s.Substring(0, s.Length - 1) : s);
            }

            if (segments.Count < 3)
                throw new QRCodeParseException($"Bad URL segment count: {segments.Count} (expected at least 3)");

            // Only the type is lowercased; the version and the arguments are used as written.
            var typeString = segments[0].ToLower();
            var versionString = segments[1];
            var arguments = segments.Skip(2).ToList();

            // parse type field
            QRCodeTypes type;
            if (typeString == "ic") type = QRCodeTypes.CertificateIssue;
            else throw new BadQRCodeTypeException("Unsupported QR Code type: " + typeString, typeString);

            // parse version field
            if (!int.TryParse(versionString, out var version) || version < 1)
                throw new QRCodeParseException("Bad version: " + versionString);

            // parse type and version specific data
            if (type == QRCodeTypes.CertificateIssue)
                switch (version)
                {
                    // Versions 2 and above raise QRCodeTypeVersionNotSupportedException, which is
                    // still a QRCodeParseException.
                    case 1: return parseIssueCertificateQRCodeV1(endpoint, arguments);
                    default: throw new QRCodeTypeVersionNotSupportedException($"Certificate issue QR Code version not supported: {version}", QRCodeTypes.CertificateIssue, version);
                }

            throw new NotSupportedException($"Unsupported type: {type}");
        }

        private CertificateIssueQRCodeData parseIssueCertificateQRCodeV1(Uri apiEndpoint, List<string> arguments)
        {
            // For /ic/1/abc the list is [abc], and abc becomes the secret; /ic/1/a/b gives a count
            // of 2 and fails here.
            if (arguments.Count != 1)
                throw new QRCodeParseException($"Bad argument count: {arguments.Count} (expected 1)");

            return new CertificateIssueQRCodeData(apiEndpoint, arguments[0]);
        }

        /// <summary>
        /// Returns false with null data for QRCodeParseException and all its subtypes; exceptions
        /// of other types still propagate.
        /// </summary>
        public bool TryParse(string code, out QRCodeData data)
        {
            try
            {
                data = Parse(code);
                return true;
            }
            catch (QRCodeParseException)
            {
                data = null;
                return false;
            }
        }
    }
}
