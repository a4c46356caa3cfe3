using System;
using System.Security.Claims;
using System.Threading.Tasks;

using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.SwaggerExamples;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Filters;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Session endpoints. Reading and updating go by the session GUID alone and need no signed-in user.
/// Creating a session passes the caller's principal to the service.
/// </summary>
[ApiController]
[Route("api/marks-sessions")]
public class MarksSessionsController : BusinessController
{
    private readonly MarksSessionService marksSessionService;

    public MarksSessionsController(BusinessService businessService, MarksSessionService marksSessionService) : base(businessService)
    {
        this.marksSessionService = marksSessionService;
    }

    /// <summary>
    /// Gets the state of a MarksSession by its identification.
    /// </summary>
    /// <param name="id">The anonymous identification of the SignatureSession to be consulted.</param>
    /// <response code="200">The state of the MarksSession.</response>
    [DocumentedApi]
    [HttpGet("{id}")]
    [AllowAnonymous]
    public Task<MarksSessionModel> Get(Guid id)
    {
        // With AllowAnonymous, the route GUID is the only thing that selects the session.
        return marksSessionService.GetAsync(id);
    }

    /// <summary>
    /// Updates a MarksSession.
    /// </summary>
    /// <param name="id">The anonymous identification of the MarksSession to be updated.</param>
    /// <param name="request">The data to update the MarksSession.</param>
    /// <remarks>
    ///
    /// Sample request:
    ///
    ///     {
    ///       "state": "Closed",
    ///     }
    ///
    /// </remarks>
    /// <response code="200">The MarksSession was updated.</response>
    /// <response code="400">If the request data are not valid or if there are no valid updates to perform.</response>
    /// <response code="404">If the MarksSession is not found.</response>
    [HttpPut("{id}")]
    [AllowAnonymous]
    public Task Update(Guid id, MarksSessionData request)
    {
        // This is also anonymous. The body, such as a state change to Closed, applies to whichever
        // session the GUID names.
        return marksSessionService.UpdateAsync(id, request);
    }

    /// <summary>
    /// <para>Creates a new signature session.</para>
    /// </summary>
    /// <remarks>
    /// Available on SDKs: .Net (MelsanoCloudClient)
    /// </remarks>
    /// <response code="200">The identification of the session has been created.</response>
    [DocumentedApi]
    [HttpPost]
    [SwaggerRequestExample(typeof(MarksSessionCreateRequest), typeof(MarksSessionCreateRequestExample))]
    public Task<MarksSessionCreateResponse> Create(MarksSessionCreateRequest request)
    {
        // Unlike Get and Update, this call passes the caller's principal along.
        return this.marksSessionService.CreateAsync(request, User);
    }

    /// <summary>
    /// Creates a new signature sessions from a document containing a mark request.
    /// </summary>
    /// <response code="200">The identifications of the sessions have been created.</response>
    [DocumentedApi]
    [HttpPost("documents")]
    [SwaggerRequestExample(typeof(CreateDocumentRequest), typeof(CreateDocumentRequestExample))]
    public Task<MarksSessionCreateResponse> CreateDocuments(CreateDocumentRequest request)
    {
        // One document request can yield several sessions, and all of their identifications come
        // back in a single response.
        return this.marksSessionService.CreateFromDocumentAsync(request, User);
    }
}
