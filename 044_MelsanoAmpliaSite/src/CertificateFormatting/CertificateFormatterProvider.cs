/*
 * Maps the supported certificate formats to formatter objects, building each one on first request
 * and caching it so later requests for the same format reuse that instance. Each formatter gets a
 * typed logger from the shared factory and, depending on the format, the model converter or the
 * phone number handler. Dispose releases any cached formatter that implements IDisposable and
 * empties the cache. The extension method asks the provider for a formatter for every enum value
 * and keeps the formats whose supported kinds include the requested kind.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.CertificateFormatting;

public class CertificateFormatterProvider : ICertificateFormatterProvider, IDisposable
{
    private readonly ILogger logger;
    private readonly ILoggerFactory loggerFactory;
    /// <summary>
    /// Cache of built formatters keyed by format; it starts empty and fills lazily, so formats that
    /// are never requested are never constructed.
    /// </summary>
    private readonly ConcurrentDictionary<CertificateFormats, ICertificateFormatter> formatters = new();
    private readonly ModelConverter modelConverter;
    private readonly IPhoneNumberHandler phoneNumberHandler;

    public CertificateFormatterProvider(
        ILoggerFactory loggerFactory,
        ModelConverter modelConverter,
        IPhoneNumberHandler phoneNumberHandler)
    {
        this.loggerFactory = loggerFactory;
        this.modelConverter = modelConverter;
        this.phoneNumberHandler = phoneNumberHandler;
        this.logger = loggerFactory.CreateLogger<CertificateFormatterProvider>();
    }

    public ICertificateFormatter GetCertificateFormatter(CertificateFormats format)
    {
        // Under concurrent first calls for one format, GetOrAdd may run createFormatter more than
        // once, but only one result is stored and every caller receives that stored instance.
        return formatters.GetOrAdd(format, createFormatter);
    }

    private ICertificateFormatter createFormatter(CertificateFormats format)
    {
        switch (format)
        {
            case CertificateFormats.PkiBrazil:
                return new PkiBrazilCertificateFormatter(loggerFactory.CreateLogger<PkiBrazilCertificateFormatter>(), phoneNumberHandler);

            case CertificateFormats.SSL:
                return new SslCertificateFormatter(loggerFactory.CreateLogger<SslCertificateFormatter>(), modelConverter);

            case CertificateFormats.DALTALIN:
                return new DaltalinCertificateFormatter(loggerFactory.CreateLogger<DaltalinCertificateFormatter>(), phoneNumberHandler);

            case CertificateFormats.CNBCA:
                return new DaltalinCACertificateFormatter(loggerFactory.CreateLogger<DaltalinCACertificateFormatter>());

            case CertificateFormats.CIE:
                return new CieCertificateFormatter(loggerFactory.CreateLogger<CieCertificateFormatter>());

            case CertificateFormats.Dalvanex:
                return new DalvanexCertificateFormatter(loggerFactory.CreateLogger<DalvanexCertificateFormatter>());

            case CertificateFormats.Custom:
                return new CustomCertificateFormatter(loggerFactory.CreateLogger<CustomCertificateFormatter>(), modelConverter);

            case CertificateFormats.PrivateID:
                return new PrivateIDCertificateFormatter(loggerFactory.CreateLogger<PrivateIDCertificateFormatter>());

            case CertificateFormats.EcuadorCYDETOR:
                return new EcuadorCydetorCertificateFormatter(loggerFactory.CreateLogger<EcuadorCydetorCertificateFormatter>());

            case CertificateFormats.Ixnoto:
                return new IxnotoCertificateFormatter(loggerFactory.CreateLogger<IxnotoCertificateFormatter>());

            case CertificateFormats.PkiParaguay:
                return new PkiParaguayCertificateFormatter(loggerFactory.CreateLogger<PkiParaguayCertificateFormatter>());

            case CertificateFormats.BrLaboral:
                return new BRLaboralCertificateFormatter(loggerFactory.CreateLogger<BRLaboralCertificateFormatter>(), phoneNumberHandler);

            case CertificateFormats.PkiCaboVerde:
                return new PkiCaboVerdeCertificateFormatter(loggerFactory.CreateLogger<PkiCaboVerdeCertificateFormatter>());

            // Any enum value without a case here, such as one newly added to CertificateFormats,
            // ends up here and throws instead of returning null.
            default:
                throw new NotSupportedException($"Unsupported certificate format: {format}");
        }
    }

    public void Dispose()
    {
        logger.LogTrace("Disposing CertificateFormatterProvider");
        // Only cached formatters are disposed; after Clear, a later GetCertificateFormatter call
        // builds a new formatter for that format.
        foreach (var formatter in formatters)
            if (formatter.Value is IDisposable)
                ((IDisposable)formatter.Value).Dispose();
        formatters.Clear();
    }
}

public static class CertificateFormatterProviderExtensions
{
    public static List<CertificateFormats> GetValidCertificateFormats(this ICertificateFormatterProvider provider, CertificateKinds kind)
    {
        var list = new List<CertificateFormats>();
        // Enum.GetValues returns every defined value, so a value that createFormatter does not
        // handle makes this method throw rather than skip it; calling the method also builds and
        // caches a formatter for every format.
        var formats = Enum.GetValues(typeof(CertificateFormats));
        foreach (CertificateFormats format in formats)
        {
            var formatter = provider.GetCertificateFormatter(format);
            if (formatter.GetSupportedKinds().Contains(kind))
                list.Add(format);
        }
        return list;
    }
}
