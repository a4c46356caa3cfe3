/*
 * Turns the exception recorded by the ASP.NET Core exception handler into a JSON response. An
 * ApiException<ErrorCodesV2> becomes a 422 carrying its error code and message. Any other
 * exception becomes a 500 with a random reference code, which is also logged and attached to the
 * current trace activity so a user's report can be matched to the log entry. When
 * ReturnExceptionsToApplications is on and the caller is an Application agent, the exception chain
 * is appended to the returned text.
 */
using Melsano.Spa.Engine;
using Melsano.TelreTo.Api;
using Melsano.Spa.Engine.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OpenTelemetry.Trace;
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    public class AppExceptionHandler : IAppExceptionHandler
    {
        private readonly ILogger<AppExceptionHandler> logger;
        private readonly IOptions<MvcNewtonsoftJsonOptions> newtonsoftJsonOptions;
        private readonly IOptions<AppGeneralConfig> appConfig;

        public AppExceptionHandler(ILogger<AppExceptionHandler> logger, IOptions<MvcNewtonsoftJsonOptions> newtonsoftJsonOptions, IOptions<AppGeneralConfig> appConfig)
        {
            this.logger = logger;
            this.newtonsoftJsonOptions = newtonsoftJsonOptions;
            this.appConfig = appConfig;
        }

        public async Task HandleAsync(HttpContext context)
        {
            var exceptionFeature = context.Features.Get<IExceptionHandlerFeature>();
            // Without the feature or its Error nothing is written, so the response is left as the
            // pipeline produced it.
            if (exceptionFeature?.Error is not { } exception)
            {
                logger.LogWarning(SpaEventIds.ExceptionHandlerCalledWithoutException, "Error handler called without exception");
                return;
            }

            if (exception is ApiException<ErrorCodesV2> authEx)
            {
                logger.LogWarning(SpaEventIds.ApiExceptionCaught, authEx, "An API exception was caught");
                var apiError = new Api.ErrorModelV2
                {
                    Code = authEx.ErrorCode,
                    Message = authEx.ErrorMessage,
                    Detail = authEx.ErrorMessage,
                };
                // Applies only when the setting is on and the request's agent is an Application;
                // any other agent gets the plain message.
                if (appConfig.Value.ReturnExceptionsToApplications)
                {
                    var agent = context.GetAgent<Agent>() as Application;
                    if (agent is not null)
                    {
                        apiError.Detail = $"{apiError.Detail} -- {Util.GetExceptionChain(exception)}";
                    }
                }
                await writeResponseAsync(context, HttpStatusCode.UnprocessableEntity, apiError);
                return;
            }

            // Three random bytes give six hex characters; for example bytes 0A FF 3C become
            // "0A-FF-3C" from BitConverter and "0AFF3C" after the dashes are removed.
            var exceptionCode = generateCode(3);
            logger.LogError(SpaEventIds.UnhandledException, exception, "Unhandled exception -- code: {ExceptionCode}", exceptionCode);

            var activity = Activity.Current;
            // Marks the current trace span as failed, when there is one, so the error also shows
            // in tracing.
            activity?.SetStatus(ActivityStatusCode.Error, exception.Message);
            activity?.AddException(exception);

            var message = $"An unexpected error has occurred. Please contact technical support and enter the code {exceptionCode}.";
            if (appConfig.Value.ReturnExceptionsToApplications)
            {
                var agent = context.GetAgent<Agent>() as Application;
                if (agent is not null)
                {
                    message = $"{message} -- {Util.GetExceptionChain(exception)}";
                }
            }

            await writeResponseAsync(context, HttpStatusCode.InternalServerError, new
            {
                message,
                exceptionCode,
            });
        }

        private static string generateCode(int byteCount)
        {
            var bytes = new byte[byteCount];
            using (var rnd = RandomNumberGenerator.Create())
            {
                rnd.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        private async Task writeResponseAsync(HttpContext context, HttpStatusCode statusCode, object response)
        {
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = "application/json";
            // Uses the MVC Newtonsoft settings, so error bodies follow the same naming and
            // formatting as normal API responses.
            await context.Response.WriteAsync(JsonConvert.SerializeObject(response, newtonsoftJsonOptions.Value.SerializerSettings)).ConfigureAwait(false);
        }
    }
}
