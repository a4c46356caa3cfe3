/*
 * Web API exception filter that sends every exception to telemetry and then lets
 * WebApiUtil.HandleExceptionEvent try to turn it into a response. The filter passes itself in as
 * the error-model builder. When handling succeeds, it adds headers carrying the error code, failed
 * URL, resource or operation, depending on the exception type. When handling fails, it logs the
 * exception as an error. For entity validation failures, the log lists each entity's property
 * errors.
 */
using Melsano.CommonWebApi;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web.Http.Filters;

namespace Melsano.TelreTo.Site {
    public class HandleExceptionsAttribute : ExceptionFilterAttribute, IRestErrorModelBuilder<ErrorModel> {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public override void OnException(HttpActionExecutedContext actionExecutedContext) {
            var exception = actionExecutedContext.Exception;
            // Tracking happens before handling, so both handled and unhandled exceptions reach
            // telemetry.
            Global.Telemetry.TrackException(exception);

            // The header additions below dereference Response, so they rely on a true result
            // coming with a response already set.
            if (WebApiUtil.HandleExceptionEvent(actionExecutedContext, this)) {
                if (exception is TelreToException) {
                    actionExecutedContext.Response.Headers.Add(Constants.HttpHeaders.TelreToErrorCode,
                        ((TelreToException)exception).ErrorCode.ToString());
                    // Checked only inside the TelreToException branch, so the failed-URL header is
                    // added only alongside an error-code header.
                    if (exception is RequestFileDownloadException) {
                        actionExecutedContext.Response.Headers.Add(Constants.HttpHeaders.TelreToFailedUrl, ((RequestFileDownloadException)exception).Uri);
                    }
                } else if (exception is RestServerResourceNotFoundException) {
                    var notFoundException = (RestServerResourceNotFoundException)exception;
                    // The header is added only when both name and id are present. It joins them
                    // with a space, for example "Document 42".
                    if(!string.IsNullOrEmpty(notFoundException.ResourceName) && !string.IsNullOrEmpty(notFoundException.ResourceId)) {
                        actionExecutedContext.Response.Headers.Add(Constants.HttpHeaders.RestResource, $"{notFoundException.ResourceName} {notFoundException.ResourceId}");
                    }
                } else if (exception is RestServerForbiddenOperationException) {
                    var forbiddenException = (RestServerForbiddenOperationException)exception;
                    if (!string.IsNullOrEmpty(forbiddenException.ResourceName) && !string.IsNullOrEmpty(forbiddenException.ResourceId)) {
                        actionExecutedContext.Response.Headers.Add(Constants.HttpHeaders.RestResource, $"{forbiddenException.ResourceName} {forbiddenException.ResourceId}");
                    }
                    // The operation header is independent of the resource header and may be sent
                    // without it.
                    if (!string.IsNullOrEmpty(forbiddenException.Operation)) {
                        actionExecutedContext.Response.Headers.Add(Constants.HttpHeaders.RestOperation, forbiddenException.Operation);
                    }
                } else if (exception is Pki.ValidationException) {
                    // Gives validation errors the same error-code header as TelreToException
                    // responses.
                    actionExecutedContext.Response.Headers.Add(Constants.HttpHeaders.TelreToErrorCode, ErrorCodes.ValidationError.ToString());
                }
            } else {
                if (exception is DbEntityValidationException) {
                    var validationException = (DbEntityValidationException)exception;
                    // The first argument logs the exception itself. The formatted list adds the
                    // per-entity details, which the exception's message does not include.
                    logger.Error(actionExecutedContext.Exception, "Unhandled DbEntityValidationException in Web API. Validation errors:\r\n{0}", entityValidationErrorsToString(validationException.EntityValidationErrors));
                } else {
                    logger.Error(actionExecutedContext.Exception, "Unhandled exception in Web API");
                }
            }
        }

        /// <summary>
        /// Builds one line per entity, for example "- Entity Order -- Name: required / Email:
        /// invalid". The lines are joined with the platform newline.
        /// </summary>
        private static string entityValidationErrorsToString(IEnumerable<DbEntityValidationResult> validationErrors) {
            var list = new List<string>();

            foreach (var entityErrors in validationErrors) {
                string meName;
                try {
                    // The entity's ToString may throw, for example on state it cannot read, so "?"
                    // stands in to keep the log message from failing.
                    meName = entityErrors.Entry.Entity.ToString();
                } catch {
                    meName = "?";
                }
                var meStr = string.Join(" / ", entityErrors.ValidationErrors.Select(e => $"{e.PropertyName}: {e.ErrorMessage}"));
                list.Add($"- Entity {meName} -- {meStr}");
            }

            return string.Join(Environment.NewLine, list);
        }

        /// <summary>
        /// Builds a body model for TelreToException and Pki.ValidationException. For every other
        /// exception type, it returns null.
        /// </summary>
        public ErrorModel BuildErrorModel(Exception exception) {
            if (exception is TelreToException) {
                logger.Info(exception, "TelreToException caught");
                return ((TelreToException)exception).GetModel();
            } else if (exception is Pki.ValidationException) {
                logger.Info(exception, "ValidationException caught");
                var pkiValidationException = (Pki.ValidationException)exception;
                var errorModel = ErrorModel.Create(ErrorCodes.ValidationError, "A validation error has occurred");
                // Copies the validation results into the model, so the client receives each failed
                // check alongside the generic message.
                errorModel.ValidationResults = pkiValidationException.ValidationResults.ToModel();
                return errorModel;
            }

            return null;
        }
    }
}
