/*
 * Manages a subscription's subordinate CAs: lists them, registers an uploaded external CA
 * certificate, removes one and streams a stored certificate file. Adding and removing each queue
 * the entity change and an audit event on the entities repository, then commit both with a single
 * SaveChangesAsync. The request context supplies the subscription filter and the agent recorded in
 * each event.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.SubCA;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Services;

public class SubCAService {
	private RequestContext _requestContext;
	private BlobStorage _blobStorage;
	private EntitiesRepository _entitiesRepository;
	private CertificatesRepository _certificatesRepository;

	public SubCAService(
		RequestContext requestContext,
		BlobStorage blobStorage,
		EntitiesRepository entitiesRepository,
		CertificatesRepository certificatesRepository
	) {
		_requestContext = requestContext;
		_blobStorage = blobStorage;
		_entitiesRepository = entitiesRepository;
		_certificatesRepository = certificatesRepository;
	}

	/// <summary>
	/// When no request subscription is set, the filter is skipped and sub CAs of every subscription
	/// are returned, ordered by Id descending.
	/// </summary>
	public async Task<List<Entities.SubCA>> ListAsync() {
		var subCAs = _entitiesRepository.SubCAs;
		if (_requestContext.RequestSubscription != null) {
			subCAs = subCAs.Where(i => i.SubscriptionId == _requestContext.RequestSubscription.Value.DbSubscriptionId);
		}
		return await subCAs.OrderByDescending(s => s.Id).ToListAsync();
	}

	public async Task AddAsync(SubCARequest request) {
		_requestContext.EnsureSubscriptionSpecified();

		// Reading .Value relies on the EnsureSubscriptionSpecified call above having run first.
		var subId = _requestContext.RequestSubscription.Value.DbSubscriptionId;

		// Get the blob with the certificate
		var certBlob = await _blobStorage.GetAsync(BlobStorageFolders.Uploads, request.CertFile.Id);

		// Decode the external CA certificate
		var cert = EngineUtil.DecodeExternalCertificate<ErrorCodesV2>(certBlob);

		// Validate that the certificate is not self-signed
		if (cert.IsSelfSigned) {
			throw new ApiException(ErrorCodesV2.External_self_signed_certificates_are_not_allowed,
				$"A self-signed certificate cannot be added as a sub CA");
		}

		// Validate that it is a sub CA
		if (!cert.IsCA) {
			throw new ApiException(ErrorCodesV2.External_self_signed_certificates_are_not_allowed,
				$"An end-user certificate cannot be added as a sub CA");
		}

		// The certificate entity is fetched before the duplicate check because that check compares
		// certificate entity Ids; the query is not limited to the current subscription, so a
		// certificate already registered under any subscription is rejected.
		var certEntity = await _certificatesRepository.GetOrCreateEntityAsync(cert);

		// Check if the certificate already exists
		if (await _entitiesRepository.SubCAs.AnyAsync(sca => sca.CertificateId == certEntity.Id)) {
			throw new ApiException(ErrorCodesV2.SubCARequest_Duplicated,
				$"The given certificate is already registered as a sub CA");
		}

		var subCAEntity = new Entities.SubCA() {
			Id = Util.NewId(),
			Certificate = certEntity,
			SubscriptionId = subId,
		};

		_entitiesRepository.AddEntity(subCAEntity);
		_entitiesRepository.AddEvent(_requestContext.Agent, EventTypes.SubCAAdded, EntityTypes.SubCA,
			subCAEntity.Id, subCAEntity.SubscriptionSpecifier);
		await _entitiesRepository.SaveChangesAsync();
	}

	/// <summary>
	/// Needs subCA.Certificate loaded, because its SubjectDN is written into the removal event.
	/// </summary>
	public async Task DeleteAsync(Entities.SubCA subCA) {
		_entitiesRepository.DeleteEntity(subCA);
		_entitiesRepository.AddEvent(_requestContext.Agent, EventTypes.SubCARemoved,
			EntityTypes.SubCA, subCA.Id, subCA.SubscriptionSpecifier, subCA.Certificate.SubjectDN);
		await _entitiesRepository.SaveChangesAsync();
	}

	/// <summary>
	/// The blob is looked up by certificate id in the certificates folder, not by sub CA id; the
	/// caller gets the open stream and is responsible for disposing it.
	/// </summary>
	public async Task<(Stream file, string fileName, string contentType)> GetFileAsync(Guid certificateId) {
		var stream = await _blobStorage.OpenReadAsync(BlobStorageFolders.Certificates, certificateId);
		return (stream, $"{certificateId}.cer", "application/pkix-cert");
	}
}
