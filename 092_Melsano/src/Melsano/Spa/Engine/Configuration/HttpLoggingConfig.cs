// The engine's HTTP logging settings; 091 holds a renamed copy (Melsano.TelreTo.Site.Configuration.HttpLoggingConfig).
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Configuration of the HTTP logging middleware ("HttpLogging" section). Lists are comma-separated; a plain list
/// replaces the middleware's defaults and an "Additional" list adds to them.
/// </summary>
public class HttpLoggingConfig
{
    public bool Enabled { get; set; } = false;
    public string? LoggingFields { get; set; }
    /// <summary>
    /// The list is parsed again on every read. An unknown name makes Enum.Parse throw at that
    /// moment; for example, "RequestPath, Foo" fails on Foo.
    /// </summary>
    public List<HttpLoggingFields> LoggingFieldsList => parseFields(LoggingFields);
    public string? AdditionalLoggingFields { get; set; }
    public List<HttpLoggingFields> AdditionalLoggingFieldsList => parseFields(AdditionalLoggingFields);
    public string? RequestHeaders { get; set; }
    public string? AdditionalRequestHeaders { get; set; }
    public string? ResponseHeaders { get; set; }
    public string? AdditionalResponseHeaders { get; set; }
    public string? MediaTypeOptions { get; set; }
    public string? AdditionalMediaTypeOptions { get; set; }
    public int? RequestBodyLogLimit { get; set; }
    public int? ResponseBodyLogLimit { get; set; }

    /// <summary>
    /// Null or empty gives an empty list. Otherwise the value is split on commas, each entry is
    /// trimmed and blanks are dropped, and each entry is parsed as an exact enum name or number.
    /// For example, "RequestMethod, RequestPath" gives two values.
    /// </summary>
    private static List<HttpLoggingFields> parseFields(string? value) => string.IsNullOrEmpty(value)
        ? new List<HttpLoggingFields>()
        : value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Enum.Parse<HttpLoggingFields>).ToList();
}

/// <summary>
/// Copies HttpLoggingConfig onto the middleware's HttpLoggingOptions when those options are built.
/// Each setting either replaces the option's current value, adds to it, or leaves it as it is.
/// </summary>
public class HttpLoggingConfigurator : IConfigureOptions<HttpLoggingOptions>
{
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<HttpLoggingConfig> httpLoggingConfig;

    public HttpLoggingConfigurator(IOptions<GeneralConfig> generalConfig, IOptions<HttpLoggingConfig> httpLoggingConfig)
    {
        this.generalConfig = generalConfig;
        this.httpLoggingConfig = httpLoggingConfig;
    }

    public void Configure(HttpLoggingOptions options)
    {
        var httpLogging = httpLoggingConfig.Value;

        // The three branches exclude each other. A non-empty LoggingFields list wins, and then
        // AdditionalLoggingFields and the sensitive-data switch are ignored. The switch adds
        // RequestBody only when neither list is set.
        if (httpLogging.LoggingFieldsList.Any())
        {
            // OR-ing the listed flags into one value replaces the default. For example,
            // RequestPath and RequestMethod combine into a single flags value.
            options.LoggingFields = httpLogging.LoggingFieldsList.Aggregate((p, n) => p | n);
        }
        else if (httpLogging.AdditionalLoggingFieldsList.Any())
        {
            // The additional flags are OR-ed onto whatever default the options already hold.
            options.LoggingFields |= httpLogging.AdditionalLoggingFieldsList.Aggregate((p, n) => p | n);
        }
        else if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            options.LoggingFields |= HttpLoggingFields.RequestBody;
        }

        // Request and response headers follow the same replace-or-add rule, each set on its own.
        replaceOrAdd(options.RequestHeaders, httpLogging.RequestHeaders, httpLogging.AdditionalRequestHeaders);
        replaceOrAdd(options.ResponseHeaders, httpLogging.ResponseHeaders, httpLogging.AdditionalResponseHeaders);

        // A MediaTypeOptions value clears the default media types and then adds each listed one as
        // text. AdditionalMediaTypeOptions only adds, and it is ignored when MediaTypeOptions is
        // set.
        if (!string.IsNullOrEmpty(httpLogging.MediaTypeOptions))
        {
            options.MediaTypeOptions.Clear();
            foreach (var r in splitAndTrim(httpLogging.MediaTypeOptions))
            {
                options.MediaTypeOptions.AddText(r);
            }
        }
        else if (!string.IsNullOrEmpty(httpLogging.AdditionalMediaTypeOptions))
        {
            foreach (var r in splitAndTrim(httpLogging.AdditionalMediaTypeOptions))
            {
                options.MediaTypeOptions.AddText(r);
            }
        }
        // The body limits are written only when configured, so unset values keep the middleware's
        // defaults.
        if (httpLogging.RequestBodyLogLimit.HasValue)
        {
            options.RequestBodyLogLimit = httpLogging.RequestBodyLogLimit.Value;
        }
        if (httpLogging.ResponseBodyLogLimit.HasValue)
        {
            options.ResponseBodyLogLimit = httpLogging.ResponseBodyLogLimit.Value;
        }
    }

    /// <summary>
    /// Changes the options' own set in place. A non-empty replace list clears the set and fills it
    /// with the listed names. Otherwise a non-empty add list is merged in. With neither, the set
    /// stays as it is.
    /// </summary>
    private static void replaceOrAdd(ISet<string> set, string? replace, string? add)
    {
        if (!string.IsNullOrEmpty(replace))
        {
            set.Clear();
            set.UnionWith(splitAndTrim(replace));
        }
        else if (!string.IsNullOrEmpty(add))
        {
            set.UnionWith(splitAndTrim(add));
        }
    }

    /// <summary>
    /// Splits on commas, trims each entry, drops blanks and removes exact duplicates. For example,
    /// "A, B,,A" gives {A, B}.
    /// </summary>
    private static ISet<string> splitAndTrim(string value) =>
        value.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
}

/// <summary>
/// Fills <see cref="LoggingOptions"/> from General:LogRequestHeaders.
/// </summary>
public class LoggingOptionsConfigurator : IConfigureOptions<LoggingOptions>
{
    private readonly IOptions<GeneralConfig> generalConfig;

    public LoggingOptionsConfigurator(IOptions<GeneralConfig> generalConfig)
    {
        this.generalConfig = generalConfig;
    }

    public void Configure(LoggingOptions options)
    {
        // The list is always replaced. It is empty when General:LogRequestHeaders is null or
        // empty; otherwise it holds the trimmed, non-blank names in the given order, with
        // duplicates kept.
        var headers = generalConfig.Value.LogRequestHeaders;
        options.RequestHeaders = string.IsNullOrEmpty(headers)
            ? new List<string>()
            : headers.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }
}
