/*
 * Handles some paths before the rest of the pipeline. "/privacy" redirects to the configured
 * external policy URL. "/verificar" redirects to "/validate", keeping the last segment and the
 * query. "/validate" or "/hd" requests that ask for the ITI validator format get a JSON body with
 * an absolute download link. Every other request goes on to the next middleware. Configuration and
 * document services are injected as InvokeAsync parameters, so they are resolved for each request.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.HealthDocuments;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration;

public class RedirectsMiddleware
{
    private const string ValidatePath = "/validate";
    private const string PrivacyPath = "/privacy";

    private readonly RequestDelegate next;

    public RedirectsMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public async Task InvokeAsync(HttpContext context, 
        IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        DocumentRepository documentRepository,
        DocumentService documentService)
    {
        // For "/" lastIndex is 0, so the block still runs.
        var lastIndex = context.Request.Path.Value.LastIndexOf('/');
        if (lastIndex > -1)
        {
            // The key is the text after the last slash. For example, "/verificar/ABC" gives "ABC".
            var key = context.Request.Path.Value.Substring(lastIndex + 1);

            if (!string.IsNullOrEmpty(appGeneralConfig.Value.PrivacyPolicyUrl))
            {
                if (context.Request.Path.StartsWithSegments(new PathString(PrivacyPath), StringComparison.InvariantCultureIgnoreCase))
                {
                    context.Response.Redirect(appGeneralConfig.Value.PrivacyPolicyUrl);
                    return;
                }
            }

            if (context.Request.Path.StartsWithSegments(new PathString("/verificar"), StringComparison.InvariantCultureIgnoreCase))
            {
                // When the first slash is also the last, no key is added. For example,
                // "/verificar/ABC?x=1" becomes "/validate/ABC?x=1" and "/verificar" becomes
                // "/validate". Deeper paths keep only their last segment.
                context.Response.Redirect(ValidatePath + (context.Request.Path.Value.IndexOf('/') != lastIndex ? "/" + key : string.Empty) + context.Request.QueryString.Value);
                return;
            }
            // Healthcare documents check for ITI validation (e.g.: /verificar/{key}?_format=application/validador-iti%20json)
            if (context.Request.Path.StartsWithSegments(new PathString(ValidatePath), StringComparison.InvariantCultureIgnoreCase) 
                || context.Request.Path.StartsWithSegments(new PathString("/hd"), StringComparison.InvariantCultureIgnoreCase))
            {
                // The query value has already been decoded, so "%20" arrives as a space. Any other
                // _format value, or none, falls through to next.
                if (context.Request.Query.TryGetValue("_format", out var query) && query.ToString().Equals("application/validador-iti json", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // These headers let the ITI validator site read this response with GET
                        // across origins.
                        context.Response.Headers.Append("Access-Control-Allow-Origin", "https://validar.iti.gov.br");
                        context.Response.Headers.Append("Access-Control-Allow-Methods", "GET");

						var ipAddress = context.Connection.RemoteIpAddress?.ToString();
						// The document is looked up by the path key, with the caller's IP passed
						// along.
						var document = await documentRepository.SelectByKeyAsync(key, ipAddress, true, false, false, false);
                        var downloadUrl = await documentService.GenerateDocumentDownloadTicketAsync(document, DocumentTicketType.Download, null, false, ipAddress, null);

                        await executeResultAsync(
							context,
							new JsonResult(new HealthDocumentResponse()
							{
								Prescription = new HealthDocumentFilesModel()
								{
									SignatureFiles = new List<HealthDocumentFileModel>()
									{
										new HealthDocumentFileModel()
										{
											// The download ticket path is resolved against the
											// site base URI to give an absolute URL.
											Url = new Uri(generalConfig.Value.GetSiteUri(), downloadUrl).AbsoluteUri
										}
									}
								}
							}));
					}
                    catch (ApiException ex)
                    {
                        // Missing, deleted and password-protected documents give 404. Other
                        // ApiException codes give 401 with the error message. Exceptions of other
                        // types are not caught.
                        if (ex.ErrorCode is ErrorCodes.DocumentNotFound or ErrorCodes.DocumentDeleted or ErrorCodes.DocumentPasswordRequired)
                        {
                            await executeResultAsync(context, new NotFoundResult());
                        }
                        else
                        {
                            await executeResultAsync(context, new UnauthorizedObjectResult(ex.ErrorMessage));
                        }
                    }

                    // Returning here skips next, so nothing else writes to the handled response.
                    return;
                }
            }
        }

        await next.Invoke(context);
    }

    /// <summary>
    /// Builds a minimal ActionContext with an empty ActionDescriptor, so MVC results can run from
    /// middleware without a controller.
    /// </summary>
    private async Task executeResultAsync(HttpContext context, IActionResult result)
    {
        var routeData = context.GetRouteData();
        var actionDescriptor = new ActionDescriptor();
        var actionContext = new ActionContext(context, routeData, actionDescriptor);
        await result.ExecuteResultAsync(actionContext);
    }
}
