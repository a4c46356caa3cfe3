using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Catches CancellationException exceptions to prevent then to being reported as server exceptions.
    /// </summary>
    public class CancellationHandlingFilter : IExceptionFilter
    {
        readonly ILogger<CancellationHandlingFilter> logger;

        /// <summary>
        /// Instantiate the filter.
        /// </summary>
        /// <param name="logger">The application logger.</param>
        public CancellationHandlingFilter(ILogger<CancellationHandlingFilter> logger)
        {
            this.logger = logger;
        }
    
        /// <summary>
        /// Catch-all method for exceptions thrown by controllers.
        /// </summary>
        /// <param name="context">The current exception context.</param>
        /// <exception cref="System.ArgumentNullException">context</exception>
        public void OnException(ExceptionContext context)
        {
            // Both conditions are required. An OperationCanceledException with no client abort,
            // such as an internal timeout, falls through and is still treated as a server error.
            if (context.HttpContext.RequestAborted.IsCancellationRequested
                && context.Exception is OperationCanceledException)
            {
                // Logged at Information level because a client that disconnects is not a server
                // fault.
                logger.LogInformation(EventIds.RequestCancelled, context.Exception, "The request was cancelled");
                // 499 is a non-standard "client closed request" code. The client has gone, so
                // mainly logs and metrics see it.
                context.Result = new StatusCodeResult(StatusCodes.Status499ClientClosedRequest);
                context.ExceptionHandled = true;
            }
        }        
    }
}
