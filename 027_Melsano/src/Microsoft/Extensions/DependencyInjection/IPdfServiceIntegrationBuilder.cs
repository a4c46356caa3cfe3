/*
 * Handle returned by AddPdfService, exposing the service collection so extension methods such as
 * Configure can add further PDF service registrations.
 */
using System.Net.Http;
using Melsano.PdfService.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
	public interface IPdfServiceIntegrationBuilder
	{
		IServiceCollection Services { get; }
	}
}
