using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using System.Web.Http.Results;
using Melsano.RestClient;

namespace Melsano.CommonWebApi
{
    /// <summary>
    /// Utility extension methods for ApiController
    /// </summary>
    public static class WebApiExtensions
    {
        /// <summary>
        /// Action result for returning a file
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="content">File contents</param>
        /// <param name="mimeType">File MIME type</param>
        /// <param name="fileName">Optional file name</param>
        /// <returns></returns>
        public static IHttpActionResult File(this ApiController controller, byte[] content, string mimeType, string fileName = null)
        {
            return new FileResult(content, mimeType, fileName);
        }

        /// <summary>
        /// Action result for a resource not found exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">An API-level resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <returns></returns>
        public static IHttpActionResult NotFound(this ApiController controller, string resourceName, string resourceDisplayName, string resourceId)
        {
            // This builds the same body that HandleExceptionEvent produces for a thrown
            // RestServerResourceNotFoundException, so returning and throwing look the same to
            // clients.
            var model = new RestResourceNotFoundModel
            {
                Message = RestServerResourceNotFoundException.FormatMessage(resourceDisplayName, resourceId),
                ResourceName = resourceName,
                ResourceDisplayName = resourceDisplayName,
                ResourceId = resourceId,
            };
            // controller.Request must be set. It is null when a controller is constructed outside
            // the pipeline, as in some unit tests.
            return new ResponseMessageResult(controller.Request.CreateResponse(HttpStatusCode.NotFound, model));
        }

        /// <summary>
        /// Action result for a resource not found exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">An API-level resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <returns></returns>
        public static IHttpActionResult NotFound(this ApiController controller, string resourceName, string resourceDisplayName, Guid resourceId)
        {
            // A Guid ID is written in its default "D" format, for example
            // 00000000-0000-0000-0000-000000000000 with hyphens and no braces.
            return NotFound(controller, resourceName, resourceDisplayName, resourceId.ToString());
        }

        /// <summary>
        /// Action result for a resource not found exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">Enum value for the resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <returns></returns>
        public static IHttpActionResult NotFound<T>(this ApiController controller, T resourceName, string resourceDisplayName, string resourceId)
        {
            // The generic overload lets an enum be passed as the resource name, and ToString()
            // gives its member name. A null reference argument throws.
            return NotFound(controller, resourceName.ToString(), resourceDisplayName, resourceId);
        }

        /// <summary>
        /// Action result for a resource not found exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">Enum value for the resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <returns></returns>
        public static IHttpActionResult NotFound<T>(this ApiController controller, T resourceName, string resourceDisplayName, Guid resourceId)
        {
            return NotFound(controller, resourceName.ToString(), resourceDisplayName, resourceId.ToString());
        }

        /// <summary>
        /// Action result for a forbidden operation exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">An API-level resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <param name="operation">Operation name if applicable</param>
        /// <returns></returns>
        public static IHttpActionResult Forbidden(this ApiController controller, string resourceName, string resourceDisplayName, string resourceId, string operation = null)
        {
            // This body mirrors RestServerForbiddenOperationException.GetModel, and the optional
            // operation chooses the message wording.
            var model = new RestForbiddenOperationModel
            {
                Message = RestServerForbiddenOperationException.FormatMessage(resourceDisplayName, resourceId, operation),
                ResourceName = resourceName,
                ResourceDisplayName = resourceDisplayName,
                ResourceId = resourceId,
                Operation = operation,
            };
            return new ResponseMessageResult(controller.Request.CreateResponse(HttpStatusCode.Forbidden, model));
        }

        /// <summary>
        /// Action result for a forbidden operation exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">An API-level resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <param name="operation">Operation name if applicable</param>
        /// <returns></returns>
        public static IHttpActionResult Forbidden(this ApiController controller, string resourceName, string resourceDisplayName, Guid resourceId, string operation = null)
        {
            return Forbidden(controller, resourceName, resourceDisplayName, resourceId.ToString(), operation);
        }

        /// <summary>
        /// Action result for a forbidden operation exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">Enum value for the resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <param name="operation">Operation name if applicable</param>
        /// <returns></returns>
        public static IHttpActionResult Forbidden<T>(this ApiController controller, T resourceName, string resourceDisplayName, string resourceId, string operation = null)
        {
            return Forbidden(controller, resourceName.ToString(), resourceDisplayName, resourceId, operation);
        }

