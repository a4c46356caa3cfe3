/*
 * Renames the Application Insights request telemetry after each Web API action so that requests
 * are grouped by route template and not by concrete URL. The filter does nothing before the
 * action. After the action, it builds a name from the HTTP method and the route attributes, then
 * writes that name onto the current request's telemetry.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using NLog;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Melsano.TelreTo.Site.Attributes
{
    public class AppInsightsOperationRewriteAttribute : ActionFilterAttribute
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            base.OnActionExecuting(actionContext);
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            try
            {
                // For a GET on a controller with prefix "api/events" and an action template
                // "{id}", this yields "GET /api/events/{id}".
                var actionName = formatOperationName(actionExecutedContext.ActionContext);
                // If there is no current HttpContext or request telemetry, this throws and the
                // catch below logs it.
                var currentTelemetry = HttpContext.Current.GetRequestTelemetry();
                currentTelemetry.Context.Operation.Name = actionName;
                // The request telemetry itself is renamed too; its operation Id stays the request's
                // own, so its dependencies and traces keep their correlation.
                currentTelemetry.Name = actionName;
            }
            catch (Exception ex)
            {
                // The error is only logged, so a telemetry failure never fails the request.
                logger.Error(ex, "Error rewriting AppInsights operation name");
            }

            base.OnActionExecuted(actionExecutedContext);
        }

        private string formatOperationName(HttpActionContext actionContext)
        {
            var method = actionContext.Request.Method.Method;
            var controllerPrefix = actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<System.Web.Http.RoutePrefixAttribute>()?.FirstOrDefault()?.Prefix;
            var actionRoute = actionContext.ActionDescriptor.GetCustomAttributes<System.Web.Http.RouteAttribute>()?.FirstOrDefault()?.Template;
            // With no prefix, only "/" is prepended. With no Route attribute either, the template
            // is null and the name becomes just "/".
            var actionFullRoute = String.IsNullOrEmpty(controllerPrefix) ? "/" + actionRoute : "/" + controllerPrefix + "/" + actionRoute;

            return method + " " + actionFullRoute;
        }
    }
}
