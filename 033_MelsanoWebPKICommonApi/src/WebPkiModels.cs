/*
 * Shared models for validation output, signature details, timestamp and token descriptions, plus
 * the API's exception type. Validation results form a tree: each ValidationItemModel can hold its
 * own ValidationResultsModel, whose lists hold further items. WebPkiException carries an
 * ErrorCodes value next to the message, and SensitiveInformationException fills in its
 * UserMessage.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Melsano.Pki;
using Melsano.Pki.Stores;

namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// One check result; InnerValidationResults nests the results of a sub-validation, so consumers
    /// must walk it recursively.
    /// </summary>
    public class ValidationItemModel
    {
        public ValidationItemTypes Type { get; set; }

        public string Message { get; set; }

        public string Detail { get; set; }

        public ValidationResultsModel InnerValidationResults { get; set; }

        public ValidationItemModel()
        {
        }
    }

    /// <summary>
    /// All three lists start as null because the constructor sets nothing, so readers must
    /// null-check each one.
    /// </summary>
    public class ValidationResultsModel
    {
        public List<ValidationItemModel> PassedChecks { get; set; }

        public List<ValidationItemModel> Errors { get; set; }

        public List<ValidationItemModel> Warnings { get; set; }

        public ValidationResultsModel()
        { }
    }

    public class SignatureInfo
    {
        public CertificateModel SignerCertificate { get; set; }

        /// <summary>
        /// Nullable, because a signature can carry no signing time.
        /// </summary>
        public DateTimeOffset? SigningTime { get; set; }

        public DigestModel MessageDigest { get; set; }

        public FileModel File { get; set; }

        /// <summary>
        /// Byte array 
        /// </summary>
        public Byte[] Content { get; set; }

        public SignatureInfo()
        {
        }
    }

    public class WebPkiException : Exception
    {
        /// <summary>
        /// Takes ErrorCodes.Undefined when the caller passes no code.
        /// </summary>
        public ErrorCodes Code { get; set; }

        /// <summary>
        /// Neither constructor sets this; it stays null until a subclass or a caller assigns it.
        /// </summary>
        public string UserMessage { get; set; }

        public WebPkiException(string message, ErrorCodes code = ErrorCodes.Undefined) : base(message)
        {
            Code = code;
        }

        public WebPkiException(string message, Exception innerException, ErrorCodes code = ErrorCodes.Undefined) : base(message, innerException)
        {
            Code = code;
        }
    }

    public class TimestampRequesterModel
    {
        public string Url { get; set; }

        public AuthenticationModel Authentication { get; set; }

        public TimestampRequesterModel()
        {
        }
    }

    public class TokenModel
    {

        public string SlotDescription { get; set; }

        public string SlotManufacturer { get; set; }

        public string Label { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public bool Initialized { get; set; }

        public MechanismsModel Mechanisms { get; set; }

        public string Pkcs11Module { get; set; }

        public TokenModel()
        {
        }
    }

    /// <summary>
    /// Holds a URL, inline bytes or both, with MimeType describing the content; nothing here checks
    /// which of them is set.
    /// </summary>
    public class ResourceContentOrReference
    {
        public string Url { get; set; }

        public byte[] Content { get; set; }

        public string MimeType { get; set; }

        public ResourceContentOrReference()
        {
        }
    }
}
