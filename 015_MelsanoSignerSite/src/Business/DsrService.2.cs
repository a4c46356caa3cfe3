/*
 * Answers DSR requests. ProcessDsrRequestAsync maps the submitted identities and looks up a
 * matching user. It then stores a report of the request, the response and that user's collected
 * information in blob storage, under a newly assigned request id. VerifyDsrRequestStatusAsync
 * later reads the stored report back by that id and returns its response, stamped with the
 * request's ApiVersion.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Dsr;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Api.DsrRequests.Extensions;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Business;

public class DsrService
{
	private readonly BlobStorage blobStorage;
	private readonly UserRepository userRepository;
	private readonly IOptions<GeneralConfig> generalConfig;
	private readonly DsrRepository dsrRepository;
	private readonly Uri siteUri;

	public DsrService(
		BlobStorage blobStorage, 
		UserRepository userRepository,
		IOptions<GeneralConfig> generalConfig,
		DsrRepository dsrRepository)
    {
	    this.blobStorage = blobStorage;
	    this.generalConfig = generalConfig;
	    this.dsrRepository = dsrRepository;
	    this.userRepository = userRepository;
	    // Parsed once here; new Uri throws if SiteUrl is not an absolute URI, so a bad setting
	    // fails at construction.
	    siteUri = new Uri(generalConfig.Value.SiteUrl);
    }
	
	public async Task<DsrResponseModel> ProcessDsrRequestAsync(DsrRequestModel dsrRequestModel)
	{
		var response = new DsrResponseModel
		{
			ReceivedTime = DateTimeOffset.Now
		};

		// Any id sent by the caller is replaced; this id names the stored blob and appears in the
		// results URL and in EncodedRequest.
		dsrRequestModel.SubjectRequestId = Guid.NewGuid();
		var subjectIdentities = parseToSubjectIdentities(dsrRequestModel.SubjectIdentities);

		var user = await userRepository.SelectByDsrSubjectIdentitiesAsync(subjectIdentities);
		
		response.SubjectRequestId = dsrRequestModel.SubjectRequestId;
		
		if (user is not null)
		{
			response.RequestStatus = DsrRequestStatus.RequestFound;
			// The leading slash makes this path replace any path in SiteUrl, keeping only its
			// scheme, host and port.
			response.ResultsUrl = new Uri(siteUri, $"/api/dsr-requests/{dsrRequestModel.SubjectRequestId}/result");
		}
		else
		{
			response.RequestStatus = DsrRequestStatus.RequestNotFound;
		}

		var userDsrReport = new DsrRequest
		{
			Request = dsrRequestModel,
			Response = response,
			Results = user is not null ? await dsrRepository.GetUserInformationsByUserIdAsync(user.Id) : null
		};
		
		response.ExpectedCompletionTime = DateTimeOffset.Now;
		// ExpectedCompletionTime is set just above so that the stored report carries it;
		// EncodedRequest is assigned only after the report has been serialized and stored.
		await blobStorage.PutAsync(BlobStorageFolders.DsrRequests, userDsrReport.Request.SubjectRequestId.ToString(), userDsrReport.Serialize());
		
		response.EncodedRequest =
			Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dsrRequestModel)));

		return response;
	}

	public async Task<DsrResponseModel> VerifyDsrRequestStatusAsync(Guid id)
	{
		var request = await dsrRepository.SelectDsrByIdAsync(id);

		// The returned response reports the ApiVersion that the original request was made with.
		request.Response.ApiVersion = request.Request.ApiVersion;
		return request.Response;
	}

	private SubjectIdentitiesData parseToSubjectIdentities(List<SubjectIdentityModel> subjectIdentityList)
	{
		var subjectIdentities = new SubjectIdentitiesData();

		// Repeated identity types overwrite earlier values, types without a case are ignored, and
		// an empty list gives an object with nothing set.
		foreach (var subjectIdentityModel in subjectIdentityList)
		{
			switch (subjectIdentityModel.IdentityType)
			{
				case DsrSubjectIdentityType.IdCpf:
					subjectIdentities.IdCpf = subjectIdentityModel.IdentityValue;
					break;
				case DsrSubjectIdentityType.ContactEmail:
					subjectIdentities.ContactEmail = subjectIdentityModel.IdentityValue;
					break;
				case DsrSubjectIdentityType.ContactPhone:
					subjectIdentities.ContactPhone = subjectIdentityModel.IdentityValue;
					break;
				case DsrSubjectIdentityType.FirstName:
					subjectIdentities.FirstName = subjectIdentityModel.IdentityValue;
					break;
				case DsrSubjectIdentityType.LastName:
					subjectIdentities.LastName = subjectIdentityModel.IdentityValue;
					break;
			}
		}

		return subjectIdentities;
	}
}
