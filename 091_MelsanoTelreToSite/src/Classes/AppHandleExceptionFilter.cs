/*
 * Turns three kinds of controller exceptions into HTTP 422 responses with an ErrorModelV2 body:
 * certificate validation failures, password-protected PDFs, and ApiException carrying
 * ErrorCodesV2. Each branch logs a warning, builds the model, sets the result and marks the
 * exception handled. Any other exception is left unhandled, so it passes on to other filters or
 * the framework. The PDF and ApiException branches go through fillDetail. It copies the message
 * into Detail and, if configuration allows and the caller is an Application agent, appends the
 * exception chain.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using System;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Global exception handler for controllers in the application back-end.
    /// </summary>
    public class AppHandleExceptionFilter : IExceptionFilter
    {
        readonly ILogger<AppHandleExceptionFilter> logger;
        readonly ModelConverter modelConverter;        
        readonly IOptions<AppGeneralConfig> appConfig;

        /// <summary>
        /// Instantiate the filter.
        /// </summary>
        /// <param name="logger">The application logger.</param>
        /// <param name="modelConverter">An instance of <see cref="ModelConverter"/>.</param>        
        /// <param name="appConfig">The application's configuration.</param>
        public AppHandleExceptionFilter(ILogger<AppHandleExceptionFilter> logger, ModelConverter modelConverter, IOptions<AppGeneralConfig> appConfig)
        {
            this.logger = logger;
            this.modelConverter = modelConverter;            
            this.appConfig = appConfig;
        }

        /// <summary>
        /// Catch-all method for exceptions thrown by controllers.
        /// </summary>
        /// <param name="context">The current exception context.</param>
        /// <exception cref="System.ArgumentNullException">context</exception>
        public void OnException(ExceptionContext context)
        {
            // This branch skips fillDetail, so Detail stays unset; instead the exception's
            // validation results are converted through modelConverter.
            if (context.Exception is CertificateValidationException certificateException)
            {
                logger.LogWarning(EventIds.CertificateValidationExceptionCaught, certificateException, "A certificate validation exception was caught");
                var errorModel = new ErrorModelV2
                {
                    Code = ErrorCodesV2.CertificateValidationFailed,
                    Message = certificateException.Message,
                    ValidationResults = modelConverter.ToModel(certificateException.ValidationResults)
                };
                context.Result = new ObjectResult(errorModel) { StatusCode = StatusCodes.Status422UnprocessableEntity };
                // Setting ExceptionHandled stops the exception from propagating further, so the
                // ObjectResult above becomes the response.
                context.ExceptionHandled = true;
            }
            else if (context.Exception is PasswordProtectedPdfException)
            {
                logger.LogWarning(EventIds.PasswordProtectedPdfExceptionCaught, context.Exception, "A password protected PDF exception was caught");
                var errorModel = fillDetail(context, new ErrorModelV2
                {
                    Code = ErrorCodesV2.PdfPasswordProtected,
                    Message = "The PDF is password-protected",
                });
                context.Result = new ObjectResult(errorModel) { StatusCode = StatusCodes.Status422UnprocessableEntity };
                context.ExceptionHandled = true;
            }
            else if (context.Exception is ApiException<ErrorCodesV2> ex)
            {
                logger.LogWarning(SpaEventIds.ApiExceptionCaught, ex, "An API exception was caught");
                
                // Details is copied when the thrower attached a string dictionary (the model's
                // details type); any other object is left out of the response.
                var errorModel = fillDetail(context, new ErrorModelV2
                {
                    Code = ex.ErrorCode,
                    Message = ex.ErrorMessage,
                    Details = ex.Details as Dictionary<string, string>
                });
                context.Result = new ObjectResult(errorModel) { StatusCode = StatusCodes.Status422UnprocessableEntity };
                context.ExceptionHandled = true;
            }            
        }

        /// <summary>
        /// Mutates the given model and returns the same instance, so callers can wrap the object
        /// initializer in the call.
        /// </summary>
        private ErrorModelV2 fillDetail(ExceptionContext context, ErrorModelV2 errorModel)
        {
            errorModel.Detail = errorModel.Message;
            // The option is read through IOptions.Value on each call, not cached in the
            // constructor.
            if (this.appConfig.Value.ReturnExceptionsToApplications)
            {
                // Only Application agents receive the exception chain; any other agent type, or no
                // matching agent, gets just the message in Detail.
                var agent = context.HttpContext.GetAgent<Agent>();
                if (agent is Application)
                {
                    // For example, Detail "The PDF is password-protected" becomes "The PDF is
                    // password-protected -- " followed by the text returned by
                    // Util.GetExceptionChain.
                    errorModel.Detail += " -- " + Util.GetExceptionChain(context.Exception);
                }
            }
            return errorModel;
        }
    }
}
