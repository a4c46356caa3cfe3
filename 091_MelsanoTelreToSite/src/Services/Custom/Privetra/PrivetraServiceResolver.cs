namespace Melsano.TelreTo.Site.Services.Custom.Privetra;

using Melsano.TelreTo.Site.Services.Custom.Rib;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Implements dependency resolution for PRIVETRA.
/// </summary>
public class PrivetraServiceResolver : RibServiceResolver
{
    /// <summary>
    /// Gets the service for marking PDF files.
    /// </summary>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    public override IPdfMarkingService GetPdfMarkingService(IServiceProvider serviceProvider)
      => serviceProvider.GetRequiredService<PrivetraPdfMarkingService>();
}
