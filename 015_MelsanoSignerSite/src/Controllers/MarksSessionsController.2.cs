/*
 * Exposes marks sessions over HTTP by forwarding each action to MarksSessionService. Reading and
 * updating a session by id need no authentication, while both create actions hand the caller's
 * identity to the service.
 */
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.SwaggerExamples;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Filters;

namespace Melsano.Signer.Site.Controllers;


/// <summary>
/// ApiController binds complex parameters from the request body and answers 400 on invalid model
/// state before an action runs.
/// </summary>
[ApiController]
[Route("api/marks-sessions")]
public class MarksSessionsController : BusinessController
{
    private readonly MarksSessionService marksSessionService;

    public MarksSessionsController(BusinessService businessService, MarksSessionService marksSessionService)
        : base(businessService) 
    {
        this.marksSessionService = marksSessionService;
    }

    [DocumentedApi]
    [AllowAnonymous]
    [HttpGet("{id}")]
    public Task<MarksSessionModel> Get(Guid id)
    {
        return this.marksSessionService.GetAsync(id);
    }

    /// <summary>
    /// Anonymous like Get, so knowing a session id is enough to change it.
    /// </summary>
    [AllowAnonymous]
    [HttpPut("{id}")]
    public Task Update(Guid id, MarksSessionData request)
    {
        // A plain Task result gives an empty 200 response once the service finishes.
        return this.marksSessionService.UpdateAsync(id, request);
    }

    [DocumentedApi]
    [HttpPost]
    [SwaggerRequestExample(typeof(MarksSessionCreateRequest), typeof(MarksSessionCreateRequestExample))]
    public Task<MarksSessionCreateResponse> Create(MarksSessionCreateRequest request)
    {
        // User is the request's ClaimsPrincipal, which lets the service tie the new session to the
        // caller.
        return this.marksSessionService.CreateAsync(request, this.User);
    }

    [DocumentedApi]
    [HttpPost("documents")]
    [SwaggerRequestExample(typeof(CreateDocumentRequest), typeof(CreateDocumentRequestExample))]
    public Task<MarksSessionCreateResponse> CreateDocuments(CreateDocumentRequest request)
    {
        return this.marksSessionService.CreateFromDocumentAsync(request, this.User);
    }
}
