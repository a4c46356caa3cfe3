/*
 * Picks a formatter for a certificate other-name by matching its type id against every registered
 * IOtherNameFormatter. The first match is returned, or null when none matches or nothing is
 * registered.
 */
using System;
using System.Linq;
using Melsano.Pki.Asn1;
using Melsano.TelreTo.Site.Classes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.OtherNameFormatter;

public class OtherNameFormatterProvider
{
    private readonly IServiceProvider serviceProvider;
    public OtherNameFormatterProvider(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public IOtherNameFormatter? GetService(string typeId)
    {
        return serviceProvider.GetServices<IOtherNameFormatter>().FirstOrDefault(s => s.TypeId == typeId);
    }
}
