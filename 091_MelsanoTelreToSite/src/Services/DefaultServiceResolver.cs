/*
 * Returns the default metadata handler, PDF marking service and attribute-certificate integration
 * service by resolving their concrete types from the given IServiceProvider. GetRequiredService
 * throws if a concrete type is not registered, and each method is virtual so a subclass can return
 * another implementation.
 */
using System.Collections.Concurrent;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Site.Classes;
using Newtonsoft.Json;
using OpenTelemetry.Trace;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.TelreTo.Site.Services;

public class DefaultServiceResolver : IServiceResolver
{
	public virtual IMetadataHandler GetMetadataValidator(IServiceProvider serviceProvider)
	{
		return serviceProvider.GetRequiredService<DefaultMetadataHandler>();
	}

	public virtual IPdfMarkingService GetPdfMarkingService(IServiceProvider serviceProvider)
	{
		return serviceProvider.GetRequiredService<DefaultPdfMarkingService>();
	}

	public virtual IAttributeCertificateIntegrationService GetAttributeCertificateIntegrationService(IServiceProvider serviceProvider)
	{
		return serviceProvider.GetRequiredService<DefaultAttributeCertificateIntegrationService>();
	}
}
