/*
 * Serves the TELRIVIK callback endpoints: a form-posted code is exchanged for a bearer access
 * token, and that token then guards the transaction info and transaction update calls. Both
 * guarded actions compare the body's Code with the string stored in HttpContext.Items, load the
 * session through TelrivikLocalProxyService, and answer 400 if the session is cancelled.
 * Transaction info returns the CPF, the name and each document as base64 with optional stamp
 * placement. The update action returns a redirect URL built from the session's error or success
 * URL, and it saves the request into the session data only on success.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.Core;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Models;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Utilities;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Controllers
{
    /// <summary>
    /// The class allows anonymous access so that the token endpoint can be called without
    /// credentials, while the other two actions opt in to token checks through their own attribute.
    /// </summary>
    [ApiController]
    [AllowAnonymous]
    public class TelrivikCallbackController : ControllerBase
    {
        private readonly TelrivikLocalProxyService telrivikService;
        private readonly ILogger<TelrivikCallbackController> logger;
        /// <summary>
        /// Key in HttpContext.Items whose string value must equal the Code sent in the request
        /// body.
        /// </summary>
        public const string TelrivikCodeHttpContextKey = "TelrivikCode";

        public TelrivikCallbackController(TelrivikLocalProxyService telrivikService, ILogger<TelrivikCallbackController> logger)
        {
            this.telrivikService = telrivikService;
            this.logger = logger;
        }

        [HttpPost("/oauth/token")]
        [Consumes("application/x-www-form-urlencoded")]
        public async Task<ActionResult<GetTokenResponse>> GetTokenAsync([FromForm] GetTokenRequest request, CancellationToken ct)
        {
            // A null token means the service rejected the code or client, and the caller gets 401.
            var (jwtAccessToken, expiresInSecs) = await telrivikService.ValidateAndGenerateTokenAsync(request);
            if (jwtAccessToken == null)
            {
                logger.LogWarning("Failed token request for code {Code} with client {ClientId}.", request.Code, request.ClientId);
                return Unauthorized();
            }
            return Ok(new GetTokenResponse
            {
                AccessToken = jwtAccessToken,
                TokenType = "Bearer",
                ExpiresInSecs = expiresInSecs
            });
        }

        [HttpPost("/transactionInfo")]
        [AuthorizeWithAccessToken]
        public async Task<ActionResult<GetTransactionInfoResponse>> GetTransactionInfoAsync(
            [FromBody] GetTransactionInfoRequest request, CancellationToken ct)
        {
            // A missing entry, a value that is not a string, or a different code all lead to 401,
            // so a token cannot be used to read another code's session.
            if (!HttpContext.Items.TryGetValue(TelrivikCodeHttpContextKey, out var codeValue) ||
                request.Code != codeValue as string)
            {
                return Unauthorized();
            }
            var sessionData = await telrivikService.GetSessionDataAsync(request.Code);
            if (sessionData.IsCancelled)
            {
                logger.LogWarning("TelriVik transaction {Code} was cancelled.", request.Code);
                return BadRequest("Transaction was cancelled by the user.");
            }

            return Ok(new GetTransactionInfoResponse
            {
                Cpf = sessionData.Cpf,
                Name = sessionData.Name,
                Documents = sessionData.Documents.ConvertAll(d =>
                {
                    // Each stored document maps to one TransactionDocument, and StampOptions stays
                    // null when the document has no stamp options. Page, X and Y are copied to
                    // Page, AlignX and AlignY.
                    return new TransactionDocument
                    {
                        DataBase64 = d.File.ToBase64(),
                        Description = d.Description,
                        Filename = d.FileName,
                        RefId = d.Id,
                        StampOptions = d.StampOptions != null ? new TransactionDocumentStampOptions
                        {
                            Page = d.StampOptions.Value.Page,
                            AlignX = d.StampOptions.Value.X,
                            AlignY = d.StampOptions.Value.Y
                        } : null
                    };
                }).ToList(),
            });
        }

        [HttpPost("/updateTransaction")]
        [AuthorizeWithAccessToken]
        public async Task<ActionResult<UpdateTransactionResponse>> UpdateTransactionAsync([FromBody] UpdateTransactionRequest request)
        {
            if (!HttpContext.Items.TryGetValue(TelrivikCodeHttpContextKey, out var codeValue) ||
                request.Code != codeValue as string)
            {
                return Unauthorized();
            }

            // The cancellation check runs before the status is looked at, so a cancelled session
            // gives 400 even when a success status is reported.
            var sessionData = await telrivikService.GetSessionDataAsync(request.Code);

            if (sessionData.IsCancelled)
            {
                logger.LogWarning("TelriVik transaction {Code} was cancelled.", request.Code);
                return BadRequest("Transaction was cancelled by the user.");
            }
            
            // Build local session from code
            _ = telrivikService.BuildSessionFromCode(request.Code);

            // Any status other than StatusCodes.Success is handled as a failure, and the session
            // is left unchanged.
            if (request.Status != StatusCodes.Success)
            {
                // If there was an error, we will redirect to the error URL
                logger.LogWarning(
                    "TelriVik transaction {Code} failed with status {Status}: {Description}",
                    request.Code,
                    request.Status,
                    request.Description
                );

                // bool.ToString() yields "False", so the redirect gets code=<session
                // code>&success=False appended to RedirectOnErrorUrl.
                var errorDestinationUrl = new UriBuilder(sessionData.RedirectOnErrorUrl)
                    .AddQueryParameter("code", sessionData.Code)
                    .AddQueryParameter("success", false.ToString());

                return Ok(new UpdateTransactionResponse
                {
                    Status = request.Status,
                    Description = request.Description,
                    RedirectUrl = errorDestinationUrl.Uri.ToString()
                });
            }
            
            logger.LogInformation(
                    "TelriVik transaction {Code} succeeded. Updating session data and redirecting.",
                    request.Code
                );

            // Update session data and proceed
            sessionData = await telrivikService.UpdateSessionDataAsync(sessionData, request);

            var destinationUrl = new UriBuilder(sessionData.RedirectOnSuccessUrl)
                                    .AddQueryParameter("code", sessionData.Code)
                                    .AddQueryParameter("success", true.ToString());

            return Ok(new UpdateTransactionResponse
            {
                Status = request.Status,
                Description = request.Description,
                RedirectUrl = destinationUrl.Uri.ToString()
            });
        }
    }
}
