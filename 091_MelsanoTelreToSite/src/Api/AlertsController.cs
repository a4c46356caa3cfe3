using Melsano.CommonWebApi;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Alert;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Melsano.TelreTo.Site.Api
{
	/// <summary>
	/// Alerts are computed per request from the signed-in user and the process-wide licence state,
	/// so nothing here is stored or cached.
	/// </summary>
	[RoutePrefix("Api/Alerts")]
	public class AlertsController : BaseApiController
	{


		/// <summary>
		/// A licence whose expiration falls within this window of the current time produces the
		/// about-to-expire alert instead of no alert.
		/// </summary>
		private static readonly TimeSpan LicenseExpirationThreshold = TimeSpan.FromDays(30);

		/// <summary>
		/// Get alerts for this user.
		/// </summary>
		/// <returns>The alerts for this user.</returns>
		[HttpGet]
		[ResponseType(typeof(List<AlertModel>))]
		public async Task<IHttpActionResult> Get()
		{
			var response = new List<AlertModel>();

			var user = await UserManager.FindByIdAsync(User.Identity.GetUserId());

			// if the user is blocked, return a user alert
			if (user.IsBlocked)
			{
				response.Add(new AlertModel
				{
					Type = AlertTypes.UserBlocked
				});
			}

			// we only check admins
			bool isAdmin = user.Claims.Any(c => c.ClaimType == "IsAdmin" && c.ClaimValue == true.ToString());
			// Non-admin users only ever receive the blocked alert; licence alerts are shown to
			// administrators alone.
			if (isAdmin)
			{
				// The branches are exclusive and ordered: a licence that failed to load is never
				// checked for expiry, and an expired licence does not also report as about to
				// expire. A null expiration produces no licence alert.
				if (!Global.SdkLicenseLoaded)
				{
					// if the license could not be loaded, return a license-not-loaded alert
					response.Add(new AlertModel
					{
						Type = AlertTypes.LicenseNotLoaded,
						Details = Global.SdkLicenseError
					});
				}
				else if (Pki.Util.PkiInfo.License.Expiration != null &&
						DateTimeOffset.Now > Pki.Util.PkiInfo.License.Expiration)
				{
					// if the license has expired, return a license-has-expired alert
					response.Add(new AlertModel
					{
						Type = AlertTypes.LicenseHasExpired
					});
				}
				else if (Pki.Util.PkiInfo.License.Expiration != null &&
						DateTimeOffset.Now > (Pki.Util.PkiInfo.License.Expiration - LicenseExpirationThreshold)
				)
				{
					// if the license is about to expire, return a license-about-to-expire alert
					var timeSpan = (TimeSpan)(Pki.Util.PkiInfo.License.Expiration - DateTimeOffset.Now);
					// Days truncates toward zero, so a licence expiring in 29 days and 23 hours is
					// reported as 29 days, and one expiring in under a day as 0.
					response.Add(new AlertModel
					{
						Type = AlertTypes.LicenseAboutToExpire,
						Details = string.Format(Resources.General.LicenseExpiresInXDays, timeSpan.Days)
					});
				}
			}

			// An empty list is returned when no alert applies.
			return Ok(response);

		}

	}

}
