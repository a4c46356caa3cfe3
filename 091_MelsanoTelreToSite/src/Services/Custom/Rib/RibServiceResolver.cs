/*
 * Overrides three of DefaultServiceResolver's lookups so that they return the Rib metadata
 * handler, PDF marking service and attribute certificate integration service from the container.
 * GetRequiredService throws if one of them is not registered.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Melsano.TelreTo.Site.Services.Custom.Rib;

public class RibServiceResolver : DefaultServiceResolver
{
	public override IMetadataHandler GetMetadataValidator(IServiceProvider serviceProvider)
	{
		return serviceProvider.GetRequiredService<RibMetadataHandler>();
	}

	public override IPdfMarkingService GetPdfMarkingService(IServiceProvider serviceProvider)
	{
		return serviceProvider.GetRequiredService<RibPdfMarkingService>();
	}

	public override IAttributeCertificateIntegrationService GetAttributeCertificateIntegrationService(IServiceProvider serviceProvider)
	{
		return serviceProvider.GetRequiredService<RibAttributeCertificateIntegrationService>();
	}
}
