/*
 * Sits in front of the rest of the request pipeline and either answers some document-related paths
 * itself or passes the request on. It takes the last path segment as the document key. It
 * redirects /privacy to a configured policy URL and rewrites /verificar to /validate, keeping the
 * key and the query string. For /validate or /hd with a particular _format value, it looks up the
 * document, creates a download ticket and writes JSON holding an absolute link to it. Any other
 * request goes to the next delegate.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.HealthDocuments;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration
{
    public class RedirectsMiddleware
    {
        const string ValidatePath = "/validate";
        const string PrivacyPath = "/privacy";
        private readonly RequestDelegate next;
        public RedirectsMiddleware(RequestDelegate  next)
        {
            this.next = next;
        }

        /// <summary>
        /// The parameters after the context are resolved from dependency injection for each
        /// request, as ASP.NET Core does for convention-based middleware.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appGeneralConfig, DocumentRepository documentRepository, DocumentService documentService)
        {
                //  gets the document key from the path
                var index = context.Request.Path.Value.LastIndexOf('/');
            // A path with no slash skips all handling and goes straight to the next delegate.
            if (index > -1)
            {
                var path = context.Request.Path.Value.Substring(index + 1);

                // When no policy URL is configured, /privacy is not intercepted and falls through
                // to the later checks and the pipeline.
                if (!string.IsNullOrEmpty(appGeneralConfig.Value.PrivacyPolicyUrl))
                {
                    // StartsWithSegments matches "/privacy" and "/privacy/…" but not "/privacyx".
                    if (context.Request.Path.StartsWithSegments(new  PathString(PrivacyPath), StringComparison.InvariantCultureIgnoreCase))
                    {
                        context.Response.Redirect(appGeneralConfig.Value.PrivacyPolicyUrl);
                        return;
                    }
                }
                if (context.Request.Path.StartsWithSegments(new  PathString("/verificar"), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The key is kept only when the path has more than one slash:
                    // "/verificar/abc?x=1" gives first slash 0 and last slash 9, so it becomes
                    // "/validate/abc?x=1"; "/verificar" has both at 0 and becomes "/validate".
                    context.Response.Redirect(ValidatePath + (context.Request.Path.Value.IndexOf('/') != index ? "/" + path : string.Empty) + context.Request.QueryString.Value);
                    return;
                }
                //  intercepts /validate to check the _format parameter
                if (context.Request.Path.StartsWithSegments(new PathString(ValidatePath), StringComparison.InvariantCultureIgnoreCase) || 
                    context.Request.Path.StartsWithSegments(new PathString("/hd"), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Without this exact _format value (case ignored), /validate and /hd requests
                    // are left to the rest of the pipeline.
                    if (context.Request.Query.TryGetValue("_format", out var values) && values.ToString().Equals("application/validador-iti json", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            //  adds headers
                            context.Response.Headers.Append("Access-Control-Allow-Origin", "https://validar.iti.gov.br");
                            context.Response.Headers.Append("Access-Control-Allow-Methods", "GET");

                            //  gets the document
                            var ipAddress = context.Connection.RemoteIpAddress?.ToString();
                            // The last path segment is used as the document key, and the caller's
                            // IP address is passed with it.
                            var document = await documentRepository.SelectByKeyAsync(path, ipAddress, true, false, false, false);
                            var url = await documentService.GenerateDocumentDownloadTicketAsync(document, DocumentTicketType.HealthAccessDownload, null, false, ipAddress, null);

                            //  returns the response
                            await executeResultAsync(context, new JsonResult(new HealthDocumentResponse
                            {
                                Prescription = new HealthDocumentFilesModel
                                {
                                    SignatureFiles = [new HealthDocumentFileModel
                                    {
                                        // The ticket URL is resolved against the site's base URI
                                        // so the JSON carries an absolute link.
                                        Url = new Uri(generalConfig.Value.GetSiteUri(), url).AbsoluteUri
                                    }]
                                }
                            }));
                        }
                        catch (ApiException e)
                        {
                            // These three codes are reported as 404. Any other ApiException
                            // becomes 401 with its message, and other exception types propagate.
                            if (e.ErrorCode == ErrorCodes.OnlyNotExpiredDocumentsAllowed ||
                                e.ErrorCode == ErrorCodes.DocumentDeleted ||
                                e.ErrorCode == ErrorCodes.RequestedDocumentNotFound)
                            {
                                await executeResultAsync(context, new NotFoundResult());
                            }
                            else
                            {
                                await executeResultAsync(context, new UnauthorizedObjectResult(e.ErrorMessage ));
                            }
                        }
                        // The response has already been written, so the next delegate must not
                        // run.
                        return;
                    }
                }
            }
            await next.Invoke(context);
        }

        /// <summary>
        /// Runs an MVC action result outside a controller by building an ActionContext from the
        /// current route data and an empty ActionDescriptor.
        /// </summary>
        async Task executeResultAsync(HttpContext context, IActionResult result)
        {
            var routeData = context.GetRouteData();
            var actionDescriptor = new ActionDescriptor();

            var actionContext = new ActionContext(context, routeData, actionDescriptor);
            await result.ExecuteResultAsync(actionContext);
        }
    }
}
