/*
 * Internal numbering for logged event kinds and for common blob storage folder kinds; both
 * enumerations start at one.
 */
namespace Melsano.Spa.Engine.Classes
{
	/// <summary>
	/// Members after the first take implicit values, so UnhandledException is 2 and
	/// ModelValidationExceptionCaught is 31; inserting a member mid-list shifts all later values.
	/// </summary>
	internal enum EventIds
	{
		ApplicationStartError = 1,
		UnhandledException,
		JobStarted,
		JobCompleted,
		JobError,
		ApiExceptionCaught,
		CertificateDecodeError,
		ForbiddenExceptionCaught,
		ExceptionHandlerCalledWithoutException,
		BlobCopiedAsynchronously,
		BlobStranded,
		AuthenticationError,
		CustomizableAssetNotFound,
		UnknownCustomizableAssetContentType,
		CacheUpdating,
		CacheUpdated,
		CacheRefreshStarted,
		CacheRefreshStopped,
		CacheRefreshError,
		CacheMiss,
		SdkLicenseLoadFail,
		CommandLineToolError,
		UploadCompleted,
		SegmentUploadCompleted,
		HealthMonitorStarted,
		HealthMonitorStopped,
		HealthCheckRunning,
		HealthCheckError,
		HealthCheckCompleted,
		HealthCheckFailed,
		ModelValidationExceptionCaught,
	}

	internal enum CommonBlobStorageFolders
	{
		Uploads = 1,
		AppCerts,
		Assets,
		ServerHeartbeats,
	}
}
