using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVan.Servicos.Api.QRCodes
{
    /// <summary>
    /// Parses decoded QR Code strings
    /// </summary>
    public class QRCodeParser
    {
        /// <summary>
        /// QR Code URL structure version
        /// </summary>
        /// <remarks>
        /// For features that are backwards compatible (e.g. a new function that the older API will
        /// safely ignore) versio this parser against version 1. A version change only is needed when 
        /// the 'structure' of the URL changes.
        /// 
        /// As time goes by, we should also start "dropping" old versions that are no longer needed.
        /// Dropping a version only requires that we don't parse the dropped version, but other then that
        /// we don't actually need to remove any previous implementation.
        ///
        /// So:
        ///     Tag/Add feature -> use version 1, and if the feature is optional the apps should detect it and
        ///                        act accordingly. Otherwise they should reject the QR Code as not supported.
        ///     Changed feature -> Change to version 2, and the API should always return the older feature
        ///                        always as well. That is, we should be able to at all times create a 
        ///                        version 1 URL.
        ///     Dropping feature -> As time goes by we should drop support for versions no longer meaningfull,
        ///                         but it is up to us to identify that point in time. Before we do this the
        ///                         apps using obsolete features should issue warnings of features that will no
        ///                         longer be supported, and move to the newer versions.
        /// </remarks>
        private const int Version = 1;


        /// <summary>
        /// Gets the list of known api endpoints
        /// </summary>
        public Dictionary<string, Uri> KnownEndpoints { get; private set; }


        /// <summary>
        /// Keys are URI authorities (host plus any non-default port), compared exactly, so a port
        /// must be part of the key.
        /// </summary>
        public QRCodeParser()
        {
            KnownEndpoints = new Dictionary<string, Uri>
            {
                { "w.signing-portal.example", new Uri("https://services.signing-portal.example/") },
                { "s.signing-portal.example", new Uri("https://services.staging.signing-portal.example/") },
                { "localhost:44341", new Uri("https://localhost:44341/") },
            };
        }


        /// <summary>
        /// Parses a decoded QR code URL
        /// </summary>
        /// <param name="code">Decoded QR Code URL</param>
        /// <returns>Parsed QR Code data</returns>
        /// <exception cref="QRCodeParseException">QR Code cannot be interpreted by this parser</exception>
        public QRCodeData Parse(string code)
        {
            var uri = default(Uri);
            // Only absolute URLs are accepted; relative or malformed text is rejected here.
            bool isRecognized = Uri.TryCreate(code, UriKind.Absolute, out uri);
            if (!isRecognized)
            {
                throw new UnrecognizedQRCodeException("The QR Code is not in the expected format");
            }

            // Translate api alias to real API endpoint
            var endpoint = default(Uri);
            // The alias host in the code maps to the real API base, so codes stay valid if the API
            // moves.
            bool isEndpointUriRecognized = KnownEndpoints.TryGetValue(uri.Authority, out endpoint);
            if (!isEndpointUriRecognized)
            {
                throw new UnrecognizedQRCodeException("Unknown QR Code base URL: " + uri.Authority);
            }

            // First segment ('/' is always the first) is an alias for the api uri
            var segments = new List<string>();
            // Segments[0] is always "/", so copying starts at 1 and each trailing '/' is stripped;
            // for "/qr/2/E/id" this gives ["qr","2","E","id"].
            for (int i = 1; i < uri.Segments.Count(); i++)
            {
                var segment = uri.Segments[i];
                segments.Add(segment.EndsWith("/") ? segment.Substring(0, segment.Length - 1) : segment);
            }

            // Check segment count
            if (segments.Count < 3)
            {
                // Type, version and at least one argument are required.
                throw new QRCodeParseException($"Bad URL segment count: {segments.Count} (expected at least 3)");
            }

            // The type is compared in lower case, so "QR" and "qr" both match.
            var codeType = segments[0].ToLower();
            var version = segments[1];
            // Everything after type and version is handed to the versioned parser unchanged.
            var unparsedArguments = segments.Skip(2).ToList();

            // parse code type
            var parsedCodeType = default(QRCodeTypes);
            switch (codeType)
            {
                case "qr": parsedCodeType = QRCodeTypes.Document; break;
                case "tp": parsedCodeType = QRCodeTypes.TravelPermitCertificate; break;

                default:
                    // Thrown before the version is read, so a bad type is reported even when the
                    // version is also bad.
                    throw new BadQRCodeTypeException("Unsupported QR Code type: " + codeType, codeType);
            }

            // parse version
            int versionInt;
            // Versions below 1 and non-numeric text are both rejected; valid but unknown versions
            // are reported separately below.
            if (!int.TryParse(version, out versionInt) || versionInt < 1)
            {
                throw new QRCodeParseException("Bad version: " + version);
            }

            // parse QR Code
            switch (parsedCodeType)
            {
                case QRCodeTypes.Document:
                    // Each supported version keeps its own parser, so dropping a version only
                    // removes its branch here.
                    if (versionInt == 1)
                    {
                        return parseDocumentQRCodeV1(endpoint, unparsedArguments);
                    }
                    else if (versionInt == 2)
                    {
                        return parseDocumentQRCodeV2(endpoint, unparsedArguments);
                    }
                    else
                    {
                        throw new QRCodeTypeVersionNotSupportedException($"Document QR Code version not supported: {versionInt}", QRCodeTypes.Document, versionInt);
                    }


                case QRCodeTypes.TravelPermitCertificate:
                    if (versionInt == 1)
                    {
                        return parseTravelPermitCertificateQRCode(endpoint, unparsedArguments);
                    }
                    else
                    {
                        throw new QRCodeTypeVersionNotSupportedException($"Travel permit certificate QR Code version not supported: {versionInt}", QRCodeTypes.TravelPermitCertificate, versionInt);
                    }

                // Reached only if a type is added to the switch above but not here.
                default:
                    throw new NotSupportedException($"Unsupported type: {parsedCodeType}");
            }
        }


        /// <summary>
        /// QR Code URL structure version 1 for <see cref="QRCodeTypes.Document"/>
        /// </summary>
        /// <param name="apiEndpoint">Parsed API Endpoint alias</param>
        /// <param name="arguments">Unparsed remaining arguments on the URL</param>
        /// <returns>Decoded QR Code data</returns>
        /// <exception cref="QRCodeParseException">Thrown if the QR Code cannot be parsed</exception>
        private DocumentQRCodeData parseDocumentQRCodeV1(Uri apiEndpoint, List<string> arguments)
        {
            // Version 1 form is /qr/1/{id}: exactly one argument.
            if (arguments.Count != 1)
            {
                throw new QRCodeParseException($"Bad argument count: {arguments.Count} (expected 1)");
            }

            var id = default(Guid);
            if (!Guid.TryParse(arguments[0], out id))
            {
                throw new QRCodeParseException($"Bad signature ID: {arguments[0]}");
            }

            return new DocumentQRCodeData(apiEndpoint, default(DocumentType), id);
        }


        /// <summary>
        /// QR Code URL structure version 2 for <see cref="QRCodeTypes.Document"/>
        /// </summary>
        /// <param name="apiEndpoint">Parsed API Endpoint alias</param>
        /// <param name="arguments">Unparsed remaining arguments on the URL</param>
        /// <returns>Decoded QR Code data</returns>
        /// <exception cref="QRCodeParseException">Thrown if the QR Code cannot be parsed</exception>
        private DocumentQRCodeData parseDocumentQRCodeV2(Uri apiEndpoint, List<string> arguments)
        {
            // Version 2 form is /qr/2/{marker}/{id}, e.g. /qr/2/P/{guid}.
            if (arguments.Count != 2)
            {
                throw new QRCodeParseException($"Bad argument count: {arguments.Count} (expected 2)");
            }

            // parse document type
            var parsedType = default(DocumentType);
            try
            {
                parsedType = DocumentQRCodeData.ParseDocumentTypeMarker(arguments[0]);
            }
            catch (FormatException e)
            {
                // Rewrapped so TryParse, which only catches QRCodeParseException, returns false
                // instead of throwing.
                throw new QRCodeParseException(e.Message);
            }

            // parse document ID
            var parsedId = default(Guid);
            if (!Guid.TryParse(arguments[1], out parsedId))
            {
                throw new QRCodeParseException("Bad signature ID: " + arguments[1]);
            }

            return new DocumentQRCodeData(apiEndpoint, parsedType, parsedId);
        }


        /// <summary>
        /// QR Code URL structure version 1 for <see cref="QRCodeTypes.TravelPermitCertificate"/>
        /// </summary>
        /// <param name="apiEndpoint">Parsed API Endpoint alias</param>
        /// <param name="arguments">Unparsed remaining arguments on the URL</param>
        /// <returns>Decoded QR Code data</returns>
        /// <exception cref="QRCodeParseException">Thrown if the QR Code cannot be parsed</exception>
        private TravelPermitCertificateQRCodeData parseTravelPermitCertificateQRCode(Uri apiEndpoint, List<string> arguments)
        {
            // Remaining segments are rejoined with '/', e.g. ["AB","12"] gives "AB/12"; no
            // argument count is enforced.
            return new TravelPermitCertificateQRCodeData(apiEndpoint, string.Join("/", arguments));
        }


        /// <summary>
        /// Tries to parse a decoded URL
        /// </summary>
        /// <param name="code">Decoded QR Code URL</param>
        /// <param name="data"></param>
        /// <returns>True if the code was successfully parsed, otherwise false</returns>
        public bool TryParse(string code, out QRCodeData data)
        {
            try
            {
                data = Parse(code);
                return true;
            }
            catch (QRCodeParseException)
            {
                data = default(QRCodeData);
                return false;
            }
        }
    }
}
