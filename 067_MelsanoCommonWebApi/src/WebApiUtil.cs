using Melsano.RestClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;

namespace Melsano.CommonWebApi
{
    /// <summary>
    /// Common service-level utility methods
    /// </summary>
    public static class WebApiUtil
    {
        /// <summary>
        /// Handle exceptions which can occur when processing request in controller and produce a proper error response.
        /// Known REST exceptions are handled automatically.
        /// All other exceptions are handled by specific <see cref="IRestErrorModelBuilder{TErrorModel}"/> implementation.
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        /// <param name="errorModelBuilder"></param>
        /// <returns>True if exception was handled, False if exception couldn't be mapped to a response and should be handled elsewhere as an Internal Server Error.</returns>
        public static bool HandleExceptionEvent<TErrorModel>(HttpActionExecutedContext actionExecutedContext, IRestErrorModelBuilder<TErrorModel> errorModelBuilder)
        {
            var ex = actionExecutedContext.Exception;
            // The known exception types are checked first and the builder is used only for other
            // exceptions. The status codes here match the WebApiExtensions helpers.
            if (ex is RestServerValidationErrorException)
                actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(HttpStatusCode.BadRequest, ((RestServerValidationErrorException)ex).GetModel());
            else if (ex is RestServerGeneralValidationErrorException)
                actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(HttpStatusCode.BadRequest, ((RestServerGeneralValidationErrorException)ex).GetModel());
            else if (ex is RestServerResourceNotFoundException)
                actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(HttpStatusCode.NotFound, ((RestServerResourceNotFoundException)ex).GetModel());
            else if (ex is RestServerForbiddenOperationException)
                actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(HttpStatusCode.Forbidden, ((RestServerForbiddenOperationException)ex).GetModel());
            else
            {
                var errorModel = errorModelBuilder.BuildErrorModel(ex);
                // default(TErrorModel) means "not recognized". For a value-type model, a builder
                // result equal to its default is also treated as unhandled.
                if (!EqualityComparer<TErrorModel>.Default.Equals(errorModel, default(TErrorModel)))
                {
                    const HttpStatusCode UNPROCESSABLE_ENTITY = ((HttpStatusCode)422);
                    // This is the same 422 status as ApiError, so builder-made errors match errors
                    // returned directly.
                    actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(UNPROCESSABLE_ENTITY, errorModel);
                }
                else
                {
                    // return false - exception is not handled
                    return false;
                }
            }
            // Returning true means Response has been set. The caller should then treat the
            // exception as handled and not report a 500.
            return true;
        }


    }


    /// <summary>
    /// A builder interface used by common service exception processing function <see cref="WebApiUtil.HandleExceptionEvent"/>.
    /// Implementation should build a general error model or return null if the exception couldn't be recognized.
    /// </summary>
    /// <typeparam name="TErrorModel"></typeparam>
    public interface IRestErrorModelBuilder<TErrorModel>
    {
        /// <summary>
        /// Build a general error model from an exception instance or return null if the exception couldn't be recognized
        /// </summary>
        /// <param name="ex">Exception which has occured processing REST service request</param>
        /// <returns>General error model which will be returned in error response body, or null if exception was not recognized</returns>
        TErrorModel BuildErrorModel(Exception ex);
    }

}
