/*
 * Handles data subject requests. Each incoming request gets a fresh id, and its identities are
 * merged into one lookup record used to find a user. The response says whether the user was found
 * and, if so, gives a results URL. The request, the response and the user's gathered information
 * are then stored as one blob named by that id. A later status check reads the stored record back
 * by the same id and returns its response.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Dsr;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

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
        DsrRepository dsrRepository
    )
    {
        this.blobStorage = blobStorage;
        this.generalConfig = generalConfig;
        this.dsrRepository = dsrRepository;
        this.userRepository = userRepository;
        // Built once when the service is created, so a SiteUrl that is not a valid absolute URI
        // makes construction throw rather than each request.
        this.siteUri = new Uri(generalConfig.Value.SiteUrl);
    }

    public async Task<DsrResponseModel> ProcessDsrRequestAsync(DsrRequestModel dsrRequestModel)
    {
        var response = new DsrResponseModel { ReceivedTime = DateTimeOffset.Now };
        // Any id the caller sent is overwritten; this new id names the stored blob and appears in
        // the results URL.
        dsrRequestModel.SubjectRequestId = Guid.NewGuid();
        var subjectIdentity = parseToSubjectIdentities(dsrRequestModel.SubjectIdentities);
        var user = await userRepository.SelectByDsrSubjectIdentitiesAsync(subjectIdentity);
        response.SubjectRequestId = dsrRequestModel.SubjectRequestId;

        if (user != null)
        {
            response.RequestStatus = DsrRequestStatus.Found;
            response.ResultsUrl = new Uri(siteUri, $"/api/dsr-requests/{dsrRequestModel.SubjectRequestId}/result");
        }
        else
        {
            response.RequestStatus = DsrRequestStatus.NotFound;
        }

        var dsr = new DsrRequest
        {
            Request = dsrRequestModel,
            Response = response,
            Results = user != null ? await dsrRepository.GetUserInformationsByUserIdAsync(user.Id) : null
        };

        // Set only after the user information has been gathered.
        response.ExpectedCompletionTime = DateTimeOffset.Now;
        await blobStorage.PutAsync(BlobStorageFolders.DsrRequests, dsr.Request.SubjectRequestId.ToString(), dsr.Serialize());

        response.EncodedRequest = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(dsrRequestModel)));

        return response;
    }

    public async Task<DsrResponseModel> VerifyDsrRequestStatusAsync(Guid id)
    {
        var dsrRequest = await dsrRepository.SelectDsrByIdAsync(id);
        // Copies the API version from the stored request onto the stored response before returning
        // it.
        dsrRequest.Response.ApiVersion = dsrRequest.Request.ApiVersion;
        return dsrRequest.Response;
    }

    private SubjectIdentitiesData parseToSubjectIdentities(List<SubjectIdentityModel> subjectIdentityList)
    {
        var subjectIdentities = new SubjectIdentitiesData();
        // A later identity of the same type overwrites an earlier one, and types not listed below
        // are skipped; Name fills FirstName.
        foreach (var subjectIdentity in subjectIdentityList)
        {
            switch (subjectIdentity.IdentityType)
            {
                case DsrSubjectIdentityType.CpfNumber:
                    subjectIdentities.IdCpf = subjectIdentity.IdentityValue;
                    break;
                case DsrSubjectIdentityType.Email:
                    subjectIdentities.ContactEmail = subjectIdentity.IdentityValue;
                    break;
                case DsrSubjectIdentityType.Phone:
                    subjectIdentities.ContactPhone = subjectIdentity.IdentityValue;
                    break;
                case DsrSubjectIdentityType.Name:
                    subjectIdentities.FirstName = subjectIdentity.IdentityValue;
                    break;
                case DsrSubjectIdentityType.LastName:
                    subjectIdentities.LastName = subjectIdentity.IdentityValue;
                    break;
            }
        }
        return subjectIdentities;
    }
}
