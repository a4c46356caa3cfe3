using System.Data.Common;
using System.Net;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.FaceTec.Client;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

public static class BioEnrollmentBatchFailures
{
    /// <summary>
    /// Builds the failure record for one entry. An explicit failure or details win over what is
    /// derived from the exception; only an ApiException supplies an error code, so any other
    /// exception maps to UnknownError.
    /// </summary>
    public static BioEnrollmentBatchEntryFailure Create(Guid entryId,
        BioEnrollmentBatchEntryFailures? failure = null,
        Exception? fromException = null,
        string? details = null)
    {
        var apiException = fromException as ApiException;

        return new BioEnrollmentBatchEntryFailure
        {
            EntryId = entryId,
            Failure = failure ?? fromErrorCode(apiException?.ErrorCode),
            ErrorCode = apiException?.ErrorCode,
            Details = details ?? fromException?.Message?.Crop(1024)
        };
    }

    private static BioEnrollmentBatchEntryFailures fromErrorCode(ErrorCodesV2? errorCode)
    {
        // Only one API error code has a specific per-entry failure; every other code, and a null
        // one, falls back to UnknownError.
        return errorCode switch
        {
            ErrorCodesV2.AmpliaSubjectIdentifierAlreadyUsed =>
                BioEnrollmentBatchEntryFailures.SubjectIdentifierAlreadyEnrolled,
            _ => BioEnrollmentBatchEntryFailures.UnknownError
        };
    }

    // The per-entry failures recorded while the batch's input is loaded, before any entry is processed.
    public static readonly IReadOnlyList<BioEnrollmentBatchEntryFailures> LoadPhaseFailures =
    [
        BioEnrollmentBatchEntryFailures.PathTooLong, BioEnrollmentBatchEntryFailures.SubjectIdentifierExtractionFailed,
        BioEnrollmentBatchEntryFailures.SubjectIdentifierTooLong, BioEnrollmentBatchEntryFailures.UnsupportedContentType,
        BioEnrollmentBatchEntryFailures.FileTooLarge, BioEnrollmentBatchEntryFailures.SupersededByNewerEntry
    ];

    /// <summary>
    ///     Returns true if the <paramref name="ex" /> is a failure of a dependency that may succeed if retried.
    ///     Unexpected exceptions are not treated as transient.
    /// </summary>
    public static bool IsTransient(Exception? ex)
    {
        // Arm order matters: the TooManyRequests ApiException is matched before the catch-all, and
        // DbUpdateException must precede DbException-free arms so the wrapped cause is inspected
        // instead of defaulting to false.
        return ex switch
        {
            // Our API itself is overloaded.
            ApiException { ErrorCode: ErrorCodesV2.TooManyRequests } => true,

            // Network-level API failures, local storage contention/I/O races, timeouts and cancellations.
            FaceTecApiUnreachableException => true,
            FaceTecProcessingErrorException => true,
            FaceTecApiException f
                => f.StatusCode.HasValue
                    ? isTransientStatus(f.StatusCode.Value)
                    : isTransientFaceTecFailure(f.InnerException),
            BioEnrollmentBatchStorageException => true,
            BioEnrollmentBatchEntryTimeoutException => true,
            HttpRequestException => true,
            IOException => true,
            TimeoutException => true,
            TaskCanceledException => true,

            // EF Core wraps the underlying failure: the inner exception decides.
            DbUpdateException dbUpdate => IsTransient(dbUpdate.InnerException),

            // Temporary failures of the database itself: connection, timeout or lock contention.
            DbException dbException => dbException.IsTransient,

            _ => false
        };
    }

    /// <summary>
    /// A JsonException inside a FaceTec failure without a status is treated as transient, unlike in
    /// IsSystemic where a JsonSerializationException marks the whole batch.
    /// </summary>
    private static bool isTransientFaceTecFailure(Exception? inner)
        => inner is JsonException || IsTransient(inner);

