using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
/// Thrown when a segment is received with an unexpected number.
/// </summary>
public class BioEnrollmentBatchUploadSegmentOutOfOrderException(string message) : Exception(message);

/// <summary>
/// Receives a biometric enrollment batch upload (a ZIP file sent in segments, each one
/// encrypted on the server and stored in the blob storage).
/// <para>
/// The upload is driven by the <see cref="BioEnrollmentBatchUploadTicket"/> returned
/// by <see cref="StartAsync"/>: each segment request must present the ticket received
/// in the previous step, so the segments are enforced to arrive in sequence.
/// </para>
/// </summary>
public class BioEnrollmentBatchUploadService (
    ILogger<BioEnrollmentBatchUploadService>    logger
    , IDataProtectionProvider                   dataProtectionProvider
    , BlobStorage                               blobStorage
    , EncryptedStreamService                    encryptedStreamService
    , RequestContext                            requestContext
    , ITimeProvider                             timeProvider
    , IOptions<BioConfig>                       bioConfig
    , BlobStorageProviderInfo                   blobStorageProviderInfo
    , IOptions<GeneralConfig>                   engineGeneralConfig
    , IOptions<AppGeneralConfig>                appGeneralConfig
) {
    /// <summary>The HTTP header carrying the upload ticket.</summary>
    public const string TicketHeader = "X-Upload-Ticket";

    /// <summary>The name of the parameter carrying the upload ticket outside the HTTP headers.</summary>
    public const string UploadTicketParameter = "uploadTicket";

    /// <summary>The HTTP header declaring which segment of the file the request body holds, e.g.: bytes 419430400-838860799/41541866172.</summary>
    public const string ContentRangeHeader = "Content-Range";

    /// <summary>The name of the parameter referencing the request body.</summary>
    public const string BodyParameter = "body";

    /// <summary>
    /// Created lazily with a purpose string of its own, so tickets cannot be read by protectors for
    /// other purposes and vice versa.
    /// </summary>
    private readonly Lazy<IDataProtector> ticketProtector = new(() => dataProtectionProvider.CreateProtector(DataProtectionPurposes.BioEnrollmentBatchUploadTicket));

    /// <summary>
    /// Starts a batch upload: reserves a blob transfer and returns the upload ticket.
    /// </summary>
    public async Task<StartBioEnrollmentBatchUploadResponse> StartAsync(StartBioEnrollmentBatchUploadRequest request) {
        // A subscription is required because the ticket records the caller's subscription id, read
        // below without a null check.
        requestContext.EnsureNormalSubscriptionSpecified();

        if (request.FileLength <= 0) {
            throw invalid(nameof(request.FileLength), "The file length must be greater than zero");
        }

        validateFile(request.FileName, request.ContentType, request.FileLength);

        var segmentLength = blobStorage.SegmentLength;

        // Each segment is sent in a single request, so it must fit within the maximum request body size
        var maxRequestBodySize = appGeneralConfig.Value.MaxRequestBodySize;
        // Checked before any blob transfer is reserved, so a misconfiguration fails without
        // leaving a started upload behind.
        if (segmentLength > maxRequestBodySize) {
            throw new InvalidOperationException($"General:MaxRequestBodySize ({maxRequestBodySize} bytes) is below the segment length of the configured blob storage ({segmentLength} bytes); enrollment batch uploads need at least {segmentLength} bytes");
        }

        // Ceiling division: a 1000-byte file with 400-byte segments gives (1000 + 399) / 400 = 3
        // segments, the last holding 200 bytes. FileLength is already known to be positive here,
        // so the count is at least 1.
        var segmentCount = (request.FileLength + segmentLength - 1) / segmentLength;
        // SegmentCount and segment numbers are carried as int, so a count past int.MaxValue could
        // not be represented in the ticket.
        if (segmentCount > int.MaxValue) {
            throw new ApiException(ErrorCodesV2.MaxFile, $"File too large: {request.FileLength} bytes");
        }

        // A fresh random blob name per upload keeps concurrent uploads from sharing a blob.
        var blobName = Guid.NewGuid();
        var blobTicket = await blobStorage.StartSegmentedUploadAsync(BlobStorageFolders.Uploads, blobName.ToString());

        var encryptionParameters = encryptedStreamService.CreateEncryptionParameters();

        var ticket = new BioEnrollmentBatchUploadTicket {
            BlobTicket                   = blobTicket,
            BlobName                     = blobName,
            ContentEncryptionKey         = encryptionParameters.ContentEncryptionKey,
            Nonce                        = encryptionParameters.Nonce,
            ProtectedContentEncryptionKey = encryptionParameters.ProtectedContentEncryptionKey,
            FileName                     = request.FileName,
            ContentType                  = request.ContentType,
            FileLength                   = request.FileLength,
            SegmentLength                = segmentLength,
            SegmentCount                 = (int) segmentCount,
            SubscriptionId               = requestContext.RequestSubscriptionDbId!.Value,
            DateCreatedUtc               = timeProvider.Now.UtcDateTime,
        };

        return new StartBioEnrollmentBatchUploadResponse {
            Ticket        = ProtectTicket(ticket),
            SegmentLength = ticket.SegmentLength,
            SegmentCount  = ticket.SegmentCount,
        };
    }

    /// <summary>
    /// Uploads a segment of the file.
    /// <para>
    /// The request must carry the upload ticket received in the previous step
    /// (<see cref="TicketHeader"/>), the content range being uploaded
    /// (<see cref="ContentRangeHeader"/>) and the segment <paramref name="body"/>.
    /// </para>
    /// </summary>
    public virtual async Task<BioEnrollmentBatchUploadSegmentResponse> UploadSegmentAsync(
        string protectedTicket,
        string contentRange,
        Stream body,
        CancellationToken ct = default
    ) {
        requestContext.EnsureNormalSubscriptionSpecified();

        var ticket = readTicket(protectedTicket, TicketHeader);

        if (!ContentRangeHeaderValue.TryParse(contentRange, out var contentRangeHeader) || contentRangeHeader.Unit != "bytes" || !contentRangeHeader.HasRange || !contentRangeHeader.HasLength) {
            throw invalid(ContentRangeHeader, "Expected a Content-Range header in the form: bytes <from>-<to>/<total>");
        }

        // The total must equal the length fixed at start, since segment offsets and the last
        // segment's size are derived from it.
        if (contentRangeHeader.Length != ticket.FileLength) {
            throw invalid(ContentRangeHeader, $"The total length {contentRangeHeader.Length} does not match the length the upload was started with ({ticket.FileLength})");
        }

        var from = contentRangeHeader.From!.Value;
        if (from % ticket.SegmentLength != 0 || from >= ticket.FileLength) {
            throw invalid(ContentRangeHeader, $"The range must start at a multiple of the segment length ({ticket.SegmentLength}) within the file");
        }

        // The remainder was checked to be zero and from is below FileLength, so this quotient is a
        // whole segment index below SegmentCount and fits in int.
        var segmentNumber = (int) (from / ticket.SegmentLength);
        // Only the segment the ticket names next is accepted; resending an older ticket's segment
        // or skipping ahead is refused before any bytes are read or stored.
        if (segmentNumber != ticket.NextSegment) {
            throw new BioEnrollmentBatchUploadSegmentOutOfOrderException($"Segment {segmentNumber} was sent, but the ticket expects segment {ticket.NextSegment}");
        }

        // Every segment is SegmentLength bytes except the last, which holds the remainder: with
        // FileLength 1000 and SegmentLength 400, segment 2 starting at 800 has 200 bytes.
        var segmentLength = (int) Math.Min((long) ticket.SegmentLength, ticket.FileLength - from);
        // Content-Range is inclusive at both ends, hence the + 1: bytes 800-999 declare 200 bytes.
        if (contentRangeHeader.To!.Value - from + 1 != segmentLength) {
            throw invalid(ContentRangeHeader, $"Segment {segmentNumber} must have {segmentLength} bytes");
        }

        var segment = await readSegmentAsync(body, segmentLength, ct);

        var encryptionParameters = EncryptedStreamService.GetEncryptionParameters(
            ticket.ContentEncryptionKey, ticket.Nonce, ticket.ProtectedContentEncryptionKey);

        // The first segment also carries the encryption header
        using var encrypted = new MemoryStream(segmentLength + (from == 0 ? encryptionParameters.Header.Length : 0));
        // The absolute offset is passed so each segment is encrypted as its own part of one
        // continuous stream under the single key and nonce kept in the ticket.
        await encryptedStreamService.EncryptSegmentAsync(encryptionParameters, from, new MemoryStream(segment), encrypted, ct);
        // Rewound so the blob upload reads the encrypted bytes from the start.
        encrypted.Position = 0;

        // The segment is stored before the ticket advances; if storing fails no new ticket is
        // issued and the client can resend the same segment with the same ticket.
        await blobStorage.UploadSegmentAsync(ticket.BlobTicket, segmentNumber, encrypted);

        // The ticket is advanced only after the segment is stored, and the returned ticket is the
        // one the client must present for the next segment.
        ticket.RecordNextSegmentReceived();

        return new BioEnrollmentBatchUploadSegmentResponse {
            Ticket        = ProtectTicket(ticket),
            SegmentNumber = segmentNumber,
            BytesReceived = ticket.BytesReceived,
            Completed     = ticket.Completed,
        };
    }

    /// <summary>
    /// Reads an upload ticket referencing a completed batch upload.
    /// </summary>
    public BioEnrollmentBatchUploadTicket ReadCompletedTicket(string protectedTicket) {
        requestContext.EnsureNormalSubscriptionSpecified();

        var ticket = readTicket(protectedTicket, UploadTicketParameter);

        // Any ticket that validates but has not seen all segments is refused, so a batch is never
        // built from a partial file.
        if (!ticket.Completed) {
            throw invalid(UploadTicketParameter, $"The upload is not complete: {ticket.NextSegment} of {ticket.SegmentCount} segments received");
        }

        // Limits are checked again at completion because the configuration may have changed while
        // the upload ran.
        validateFile(ticket.FileName, ticket.ContentType, ticket.FileLength);

        return ticket;
    }

    /// <summary>
    /// Error to be issued when the upload-ticket references a blob transfer that was
    /// already used.
    /// </summary>
    public static ModelValidationException UploadAlreadyUsed(Exception? innerException = null) =>
        invalid(UploadTicketParameter, "Upload already used: a batch was already created with this upload", innerException);

    /// <summary>
    /// Protects the given upload ticket so it can be safely transported to the client.
    /// </summary>
    public string ProtectTicket(BioEnrollmentBatchUploadTicket ticket) =>
        ticketProtector.Value.Protect(ticket.Serialize());

    /// <summary>
    /// Unprotects an upload ticket.
    /// </summary>
    public BioEnrollmentBatchUploadTicket UnprotectTicket(string protectedTicket) =>
        BioEnrollmentBatchUploadTicket.Deserialize(ticketProtector.Value.Unprotect(protectedTicket));

    /// <summary>
    /// Unprotects and validates an upload ticket.
    /// </summary>
    private BioEnrollmentBatchUploadTicket readTicket(string protectedTicket, string parameter) {
        if (string.IsNullOrEmpty(protectedTicket)) {
            throw invalid(parameter, "The upload ticket is required");
        }

        BioEnrollmentBatchUploadTicket ticket;
        try {
            // A ticket whose payload deserializes to null is treated like any other unreadable
            // ticket.
            ticket = UnprotectTicket(protectedTicket) ?? throw new InvalidDataException("The upload ticket is empty");
            ticket.Validate();
        } catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or JsonException or FormatException or InvalidDataException) {
            logger.LogWarning(ex, "Refused an enrollment batch upload ticket that could not be read (subscription {SubscriptionId}, {ExceptionType})", requestContext.RequestSubscriptionDbId, ex.GetType().Name);
            throw invalid(parameter, "Invalid upload ticket", ex);
        }

        // Tickets are bound to the subscription that started the upload, so one subscription
        // cannot continue or complete another's upload.
        if (ticket.SubscriptionId != requestContext.RequestSubscriptionDbId) {
            throw invalid(parameter, "The upload ticket was issued to another subscription");
        }

        // The lifetime runs from the start of the upload, not from the latest segment, so a whole
        // upload must finish within it.
        if (timeProvider.Now.UtcDateTime >= ticket.DateCreatedUtc + bioConfig.Value.EnrollmentBatch.UploadTicketLifetime) {
            throw invalid(parameter, "Upload ticket expired, restart the upload");
        }

        return ticket;
    }

    /// <summary>
    /// Validates the type, name and length of the uploaded file.
    /// "General:MaxRequestBodySize" is irrelevant for a ticket: segmented uploads can be larger.
    /// </summary>
    private void validateFile(string? fileName, string? contentType, long fileLength) {
        if (contentType != "application/zip" && contentType != "application/x-zip-compressed") {
            throw new ApiException(ErrorCodesV2.MimeTypeMustBeZip, "Batch enrollment only supports ZIP files. (MimeType: application/zip)");
        }

        // A null or empty name is allowed; only names longer than 200 characters are refused.
        if (!string.IsNullOrEmpty(fileName) && fileName.Length > 200) {
            throw new ApiException(ErrorCodesV2.FileNameTooLong, $"File name is too long. Max length: {200}");
        }

        var maxFileSize = engineGeneralConfig.Value.MaxFileSize;
        if (fileLength > maxFileSize) {
            throw new ApiException(ErrorCodesV2.MaxFile, $"File too large: {fileLength} bytes. Limit (General:MaxFileSize): {maxFileSize} bytes");
        }

        var maxFileLengthOnInMemoryStorage = bioConfig.Value.EnrollmentBatch.MaxFileLengthOnInMemoryStorage;
        // A limit of zero or less disables this check; it applies only when the storage provider
        // loads whole blobs into memory.
        if (maxFileLengthOnInMemoryStorage > 0 && fileLength > maxFileLengthOnInMemoryStorage && blobStorageProviderInfo.LoadsWholeBlobsInMemory) {
            throw new ApiException(ErrorCodesV2.MaxFile, $"File too large: {fileLength} bytes. The configured blob storage loads whole files into memory; limit: {maxFileLengthOnInMemoryStorage} bytes");
        }
    }

    /// <summary>
    /// Reads the segment sent in the request body, which must hold exactly
    /// the number of bytes declared by the Content-Range header.
    /// </summary>
    private static async Task<byte[]> readSegmentAsync(Stream body, int segmentLength, CancellationToken ct) {
        // The buffer is sized from the ticket, never from the client's body, so one segment costs
        // at most SegmentLength bytes of memory.
        var buffer = new byte[segmentLength];

        // ReadAtLeastAsync keeps reading across partial network reads until the buffer is full or
        // the body ends, so a short read means the body really is shorter.
        var bytesRead = await body.ReadAtLeastAsync(buffer, segmentLength, throwOnEndOfStream: false, ct);
        if (bytesRead < segmentLength) {
            throw invalid(BodyParameter, $"The request body has {bytesRead} bytes, but the Content-Range declares {segmentLength}");
        }

        // Refuse any extra body
        var extraByte = new byte[1];
        // One extra byte is enough to tell that the body runs past the declared range; a positive
        // count means the client sent more than it declared.
        var readBack = await body.ReadAsync(extraByte, ct);
        if (readBack > 0) {
            throw invalid(BodyParameter, $"The request body has more bytes than the Content-Range declares ({segmentLength})");
        }

        return buffer;
    }

    /// <summary>
    /// Builds a validation error for the given parameter.
    /// </summary>
    private static ModelValidationException invalid(string key, string message, Exception? innerException = null) =>
        new(new Dictionary<string, List<string>> {
            [key] = new(1) { message }
        }, innerException);
}
