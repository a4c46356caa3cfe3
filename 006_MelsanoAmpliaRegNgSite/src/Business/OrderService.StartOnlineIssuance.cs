using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.SafClient;
using Melsano.Pki;
using Grant.Id.Client;
using Melsano.SerproClient;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;

using Melsano.Amplia.Api;
using Melsano.Spa.Engine;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService {
	/// <summary>
	/// Checks run in a fixed order and return the first failure. The order is changed only once
	/// every check has passed.
	/// </summary>
	public async Task<StartOnlineIssuanceResponse> StartOnlineIssuanceAsync(Order order, StartOnlineIssuanceRequest request) {

		// checking if request is valid and store the the decoded csr and loginCert
		this.ensureOnlineIssuanceOrder(order);
		this.ensureAmpliaCaIsConfigured(order);
		// The session is kept because the e-mail binding step needs it.
		var otpSuccessSession = this.ensureValidOtpSucessSession(order, OtpPurposes.SignDocument, request.SuccessOtpState);

		// Decode the certificate.
		var holderCert = request.HolderCertificate.DecodeExternalCertificate<ErrorCodes>();

		// validating login certificate
		var certValidationFailure = await this.validateHolderCertificateAsync(order, holderCert);
		// Only a holder certificate failure records an event and saves the order; the later
		// rejections return without persisting anything.
		if (certValidationFailure.HasValue) {
			this.entitiesRepository.AddEvent(null, EventTypes.OrderOnlineIssuanceStartFailed, order, $"Failure: {certValidationFailure.Value}");
			await this.UpdateAndSaveOrderAsync(order);
			return new StartOnlineIssuanceResponse {
				Failure = certValidationFailure
			};
		}

		// Querying for the Cnpj Enterprise in Serpro
		var (cnpjEnterpriseResponse, cnpjEnterpriseResult) = await this.QueryCnpjEnterpriseAsync(order);

		// Only NoCnpjRegistered maps to CnpjRegisterNotFound; every other query failure becomes
		// HolderQueryFailed.
		if (!cnpjEnterpriseResponse.Success) {
			return new StartOnlineIssuanceResponse {
				Failure = cnpjEnterpriseResponse.Failure == QueryCnpjEnterpriseFailures.NoCnpjRegistered
					? StartOnlineIssuanceFailures.CnpjRegisterNotFound
					: StartOnlineIssuanceFailures.HolderQueryFailed
			};
		}

		// checking if corporate structure has no valid entity
		if (!isOrganizationActive(cnpjEnterpriseResult)) {
			// The status code may be missing, in which case "unknown" is logged.
			this.logger.LogDebug($"Online issuance rejected order {order.Number} because the registration status of its CNPJ is {cnpjEnterpriseResult.SituacaoCadastral?.Codigo?.ToString() ?? "unknown"}");
			return new StartOnlineIssuanceResponse {
				Failure = StartOnlineIssuanceFailures.NotActiveCompany
			};
		}

		// Checking if order has no technical responsible stored (shareholders).
		if (cnpjEnterpriseResponse.EmptyCorporateStructure) {
			return new StartOnlineIssuanceResponse {
				Failure = StartOnlineIssuanceFailures.HolderDataNotFound
			};
		}

		// check if holder requires presential validation
		var holderRequiresPresentialValidation = await this.queryHolderRequiresPresentialValidationAsync(order);
		if (holderRequiresPresentialValidation) {
			return new StartOnlineIssuanceResponse {
				Failure = StartOnlineIssuanceFailures.HolderRequiresPresentialValidation
			};
		}

		// Try to bind the e-mail address of the holder certificate to the order.
		if (!await this.tryBindOnlineIssuanceHolderEmailIfEnabledAsync(order, otpSuccessSession)) {
			return new StartOnlineIssuanceResponse {
				Failure = StartOnlineIssuanceFailures.BindingHolderEmailError
			};
		}

		// Decode the CSR and compute its public key hash.
		var (csr, csrPublicKeyHash, _) = await this.DetermineOrAlterCsrAsync(order, request.Csr, null);

		// Generate the agreement was signed by the holder (engine mode) and sign it.
		var agreement = await this.generateHolderOnlyAgreementAsync(order, csrPublicKeyHash, null);
		// Declared outside the using block so the digest and token outlive the agreement stream,
		// which is disposed once signing has started.
		DigestAlgorithmAndValue digestAndPdfHash;
		Guid pdfSignatureToken;
		using (var pdfStream = await this.blobStorage.OpenReadAsync(BlobStorageFolders.Temp, agreement)) {
			(digestAndPdfHash, pdfSignatureToken) =
				await this.startPdfSignatureAsync(holderCert, pdfStream, this.getLoginCertificateIdentifier(holderCert));
		}

		// Create a identifier for the holder cert so we don't have to keep it in session.
		var holderCertId = Guid.NewGuid();
		// The encoded holder certificate goes to temporary blob storage under a new id, so the
		// session carries only that id.
		await this.blobStorage.PutAsync(BlobStorageFolders.Temp, holderCertId, holderCert.EncodedValue);

		// Fill some data before creating the session.
		order.CertificatePrivateKeyId = request.PrivateKeyId;
		// The event is added before the save below, so both are stored together. A
		// unique-constraint violation in that save is treated as an e-mail binding conflict.
		this.entitiesRepository.AddEvent(null, EventTypes.OrderOnlineIssuanceStarted, order);

		// Create the session in database.
		try { await this.UpdateAndSaveOrderAsync(order); } catch (Exception ex) when (ex.IsUniqueViolationSqlException()) {
			// a violation of the unique constraint is returned as a failure
			return new StartOnlineIssuanceResponse {
				Failure = StartOnlineIssuanceFailures.BindingHolderEmailError
			};
		}
		// Create the API session.
		var (session, sessionDataProtected) = this.apiSessionProvider.CreateOnlineIssuanceSession(
			order.Number, csr.GetPemEncoded(), pdfSignatureToken, holderCertId);

		// ExpiresIn is the number of milliseconds left until the session expires.
		return new StartOnlineIssuanceResponse {
			// Return the state
			State = sessionDataProtected,

			// Return the remaining time
			ExpiresIn = this.timeProvider.GetMillisecondsUntil(session.ExpiresOn),

			// Return the PDF to sign to client
			AgreementToSign = this.getPendingAgreementToSign(
				agreement,
				this.mc.ToModel(digestAndPdfHash))
		};
	}
}
