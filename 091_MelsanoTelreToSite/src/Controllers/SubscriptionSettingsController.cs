/*
 * Exposes the subscription's settings over HTTP under api/settings, one group of routes per
 * settings area: file name patterns, webhook, file validation API, theme, date-time, bio, bio
 * session page and geolocation, PDF, and general. Most areas follow the same three verbs. GET
 * reads the subscription, PUT saves the request through SubscriptionSettingsService, and DELETE
 * calls that same update method with null to reset the area. Each action then builds its response
 * from the object the service returned or loaded, so the client always gets the saved state rather
 * than an echo of its request. The controller keeps nothing between requests except its two
 * injected services.
 */
#nullable enable
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.Authorization;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Mvc;
using WebhookSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.WebhookSettingsModel;
using FileValidationSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.FileValidationSettingsModel;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// The permission requirement sits on the class, so it covers every action here; the watermark
/// action also carries its own access-ticket attribute.
/// </summary>
[RequirePermission(Permissions.SubscriptionSettings, false)]
[ApiController]
[Route("api/settings")]
public class SubscriptionSettingsController : ControllerBase
{
    /// <summary>
    /// Only used by the date-time sample endpoint to build format options and format the current
    /// time.
    /// </summary>
    private readonly DateTimeService _dateTimeService;
    /// <summary>
    /// Performs every load, update and reset, and builds every state model returned by this
    /// controller.
    /// </summary>
    private readonly SubscriptionSettingsService _service;

    public SubscriptionSettingsController(
        DateTimeService dateTimeService,
        SubscriptionSettingsService service)
    {
        _dateTimeService = dateTimeService;
        _service = service;
    }

    [HttpGet("acceptable-file-name-patterns")]
    public async Task<SettingsStateModel<AcceptablePatternsSettingsModel>> GetAcceptablePatterns()
    {
        // GetSubscriptionAsync takes no arguments, so the service itself decides which
        // subscription the request works on.
        Subscription subscription = await _service.GetSubscriptionAsync();

        return _service.GetAcceptablePatternsState(subscription);
    }

    [HttpPut("acceptable-file-name-patterns")]
    public async Task<SettingsStateModel<AcceptablePatternsSettingsModel>> UpdateAcceptablePatterns(AcceptablePatternsSettingsModel request)
    {
        // Only the Patterns list of the request reaches the service; any other members of the
        // model are ignored here.
        Subscription subscription = await _service.UpdateAcceptablePatternsAsync(request.Patterns);

        return _service.GetAcceptablePatternsState(subscription);
    }

    [HttpDelete("acceptable-file-name-patterns")]
    public async Task<SettingsStateModel<AcceptablePatternsSettingsModel>> ResetAcceptablePatterns()
    {
        // Passing null instead of a pattern list is how a reset is expressed; the state is then
        // rebuilt from the subscription the service returns.
        Subscription subscription = await _service.UpdateAcceptablePatternsAsync(null);
        return _service.GetAcceptablePatternsState(subscription);
    }

    [HttpGet("webhook-settings")]
    public async Task<SettingsStateModel<WebhookSettingsModel>> GetWebhookSettings()
    {
        Subscription subscription = await _service.GetSubscriptionAsync();
        return _service.GetWebhookSettingsState(subscription);
    }

    [HttpPut("webhook-settings")]
    public async Task<SettingsStateModel<WebhookSettingsModel>> UpdateWebhookSettings(WebhookSettingsModel request)
    {
        Subscription subscription = await _service.UpdateWebhookSettingsAsync(request);
		return _service.GetWebhookSettingsState(subscription);
	}

    [HttpDelete("webhook-settings")]
    public async Task<SettingsStateModel<WebhookSettingsModel>> ResetWebhookSettings()
    {
        // Same reset convention as the other areas: a null model passed to the update method.
        Subscription subscription = await _service.UpdateWebhookSettingsAsync(null);
        return _service.GetWebhookSettingsState(subscription);
    }

    [HttpGet("file-validation-api-settings")]
    public async Task<SettingsStateModel<FileValidationSettingsModel>> GetFileValidationApiSettings()
    {
        Subscription subscription = await _service.GetSubscriptionAsync();
        // Unlike the other areas, the state is built from the FileValidationApiSettings member
        // rather than from the whole subscription.
        return _service.GetFileValidationSettingsState(subscription.FileValidationApiSettings);
    }

    [HttpPut("file-validation-api-settings")]
    public async Task<SettingsStateModel<FileValidationSettingsModel>> UpdateFileValidationApiSettings(FileValidationSettingsModel request)
    {
        // This update returns the file validation settings object itself rather than the
        // subscription, and that object feeds the state builder directly.
        var fileValidationApiSettings = await _service.UpdateFileValidationSettingsAsync(request);
        return _service.GetFileValidationSettingsState(fileValidationApiSettings);
    }

