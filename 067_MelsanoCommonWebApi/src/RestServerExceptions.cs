using Melsano.RestClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Melsano.CommonWebApi
{
    /// <summary>
    /// Represents REST API exception when requested page resource is not found.
    /// </summary>
    public class RestServerResourceNotFoundException : Exception
    {
        /// <summary>
        /// API-level resource name
        /// </summary>
        public string ResourceName { get; set; }

        /// <summary>
        /// Human-readable resource name
        /// </summary>
        public string ResourceDisplayName { get; set; }

        /// <summary>
        /// Resource ID
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// Create REST service exception for the requested resource
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <returns>Exception instance</returns>
        public static RestServerResourceNotFoundException Create<T>(T resource, string resourceDisplayName, string resourceId)
        {
            // The resource name is taken from ToString(), so an enum value such as Customer
            // becomes "Customer". A null resource throws.
            return new RestServerResourceNotFoundException(resource.ToString(), resourceDisplayName, resourceId);
        }

        /// <summary>
        /// Construct an instance of the exception for the REST resource with specified name and ID.
        /// </summary>
        /// <param name="resourceName">An API-level resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        public RestServerResourceNotFoundException(string resourceName, string resourceDisplayName, string resourceId)
            : base(FormatMessage(resourceDisplayName, resourceId))
        {
            ResourceName = resourceName;
            ResourceDisplayName = resourceDisplayName;
            ResourceId = resourceId;
        }

        /// <summary>
        /// Create a model of <see cref="RestResourceNotFoundModel"/> type corresponding to the specified exception instance
        /// </summary>
        /// <returns></returns>
        public RestResourceNotFoundModel GetModel()
        {
            // GetModel copies the exception's data into the body model sent to the client, and
            // Message carries the formatted text.
            return new RestResourceNotFoundModel
            {
                Message = this.Message,
                ResourceName = ResourceName,
                ResourceDisplayName = ResourceDisplayName,
                ResourceId = ResourceId,
            };
        }

        /// <summary>
        /// This is internal so the WebApiExtensions results produce the same text as the thrown
        /// exception. A null argument is formatted as an empty string.
        /// </summary>
        internal static string FormatMessage(string resourceDisplayName, string resourceId)
        {
            return String.Format(Messages.ResourceNotFound, resourceDisplayName, resourceId);
        }
    }


    /// <summary>
    /// Represents REST API exception when access to requested REST API resource or operation is forbidden for the calling user.
    /// </summary>
    public class RestServerForbiddenOperationException : Exception
    {
        /// <summary>
        /// API-level resource name
        /// </summary>
        public string ResourceName { get; set; }

        /// <summary>
        /// Human-readable resource name
        /// </summary>
        public string ResourceDisplayName { get; set; }

        /// <summary>
        /// Resource ID
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// Name of the operation which is forbidden on this resource
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// Create REST service exception for the requested resource
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <returns>Exception instance</returns>
        public static RestServerForbiddenOperationException Create<T>(T resource, string resourceDisplayName, string resourceId)
        {
            // This works like the not-found Create, but it never passes an operation, so the
            // message always uses the resource-only wording.
            return new RestServerForbiddenOperationException(resource.ToString(), resourceDisplayName, resourceId);
        }

        /// <summary>
        /// Construct an instance of the exception for the REST resource with specified name and ID for given operation
        /// </summary>
        /// <param name="resourceName">An API-level resource name</param>
        /// <param name="resourceDisplayName">Human-readable resource name (e.g. 'Customer')</param>
        /// <param name="resourceId">Resource ID in API representation (e.g. '5')</param>
        /// <param name="operation">Operation name if applicable</param>
        public RestServerForbiddenOperationException(string resourceName, string resourceDisplayName, string resourceId, string operation = null)
            : base(FormatMessage(resourceDisplayName, resourceId, operation))
        {
            ResourceName = resourceName;
            ResourceDisplayName = resourceDisplayName;
            ResourceId = resourceId;
            Operation = operation;
        }

        /// <summary>
        /// Create a model of <see cref="RestForbiddenOperationModel"/> type corresponding to the specified exception instance
        /// </summary>
        /// <returns></returns>
        public RestForbiddenOperationModel GetModel()
        {
            return new RestForbiddenOperationModel
            {
                Message = this.Message,
                ResourceName = ResourceName,
                ResourceDisplayName = ResourceDisplayName,
                ResourceId = ResourceId,
                Operation = Operation,
            };
        }
        internal static string FormatMessage(string resourceDisplayName, string resourceId, string operation)
        {
            // Messages.ForbiddenAccessToOperation takes three format arguments and
            // ForbiddenAccessTo takes two. The resource text must match the argument count.
            if (String.IsNullOrEmpty(operation))
                return String.Format(Messages.ForbiddenAccessTo, resourceDisplayName, resourceId);
            else
                return String.Format(Messages.ForbiddenAccessToOperation, resourceDisplayName, resourceId, operation);

        }
    }


    /// <summary>
    /// Represents REST API exception when validation errors occur for specific properties of the request input.
    /// </summary>
    public class RestServerValidationErrorException : Exception
    {
        /// <summary>
        /// Validation error or errors for specific resource fields
        /// </summary>
        public List<RestValidationErrorItem> ValidationErrors { get; set; }

        /// <summary>
        /// Both constructors list the errors in the message and copy them into a new list, so later
        /// changes to the caller's collection do not affect ValidationErrors. A null argument
        /// throws.
        /// </summary>
        public RestServerValidationErrorException(params RestValidationErrorItem[] errors)
            : base(FormatMessage(errors))
        {
            ValidationErrors = errors.ToList();
        }

        /// <summary>
        /// The sequence is enumerated twice, once for the message and once for ToList, so a lazy
        /// sequence should give the same items each time.
        /// </summary>
        public RestServerValidationErrorException(IEnumerable<RestValidationErrorItem> errors)
            : base(FormatMessage(errors))
        {
            ValidationErrors = errors.ToList();
        }

        /// <summary>
        /// Create a model of <see cref="RestValidationErrorModel"/> type corresponding to the specified exception instance
        /// </summary>
        /// <returns></returns>
        public RestValidationErrorModel GetModel()
        {
            return new RestValidationErrorModel
            {
                Message = this.Message,
                ValidationErrors = ValidationErrors
            };
        }

        internal static string FormatMessage(IEnumerable<RestValidationErrorItem> errors)
        {
            // Each error becomes "- Field: Error" on its own line joined by CRLF. For example,
            // name/Required and age/Too low give "- name: Required\r\n- age: Too low". An empty
            // set gives an empty list.
            return String.Format(Messages.ValidationErrors, String.Join("\r\n", errors.Select(e => String.Format("- {0}: {1}", e.Field, e.Error))));
        }
    }

    /// <summary>
    /// Represents REST API exception when validation error occurs for the request input, but has no specific mapping to input properties. 
    /// For example: concurrency error, state machine transition error.
    /// </summary>
    public class RestServerGeneralValidationErrorException : Exception
    {
        /// <summary>
        /// A single validation error message (when there are no specific corresponding input properties)
        /// </summary>
        public string ValidationError { get; set; }

        /// <summary>
        /// This is for errors that belong to the whole request. The text goes into GeneralError,
        /// and ValidationErrors is left unset.
        /// </summary>
        public RestServerGeneralValidationErrorException(string validationError)
            : base(FormatMessage(validationError))
        {
            ValidationError = validationError;
        }

        /// <summary>
        /// Create a model of <see cref="RestValidationErrorModel"/> type corresponding to the specified exception instance
        /// </summary>
        /// <returns></returns>
        public RestValidationErrorModel GetModel()
        {
            return new RestValidationErrorModel
            {
                Message = this.Message,
                GeneralError = ValidationError
            };
        }

        internal static string FormatMessage(string validationError)
        {
            return String.Format(Messages.ValidationError, validationError);
        }
    }
}
