/*
 * Turns a deep-link request into a link string from LinksProvider and sends it back as a JSON
 * string. Both endpoints let anonymous callers in, and neither adds checks of its own beyond the
 * model validation that [ApiController] applies.
 */
using Melsano.Psc.Api.DeepLinks;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;


namespace Melsano.Psc.Site.Controllers;

[AllowAnonymous]
[ApiController]
[Route("api/deep-links")]
public class DeepLinksController : ControllerBase
{
  private readonly LinksProvider linksProvider;

  public DeepLinksController(LinksProvider linksProvider)
  {
    this.linksProvider = linksProvider;
  }

  [HttpPost("auth")]
  public IActionResult CreateSignerLink(AuthDeepLinkRequest request)
  {
    // The request fields go straight to the provider, which builds the whole URL, including the
    // part that depends on the mobile OS.
    string url = linksProvider.GetAuthenticateDeepLink(request.RequestId, request.RequestVersion, request.MobileOS);
    return new JsonResult(url);
  }

  [HttpPost("issue")]
  public IActionResult CreateIssueLink(IssueDeepLinkRequest request)
  {
    string url = linksProvider.GetIssueDeepLink(request.OrderNumber, request.IssueSecret1, request.IssueSecret2, request.MobileOS);
    return new JsonResult(url);
  }

}
