using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

public class AspNetFormsConfigurator : IConfigureOptions<FormOptions>
{
    private readonly IOptions<AppGeneralConfig> appConfig;

    public AspNetFormsConfigurator(IOptions<AppGeneralConfig> appConfig)
    {
        this.appConfig = appConfig;
    }

    public void Configure(FormOptions options)
    {
        // These limits are int while the setting is long, so larger values are clamped. For
        // example, 3,000,000,000 becomes int.MaxValue (2,147,483,647).
        var max = appConfig.Value.MaxRequestBodySize < int.MaxValue ? (int)appConfig.Value.MaxRequestBodySize : int.MaxValue;
        options.ValueLengthLimit = max; // Limit on length of the value (body chunk). Exceeding the value limit raises an InvalidDataException.
        options.MultipartHeadersLengthLimit = max; // Limit on the total length of the headers within an individual multipart section. Exceeding the value limit raises an InvalidDataException.
        options.MultipartBoundaryLengthLimit = max; // Limit on the length of the boundary. Defaults to 70.

        // If the body is multipart (eg. a big file being sent in chunks), this sets the limit of the sum of all chunks in the request body.
        // Exceeding the limit raises an InvalidDataException.
        options.MultipartBodyLengthLimit = appConfig.Value.MaxRequestBodySize;
    }
}
