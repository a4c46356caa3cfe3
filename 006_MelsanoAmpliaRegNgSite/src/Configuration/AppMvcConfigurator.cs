/*
 * Removes MVC's string output formatter, so string results from actions are negotiated among the
 * remaining output formatters rather than being written as plain text.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class AppMvcConfigurator : IConfigureOptions<MvcOptions>
    {
        public void Configure(MvcOptions options)
        {
            options.OutputFormatters.RemoveType(typeof(StringOutputFormatter));
        }
    }
}