    [HttpDelete("file-validation-api-settings")]
    public async Task<SettingsStateModel<FileValidationSettingsModel>> ResetFileValidationApiSettings()
    {
        var fileValidationApiSettings = await _service.UpdateFileValidationSettingsAsync(null);
        return _service.GetFileValidationSettingsState(fileValidationApiSettings);
    }

    [HttpGet("theme-settings")]
    public async Task<ThemeSettingsStateModel> GetThemeSettings()
    {
        Subscription subscription = await _service.GetSubscriptionAsync();
        return _service.GetThemeSettingsState(subscription);
    }

    [HttpPut("theme-settings")]
    public async Task<ThemeSettingsStateModel> UpdateThemeSettings(ThemeSettingsModel request)
    {
        Subscription subscription = await _service.UpdateThemeSettingsAsync(request);
        return _service.GetThemeSettingsState(subscription);
    }

    [HttpDelete("theme-settings")]
    public async Task<ThemeSettingsStateModel> ResetThemeSettings()
    {
        Subscription subscription = await _service.UpdateThemeSettingsAsync(null);
        return _service.GetThemeSettingsState(subscription);
    }

    /// <summary>
    /// assetName is bound from the route into the SubscriptionAssetTypes enum; under ApiController,
    /// a value that cannot be converted produces a 400 response before the action runs.
    /// </summary>
    [HttpDelete("theme-settings/{assetName}")]
    public async Task<ThemeSettingsStateModel> RemoveAsset(SubscriptionAssetTypes assetName)
    {
        // Removes only the named asset, and the full theme state is returned afterwards.
        Subscription subscription = await _service.RemoveAssetAsync(assetName);
        return _service.GetThemeSettingsState(subscription);
    }

    [HttpGet("date-time/sample")]
    public async Task<string> GetDateTimeSample()
    {
        Subscription subscription = await _service.GetSubscriptionAsync();
        // Options come from the subscription's DateTimeSettings, so the sample shows exactly what
        // the saved settings produce.
        DateTimeFormatOptions options = _dateTimeService.GetDateTimeFormatOptions(subscription.DateTimeSettings);
        // Formats the server's current time; the null-forgiving operator only silences the
        // nullable warning on Format's result.
        return _dateTimeService.Format(DateTimeOffset.Now, options)!;
    }

    [HttpGet("date-time")]
    public async Task<DateTimeSettingsStateModel> GetDateTimeSettings()
    {
        Subscription subscription = await _service.GetSubscriptionAsync();
        return _service.GetDateTimeSettings(subscription);
    }

    [HttpPut("date-time")]
    public async Task<DateTimeSettingsStateModel> UpdateDateTimeSettings(DateTimeSettingsModel request)
    {
        Subscription subscription = await _service.UpdateDateTimeSettingsAsync(request);
        return _service.GetDateTimeSettings(subscription);
    }

    [HttpDelete("date-time")]
    public async Task<DateTimeSettingsStateModel> ResetDateTimeSettings()
    {
        Subscription subscription = await _service.UpdateDateTimeSettingsAsync(null);
        return _service.GetDateTimeSettings(subscription);
    }

	[HttpGet("bio")]
	public async Task<BioSettingsStateModel> GetBioSettings()
		=> _service.GetBioSettings(await _service.GetSubscriptionAsync());

	[HttpPut("bio")]
	public async Task<BioSettingsStateModel> UpdateBioSettings(BioSettingsModel request)
	{
		Subscription subscription = await _service.UpdateBioSettingsAsync(request);
		return _service.GetBioSettings(subscription);
	}

	[HttpDelete("bio")]
	public async Task<SettingsStateModel<BioSettingsModel>> ResetBioSettings()
	{
		Subscription subscription = await _service.UpdateBioSettingsAsync(null);
		return _service.GetBioSettings(subscription);
	}

	[HttpGet("bio-session-page")]
	public async Task<SettingsStateModel<BioSessionPageSettings>> GetBioSessionPageSettings()
	{
		Subscription subscription = await _service.GetSubscriptionAsync();
		return _service.GetBioSessionPageSettings(subscription);
	}

	[HttpPut("bio-session-page")]
	public async Task<SettingsStateModel<BioSessionPageSettings>> UpdateBioSessionPageSettings(BioSessionPageSettings request)
	{
		// This area and geolocation load the subscription first and hand it to the update method,
		// instead of getting a subscription back from it.
		Subscription subscription = await _service.GetSubscriptionAsync();
		await _service.UpdateBioSessionPageSettingsAsync(subscription, request);
		// The state is read from the same instance passed to the update without reloading, so it
		// shows whatever the update wrote into that object.
		return _service.GetBioSessionPageSettings(subscription);
	}

