using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Melsano.TelreTo.Site
{
    public class DatabaseCheckFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Runs for every API action through the global filter, so each request pays for
        /// DbManager.Check. Setting Response stops the action from executing.
        /// </summary>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // checks if the the database needs to be migrated
            if (!Global.DbManager.Check())
            {
                // if there's something wrong with the database in the server, return service unavailable (don't let actions executing to avoid crashes)
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.ServiceUnavailable, "The server is currently undergoing maintenance. Please try again later.");
            }
        }
    }
}