        /// <summary>
        /// Action result for a forbidden operation exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="resourceName">Enum value for the resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <param name="operation">Operation name if applicable</param>
        /// <returns></returns>
        public static IHttpActionResult Forbidden<T>(this ApiController controller, T resourceName, string resourceDisplayName, Guid resourceId, string operation = null)
        {
            return Forbidden(controller, resourceName.ToString(), resourceDisplayName, resourceId.ToString(), operation);
        }

        /// <summary>
        /// Action result for an unprocessable entity error
        /// </summary>
        /// <param name="controller"></param>
        /// <returns></returns>
        public static IHttpActionResult ApiError<TErrorModel>(this ApiController controller, TErrorModel errorModel)
        {
            // The 422 status is cast from its number. It has no named member in this
            // HttpStatusCode enum on .NET Framework 4.5.
            const HttpStatusCode UNPROCESSABLE_ENTITY = ((HttpStatusCode)422);
            return new ResponseMessageResult(controller.Request.CreateResponse(UNPROCESSABLE_ENTITY, errorModel));
        }

        /// <summary>
        /// Action result for a general (en entire request) validation exception
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="validationError">General (not field-related) validation error message</param>
        /// <returns></returns>
        public static IHttpActionResult ValidationError(this ApiController controller, string validationError)
        {
            // A general validation failure is sent as 400 with only GeneralError filled in, just
            // as the thrown exception produces.
            var model = new RestValidationErrorModel
            {
                Message = RestServerGeneralValidationErrorException.FormatMessage(validationError),
                GeneralError = validationError
            };
            return new ResponseMessageResult(controller.Request.CreateResponse(HttpStatusCode.BadRequest, model));
        }

        /// <summary>
        /// Action result for a validation exception mapped to input model properties
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="modelState">Model state located in "ModelState" property of ApiController instance</param>
        /// <returns></returns>
        public static IHttpActionResult ValidationError(this ApiController controller, ModelStateDictionary modelState)
        {
            var model = ToModel(modelState);
            return new ResponseMessageResult(
                controller.Request.CreateResponse(HttpStatusCode.BadRequest, model));
        }


        /// <summary>
        /// Convert Model State to <see cref="RestValidationErrorModel"/>.
        /// Model properties are prefix-trimmed to obtain property names which correspond to API model properties.
        /// </summary>
        /// <param name="modelState">Model state located in "ModelState" property of ApiController instance</param>
        /// <returns></returns>
        public static RestValidationErrorModel ToModel(this ModelStateDictionary modelState)
        {
            // Only entries with errors are included. Each field reports a single message, and an
            // empty ModelState gives an empty error list.
            var errors = (from m in modelState
                          where m.Value.Errors.Any()
                          select new RestValidationErrorItem
                          {
                              // Everything up to and including the first '.' is dropped. For
                              // example, "model.Items[0].Name" becomes "Items[0].Name", then
                              // "Items_0_.Name", then "items_0_.Name". A key with no '.' is kept
                              // whole.
                              Field = m.Key.Substring(m.Key.IndexOf('.', 0) + 1)
                                           .Replace("[", "_")
                                           .Replace("]", "_")
                                           .FirstLetterLowerCase(),
                              Error = m.Value.Errors.getError()
                          }).ToList();

            var model = new RestValidationErrorModel {
                Message = RestServerValidationErrorException.FormatMessage(errors),
                ValidationErrors = errors
            };
            return model;
        }

        private static string FirstLetterLowerCase(this string input)
        {
            // This uses the invariant culture, so the result does not depend on the server's
            // locale. An empty string throws.
            return Char.ToLowerInvariant(input[0]) + input.Substring(1);
        }

        private static string getError(this ModelErrorCollection Errors)
        {
            // Exception-only model errors have an empty ErrorMessage, so the first non-empty
            // message is taken and UnspecifiedError is used if none exists.
            var error = (Errors.FirstOrDefault(e => !String.IsNullOrEmpty(e.ErrorMessage)));
            if (error == null)
                return Messages.UnspecifiedError;
            return error.ErrorMessage;
        }
    }

}
