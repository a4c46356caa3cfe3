using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Configuration of the HTTP logging middleware.
/// </summary>
public class HttpLoggingConfig {

    /// <summary>
    /// Whether HTTP logging middleware is enabled
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// The <see cref="HttpLoggingOptions.LoggingFields"/> <see cref="HttpLoggingFields"/> flags.
    /// Any logging fields defined will be forced to the specified value. That is, if <see cref="HttpLoggingFields.Duration"/>
    /// is defined, it will be included. If <see cref="HttpLoggingFields.ResponseBody"/> is not defined, it will be removed.
    /// If none of the flags are set, it will not override default options.
    /// This takes precedence over <see cref="HttpLoggingConfig.AdditionalLoggingFields" /> specification.
    /// </summary>
    public string? LoggingFields { get; set; }

    /// <summary>
    /// Gets the <see cref="HttpLoggingFields"/> array specified in <see cref="LoggingFields"/>.
    /// </summary>
    public List<HttpLoggingFields> LoggingFieldsList => Util.ParseEnumListOrNone<HttpLoggingFields>(LoggingFields);

    /// <summary>
    /// The <see cref="HttpLoggingOptions.LoggingFields"/> <see cref="HttpLoggingFields"/> flags to be added to the
    /// application's default options.
    /// </summary>
    public string? AdditionalLoggingFields { get; set; }

    /// <summary>
    /// Gets the <see cref="HttpLoggingFields"/> array specified in <see cref="AdditionalLoggingFields"/>. Those fields are included on top
    /// of all default fields.
    /// </summary>
    public List<HttpLoggingFields> AdditionalLoggingFieldsList => Util.ParseEnumListOrNone<HttpLoggingFields>(AdditionalLoggingFields);

    /// <summary>
    /// Comma separated list of which request headers to log. Each value must match (case insensitive) anyone of
    /// <see cref="HttpLoggingOptions.RequestHeaders"/>. This takes precedence over <see cref="AdditionalRequestHeaders"/>
    /// definition.
    /// </summary>
    public string? RequestHeaders { get; set; }

    /// <summary>
    /// Comma separated list of which request headers to log. Each value must match (case insensitive) anyone of
    /// <see cref="HttpLoggingOptions.RequestHeaders"/>. Those request headers are included on top of all default request headers.
    /// </summary>
    public string? AdditionalRequestHeaders { get; set; }

    /// <summary>
    /// Comma separated list of which response headers to log. Each value must match
    /// (case insensitive) anyone of <see cref="HttpLoggingOptions.ResponseHeaders"/>. This takes precedence over
    /// <see cref="AdditionalResponseHeaders"/> definition.
    /// </summary>
    public string? ResponseHeaders { get; set; }

    /// <summary>
    /// Comma separated list of which response headers to log. Each value must match
    /// (case insensitive) anyone of <see cref="HttpLoggingOptions.ResponseHeaders"/>. Those response headers are included on top of all
    /// default response headers.
    /// </summary>
    public string? AdditionalResponseHeaders { get; set; }

    /// <summary>
    /// Comma separated list of <see cref="MediaTypeOptions"/> names to log. This takes precedence over
    /// <see cref="AdditionalMediaTypeOptions"/> definition.
    /// </summary>
    public string? MediaTypeOptions { get; set; }

    /// <summary>
    /// Comma separated list of <see cref="MediaTypeOptions"/> names to log. Those media types are included on top of all
    /// default media types.
    /// </summary>
    public string? AdditionalMediaTypeOptions { get; set; }

    /// <summary>
    /// Gets or sets the request body log limit. Limit to apply to request body.
    /// </summary>
    public int? RequestBodyLogLimit { get; set; }

    /// <summary>
    /// Gets or sets the response body log limit. Limit to apply to response body.
    /// </summary>
    public int? ResponseBodyLogLimit { get; set; }
}

/// <summary>
/// Applies HttpLoggingConfig on top of HttpLoggingOptions. For each group, the full setting wins
/// over its Additional counterpart, and an empty or null string counts as not set.
/// </summary>
public class HttpLoggingConfigurator : IConfigureOptions<HttpLoggingOptions> {
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<HttpLoggingConfig> httpLoggingConfig;

