using Hangfire.Dashboard;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;

namespace Melsano.Spa.Engine.Authorization; 

/// <summary>
/// Dashboard access needs a "hangfire_ticket" cookie whose ticket validates to the "/hangfire"
/// login url.
/// </summary>
public class HangfireDashboardAuthorizationFilter(IAccessTicketProvider accessTicketProvider) : IDashboardAuthorizationFilter {
	public bool Authorize(DashboardContext context) {
		var ticket = context.GetHttpContext().Request.Cookies["hangfire_ticket"];
		if (ticket == null) {
			return false;
		}

		// A ticket issued for any other login url is rejected, even when valid.
		var (loginUrl, _) = accessTicketProvider.Validate(ticket);
		if (loginUrl == null) {
			return false;
		}
		
		// Only allow access to the hangfire dashboard itself when used with a hangfire-specific parent login url
		return loginUrl == "/hangfire";
	}
}
