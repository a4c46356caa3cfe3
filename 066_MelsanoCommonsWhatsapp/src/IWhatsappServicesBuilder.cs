/*
 * Pairs the dependency injection service collection with the WhatsApp provider manager for setup.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.Whatsapp;

public interface IWhatsappServicesBuilder
{
    IServiceCollection Services { get; }
    WhatsappServiceProviderManager ProviderManager { get; }
}
