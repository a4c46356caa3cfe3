/*
 * Wraps one named provider and runs the three consent operations through it with a shared pattern:
 * assign an operation id, start a timer, log the start, validate the request, await the provider,
 * then log success with the elapsed time. Any failure is logged as a warning and, except for
 * caller cancellation, rethrown wrapped in that operation's exception type, carrying the service
 * name, provider type, request and operation id. The logger, general options and provider are
 * fixed at construction, and disposing the instance disposes the provider.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Melsano.PgccService
{
	internal sealed class PgccService : IPgccService, IDisposable
	{
		/// <summary>
		/// Options snapshot passed in by the factory; only EnableSensitiveDataLogging is read here,
		/// to decide CPF redaction in start logs.
		/// </summary>
		private readonly PgccServiceServicesOptions generalOptions;

		public string Name { get; private set; }

		public string ProviderType => this.provider.Type;

		private readonly IPgccServiceProvider provider;

		readonly ILogger<PgccService> logger;

		public PgccService(string name, PgccServiceServicesOptions generalOptions, IPgccServiceProvider provider, ILogger<PgccService> logger)
		{
			Name = name;
			this.generalOptions = generalOptions;
			this.provider = provider;
			this.logger = logger;
		}

		public async Task<GetHashResult> GetHashAsync(GetHashRequest request, CancellationToken cancellationToken = default)
		{
			// One id per call ties together the start log, the success or failure log and any
			// wrapping exception.
			Guid operationId = Guid.NewGuid();
			Stopwatch sw = Stopwatch.StartNew();

			try
			{
				// Logged before validation, so request may still be null here; the CPF is redacted
				// unless EnableSensitiveDataLogging is on.
				logger.LogInformation(PgccServiceEventIds.SendingGetHashRequest, "PgccService {PgccService} is sending message (OperationId: {OperationId}) -- Cpf: {Cpf}",
					PgccServiceUtil.GetFieldValue(this.Name),
					operationId,
					PgccServiceUtil.GetFieldValue(request?.Cpf, !generalOptions.EnableSensitiveDataLogging));

				// Thrown inside the try, so the general catch below wraps it in a
				// PgccServiceGetHashException with a null Request, whose Cpf then reads as null.
				if (request == null)
				{
					throw new ArgumentNullException(nameof(request));
				}

				if (!PgccServiceUtil.IsValidCpf(request.Cpf))
				{
					// The exception text always redacts the CPF, whatever the logging option says.
					throw new ArgumentException("Invalid CPF: " + PgccServiceUtil.GetFieldValue(request.Cpf, redact: true), nameof(request));
				}

				// ConfigureAwait(false) lets the rest of the method continue without returning to
				// the caller's synchronization context.
				GetHashResult getHashResult = await this.provider.GetHashAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				this.logger.LogInformation(PgccServiceEventIds.GetHashRequestSent, "PgccService {PgccService} sent message (OperationId: {OperationId}) in {ElapsedMilliseconds} ms -- resulting Id: {Id}",
					PgccServiceUtil.GetFieldValue(this.Name),
					operationId,
					sw.ElapsedMilliseconds,
					PgccServiceUtil.GetFieldValue(getHashResult.Id));

				return getHashResult;
			}
			catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
			{
				// Reached only when the caller's own token was cancelled; the exception is logged
				// and rethrown unwrapped. A cancellation while that token is not cancelled falls
				// to the next clause and gets wrapped.
				this.logFailure(PgccServiceEventIds.GetHashRequestFailed, "getting hash", operationId, sw, ex);

				throw;
			}
			catch (Exception ex) when (ex is not PgccServiceGetHashException)
			{
				// The filter lets a PgccServiceGetHashException from the provider pass through
				// without a second log or another wrapping layer; everything else, validation
				// errors included, is wrapped.
				this.logFailure(PgccServiceEventIds.GetHashRequestFailed, "getting hash", operationId, sw, ex);

				throw new PgccServiceGetHashException(this.Name, this.provider.Type, request, operationId, ex);
			}
		}

		public async Task<RegisterConsentResult> RegisterConsentAsync(RegisterConsentRequest request, CancellationToken cancellationToken = default)
		{
			Guid operationId = Guid.NewGuid();
			Stopwatch sw = Stopwatch.StartNew();

			try
			{
				logger.LogInformation(PgccServiceEventIds.SendingRegisterConsentRequest, "PgccService {PgccService} is registering consent (OperationId: {OperationId}) -- Cpf: {Cpf}",
					PgccServiceUtil.GetFieldValue(this.Name),
					operationId,
					PgccServiceUtil.GetFieldValue(request?.Cpf, !generalOptions.EnableSensitiveDataLogging));

				if (request == null)
				{
					throw new ArgumentNullException(nameof(request));
				}

				if (!PgccServiceUtil.IsValidCpf(request.Cpf))
				{
					throw new ArgumentException("Invalid CPF: " + PgccServiceUtil.GetFieldValue(request.Cpf, redact: true), nameof(request));
				}

				// RequestedAt may equal AnsweredAt, but AnsweredAt must be strictly before
				// ExpiresAt: requested 10:00, answered 10:00, expires 10:05 passes, while answered
				// 10:05 with expires 10:05 is rejected.
				if (request.RequestedAt > request.AnsweredAt || request.AnsweredAt >= request.ExpiresAt)
				{
					throw new ArgumentException($"{nameof(RegisterConsentRequest.RequestedAt)} must not be after {nameof(RegisterConsentRequest.AnsweredAt)}, which must be before {nameof(RegisterConsentRequest.ExpiresAt)}", nameof(request));
				}

				RegisterConsentResult registerConsentResult = await this.provider.RegisterConsentAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				this.logger.LogInformation(PgccServiceEventIds.RegisterConsentRequestSent, "PgccService {PgccService} registered consent (OperationId: {OperationId}) in {ElapsedMilliseconds} ms -- resulting Id: {Id}",
					PgccServiceUtil.GetFieldValue(this.Name),
					operationId,
					sw.ElapsedMilliseconds,
					PgccServiceUtil.GetFieldValue(registerConsentResult.Id));

				return registerConsentResult;
			}
			catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
			{
				this.logFailure(PgccServiceEventIds.RegisterConsentRequestFailed, "registering consent", operationId, sw, ex);

				throw;
			}
			catch (Exception ex) when (ex is not PgccServiceRegisterConsentException)
			{
				// Same wrapping rule as in GetHashAsync; the wrapping exception reads the
				// outcome-unknown mark from the inner exception.
				this.logFailure(PgccServiceEventIds.RegisterConsentRequestFailed, "registering consent", operationId, sw, ex);

				throw new PgccServiceRegisterConsentException(this.Name, this.provider.Type, request, operationId, ex);
			}
		}

		public async Task<GetConsentStatusResult> GetConsentStatusAsync(GetConsentStatusRequest request, CancellationToken cancellationToken = default)
		{
			Guid operationId = Guid.NewGuid();
			Stopwatch sw = Stopwatch.StartNew();

			try
			{
				logger.LogInformation(PgccServiceEventIds.SendingGetConsentStatusRequest, "PgccService {PgccService} is getting consent status (OperationId: {OperationId}) -- Cpf: {Cpf}",
					PgccServiceUtil.GetFieldValue(this.Name),
					operationId,
					PgccServiceUtil.GetFieldValue(request?.Cpf, !generalOptions.EnableSensitiveDataLogging));

				if (request == null)
				{
					throw new ArgumentNullException(nameof(request));
				}

				if (!PgccServiceUtil.IsValidCpf(request.Cpf))
				{
					throw new ArgumentException("Invalid CPF: " + PgccServiceUtil.GetFieldValue(request.Cpf, redact: true), nameof(request));
				}

				GetConsentStatusResult getConsentStatusResult = await this.provider.GetConsentStatusAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				// Status is logged as is, not through GetFieldValue.
				this.logger.LogInformation(PgccServiceEventIds.GetConsentStatusRequestSent, "PgccService {PgccService} got consent status (OperationId: {OperationId}) in {ElapsedMilliseconds} ms -- Status: {Status}",
					PgccServiceUtil.GetFieldValue(this.Name),
					operationId,
					sw.ElapsedMilliseconds,
					getConsentStatusResult.Status);

				return getConsentStatusResult;
			}
			catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
			{
				this.logFailure(PgccServiceEventIds.GetConsentStatusRequestFailed, "getting consent status", operationId, sw, ex);

				throw;
			}
			catch (Exception ex) when (ex is not PgccServiceGetConsentStatusException)
			{
				this.logFailure(PgccServiceEventIds.GetConsentStatusRequestFailed, "getting consent status", operationId, sw, ex);

				throw new PgccServiceGetConsentStatusException(this.Name, this.provider.Type, request, operationId, ex);
			}
		}

		private void logFailure(EventId eventId, string operation, Guid operationId, Stopwatch sw, Exception ex)
		{
			// Logs at warning level with only the exception's type name, not its message.
			this.logger.LogWarning(eventId, "PgccService {PgccService} failed {Operation} (OperationId: {OperationId}) in {ElapsedMilliseconds} ms -- {ExceptionType}",
				PgccServiceUtil.GetFieldValue(this.Name),
				operation,
				operationId,
				sw.ElapsedMilliseconds,
				ex.GetType().Name);
		}

		/// <summary>
		/// The provider is owned by this instance and is disposed with it.
		/// </summary>
		public void Dispose() => this.provider.Dispose();
	}
}
