/*
 * Asks a subscription's file validation webhook whether a described file should be accepted, and
 * stores a FileValidationEvent for every attempt. Both public overloads funnel into
 * validateFileAsync. The session overload also looks up the session's subscription and adds the
 * session id and a protected callback argument to the request. sendRequestAsync makes the HTTP
 * call under the configured timeout and turns each failure stage into a localized message rather
 * than throwing. A result with no parsed response counts as failure, and the subscription's
 * AcceptOnError setting then decides between accepting the file and rejecting it with that
 * message.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.TelreTo;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services
{
    public class FileValidationService
    {
        private readonly IHttpClientFactory clientFactory;
        private readonly ILogger<FileValidationService> logger;
        private readonly BlobStorage blobStorage;
        private readonly SubscriptionCache subscriptionCache;
        private readonly IOptions<AppGeneralConfig> appConfig;
        private readonly IStringLocalizer<FileValidationService> stringLocalizer;
        private readonly IDataProtectionProvider dataProtectionProvider;
        private readonly EntitiesRepository entitiesRepository;

        public FileValidationService(IHttpClientFactory clientFactory, ILogger<FileValidationService> logger, BlobStorage blobStorage,
            SubscriptionCache subscriptionCache, IOptions<AppGeneralConfig> appConfig, IStringLocalizer<FileValidationService> stringLocalizer,
            IDataProtectionProvider dataProtectionProvider, EntitiesRepository entitiesRepository)
        {
            this.clientFactory = clientFactory;
            this.logger = logger;
            this.blobStorage = blobStorage;
            this.subscriptionCache = subscriptionCache;
            this.appConfig = appConfig;
            this.stringLocalizer = stringLocalizer;
            this.dataProtectionProvider = dataProtectionProvider;
            this.entitiesRepository = entitiesRepository;
        }

        /// <summary>
        /// With no session, SignatureSessionId and CallbackArgument in the request stay null.
        /// </summary>
        public Task<ValidateFileResponse> ValidateFileAsync(FileDescription file, Subscription subscription)
        {
            return validateFileAsync(file, subscription, null);
        }

        public async Task<ValidateFileResponse> ValidateFileAsync(FileDescription file, SignatureSession session)
        {
            // The subscription comes from the cache by the session's SubscriptionId, and the
            // session is passed on so its id and callback argument reach the request.
            var sub = await subscriptionCache.GetAsync(session.SubscriptionId);
            return await validateFileAsync(file, sub, session);
        }

        private async Task<ValidateFileResponse> validateFileAsync(FileDescription file, Subscription sub, SignatureSession session)
        {
            var request = new ValidateFileRequest()
            {
                Name = file.Name,
                ContentType = file.ContentType,
                Length = file.Length,
                SignatureSessionId = session?.Id,
                CallbackArgument = session?.GetCallbackArgument(dataProtectionProvider)
            };
            // Throws InvalidOperationException when the subscription has no file validation API
            // enabled, before any HTTP call is made or event is stored.
            var settings = await getFileValidationSettingsAsync(sub);
            // The client name joins the class name and subscription id, giving each subscription
            // its own named client.
            var client = clientFactory.CreateClient($"{nameof(FileValidationService)}:{sub.Id}");
            var httpRequest = WebhookUtils.BuildRequest(request, settings, dataProtectionProvider);
            // Started after the request is built, so Duration covers only the send, status check,
            // body read and parse.
            Stopwatch sw = Stopwatch.StartNew();
            var result = await sendRequestAsync(client, httpRequest);
            if (result.Exception != null)
            {
                logger.LogWarning(EventIds.FileValidationApiError, result.Exception, "File validation API error for subscription {Subscription}", sub.Id);
            }

            // Built for every attempt, successful or not, with response and exception text cropped
            // to 500 characters. When sending failed before any reply, StatusCode keeps its
            // default and is stored as 0.
            var evt = new FileValidationEvent()
            {
                Id = Util.NewId(),
                SubscriptionId = sub.Id,
                Date = DateTimeOffset.Now,
                Duration = sw.Elapsed,
                Success = result.Success,
                ResponseStatusCode = (int)result.StatusCode,                
                Response = result.RawResponse?.Crop(500),
                Exception = result.Exception?.ToString()?.Crop(500)
            };
            entitiesRepository.AddEntity(evt);
            // Saved before the accept or reject decision, so the record persists even for rejected
            // files.
            await entitiesRepository.SaveChangesAsync();

            if (result.Success)
            {
                return result.Response;
            }
            else
            {
                // With AcceptOnError, a timeout, unreachable endpoint or malformed reply lets the
                // file through; otherwise the localized error becomes the reject reason.
                if (settings.AcceptOnError)
                {
                    return new ValidateFileResponse()
                    {
                        Accept = true
                    };
                }

                return new ValidateFileResponse()
                {
                    Accept = false,
                    RejectReason = result.ErrorMessage
                };
            }
        }

        /// <summary>
        /// Send, status check, body read and JSON parse each have their own catch. Each catch
        /// records the exception and a localized message and returns early, so later fields stay
        /// unset and Success stays false.
        /// </summary>
        private async Task<FileValidationResult> sendRequestAsync(HttpClient client, HttpRequestMessage request)
        {
            var result = new FileValidationResult();

            HttpResponseMessage httpResponse;
            try
            {
                // The token source cancels the send after FileValidationApiTimeout. The resulting
                // OperationCanceledException maps to the Timeout message, and any other send error
                // maps to Unavailable.
                using (var cts = new CancellationTokenSource(appConfig.Value.FileValidationApiTimeout))
                {
                    httpResponse = await client.SendAsync(request, cts.Token);
                }
            }
            catch (Exception e)
            {
                result.Exception = e;
                result.ErrorMessage =
                    (e is OperationCanceledException) ? stringLocalizer["Timeout"] : stringLocalizer["Unavailable"];
                return result;
            }

            // Set before the status check so the event keeps the code even for non-success
            // replies.
            result.StatusCode = httpResponse.StatusCode;

            try
            {
                await httpResponse.EnsureSuccessStatusCodeAsync(true);
            }
            catch (Exception ex)
            {
                result.Exception = ex;
                // For example, a 503 reply fills the Unsuccessful template with 503 and the
                // reply's reason phrase.
                result.ErrorMessage = string.Format(stringLocalizer["Unsuccessful"], (int)httpResponse.StatusCode, httpResponse.ReasonPhrase);
                return result;
            }

            try
            {
                result.RawResponse = await httpResponse.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                result.Exception = e;
                result.ErrorMessage = stringLocalizer["ResponseReadError"];
                return result;
            }

            try
            {
                // RawResponse is already set here, so the event can store the body even when
                // parsing fails.
                result.Response = JsonConvert.DeserializeObject<ValidateFileResponse>(result.RawResponse);
            }
            catch (Exception e)
            {
                result.Exception = e;
                result.ErrorMessage = stringLocalizer["BadResponse"];
                return result;
            }

            return result;
        }

        /// <summary>
        /// The check runs synchronously, and the awaiting caller receives the exception from the
        /// returned call.
        /// </summary>
        private Task<FileValidationApiSettings> getFileValidationSettingsAsync(Subscription subscription)
        {
            if (!subscription.IsFileValidationApiEnabled)
            {
                throw new InvalidOperationException("The subscription of the given object does not have a file validation API configured");
            }
            return Task.FromResult(subscription.FileValidationApiSettings);
        }

        /// <summary>
        /// Outcome of one webhook call. Success depends only on whether a parsed Response exists.
        /// </summary>
        private class FileValidationResult
        {
            public Exception Exception { get; set; }
            public string ErrorMessage { get; set; }

            public HttpStatusCode StatusCode { get; set; }
            public string RawResponse { get; set; }
            public ValidateFileResponse Response { get; set; }
            public bool Success
            {
                get { return Response != null; }
            }
        }
    }
}
