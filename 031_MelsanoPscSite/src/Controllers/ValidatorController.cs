/*
 * Answers anonymous GET requests with whether ValidatorService.ValidateUri accepts the query's
 * URI, returning the boolean directly.
 */
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Psc.Site.Controllers;

[Route("api/validations")]
[ApiController]
public class ValidatorController
{
    private readonly ValidatorService validatorService;

    public ValidatorController(ValidatorService validatorService)
    {
        this.validatorService = validatorService;
    }

    [AllowAnonymous]
    [HttpGet("uri")]
    public bool ValidateUri([FromQuery] string uri)
    {
        return this.validatorService.ValidateUri(uri);
    }
}
