/*
 * Exposes HTTP endpoints under api/dsr-requests for creating a data subject request, polling its
 * status by id and reading its stored results. Creation and polling go through the DSR service,
 * while results are read directly from the repository's stored request. Every action is gated by a
 * RequirePermission attribute: create for the POST and read for the GETs.
 */
using Melsano.Signer.Api.Dsr;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/dsr-requests")]
    public class DsrController : BusinessController
    {
        private readonly DsrService dsrService;
        private readonly DsrRepository dsrRepository;
        private readonly ExceptionBuilder exception;
        public DsrController(
            BusinessService businessService,
            DsrService dsrService,
            DsrRepository dsrRepository,
            ExceptionBuilder exception
            ) : base(businessService)
        {
            this.dsrService = dsrService;
            this.dsrRepository = dsrRepository;
            this.exception = exception;
        }

        [HttpPost]
        [RequirePermission(Api.Permissions.DsrRequestCreate, true)]
        public async Task<DsrResponseModel> ProcessDsrRequest(DsrRequestModel model)
        {
            // Only requests whose SubjectRequestType equals None reach the service. Any other
            // value is rejected with an API error that carries the rejected value.
            if(model.SubjectRequestType != Api.DsrSubjectRequestType.None)
            {
                throw exception.Api(Api.ErrorCodes.RIDIrequestfieldIsInvalid, model.SubjectRequestType);
            }

            return await dsrService.ProcessDsrRequestAsync(model);
        }

        [HttpGet("{id}")]
        [RequirePermission(Api.Permissions.DsrRequestRead, true)]
        public async Task<DsrResponseModel> DsrRequestPolling(Guid id)
        {
            return await dsrService.VerifyDsrRequestStatusAsync(id);
        }
        [HttpGet("{id}/result")]
        [RequirePermission(Api.Permissions.DsrRequestRead, true)]
        public async Task<DsrResultsModel> GetUserInformations(Guid id)
        {
            // Only the Results part of the stored request is returned, not its status, which comes
            // from the polling route instead.
            var requestedDsr= await dsrRepository.SelectDsrByIdAsync(id);
            return requestedDsr.Results;
        }
        [HttpGet]
        [RequirePermission(Api.Permissions.DsrRequestRead, true)]
        public Task GetDsrRequest()
        {
            return Task.CompletedTask;
        }

    }

}
