/*
 * Reports, for admins only, the last run time and success flag of two recurring tasks that Global
 * holds.
 */
using Melsano.TelreTo.Api;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.TelreTo.Api.TaskStatus;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Api {
	[ClaimsAuthorization("IsAdmin", "True")]
	public class TaskStatusController : BaseApiController {

		[ResponseType(typeof(RecurringTaskStatusModel))]
		[RouteAttribute("Api/TaskStatus")]
		[HttpGet]
		public IHttpActionResult Get() {
			// The null-conditional reads leave both fields null for a task that Global does not
			// hold, so the response still returns 200 rather than failing.
			var model = new RecurringTaskStatusModel {
				RefreshTransactionCount = new RecurringTaskStatus {
					LastExecution = Global.RefreshTransactionCountTask?.LastExecution,
					Successful = Global.RefreshTransactionCountTask?.Success,
				},
				RefreshTransactionLimits = new RecurringTaskStatus {
					LastExecution = Global.RefreshTransactionLimitsTask?.LastExecution,
					Successful = Global.RefreshTransactionLimitsTask?.Success,
				}
			};
			return Ok(model);
		}
	}
}
