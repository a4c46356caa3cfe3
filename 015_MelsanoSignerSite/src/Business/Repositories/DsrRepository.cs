/*
 * Reads stored DSR requests back from blob storage and assembles a user's account data into a
 * single results model. Request lookups decode a JSON blob named by the request id. User lookups
 * first get records from the user, subscription, certificate and image repositories, then fetch
 * image bytes from blob storage by each record's storage id, and hand everything to the model
 * converter.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Newtonsoft.Json;
using System.Text;

namespace Melsano.Signer.Site.Business.Repositories;

public class DsrRepository
{
	private readonly BlobStorage blobStorage;
	private readonly ExceptionBuilder exception;
	private readonly ModelConverter mc;
	private readonly SubscriptionRepository subscriptionRepository;
	private readonly SubscriptionService subscriptionService;
	private readonly UserRepository userRepository;
	private readonly CertificateRepository certificateRepository;
	private readonly SignatureImageRepository signatureImageRepository;
	private readonly SignatureInitialsImageRepository signatureInitialsImageRepository;

	public DsrRepository(
		BlobStorage blobStorage,
		ExceptionBuilder exception,
		ModelConverter modelConverter,
		SubscriptionRepository subscriptionRepository,
		SubscriptionService subscriptionService,
		UserRepository userRepository,
		CertificateRepository certificateRepository,
		SignatureImageRepository signatureImageRepository,
		SignatureInitialsImageRepository signatureInitialsImageRepository
	)
	{
		this.blobStorage = blobStorage;
		this.exception = exception;
		this.mc = modelConverter;
		this.subscriptionRepository = subscriptionRepository;
		this.subscriptionService = subscriptionService;
		this.userRepository = userRepository;
		this.certificateRepository = certificateRepository;
		this.signatureImageRepository = signatureImageRepository;
		this.signatureInitialsImageRepository = signatureInitialsImageRepository;
	}

	/// <summary>
	/// The blob name is the id's string form. A missing blob throws an API error with
	/// DsrRequestNotFound and the id; otherwise the bytes are decoded as UTF-8 and parsed as JSON.
	/// </summary>
	public async Task<DsrRequest> SelectDsrByIdAsync(Guid dsrRequestId)
	{
		var dsrRequestBytes = await this.blobStorage.GetIfExistsAsync(
			BlobStorageFolders.DsrRequests,
			dsrRequestId.ToString())
		?? throw exception.Api(ErrorCodes.DsrRequestNotFound, new { dsrRequestId });

		var json = Encoding.UTF8.GetString(dsrRequestBytes);

		var dsrRequest = JsonConvert.DeserializeObject<DsrRequest>(json);

		return dsrRequest;
	}

	/// <summary>
	/// The personal subscription is resolved from the loaded user's Id before billing is looked up,
	/// so the user must be loaded first.
	/// </summary>
	public async Task<DsrResultsModel> GetUserInformationsByUserIdAsync(Guid id)
	{
		List<byte[]> signatureImages = [];
		// Stays null when the user has no initials image id or its blob is absent, and is then
		// passed to the converter as null.
		byte[] signatureInitialsImageBytes = null;

		var user = await userRepository.SelectByIdAsync(id);

		var personalSubscription = await userRepository.GetUserPersonalSubscriptionAsync(user.Id);

		var billingInformation = await subscriptionService.GetBillingInformationAsync(personalSubscription);

		var certificates = await certificateRepository.SelectByUserAsync(user);

		if (user.SignatureInitialsImageId.HasValue)
		{
			var initialsTest = await this.signatureInitialsImageRepository.SelectByIdAsync(user.SignatureInitialsImageId);
			signatureInitialsImageBytes = await blobStorage.GetIfExistsAsync(BlobStorageFolders.SignatureInitialsImages, initialsTest.ImageStorageId);
		}

		foreach (var certificateUser in certificates)
		{
			// Certificates without a signature image are skipped, as are images whose blob is
			// missing, so the list can be shorter than the certificate list; it keeps certificate
			// order.
			if (!certificateUser.SignatureImageId.HasValue) continue;
			var signatureImageFromDb = await this.signatureImageRepository.SelectByIdAsync(certificateUser.SignatureImageId.Value);
			var signatureImageBytes = await blobStorage.GetIfExistsAsync(BlobStorageFolders.SignatureImages, signatureImageFromDb.ImageStorageId);
			if (signatureImageBytes != null)
				signatureImages.Add(signatureImageBytes);
		}

		return mc.ToModel(user, billingInformation, signatureInitialsImageBytes, signatureImages);
	}
}