    public HttpLoggingConfigurator(IOptions<GeneralConfig> generalConfig, IOptions<HttpLoggingConfig> httpLoggingConfig) {
        this.generalConfig = generalConfig;
        this.httpLoggingConfig = httpLoggingConfig;
    }

    public void Configure(HttpLoggingOptions options) {
        var httpLogging = httpLoggingConfig.Value;

        if (httpLogging.LoggingFieldsList.Any()) {
            // A non-empty LoggingFields replaces the whole flag set, so AdditionalLoggingFields
            // and the sensitive-data default are ignored in that case.
            options.LoggingFields = getLoggingFielsFlags(httpLogging.LoggingFieldsList);
        } else if (httpLogging.AdditionalLoggingFieldsList.Any()) {
            options.LoggingFields |= getLoggingFielsFlags(httpLogging.AdditionalLoggingFieldsList);
        } else if (generalConfig.Value.EnableSensitiveDataLogging) {
            // Enable some fields when sensitive data logging is enabled
            options.LoggingFields |= HttpLoggingFields.RequestBody;
        }

        if (!string.IsNullOrEmpty(httpLogging.RequestHeaders)) {
            // Clearing first makes RequestHeaders an exact list; the Additional branch keeps the
            // defaults and only adds.
            options.RequestHeaders.Clear();
            foreach (var r in splitAndTrim(httpLogging.RequestHeaders)) {
                options.RequestHeaders.Add(r);
            }
        } else if (!string.IsNullOrEmpty(httpLogging.AdditionalRequestHeaders)) {
            foreach (var r in splitAndTrim(httpLogging.AdditionalRequestHeaders)) {
                options.RequestHeaders.Add(r);
            }
        }

        if (!string.IsNullOrEmpty(httpLogging.ResponseHeaders)) {
            options.ResponseHeaders.Clear();
            foreach (var r in splitAndTrim(httpLogging.ResponseHeaders)) {
                options.ResponseHeaders.Add(r);
            }
        } else if (!string.IsNullOrEmpty(httpLogging.AdditionalResponseHeaders)) {
            foreach (var r in splitAndTrim(httpLogging.AdditionalResponseHeaders)) {
                options.ResponseHeaders.Add(r);
            }
        }

        // Same replace-or-extend rule as the headers: a non-empty MediaTypeOptions discards the
        // default media types before each name is added as text.
        if (!string.IsNullOrEmpty(httpLogging.MediaTypeOptions)) {
            options.MediaTypeOptions.Clear();
            foreach (var r in splitAndTrim(httpLogging.MediaTypeOptions)) {
                options.MediaTypeOptions.AddText(r);
            }
        } else if (!string.IsNullOrEmpty(httpLogging.AdditionalMediaTypeOptions)) {
            foreach (var r in splitAndTrim(httpLogging.AdditionalMediaTypeOptions)) {
                options.MediaTypeOptions.AddText(r);
            }
        }
        // Limits are overwritten only when configured; otherwise the middleware defaults stay. No
        // range check is done here.
        if (httpLogging.RequestBodyLogLimit.HasValue) {
            options.RequestBodyLogLimit = httpLogging.RequestBodyLogLimit.Value;
        }
        if (httpLogging.ResponseBodyLogLimit.HasValue) {
            options.ResponseBodyLogLimit = httpLogging.ResponseBodyLogLimit.Value;
        }
    }

    /// <summary>
    /// Aggregate without a seed throws on an empty list; callers only pass lists already checked
    /// with Any(). Example: [RequestPath, Duration] yields RequestPath | Duration.
    /// </summary>
    private static HttpLoggingFields getLoggingFielsFlags(List<HttpLoggingFields> fields) =>
        fields.Aggregate((p, n) => p | n);

    /// <summary>
    /// Empty entries and surrounding spaces are dropped and duplicates collapse, so "Host, ,Host"
    /// gives one entry.
    /// </summary>
    private static ISet<string> splitAndTrim(string value) =>
        value.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
}