	[HttpDelete("bio-session-page")]
	public async Task<SettingsStateModel<BioSessionPageSettings>> DeleteBioSessionPageSettings()
	{
		Subscription subscription = await _service.GetSubscriptionAsync();
		// Reset follows the same in-place pattern, with null as the settings.
		await _service.UpdateBioSessionPageSettingsAsync(subscription, null);
		return _service.GetBioSessionPageSettings(subscription);
	}

	[HttpGet("bio-session-geolocation")]
	public async Task<BioSessionGeolocationSettingsStateModel> GetBioSessionGeolocationSettings()
	{
		Subscription subscription = await _service.GetSubscriptionAsync();
		return _service.GetBioSessionGeolocationSettings(subscription);
	}

	[HttpPut("bio-session-geolocation")]
	public async Task<BioSessionGeolocationSettingsStateModel> UpdateBioSessionGeolocationSettings(BioSessionGeolocationSettings request)
	{
		Subscription subscription = await _service.GetSubscriptionAsync();
		// Same in-place update as the bio session page; the state is rebuilt from the instance
		// loaded on the line above.
		await _service.UpdateBioSessionGeolocationSettingsAsync(subscription, request);
		return _service.GetBioSessionGeolocationSettings(subscription);
	}

	[HttpDelete("bio-session-geolocation")]
	public async Task<BioSessionGeolocationSettingsStateModel> DeleteBioSessionGeolocationSettings()
	{
		Subscription subscription = await _service.GetSubscriptionAsync();
		await _service.UpdateBioSessionGeolocationSettingsAsync(subscription, null);
		return _service.GetBioSessionGeolocationSettings(subscription);
	}

	[HttpGet("pdf")]
	public async Task<SettingsStateModel<PdfSettingsModel>> GetPdfSettings()
	{
		Subscription subscription = await _service.GetSubscriptionAsync();
		return _service.GetPdfSettings(subscription);
	}

	[HttpPut("pdf")]
	public async Task<SettingsStateModel<PdfSettingsModel>> UpdatePdfSettings(PdfSettingsModel request)
	{
		Subscription subscription = await _service.UpdatePdfSettingsAsync(request);
		return _service.GetPdfSettings(subscription);
	}

	[HttpPost("pdf/preview")]
	public Task<FileReferenceModel> GeneratePdfPreview(PdfSettingsModel request)
		=> _service.GeneratePdfSettingsPreviewAsync(request);

	/// <summary>
	/// The subscription id comes from the route rather than from the service context, which lets an
	/// access-ticket holder fetch the file.
	/// </summary>
	[HttpGet("{subId}/pdf/watermark-file")]
	[AuthorizeByAccessTicket]
	public async Task<FileResult> GetWatermarkImage(Guid subId, [FromQuery] bool preview = true)
	{
		var (fileStream, fileName, contentType) = await _service.GetWatermarkImageFileAsync(subId);
		// With preview true (the default), no download name is given, so the file is sent without
		// an attachment disposition; with false, the file name is passed and ASP.NET Core marks
		// the response as an attachment.
		return preview ? File(fileStream, contentType) : File(fileStream, contentType, fileName);
	}

	[HttpDelete("pdf")]
	public async Task<SettingsStateModel<PdfSettingsModel>> ResetPdfSettings()
	{
		Subscription subscription = await _service.UpdatePdfSettingsAsync(null);
		return _service.GetPdfSettings(subscription);
	}

	[HttpGet("general")]
	public async Task<SettingsStateModel<GeneralSettingsModel>> GetGeneralSettings()
	{
		Subscription subscription = await _service.GetSubscriptionAsync();
		// Building the general state is asynchronous here, unlike the other areas, so it is
		// awaited as well.
		return await _service.GetGeneralSettingsAsync(subscription);
	}

	[HttpPut("general")]
	public async Task<SettingsStateModel<GeneralSettingsModel>> UpdateGeneralSettings(GeneralSettingsModel request)
	{
		var subscription = await _service.UpdateGeneralSettingsAsync(request);
		return await _service.GetGeneralSettingsAsync(subscription);
	}

	[HttpDelete("general")]
	public async Task<SettingsStateModel<GeneralSettingsModel>> ResetGeneralSettings()
	{
		// Reset passes null through the same update path, then rebuilds the state from the
		// returned subscription.
		var subscription = await _service.UpdateGeneralSettingsAsync(null);
		return await _service.GetGeneralSettingsAsync(subscription);
	}
}
