/*
 * Registers the document validation pieces as scoped services: report generators, seven handlers
 * under the one IDocumentValidationHandler interface, and two validator services. Because the
 * handlers share one interface, resolving IEnumerable<IDocumentValidationHandler> yields all seven
 * in the order listed. Resolving the interface alone yields only the last one,
 * DatavalidBasicHandler.
 */
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DocumentValidationServiceCollectionExtensions
    {
        public static IServiceCollection AddDocumentValidationServices(this IServiceCollection services)
        {
            services.AddScoped<DataValidReportGenerator>();
            services.AddScoped<DataValidBasicReportGenerator>();

            services.AddScoped<AcertpixReportGenerator>();
            services.AddScoped<AcertpixFacematchReportGenerator>();

            // A handler class that is not listed here is never offered to consumers of the
            // interface.
            services.AddScoped<IDocumentValidationHandler, AcertpixDocumentoscopiaHandler>();
            services.AddScoped<IDocumentValidationHandler, AcertpixDocumentoscopiaLiteHandler>();
            services.AddScoped<IDocumentValidationHandler, AcertpixDocumentoscopiaProHandler>();
            services.AddScoped<IDocumentValidationHandler, AcertpixFacematchHandler>();
            services.AddScoped<IDocumentValidationHandler, DatavalidQRCodeHandler>();
            services.AddScoped<IDocumentValidationHandler, DatavalidFacialHandler>();
            services.AddScoped<IDocumentValidationHandler, DatavalidBasicHandler>();

            services.AddScoped<BrazilDocumentValidatorService>();

            services.AddScoped<DocumentValidationService>();

            return services;
        }
    }
}
