using Melsano.Commons.SecurityHeaders.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// An Attribute based implementation of <see cref="IHeaderPolicySetSelector"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class HeaderPolicySetAttribute : ResultFilterAttribute
    {
        /// <summary>
        /// The name of the header policy set to apply to requests.
        /// </summary>
        public string PolicySetName { get; }

        /// <summary>
        /// Initializes a new hearder policy set attribute.
        /// </summary>
        /// <param name="policySetName">The name of the header policy set to apply to requests.</param>
        public HeaderPolicySetAttribute(string policySetName)
        {
            // The name is not checked here; a null name throws only later, when the filter stores
            // it on the request.
            PolicySetName = policySetName;
        }

        /// <summary>
        /// Executed when the endpoint that the policy provider will run early in the filter
        /// pipeline.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public override Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
        {
            // Delegates to the base, which calls the synchronous hooks around the result.
            return base.OnResultExecutionAsync(context, next);
        }

        /// <summary>
        /// Executed when the endpoint that the policy provider sets the action result.
        /// </summary>
        /// <param name="context"></param>
        public override void OnResultExecuting(ResultExecutingContext context)
        {
            // Runs before the result writes the response, so the name is in place when the
            // middleware's response-starting callback picks the policy set. A method attribute and
            // a class attribute both run, and the one that runs last wins.
            context.HttpContext.SetHeaderPolicySet(PolicySetName);
            base.OnResultExecuting(context);
        }

        /// <summary>
        /// Executed just after the endpoint that the policy provider.
        /// </summary>
        /// <param name="context"></param>
        public override void OnResultExecuted(ResultExecutedContext context)
        {
            // Nothing to do here, since the headers are chosen before the response starts.
            base.OnResultExecuted(context);
        }
    }
}
