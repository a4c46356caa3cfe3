/*
 * Exposes biometric subjects under api/bio/subjects, plus two face routes mounted at absolute
 * paths. Most single-subject actions follow one order. They load the entity through
 * BioSubjectsService or BioService, check a permission against that loaded entity with
 * IAuthorizationService, then read extra data and convert it to an API model. The search and list
 * actions instead rely on a RequirePermission attribute and pass the request's subscription id, or
 * the subject id, straight to a repository query. The class-level filters run for every action.
 */
using Hangfire;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Net.Mime;
using System.Threading.Tasks;
using BioSessionSummary = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionSummary;
using BioSubjectSummary = Melsano.TelreTo.Api.Bio.Subjects.BioSubjectSummary;

namespace Melsano.TelreTo.Site.Controllers
{
    [RequireBioSessionsEnabled]
    [ApiController]
    [Route("api/bio/subjects")]
    public class BioSubjectsController : ControllerBase
    {
        private BioIdentificationDocumentsService bioIdentificationDocumentsService;
        private readonly BioSubjectsService bioSubjectsService;
        private BioSubjectsRepository bioSubjectsRepository;
        private BioSessionsRepository bioSessionsRepository;
        /// <summary>
        /// mc handles the synchronous conversions; scopedModelConverter is used only for the
        /// identification document, which is converted asynchronously.
        /// </summary>
        private ModelConverter mc;
        private ScopedModelConverter scopedModelConverter;
        private readonly BioService bioService;
        private BioSensitiveDataService bioSensitiveDataService;
        private IAuthorizationService authorizationService;
        private readonly IOptions<BioConfig> bioConfig;
        private RequestContext requestContext;

        public BioSubjectsController(BioIdentificationDocumentsService bioIdentificationDocumentsService,
            BioSubjectsService bioSubjectsService, 
            BioSubjectsRepository bioSubjectsRepository,
            BioSessionsRepository bioSessionsRepository, 
            ModelConverter mc, 
            ScopedModelConverter scopedModelConverter, 
            BioService bioService, 
            BioSensitiveDataService bioSensitiveDataService,
            IAuthorizationService authorizationService, 
            IOptions<BioConfig> bioConfig,
            RequestContext requestContext)
        {
            this.bioIdentificationDocumentsService = bioIdentificationDocumentsService;
            this.bioSubjectsService = bioSubjectsService;
            this.bioSubjectsRepository = bioSubjectsRepository;
            this.bioSessionsRepository = bioSessionsRepository;
            this.mc = mc;
            this.scopedModelConverter = scopedModelConverter;
            this.bioService = bioService;
            this.bioSensitiveDataService = bioSensitiveDataService;
            this.authorizationService = authorizationService;
            this.bioConfig = bioConfig;
            this.requestContext = requestContext;
        }

        [HttpGet("{subjectId}")]
        [DocumentedApi]
        public async Task<BioSubjectModel> Get(Guid subjectId, [FromQuery] bool includeDeleted = false)
        {
            // includeDeleted is passed straight through, so a caller can ask for deleted subjects
            // too; the permission check below still runs on whatever entity comes back.
            var subject = await bioSubjectsService.GetRequiredBioSubjectAsync(subjectId, includeDeleted);
            // The permission is checked against the loaded subject rather than by attribute, so
            // the subject must be fetched before the check can run.
            await authorizationService.RequirePermissionAsync(User, subject, Api.Permissions.BioSubject);
            return mc.ToModel(subject);
        }

        
        [HttpDelete("{subjectId}")]
        public async Task Delete(Guid subjectId)
        {
            var subject = await bioSubjectsService.GetRequiredBioSubjectAsync(subjectId);
            await authorizationService.RequirePermissionAsync(User, subject, Api.Permissions.BioSubjectDelete);
            // Deletion acts on the same entity that has just passed the BioSubjectDelete check.
            await bioSubjectsService.DeleteSubjectAsync(subject, true);
        }

        [RequireNormalSubscription]
        [RequirePermission(Api.Permissions.BioSubject)]
        [HttpGet]
        public async Task<BioSubjectModel> GetByIdentifier(string identifier, bool nullExpected = false)
        {
            // With nullExpected the repository lookup is used instead of the Required one, and a
            // missing subject makes the action return null. That path reads
            // RequestSubscriptionDbId with .Value, which throws if the request has no subscription
            // id.
            BioSubject subject = nullExpected
                ? await bioSubjectsRepository.GetByIdentifierAsync(requestContext.RequestSubscriptionDbId!.Value, identifier)
                : await bioSubjectsService.GetRequiredBioSubjectByIdentifierAsync(identifier);
            return subject == null ? null : mc.ToModel(subject);
        }

