/*
 * Registers each access-validation handler under its validation-type key, plus the provider that
 * resolves them by that key.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Services.DocumentAccessValidationHandlers.Handlers;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;

public static class ServiceCollectionExtensions
{
    public static void AddDocumentAccessValidationHandlers(this IServiceCollection services)
    {
        // Handlers with no dependencies are singletons.
        services.AddKeyedSingleton<IDocumentAccessValidationHandler, IdentifierAccessHandler>(DocumentAccessValidationType.Identifier);
        services.AddKeyedSingleton<IDocumentAccessValidationHandler, LoginAccessHandler>(DocumentAccessValidationType.Login);
        // These handlers use repositories, so they are scoped. The provider is scoped too, so its
        // IServiceProvider can resolve them within the request scope.
        services.AddKeyedScoped<IDocumentAccessValidationHandler, ParticipateInOrganizationAccessHandler>(DocumentAccessValidationType.ParticipateInSubscription);
        services.AddKeyedScoped<IDocumentAccessValidationHandler, HasAccessToDocumentAccessHandler>(DocumentAccessValidationType.HasAccessToDocument);
        services.AddScoped<DocumentAccessValidationHandlerProvider>();
    }
}
