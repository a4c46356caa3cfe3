/*
 * Works out which billable transaction types a biometric session is expected to run, from the
 * session's kind and its configured providers, and checks each type against the transaction
 * limiting service. Both public async methods read the FaceTec monthly-users invoicing flag from
 * options on every call. They then build the expected list with the static
 * GetExpectedTransactionTypes and query limits one type at a time, in list order. The private
 * mapping methods turn each provider enum into a transaction type and throw
 * NotImplementedException for any provider they do not map.
 */
using Melsano.Spa.Engine;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioSessionTransactionService
{
	private readonly TransactionLimitingService _transaccionLimitingService;
	private readonly IOptions<InvoicingConfig> _invoicingConfig;

	public BioSessionTransactionService(
		TransactionLimitingService transactionLimitingService,
		IOptions<InvoicingConfig> invoicingConfig)
	{
		_transaccionLimitingService = transactionLimitingService;
		_invoicingConfig = invoicingConfig;
	}

	/// <summary>
	/// Checks if the transaction limits were reached by the transactions associated with a session
	/// </summary>
	public async Task EnsureSessionTransactionLimitsNotReachedAsync(BioSession session)
	{
		// An empty list, such as a session with no providers set, makes this method do nothing.
		// Each check is awaited one after another in the order GetExpectedTransactionTypes
		// returns, so a monthly-user type is checked after the capture or authentication type that
		// brought it in.
		var expectedTransactionTypes = GetExpectedTransactionTypes(session, _invoicingConfig.Value.FaceTecLiveness3dMonthlyUsersInvoicingEnabled);
		foreach (var transactionType in expectedTransactionTypes)
		{
			await _transaccionLimitingService.EnsureTransactionLimitNotReachedAsync(transactionType);
		}
	}

	/// <summary>
	/// Status-returning counterpart of the Ensure method. It returns true as soon as any expected
	/// type reports Block and skips the remaining lookups. Any other status counts as within
	/// limits, and an empty list yields false.
	/// </summary>
	public async Task<bool> IsSessionTransactionLimitReachedAsync(BioSession session)
	{
		var expectedTransactionTypes = GetExpectedTransactionTypes(session, _invoicingConfig.Value.FaceTecLiveness3dMonthlyUsersInvoicingEnabled);
		foreach (var transactionType in expectedTransactionTypes)
		{
			var status = await _transaccionLimitingService.GetStatusAsync(transactionType);
			if (status == TransactionLimitingStatus.Block)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets the transactions types that are expected to be executed during the current session state
	/// </summary>
	/// <param name="faceTecLiveness3dMonthlyUsersInvoicingEnabled">Whether FaceTec 3D Liveness V1 (using monthly users invoicing) is enabled or not</param>
	public static IEnumerable<TransactionTypesV2> GetExpectedTransactionTypes(BioSession session, bool faceTecLiveness3dMonthlyUsersInvoicingEnabled)
	{
		var transactionTypesExpected = new List<TransactionTypesV2>();

		// Authentication takes precedence. Control reaches the liveness branch only when the
		// authentication provider is null, and then only if the session also implements
		// IFaceLivenessSession.
		if (session is BioAuthenticationSession bioAuthenticationSession
			&& bioAuthenticationSession.FaceAuthenticationProvider is not null)
		{
			// Authentication sessions do not count liveness. If a liveness provider is set, it is ignored
			transactionTypesExpected.Add(getAuthenticationTransactionType(bioAuthenticationSession.FaceAuthenticationProvider!.Value));
		}
		else if (session is IFaceLivenessSession livenessSession)
		{
			if (livenessSession.FaceLivenessProvider.HasValue)
			{
				// Face liveness only
				transactionTypesExpected.Add(getCaptureTransactionType(livenessSession.FaceLivenessProvider.Value));
			}
		}

		// This step must follow the authentication and liveness additions because it inspects only
		// what they added. It must also precede the document steps, so document types never pull
		// in the monthly-user type. At most one monthly-user entry is added, even when several
		// listed types qualify.
		if (faceTecLiveness3dMonthlyUsersInvoicingEnabled)
		{
			// Check if there're any transactions that match the FaceTec 3D Liveness V1 monthly users setting
			var isPresent = transactionTypesExpected.Any(x => x.ConsumesFaceTecLiveness3dMonthlyUser());
			if (isPresent)
			{
				transactionTypesExpected.Add(TransactionTypesV2.FaceTecLiveness3DMonthlyUser);
			}
		}

		// A null provider is compared as its enum default, and a null MatchFaceToDocument counts
		// as false. For example, IdDocVideo with MatchFaceToDocument unset adds
		// IdentificationDocumentPinpointExecuted, while true adds the not-matching face-matching
		// type.
		if (session.IdentificationDocumentProvider.GetValueOrDefault() == IdentificationDocumentProviders.IdDocVideo)
		{
			transactionTypesExpected.Add(session.MatchFaceToDocument.GetValueOrDefault()
				? TransactionTypesV2.IdentificationDocumentFaceMatchingExecutedNotMatching
				: TransactionTypesV2.IdentificationDocumentPinpointExecuted);
		}

		if (session is BioIdentificationDocumentFaceMatchingSession bioIdentificationDocumentFaceMatchingSession)
		{
			// A document face matching session without a provider adds nothing here.
			if (bioIdentificationDocumentFaceMatchingSession.Provider.HasValue)
			{
				transactionTypesExpected.Add(getDocumentFaceMatchingTransactionType(bioIdentificationDocumentFaceMatchingSession.Provider.Value));
			}
		}

		// The session is tested against a separate interface, so one session can add a type here
		// on top of its liveness and document entries. The list keeps duplicates, so the same type
		// can appear twice and is then checked twice.
		if (session is IFaceIdentityVerificationSession faceIdentityVerificationSession
			&& faceIdentityVerificationSession.FaceIdentityVerificationProvider.HasValue
			&& session is not BioAuthenticationSession)
		{
			// Authentication sessions get no extra transactions for the FaceIdentityVerificationProvider
			transactionTypesExpected.Add(getExternalVerificationTransactionType(faceIdentityVerificationSession.FaceIdentityVerificationProvider.Value));
		}

		return transactionTypesExpected;
	}

	/// <summary>
	/// Maps a liveness provider to its capture transaction. Any value outside the three listed,
	/// including an undefined enum value, throws NotImplementedException, which surfaces through
	/// the task of either public method.
	/// </summary>
	private static TransactionTypesV2 getCaptureTransactionType(FaceLivenessProviders provider)
	{
		switch (provider)
		{
			case FaceLivenessProviders.Nexus2d:
				return TransactionTypesV2.CaptureLiveness2DInitiated;
			case FaceLivenessProviders.Nexus3d:
				return TransactionTypesV2.CaptureLiveness3DInitiated;
			case FaceLivenessProviders.FaceTecLiveness3DV1:
				return TransactionTypesV2.CaptureFaceTecLiveness3D;
			default:
				throw new NotImplementedException($"Unsupported face liveness provider: {provider}");
		}
	}

	/// <summary>
	/// FortFace and Both reuse FaceTec match types, so their usage is limited under those shared
	/// types rather than under types of their own.
	/// </summary>
	private static TransactionTypesV2 getAuthenticationTransactionType(FaceAuthenticationProviders provider)
	{
		switch (provider)
		{
			case FaceAuthenticationProviders.Nexus2d:
				return TransactionTypesV2.FaceAuthenticationLiveness2D;
			case FaceAuthenticationProviders.LambdaV2:
				return TransactionTypesV2.CaptureLiveness2DInitiated;
			case FaceAuthenticationProviders.Nexus3d:
				return TransactionTypesV2.FaceAuthenticationLiveness3D;
			// The FaceTec matches carry the code of their transaction type.
			case FaceAuthenticationProviders.FaceTecMatch3d3d:
			case FaceAuthenticationProviders.FaceTecMatch3d2d:
			case FaceAuthenticationProviders.FaceTecMatch2d2d:
				return EnumEncoding.GetValue<TransactionTypesV2>(EnumEncoding.GetCode(provider));
			// FortFace: 3D liveness with the 3D-3D match against the subject's FaceMap; Both: the
			// capture matched in 2D against the subject's stored face image.
			case FaceAuthenticationProviders.FortFace:
				return TransactionTypesV2.FaceTecMatch3d3d;
			case FaceAuthenticationProviders.Both:
				return TransactionTypesV2.FaceTecMatch2d2d;
			default:
				throw new NotImplementedException($"Unsupported face authentication provider: {provider}");
		}
	}

	private static TransactionTypesV2 getDocumentFaceMatchingTransactionType(IdentificationDocumentFaceMatchingProviders provider)
	{
		switch (provider)
		{
			case IdentificationDocumentFaceMatchingProviders.Nexus2d:
				return TransactionTypesV2.FaceAuthenticationLiveness3D;
			case IdentificationDocumentFaceMatchingProviders.VigiFaceV1:
				return TransactionTypesV2.VigiFaceV1DocumentMatching;
			case IdentificationDocumentFaceMatchingProviders.VigiFaceV2:
				return TransactionTypesV2.VigiFaceV2DocumentMatching;
			default:
				throw new NotImplementedException($"Unsupported document face matching provider: {provider}");
		}
	}

	/// <summary>
	/// Serpro and VigiFaceV2 are the only verification providers mapped here; any other provider
	/// throws.
	/// </summary>
	private static TransactionTypesV2 getExternalVerificationTransactionType(FaceIdentityVerificationProviders provider)
	{
		switch (provider)
		{
			case FaceIdentityVerificationProviders.Serpro:
				return TransactionTypesV2.SerproSML2IdentityVerified;
			case FaceIdentityVerificationProviders.VigiFaceV2:
				return TransactionTypesV2.VigiFaceV2DocumentMatching;
			default:
				throw new NotImplementedException($"Unsupported face identity verification provider: {provider}");
		}
	}
}
