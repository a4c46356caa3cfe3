/*
 * Turns the exception recorded by ASP.NET Core's exception handler middleware into an HTTP
 * response. HandleAsync reads the error from IExceptionHandlerFeature, logs it, and picks a status
 * code and JSON body based on the exception type. writeResponseAsync serializes each body with the
 * app's configured Newtonsoft settings. Unrecognized exceptions get a random hex code that appears
 * in both the log entry and the localized message, so the two can be matched.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
    internal class AppExceptionHandler<TErrorCodes> : IAppExceptionHandler
    {
        private readonly ILogger<AppExceptionHandler<TErrorCodes>> logger;
        private readonly IOptions<MvcNewtonsoftJsonOptions> newtonsoftJsonOptions;
        private readonly IStringLocalizerHelper stringLocalizerHelper;

        public AppExceptionHandler(ILogger<AppExceptionHandler<TErrorCodes>> logger, IOptions<MvcNewtonsoftJsonOptions> newtonsoftJsonOptions, IStringLocalizerHelper stringLocalizerHelper)
        {
            this.logger = logger;
            this.newtonsoftJsonOptions = newtonsoftJsonOptions;
            this.stringLocalizerHelper = stringLocalizerHelper;
        }

        public async Task HandleAsync(HttpContext context)
        {
            var exceptionHandlerFeature = context.Features.Get<IExceptionHandlerFeature>();
            var exception = exceptionHandlerFeature?.Error;

            // With no exception, only a warning is logged and the response is left as it is.
            if (exception is null)
            {
                logger.LogWarning(EventIds.ExceptionHandlerCalledWithoutException, "Error handler called without exception");
            }
            else if (exception is ApiException<TErrorCodes> apiException)
            {
                logger.LogWarning(EventIds.ApiExceptionCaught, apiException, "An API exception was caught");
                var error = new ErrorModel<TErrorCodes>
                {
                    Code = apiException.ErrorCode,
                    Message = apiException.ErrorMessage
                };
                // 422 carries the typed error code and message taken from the ApiException.
                await writeResponseAsync(context, HttpStatusCode.UnprocessableEntity, error);
            }
            else if (exception is ForbiddenException forbiddenException)
            {
                logger.LogWarning(EventIds.ForbiddenExceptionCaught, forbiddenException, "A forbidden exception was caught");
                // Forbidden sets only the status code; no body is written.
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            }
            else if (exception is ModelValidationException modelValidationException)
            {
                logger.LogWarning(EventIds.ModelValidationExceptionCaught, modelValidationException, "A model validation exception was caught");
                await writeResponseAsync(context, HttpStatusCode.BadRequest, modelValidationException.Errors);
            }
            else
            {
                // Three random bytes become a six-character hex code: bytes 0A, 1B, 2C give
                // "0A-1B-2C" from BitConverter, then "0A1B2C" once the dashes are removed.
                var randomNumber = new byte[3];
                using (var generator = RandomNumberGenerator.Create())
                {
                    generator.GetBytes(randomNumber);
                }
                string code = BitConverter.ToString(randomNumber).Replace("-", "");
                logger.LogError(EventIds.UnhandledException, exception, "Unhandled exception -- code: {ExceptionCode}", code);
                // The localized text is used as a format string with the code as argument {0}. The
                // body holds only Message and Code, never the exception itself.
                var error = new { Message = string.Format(getStringLocalizer()["an-unexpected-error-has-occurred"], code), Code = code };
                await writeResponseAsync(context, HttpStatusCode.InternalServerError, error);
            }
        }

        private async Task writeResponseAsync(HttpContext context, HttpStatusCode statusCode, object response)
        {
            // Status and content type are set before the body is written, because headers cannot
            // change once the response has started.
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(response, newtonsoftJsonOptions.Value.SerializerSettings)).ConfigureAwait(false);
        }

        private EngineOverridableStringLocalizer getStringLocalizer()
        {
            // The localizer is resolved on each call, keyed by this closed generic handler type.
            return stringLocalizerHelper.GetOverridableStringLocalizer<AppExceptionHandler<TErrorCodes>>();
        }
    }
}