        [HttpGet("{id}/identification-document")]
        public async Task<BioSubjectIdentificationDocumentModel> GetIdentificationDocumentBySubjectId(Guid id)
        {
            var subject = await bioSubjectsService.GetRequiredBioSubjectAsync(id);
            await authorizationService.RequirePermissionAsync(User, subject, Api.Permissions.BioSubjectReadIdentificationDocument);

            var identificationDocument = await bioIdentificationDocumentsService.GetBioSubjectIdentificationDocumentAsync(subject);
            return await scopedModelConverter.ToModelAsync(identificationDocument);
        }

        /// <summary>
        /// A leading slash makes this route absolute in ASP.NET Core, so the api/bio/subjects
        /// prefix is not added and it is served at api/bio/subject-faces/{faceId}.
        /// </summary>
        [HttpGet("/api/bio/subject-faces/{faceId}")]
        public async Task<BioSubjectFaceModel> GetFaceByFaceId(Guid faceId)
        {
            var face = await bioService.GetRequiredFaceAsync(faceId);

            // Face access uses the identification-document permission, checked against the face
            // entity itself.
            await authorizationService.RequirePermissionAsync(User, face, Api.Permissions.BioSubjectReadIdentificationDocument);

            // The image blob is fetched separately and paired with the face for conversion.
            var blob = await bioSubjectsRepository.GetFaceImageAsync(face);

            return mc.ToModel(new BioSubjectFaceImageAndBlob(face, blob));
        }

        [HttpGet("/api/bio/subject-faces/{faceId}/image")]
        public async Task<BioSensitiveFaceDataModel?> GetFaceFileByFaceId(Guid faceId)
        {
            var face = await bioService.GetRequiredFaceAsync(faceId);

            await authorizationService.RequirePermissionAsync(User, face, Api.Permissions.BioSubjectReadIdentificationDocument);

            // No image bytes are loaded here; the response carries only a URL built by
            // BioSensitiveDataService for this face's image.
            return new BioSensitiveFaceDataModel { ImageUrl = bioSensitiveDataService.GetUrlFromBioSubjectFaceImage(face) };
        }

        [HttpGet("{subjectId}/face")]
        [DocumentedApi]
        public async Task<BioSubjectFaceModel> GetFaceBySubjectId(Guid subjectId)
        {
            var subject = await bioSubjectsService.GetRequiredBioSubjectAsync(subjectId);

            await authorizationService.RequirePermissionAsync(User, subject, Api.Permissions.BioSubjectReadIdentificationDocument);

            // Here the repository returns the face and its blob together, unlike the face-id
            // route, which fetches the blob in a second call.
            var face = await bioSubjectsRepository.GetBioSubjectFaceAndBlobAsync(subject);
            return mc.ToModel(face);
        }

        [HttpGet("search")]
        [RequirePermission(Api.Permissions.BioSubjectList)]
        public async Task<PaginatedSearchResponse<BioSubjectSummary>> Search([FromQuery] BioSubjectSearchParams searchParams)
        {
            // Results are scoped by the request's subscription id, passed as nullable; no single
            // subject is involved, so only the attribute's permission applies.
            return await bioSubjectsRepository.SearchPaginatedAsync(requestContext.RequestSubscriptionDbId, searchParams);
        }

        [HttpGet("list")]
        [RequirePermission(Api.Permissions.BioSubjectList)]
        public async Task<PaginatedSearchResponse<BioSubjectSummary>> List([FromQuery] ListBioSubjectsPaginatedRequest request)
        {
            // The comparison is strict: with a configured maximum of 100, a Limit of 100 passes,
            // while 101 fails with BioSubjectInvalidListPaginationLimit before any query runs.
            if (request.Limit > this.bioConfig.Value.MaxAllowedSubjectListLimit)
            {
                throw new ApiException(ErrorCodesV2.BioSubjectInvalidListPaginationLimit, $"The maximum limit allowed for pagination is {this.bioConfig.Value.MaxAllowedSubjectListLimit}");
            }

            return await bioSubjectsRepository.ListPaginatedAsync(requestContext.RequestSubscriptionDbId, request);
        }

        [HttpGet("{subjectId}/authentications")]
        [RequirePermission(Api.Permissions.BioSubjectList)]
        public async Task<PaginatedSearchResponse<BioSessionSummary>> ListAuthentications(Guid subjectId,
            [FromQuery] BioSessionSearchParams searchParams)
        {
            // Sessions are queried by subjectId as given; the subject is not loaded first, so only
            // the BioSubjectList attribute is checked.
            return await this.bioSessionsRepository.ListAuthenticationSessionsAsync(subjectId, searchParams);
        }
        
        [HttpGet("{subjectId}/enrollments")]
        [RequirePermission(Api.Permissions.BioSubjectList)]
        public async Task<PaginatedSearchResponse<BioSessionSummary>> ListEnrollments(Guid subjectId, 
            [FromQuery] BioSessionSearchParams searchParams)
        {
            // Same shape as ListAuthentications, but the repository returns the subject's
            // enrollment sessions.
            return await this.bioSessionsRepository.ListEnrollmentSessionsAsync(subjectId, searchParams);
        }
    }
}
