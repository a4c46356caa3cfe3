using System;
using System.Linq;

namespace FendaVan.Servicos.Api.QRCodes
{
    /// <summary>
    /// Exception that is thrown when a QR Code cannot be parsed
    /// </summary>
    public class QRCodeParseException : FormatException
    {
        /// <summary>
        /// Base of all parse failures, so callers can catch one type; deriving from FormatException
        /// lets existing format handlers catch it too.
        /// </summary>
        public QRCodeParseException(string message) : base(message)
        {
        }
    }


    /// <summary>
    /// QR Code doesn't parse the expected form
    /// </summary>
    public class UnrecognizedQRCodeException : QRCodeParseException
    {
        public UnrecognizedQRCodeException(string message) : base(message)
        {
        }
    }


    /// <summary>
    /// QR Code has garbled type marker
    /// </summary>
    public class BadQRCodeTypeException : QRCodeParseException
    {
        public string Type { get; private set; }

        /// <summary>
        /// The unrecognized marker text is kept in Type so callers can report it.
        /// </summary>
        public BadQRCodeTypeException(string message, string type) : base(message)
        {
            Type = type;
        }
    }


    /// <summary>
    /// QR Code has a valid type, but the version wasn't recognized by this parser
    /// </summary>
    public class QRCodeTypeVersionNotSupportedException : QRCodeParseException
    {
        public QRCodeTypes QRCodeType { get; private set; }
        public int Version { get; private set; }

        /// <summary>
        /// Carries the recognized type and version so callers can tell "old app, newer code" apart
        /// from a malformed code.
        /// </summary>
        public QRCodeTypeVersionNotSupportedException(string message, QRCodeTypes codeType, int version) : base(message)
        {
            QRCodeType = codeType;
            Version = version;
        }
    }


    /// <summary>
    /// Base type for decorded QR Codes
    /// </summary>
    public abstract class QRCodeData
    {
        /// <summary>
        /// Lets callers switch on the kind of code without type checks on the subclass.
        /// </summary>
        public abstract QRCodeTypes QRCodeType { get; }

        /// <summary>
        /// The endpoint the QR Code is refering to
        /// </summary>
        public Uri Endpoint { get; private set; }

        /// <summary>
        /// The endpoint is the resolved API URI, not the alias host found in the code.
        /// </summary>
        public QRCodeData(Uri apiEndpoint)
        {
            Endpoint = apiEndpoint;
        }
    }


    /// <summary>
    /// QR Code referring to a document
    /// </summary>
    public class DocumentQRCodeData : QRCodeData
    {
        public override QRCodeTypes QRCodeType => QRCodeTypes.Document;

        /// <summary>
        /// The type of the document QR Code refers to
        /// </summary>
        public DocumentType DocumentType { get; private set; }

        /// <summary>
        /// The ID of the document this QR Code refer to
        /// </summary>
        public Guid DocumentId { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentQRCodeData"/> class
        /// </summary>
        /// <param name="apiEndpoint">API endpoint the QR Code refers</param>
        /// <param name="documentType">Document type the QR Code refers</param>
        /// <param name="documentId">Document ID the QR Code refers</param>
        public DocumentQRCodeData(Uri apiEndpoint, DocumentType documentType, Guid documentId) : base(apiEndpoint)
        {
            DocumentType = documentType;
            DocumentId = documentId;
        }


        /// <summary>
        /// Gets the URL segment marker used for a particular document type
        /// </summary>
        /// <param name="docType">Document type</param>
        /// <returns>Document type URL segment marker</returns>
        public static string GetDocumentTypeMarker(DocumentType docType)
        {
            string marker;

            switch (docType)
            {
                case DocumentType.Escritura: marker = "E"; break;
                case DocumentType.Procuracao: marker = "P"; break;
                case DocumentType.TravelPermit: marker = "TP"; break;

                // Types without a marker cannot be put into a QR Code URL.
                default: throw new NotSupportedException($"Document type not supported: {docType}");
            }

            return marker;
        }


        /// <summary>
        /// Parses a document type marker from a URL segment
        /// </summary>
        /// <param name="marker">Document type URL segment marker</param>
        /// <returns>Document type</returns>
        public static DocumentType ParseDocumentTypeMarker(string marker)
        {
            DocumentType type;

            switch (marker.ToUpper())
            {
                case "E": type = DocumentType.Escritura; break;
                case "P": type = DocumentType.Procuracao; break;
                case "TP": type = DocumentType.TravelPermit; break;

                // FormatException is what the version 2 parser catches and rewraps as a
                // QRCodeParseException.
                default: throw new FormatException($"Urecognized document type marker: '{marker}'");
            }

            return type;
        }
    }


    /// <summary>
    /// QR Code referring to a travel permit certificate
    /// </summary>
    public class TravelPermitCertificateQRCodeData : QRCodeData
    {
        public override QRCodeTypes QRCodeType => QRCodeTypes.TravelPermitCertificate;

        /// <summary>
        /// The permit code of the travel permit this QR Code refers to
        /// </summary>
        public string PermitCode { get; private set; }

        /// <summary>
        /// The permit code may hold '/' characters, since the parser joins every remaining segment
        /// into it.
        /// </summary>
        public TravelPermitCertificateQRCodeData(Uri apiEndpoint, string permitCode) : base(apiEndpoint)
        {
            PermitCode = permitCode;
        }
    }
}
