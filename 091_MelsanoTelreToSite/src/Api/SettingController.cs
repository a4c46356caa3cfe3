/*
 * Admin-only endpoints that list all settings and change one by key. SetSetting stores the value
 * and turns a missing required value or a bad format into validation errors naming the key. Those
 * cases arrive as the inner exception of a SettingException. It then refreshes the global settings
 * and returns the updated entry, re-read from the list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.CommonWebApi;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Setting;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Api
{
	/// <summary>
	/// Settings-related  methods of the REST API.
	/// </summary>
	[ClaimsAuthorization("IsAdmin", "True")]
	public class SettingController : BaseApiController
	{			
		// GET: Api/Settings
		[HttpGet]
		[ResponseType(typeof(List<SettingModel>))]
		[Route("Api/Settings")]
		public async Task<IHttpActionResult> ListSettings()
		{
			var result = OwinDbContext.Settings.GetModelList();
			// The list is built synchronously, and Task.FromResult only fits it to the async
			// signature.
			return await Task.FromResult(Ok(result));
		}

		// PUT: Api/Settings/{key}
		[HttpPut]
		[Route("Api/Settings/{key}")]
		public async Task<IHttpActionResult> SetSetting(Settings key, SettingData request)
		{

			try
			{
				// A SettingException with any other inner cause is not caught and propagates
				// unchanged.
				await OwinDbContext.Settings.SetAsync(key, request.Value);
			}
			catch (SettingException ex) when (ex.InnerException is Melsano.CommonEntityFramework.RequiredSettingException)
			{
				throw new RestServerGeneralValidationErrorException(
					string.Format(Resources.Setting.NotNullable, key));
			}
			catch (SettingException ex) when (ex.InnerException is Melsano.CommonEntityFramework.InvalidSettingFormatException)
			{
				throw new RestServerGeneralValidationErrorException(
					string.Format(Resources.Setting.BadFormat, key));
			}

			// force refresh so we get the updated settings
			Global.DbManager.RefreshSettings();

			// Find returns null when no entry has this key, and that null is then returned with a
			// 200 status.
			var setting = OwinDbContext.Settings.GetModelList().Find(s => s.Key == key);
			return Ok(setting);
		}
	}
}
