/*
 * Removes MVC's plain-text string formatter, so string results are written by the remaining output
 * formatters.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

public class AppMvcConfigurator :
    IConfigureOptions<MvcOptions>
{
    public void Configure(MvcOptions options)
    {
        options.OutputFormatters.RemoveType<StringOutputFormatter>();
    }
}
