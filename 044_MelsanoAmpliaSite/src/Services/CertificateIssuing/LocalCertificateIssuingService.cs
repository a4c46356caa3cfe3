/*
 * Issues certificates locally through BusinessService. Between calls it keeps the business issue
 * session as JSON text in the caller-held session object. The calls build on each other:
 * StartIssueAsync opens the procedure and returns the session. GetAgreementAsync produces the
 * agreement to sign from the CSR and writes the updated state back. CompleteIssueAsync submits the
 * agreement signature and returns the certificate. Each call deserializes the state into a fresh
 * object, so changes last only when reserialized into session.State. SetKeyInfoAsync and
 * CustomizeCsrGeneration do nothing here.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing
{
	public class LocalCertificateIssuingService : ICertificateIssuingService
	{
		private readonly Business.BusinessService businessService;
		private readonly Spa.Engine.Services.IAccessTicketProvider accessTicketProvider;
		private readonly Microsoft.Extensions.Options.IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig;
		private readonly BlobStorage blobStorage;


		public LocalCertificateIssuingService(
			Business.BusinessService businessService,
			Spa.Engine.Services.IAccessTicketProvider accessTicketProvider,
			Microsoft.Extensions.Options.IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
			BlobStorage blobStorage)
		{
			this.businessService = businessService;
			this.accessTicketProvider = accessTicketProvider;
			this.generalConfig = generalConfig;
			this.blobStorage = blobStorage;
		}


		public async Task<CertificateIssuingServiceStartIssueResult> StartIssueAsync(Api.ManagedCertificates.StartIssueManagedCertificateRequest request)
		{
			try
			{
				// ApiExceptions with the codes caught below become failure results; any other
				// exception, including an ApiException with another code, propagates to the
				// caller.
				var (order, issueSession) = await this.businessService.StartIssueProcedureAsync(request.IssueSecret);

				var parameters = order.GetParameters();

				var result = new CertificateIssuingServiceStartIssueResult
				{
					Success = true,
					Session = new CertificateIssuingServiceIssueSession(Newtonsoft.Json.JsonConvert.SerializeObject(issueSession)),
					KeySize = issueSession.KeySize,
					CertificateType = order.CertificateType,
					SubjectIdentifier = order.SubjectIdentifier,
					SubjectDisplayName = order.SubjectDisplayName,
					SubjectEmailAddress = order.EmailAddress,
					SubjectMobileNumber = order.PhoneNumber,
					Metadata = new(),
				};

				if (parameters is Api.CertificateFormatting.PkiBrazilCertificateParameters pkiBrazilCertificateParameters)
				{
					// The holder's CPF and name are added only when a CNPJ is present. For
					// example, parameters with Cnpj, Cpf and Name set give HolderCpf and
					// HolderName entries, while an empty Cnpj adds neither.
					if (!string.IsNullOrEmpty(pkiBrazilCertificateParameters.Cnpj))
					{
						result.Metadata.Add(LocalCertificateIssuingMetadataProvider.MetadataNames.HolderCpf, pkiBrazilCertificateParameters.Cpf);
						result.Metadata.Add(LocalCertificateIssuingMetadataProvider.MetadataNames.HolderName, pkiBrazilCertificateParameters.Name);
					}

					if (pkiBrazilCertificateParameters.BirthDate != null)
					{
						// For example, 5 March 1990 becomes "05/03/1990" under a culture whose
						// date separator is "/".
						result.Metadata.Add(LocalCertificateIssuingMetadataProvider.MetadataNames.BirthDate, pkiBrazilCertificateParameters.BirthDate.Value.ToString("dd/MM/yyyy"));
					}
				}

				return result;
			}
			catch (Classes.ApiException ex)
				when (ex.ErrorCode == Api.ErrorCodes.BadOrderNumberOrSecrets ||
					  ex.ErrorCode == Api.ErrorCodes.BadIssueSecret)
			{
				return new CertificateIssuingServiceStartIssueResult
				{
					Failure = Api.ManagedCertificates.StartIssueManagedCertificateFailures.BadIssueSecret
				};
			}
			catch (Classes.ApiException ex)
				when (ex.ErrorCode == Api.ErrorCodes.OrderIsLocked)
			{
				return new CertificateIssuingServiceStartIssueResult
				{
					Failure = Api.ManagedCertificates.StartIssueManagedCertificateFailures.OrderIsNotAvailable,
					IsOrderLocked = true,
				};
			}
			catch (Classes.ApiException ex)
				when (ex.ErrorCode == Api.ErrorCodes.CertificateAlreadyIssued)
			{
				return new CertificateIssuingServiceStartIssueResult
				{
					Failure = Api.ManagedCertificates.StartIssueManagedCertificateFailures.CertificateAlreadyIssued
				};
			}
		}


		public async Task<CertificateIssuingServiceGetAgreementResult> GetAgreementAsync(CertificateIssuingServiceIssueSession session, Pki.Csr csr)
		{
			// State must hold a serialized Business.IssueSession, as produced by StartIssueAsync.
			var businessSession = getBusinessSession(session);

			// The next line reads AgreementSignatureSession.BlobId from this same object, so the
			// value must be set by this call or already present in the stored state.
			var result = await this.businessService.GenerateToSignAgreementAsync(businessSession, csr.GetPemEncoded(), Api.KeyMedia.PhysicalMedia);

			byte[] agreementToSignContent = await blobStorage.GetAsync(Classes.BlobStorageFolders.AgreementsToSign, businessSession.AgreementSignatureSession.BlobId);

			// Without this write, CompleteIssueAsync would deserialize the state saved by
			// StartIssueAsync and miss whatever the agreement step changed.
			session.State = Newtonsoft.Json.JsonConvert.SerializeObject(businessSession);

			return new CertificateIssuingServiceGetAgreementResult
			{
				Content = agreementToSignContent,
				ContentType = result.ContentType,
				Hash = new Pki.DigestAlgorithmAndValue(result.DigestAlgorithm.ToPki(), result.ToSignHash),
			};
		}


		public async Task<CertificateIssuingServiceCompleteIssueResult> CompleteIssueAsync(CertificateIssuingServiceIssueSession session, byte[] agreementSignature)
		{
			// The state is read but not written back after submission.
			var businessSession = getBusinessSession(session);

			var (certificate, certificatePki) = await this.businessService.SubmitSignedAgreementAsync(businessSession, agreementSignature);

			// The raw certificate encoding and the business entity are returned side by side.
			return new CertificateIssuingServiceCompleteIssueResult
			{
				Certificate = certificatePki.EncodedValue,
				Entity = certificate
			};
		}


		private Business.IssueSession getBusinessSession(CertificateIssuingServiceIssueSession session)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<Business.IssueSession>(session.State);
		}


		public Task SetKeyInfoAsync(CertificateIssuingServiceIssueSession session, Guid partitionId, Guid keyId)
		{
			// Returns an already completed task; the partition and key ids are not stored.
			return Task.CompletedTask;
		}


		public void CustomizeCsrGeneration(CertificateIssuingServiceIssueSession session, Pki.CsrGenerator csrGen)
		{
			// Nothing to customize.
		}
	}
}
