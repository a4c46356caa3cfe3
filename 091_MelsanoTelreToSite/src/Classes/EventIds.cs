/*
 * Declares the site's logging event ids, one static readonly EventId per kind of message, numbered
 * 1000 through 1033 with no gaps and no repeats. Each id takes its name from nameof on its own
 * field, so renaming a field changes the event name seen in log output while the number stays the
 * same. EventId is a struct, so these cannot be const and cannot be used where a compile-time
 * constant is required, such as an attribute argument.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Classes;

/// <summary>
/// Event ids of the site's log messages, one per kind of message (numbered from 1000 so they stay
/// apart from the engine's).
/// </summary>
public static class EventIds
{
	/// <summary>
	/// Fields are sorted by name and numbered in that order. A new field placed alphabetically
	/// should still take the next free number, 1034, because renumbering would give existing
	/// messages different ids.
	/// </summary>
	public static readonly EventId ApiExceptionCaught = new(1000, nameof(ApiExceptionCaught));
	public static readonly EventId AppStarted = new(1001, nameof(AppStarted));
	public static readonly EventId AttributeCertificateNotFound = new(1002, nameof(AttributeCertificateNotFound));
	public static readonly EventId AttributeCertificateQueryError = new(1003, nameof(AttributeCertificateQueryError));
	public static readonly EventId BadBlobToken = new(1004, nameof(BadBlobToken));
	public static readonly EventId BadSignatureSessionToken = new(1005, nameof(BadSignatureSessionToken));
	public static readonly EventId BadTspRequest = new(1006, nameof(BadTspRequest));
	public static readonly EventId BlobRemovalFailed = new(1007, nameof(BlobRemovalFailed));
	/// <summary>
	/// This id is kept apart from BlobRemovalFailed, so a failure on the first try and a failure on
	/// a retry can be told apart by id. The temp-file pair at 1028 and 1029 follows the same split.
	/// </summary>
	public static readonly EventId BlobRemovalFailedOnRetryAttempt = new(1008, nameof(BlobRemovalFailedOnRetryAttempt));
	public static readonly EventId CertificateValidationExceptionCaught = new(1009, nameof(CertificateValidationExceptionCaught));
	public static readonly EventId DanglingSignedFileBlob = new(1010, nameof(DanglingSignedFileBlob));
	public static readonly EventId EventMonitoringCrashed = new(1011, nameof(EventMonitoringCrashed));
	public static readonly EventId EventMonitoringError = new(1012, nameof(EventMonitoringError));
	public static readonly EventId EventMonitoringStarted = new(1013, nameof(EventMonitoringStarted));
	public static readonly EventId EventMonitoringStopped = new(1014, nameof(EventMonitoringStopped));
	public static readonly EventId ExceptionHandlerCalledWithoutException = new(1015, nameof(ExceptionHandlerCalledWithoutException));
	public static readonly EventId FileValidationApiError = new(1016, nameof(FileValidationApiError));
	public static readonly EventId FortFaceForbidden = new(1017, nameof(FortFaceForbidden));
	public static readonly EventId FortFaceServerCertificateRejected = new(1018, nameof(FortFaceServerCertificateRejected));
	public static readonly EventId LandscapeDetectionError = new(1019, nameof(LandscapeDetectionError));
	public static readonly EventId PasswordProtectedPdfExceptionCaught = new(1020, nameof(PasswordProtectedPdfExceptionCaught));
	public static readonly EventId RemoteTokenValidationExceptionCaught = new(1021, nameof(RemoteTokenValidationExceptionCaught));
	public static readonly EventId RequestCancelled = new(1022, nameof(RequestCancelled));
	public static readonly EventId ResourceCleanupCrashed = new(1023, nameof(ResourceCleanupCrashed));
	public static readonly EventId ResourceCleanupStarted = new(1024, nameof(ResourceCleanupStarted));
	public static readonly EventId ResourceCleanupStopped = new(1025, nameof(ResourceCleanupStopped));
	public static readonly EventId SignatureSelfOverrideDetected = new(1026, nameof(SignatureSelfOverrideDetected));
	public static readonly EventId StateSignatureIdMismatchDetected = new(1027, nameof(StateSignatureIdMismatchDetected));
	public static readonly EventId TempFileRemovalFailed = new(1028, nameof(TempFileRemovalFailed));
	public static readonly EventId TempFileRemovalFailedOnRetryAttempt = new(1029, nameof(TempFileRemovalFailedOnRetryAttempt));
	public static readonly EventId TransactionLimitReached = new(1030, nameof(TransactionLimitReached));
	public static readonly EventId TspError = new(1031, nameof(TspError));
	public static readonly EventId TspRequestUnfulfilled = new(1032, nameof(TspRequestUnfulfilled));
	/// <summary>
	/// At 1033, this is the highest id in use.
	/// </summary>
	public static readonly EventId UnhandledException = new(1033, nameof(UnhandledException));
}