    // Failures that mean the batch cannot be trusted to complete at all. Per-entry messages
    // already in the batch are kept - the operator keeps the partial result file - and the batch
    // does not auto-resume.
    public static bool IsSystemic(Exception ex)
    {
        // A failure can be both transient and systemic (TooManyRequests, unreachable, 401, 403,
        // 5xx); callers must decide which test wins.
        return ex switch
        {
            // Our API refuses the requests - every entry would fail the same way.
            ApiException { ErrorCode: ErrorCodesV2.TooManyRequests } => true,

            // The FaceTec server cannot be reached at all.
            FaceTecApiUnreachableException => true,
            FaceTecApiException { StatusCode: { } status }
                => status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden
                    || (int)status >= 500, // It may be transient server (maintenance in progress).
            // A response without a status came back unreadable - the API contract changed for every entry.
            FaceTecApiException { InnerException: JsonSerializationException } => true,

            _ => false
        };
    }

    /// <summary>
    /// 401 and 403 count as transient here, so a FaceTec call failing with them may be retried even
    /// though IsSystemic also stops the batch for them.
    /// </summary>
    private static bool isTransientStatus(HttpStatusCode status)
    {
        return status is HttpStatusCode.Unauthorized
                   or HttpStatusCode.Forbidden
                   or HttpStatusCode.RequestTimeout
                   or HttpStatusCode.TooManyRequests
               || (int)status >= 500;
    }

    // Failures that will happen again deterministically, but are not systemic to the whole batch.
    public static bool IsDeterministicRunFailure(Exception ex)
    {
        // An empty AggregateException falls to the default arm and is not deterministic, since All
        // over no items would otherwise return true.
        return ex switch
        {
            BioEnrollmentBatchCorruptFileException => true,
            InvalidDataException => true,

            // Only when every failure agrees: a mix of causes must not delete a file that might be valid
            AggregateException { InnerExceptions: { Count: > 0 } inner } => inner.All(IsDeterministicRunFailure),

            _ => false
        };
    }

    // Transient database failures - deadlock victim, lock timeout or a dropped connection - that the
    // database itself reports as retryable. They say nothing about the entry's data, so the attempt is
    // redone rather than recorded as a failure.
    public static bool IsRetryableDatabaseError(Exception? ex)
    {
        // SQL Server numbers 1205 and 4891 are accepted even if the provider does not flag them as
        // transient; other DbExceptions rely on IsTransient.
        return ex switch
        {
            SqlException { Number: 1205 or 4891 } => true,
            DbUpdateException dbUpdate => IsRetryableDatabaseError(dbUpdate.InnerException),
            InvalidOperationException { InnerException: DbException or DbUpdateException } invalid
                => IsRetryableDatabaseError(invalid.InnerException),
            DbException dbException => dbException.IsTransient,
            _ => false
        };
    }

    // Re-runs operation on a retryable database error, after a short delay. Every write that drives a
    // transition retries through it, so that a deadlock or lock timeout never costs an attempt.
    public static async Task<T> RetryDatabaseAsync<T>(Func<Task<T>> operation, ILogger logger, string what,
        int maxAttempts = 4, CancellationToken ct = default)
    {
        // With the default of 4, the operation runs at most four times, waiting 200, 400 and 600
        // ms between attempts; the last failure, or any non-retryable one, propagates unchanged.
        for (var attempt = 1;; attempt++)
        {
            try
            {
                return await operation();
            }
            catch (Exception ex) when (attempt < maxAttempts && IsRetryableDatabaseError(ex))
            {
                logger.LogWarning(ex, "{Operation} failed with a retryable database error (attempt {Attempt}); retrying",
                    what, attempt);
                // Cancelling ct during the delay throws instead of attempting again.
                await Task.Delay(TimeSpan.FromMilliseconds(200 * attempt), ct);
            }
        }
    }
}
