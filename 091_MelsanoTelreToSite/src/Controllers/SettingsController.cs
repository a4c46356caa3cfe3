/*
 * Exposes the settings area of the client app under api/settings. Most reads load the current
 * subscription from BusinessService and shape one part of it through ModelConverter. Most updates
 * hand the request to a BusinessService update method and convert the returned subscription or
 * settings with the same converter, so a PUT answers in the same shape as its GET. Configuration
 * endpoints instead return option lists and defaults from BioService, BusinessService,
 * DateTimeService and the runtime. The general settings endpoints also resolve the default
 * security context entity before converting.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.DateTime;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.SettingsManagement;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.ClientAppApi;
using Melsano.TelreTo.Site.ClientAppApi.Bio;
using Melsano.TelreTo.Site.ClientAppApi.SettingsManagement;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebhookSettingsModel = Melsano.TelreTo.Api.SettingsManagement.WebhookSettingsModel;
using FileValidationSettingsModel = Melsano.TelreTo.Api.SettingsManagement.FileValidationSettingsModel;

namespace Melsano.TelreTo.Site.Controllers
{
    /// <summary>
    /// The permission applies to every action here, including the watermark download, which also
    /// carries the access ticket attribute. ApiController binds complex parameters from the body
    /// and answers 400 before an action runs when a validation attribute on the request model
    /// fails.
    /// </summary>
    [RequirePermission(Permissions.ManageSettings)]
    [ApiController]
    [Route("api/settings")]
    public class SettingsController : BusinessController
    {
        private ModelConverter _modelConverter;
        private DateTimeService _dateTimeService;
        private BioService _bioService;

        public SettingsController(BusinessService businessService, ModelConverter mc, DateTimeService dateTimeService, BioService bioService) : base(businessService)
        {
            _modelConverter = mc;
            _dateTimeService = dateTimeService;
            _bioService = bioService;
        }
        #region File Validation

        /// <summary>
        /// Returns the subscription's pattern list as stored, without passing it through
        /// ModelConverter.
        /// </summary>
        [HttpGet("acceptable-file-name-patterns")]
        public async Task<List<AcceptableFileNamePattern>> GetAcceptablePatterns()
        {
            var sub = await BusinessService.GetSubscriptionAsync();
            return sub.AcceptableFileNamePatterns;
        }

        /// <summary>
        /// The update returns the subscription, and the saved list is read back from it, so the
        /// response shows what was stored rather than echoing the request.
        /// </summary>
        [HttpPut("acceptable-file-name-patterns")]
        public async Task<List<AcceptableFileNamePattern>> UpdateAcceptablePatterns(
                List<AcceptableFileNamePattern> request)
        {
            var sub = await BusinessService.UpdateAcceptablePatternsAsync(request);
            return sub.AcceptableFileNamePatterns;
        }
        #endregion


        [HttpGet("webhook-settings")]
        public async Task<WebhookSettingsModel> GetWebhookSettings()
        {
            var subscription = await BusinessService.GetSubscriptionAsync();

            return _modelConverter.ToModel(subscription.WebhookSettings);
        }

        /// <summary>
        /// Unlike the theme and date-time updates, this update call returns the settings object
        /// itself, which is converted directly.
        /// </summary>
        [HttpPut("webhook-settings")]
        public async Task<WebhookSettingsModel> UpdateWebhookSettings(WebhookSettingsModel request)
        {
            var settings = await BusinessService.UpdateWebhookSettingsAsync(request);
            return _modelConverter.ToModel(settings);
        }

        [HttpGet("file-validation-api-settings")]
        public async Task<FileValidationSettingsModel> GetFileValidationApiSettings()
        {
            var subscription = await BusinessService.GetSubscriptionAsync();
            return _modelConverter.ToModel(subscription.FileValidationApiSettings);
        }

        [HttpPut("file-validation-api-settings")]
        public async Task<FileValidationSettingsModel> UpdateFileValidationApiSettings(FileValidationSettingsModel request)
        {
            var settings = await BusinessService.UpdateFileValidationSettingsAsync(request);
            return _modelConverter.ToModel(settings);
        }

        /// <summary>
        /// The theme model is built from the whole subscription rather than from one of its
        /// properties.
        /// </summary>
        [HttpGet("theme-settings")]
        public async Task<ThemeSettingsModel> GetThemeSettings()
        {
            var subscription = await BusinessService.GetSubscriptionAsync();

            return _modelConverter.GetThemeSettingsModel(subscription);
        }

        [HttpPut("theme-settings")]
        public async Task<ThemeSettingsModel> UpdateThemeSettings(ThemeSettingsData request)
        {
            var subscription = await BusinessService.UpdateThemeSettingsAsync(request);
            return _modelConverter.GetThemeSettingsModel(subscription);
        }

        /// <summary>
        /// Needs no subscription and runs synchronously. It offers every neutral and specific
        /// culture and the host's system time zones, paired with the DateTimeService defaults, so
        /// the lists depend on the machine the site runs on.
        /// </summary>
        [HttpGet("date-time/configuration")]
        public DateTimeSettingsConfiguration GetDateTimeSettingsConfiguration()
        {
            var cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures | System.Globalization.CultureTypes.SpecificCultures);

            var tz = System.TimeZoneInfo.GetSystemTimeZones();

            var dateTimeSettings = _dateTimeService.GetDefaultDateTimeSettings();

            return _modelConverter.ToModel(cultures, tz, dateTimeSettings);
        }

        /// <summary>
        /// Shows the server's current time formatted with the subscription's saved options, so the
        /// result changes with each call and with those settings.
        /// </summary>
        [HttpGet("date-time/sample")]
        public async Task<string> GetDateTimeSample()
        {
            var subscription = await BusinessService.GetSubscriptionAsync();
            var options = _dateTimeService.GetDateTimeFormatOptions(subscription.DateTimeSettings);
            return _dateTimeService.Format(DateTimeOffset.Now, options);
        }

        [HttpGet("date-time")]
        public async Task<DateTimeSettingsModel> GetDateTimeSettings()
        {
            var subscription = await BusinessService.GetSubscriptionAsync();

            return _modelConverter.ToModel(subscription.DateTimeSettings);
        }

        /// <summary>
        /// The response is read from the updated subscription's DateTimeSettings, matching GET
        /// date-time.
        /// </summary>
        [HttpPut("date-time")]
        public async Task<DateTimeSettingsModel> UpdateDateTimeSettings(DateTimeSettingsData request)
        {
            var subscription = await BusinessService.UpdateDateTimeSettingsAsync(request);
            return _modelConverter.ToModel(subscription.DateTimeSettings);
        }

        /// <summary>
        /// Options come from BioService, not from the subscription, and are returned without
        /// conversion.
        /// </summary>
        [HttpGet("bio/configuration")]
        public BioSettingsConfigurationResponse GetBioSettingsConfiguration()
        {

            var configuration = _bioService.GetBioSettingsConfiguration();

            return configuration;
        }

        [HttpGet("bio")]
        public async Task<BioSettingsResponse> GetBioSettings()
        {

            var subscription = await BusinessService.GetSubscriptionAsync();

            return _modelConverter.ToBioSettingsModel(subscription);
        }

        /// <summary>
        /// The provider set from BioService is passed into the update together with the request,
        /// after ApiController has already checked the request's match level ranges.
        /// </summary>
        [HttpPut("bio")]
        public async Task<BioSettingsResponse> UpdateBioSettings(UpdateBioSettingsRequest request)
        {
            var subscription = await BusinessService.UpdateBioSettingsAsync(request, _bioService.GetAvailableProviders());

            return _modelConverter.ToBioSettingsModel(subscription);
        }

        [HttpGet("pdf/configuration")]
        public PdfSettingsConfigurationResponse GetPdfSettingsConfiguration()
        {
            return BusinessService.GetPdfSettingsConfiguration();
        }

        [HttpGet("pdf")]
        public async Task<PdfSettingsResponse> GetPdfSettings()
        {

            var subscription = await BusinessService.GetSubscriptionAsync();

            return _modelConverter.ToPdfSettingsModel(subscription);
        }

        [HttpPut("pdf")]
        public async Task<PdfSettingsResponse> UpdatePdfSettings(UpdatePdfSettingsRequest request)
        {
            var subscription = await BusinessService.UpdatePdfSettingsAsync(request);

            return _modelConverter.ToPdfSettingsModel(subscription);
        }

        /// <summary>
        /// Takes the same request as the PDF update and returns a file reference from
        /// BusinessService; this action calls no update method.
        /// </summary>
        [HttpPost("pdf/preview")]
        public Task<FileReferenceModel> GeneratePdfPreview(UpdatePdfSettingsRequest request)
        {
            return BusinessService.GeneratePdfSettingsPreviewAsync(request);
        }

        /// <summary>
        /// Unlike the other routes, the subscription id comes from the path, and the file is looked
        /// up by that id.
        /// </summary>
        [HttpGet("{subId}/pdf/watermark-file")]
        [AuthorizeByAccessTicketAttribute]
        public async Task<FileResult> GetWatermarkImage(Guid subId, [FromQuery] bool preview = true)
        {
            var (fileStream, name, mime) = await BusinessService.GetWatermarkImageFileAsync(subId);

            // With preview true, the default, no download name is given, so no attachment
            // disposition is set and a browser can show the file inline. With ?preview=false the
            // stored name is passed, which makes it an attachment download.
            return preview ? File(fileStream, mime) : File(fileStream, mime, name);
        }

        [HttpGet("general/configuration")]
        public Task<GeneralSettingsConfigurationResponse> GetGeneralSettingsConfiguration()
        {
            return BusinessService.GetGeneralSettingsConfigurationAsync();
        }

        [HttpGet("general")]
        public async Task<GeneralSettingsResponse> GetGeneralSettings()
        {

            var subscription = await BusinessService.GetSubscriptionAsync();

            // When no default security context id is set, the lookup is skipped and null is
            // passed. GetEntityAsync returns object, and the as cast below yields null if the
            // entity is not a SecurityContext.
            object defaultSecurityContext = subscription.DefaultSecurityContextId.HasValue
                ? await BusinessService.GetEntityAsync(EntityTypes.SecurityContext, subscription.DefaultSecurityContextId.Value)
                : null;

            return _modelConverter.ToGeneralSettingsModel(subscription, defaultSecurityContext as SecurityContext);
        }

        [HttpPut("general")]
        public async Task<GeneralSettingsResponse> UpdateGeneralSettings(UpdateGeneralSettingsRequest request)
        {
            var subscription = await BusinessService.UpdateGeneralSettingsAsync(request);

            // Repeats the lookup after the update, so the response reflects the id now stored
            // rather than the one in the request.
            object defaultSecurityContext = subscription.DefaultSecurityContextId.HasValue
                ? await BusinessService.GetEntityAsync(EntityTypes.SecurityContext, subscription.DefaultSecurityContextId.Value)
                : null;

            return _modelConverter.ToGeneralSettingsModel(subscription, defaultSecurityContext as SecurityContext);
        }
    }
}
