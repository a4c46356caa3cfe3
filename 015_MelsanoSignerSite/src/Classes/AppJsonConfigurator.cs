/*
 * Adds two converters to the Newtonsoft settings used by MVC. Enums are then read and written as
 * their names instead of numbers, and strings also go through CustomStringConverter.
 */
using Melsano.Signer.Site.Classes.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Site.Classes;

public class AppJsonConfigurator : IConfigureOptions<MvcNewtonsoftJsonOptions>
{
    public void Configure(MvcNewtonsoftJsonOptions options)
    {
        options.SerializerSettings
            .Converters
                .Add(new StringEnumConverter());
        options.SerializerSettings
            .Converters
                .Add(new CustomStringConverter());
    }
}
