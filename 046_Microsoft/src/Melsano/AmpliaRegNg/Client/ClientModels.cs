/*
 * Models that the registration-authority client takes as call options and hands back as results. A
 * file is given either by an earlier upload id or as bytes or a disk path, and FileReference opens
 * whichever content is present. Each result class copies the site's success flag and failure
 * reason, and turns relative waits into absolute times by adding them to an ITimeProvider's Now
 * when the result is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.RestClient;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Client
{
    /// <summary>
    /// An error answered by the site, with the site's error code.
    /// </summary>
    public class AmpliaRegException : RestException
    {
        public string CodeStr { get; private set; }
        public ErrorCodes Code { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The base message is built from the model, so code "E1" with message "not found" gives
        /// "Amplia Reg API error E1: not found"; a null errorModel throws before the base
        /// constructor runs.
        /// </summary>
        public AmpliaRegException(HttpMethod verb, Uri uri, ErrorModel errorModel)
            : base($"Amplia Reg API error {errorModel.CodeStr}: {errorModel.Message}", verb, uri)
        {
            CodeStr = errorModel.CodeStr;
            Code = errorModel.Code;
            ErrorMessage = errorModel.Message;
        }
    }

    /// <summary>
    /// A file to send with a request: one uploaded before (UploadId) or content to upload now.
    /// </summary>
    public class FileReference
    {
        public Guid? UploadId { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        public byte[] Content { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Content wins over Path: a non-null byte array is wrapped in a read-only MemoryStream,
        /// otherwise the file at Path is opened, so with both null File.OpenRead throws. The work
        /// is synchronous, and the caller must dispose the stream.
        /// </summary>
        public Task<Stream> OpenReadAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<Stream>(Content != null ? new MemoryStream(Content, false) : File.OpenRead(Path));
    }

    public class HolderFileReference
    {
        public FileReference File { get; set; }
        public HolderFileTypes Type { get; set; }
    }

    /// <summary>
    /// Unlike HolderFileReference, Type is free text and Subtype and DocumentPart are optional;
    /// this is the shape used by CreatePreApprovedOrderOptions2 and AddHolderFilesAsync.
    /// </summary>
    public class HolderFileReference2
    {
        public FileReference File { get; set; }
        public string Type { get; set; }
        public HolderFileSubtypes? Subtype { get; set; }
        public DocumentParts? DocumentPart { get; set; }
    }

    /// <summary>
    /// Fields shared by both option shapes, whose subclasses differ only in the element type of
    /// HolderFiles.
    /// </summary>
    public abstract class CreatePreApprovedOrderBaseOptions<TParams> where TParams : CreatePreApprovedOrderParameters
    {
        public Guid? RegistrationAuthorityId { get; set; }
        public string Number { get; set; }
        public CertificateTypeReference CertificateType { get; set; }
        public HolderTypeReference HolderType { get; set; }
        public PeriodModel Validity { get; set; }
        public Api.Contact.ContactData Contact { get; set; }
        public TParams Parameters { get; set; }
        public bool NotifySubject { get; set; }
        public string Csr { get; set; }
        public string CsrFileName { get; set; }
    }

    public class CreatePreApprovedOrderOptions<TParams> : CreatePreApprovedOrderBaseOptions<TParams> where TParams : CreatePreApprovedOrderParameters
    {
        public List<HolderFileReference> HolderFiles { get; set; }
    }

    public class CreatePreApprovedOrderOptions2<TParams> : CreatePreApprovedOrderBaseOptions<TParams> where TParams : CreatePreApprovedOrderParameters
    {
        public List<HolderFileReference2> HolderFiles { get; set; }
    }

    /// <summary>
    /// The site's answer with its relative expiry turned into a date on the client's clock.
    /// </summary>
    public class PrepareCertificateIssuingResult
    {
        public bool Success { get; private set; }
        public PrepareCertificateIssuingFailures? Failure { get; private set; }
        public PrepareCertificateIssuingResponse Response { get; private set; }
        public DateTimeOffset? ExpiresOn { get; private set; }
        public DateTimeOffset? UnlocksOn { get; private set; }

        /// <summary>
        /// The times are fixed when the result is built, so a kept result still shows the original
        /// deadline; ExpiresIn 300 with Now at 10:00:00 gives ExpiresOn 10:05:00, and a null at any
        /// step leaves that time null.
        /// </summary>
        internal PrepareCertificateIssuingResult(PrepareCertificateIssuingResponse response, ITimeProvider timeProvider)
        {
            Success = response.Success;
            Failure = response.Failure;
            Response = response;
            ExpiresOn = response.ExpiresIn.HasValue ? timeProvider.Now.AddSeconds(response.ExpiresIn.Value) : null;
            // The site gives the lock's remaining time in milliseconds (006 ModelConverter).
            UnlocksOn = response.AuthenticationResult?.LockState?.UnlocksIn is int unlocksIn ? timeProvider.Now.AddMilliseconds(unlocksIn) : null;
        }
    }

    public class PrepareCertificateIssuingResult2 : PrepareCertificateIssuingResult
    {
        /// <summary>
        /// Hides the base Response with the richer type; both hold the same object, so a caller
        /// using the base type still sees it as PrepareCertificateIssuingResponse.
        /// </summary>
        public new PrepareCertificateIssuingResponse2 Response { get; private set; }

        internal PrepareCertificateIssuingResult2(PrepareCertificateIssuingResponse2 response, ITimeProvider timeProvider) : base(response, timeProvider)
        {
            Response = response;
        }
    }

    public class StartCertificateIssuingResult
    {
        public bool Success { get; private set; }
        public StartCertificateIssuingFailures? Failure { get; private set; }
        public StartCertificateIssuingResponse Response { get; private set; }
        public DateTimeOffset ExpiresOn { get; private set; }

        internal StartCertificateIssuingResult(StartCertificateIssuingResponse response, ITimeProvider timeProvider)
        {
            Success = response.Success;
            Failure = response.Failure;
            Response = response;
            // ExpiresIn is not nullable here, so ExpiresOn is always set, and an ExpiresIn of 0
            // gives Now itself.
            ExpiresOn = timeProvider.Now.AddSeconds(response.ExpiresIn);
        }
    }

    public class SendCertificateIssueInstructionsResult
    {
        public bool Success { get; private set; }
        public SendCertificateIssueInstructionsFailures? Failure { get; private set; }
        /// <summary>When the instructions may be sent again, if the site said.</summary>
        public DateTimeOffset? CanResendOn { get; private set; }

        internal SendCertificateIssueInstructionsResult(SendCertificateIssueInstructionsResponse response, ITimeProvider timeProvider)
        {
            Success = response.Success;
            Failure = response.Failure;
            // CanResendIn 60 gives a time one minute after the result was built; null leaves
            // CanResendOn null.
            CanResendOn = response.CanResendIn.HasValue ? timeProvider.Now.AddSeconds(response.CanResendIn.Value) : null;
        }
    }

    internal class SystemTimeProvider : ITimeProvider
    {
        /// <summary>
        /// Reads the machine's local time and offset on each access, so computed times follow any
        /// change to the system clock.
        /// </summary>
        public DateTimeOffset Now => DateTimeOffset.Now;
    }
}
