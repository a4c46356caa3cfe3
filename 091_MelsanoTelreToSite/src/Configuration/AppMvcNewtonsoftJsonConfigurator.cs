/*
 * Registers a TimeSpan converter with MVC's Newtonsoft.Json settings, so TimeSpan values are read
 * and written in that converter's form.
 */
using Melsano.TelreTo.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

public class AppMvcNewtonsoftJsonConfigurator : IConfigureOptions<MvcNewtonsoftJsonOptions>
{
    public void Configure(MvcNewtonsoftJsonOptions options)
    {
        options.SerializerSettings.Converters.Add(new TimeSpanMillisecondsConverter());
    }
}
