/*
 * Registers the six API validators as singletons, so each interface resolves to one shared
 * instance for the application's lifetime. It returns the same collection so further registrations
 * can be chained.
 */
using Melsano.AmpliaRegNg.Api.Validators;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.AmpliaRegNg.Site.Validators;

public static class ValidatorsStartup
{
    public static IServiceCollection AddValidators(this IServiceCollection services)
    {
        services.AddSingleton<IPhoneNumberValidator, PhoneNumberValidator>();
        services.AddSingleton<IBirthDateValidator, BirthDateValidator>();

        services.AddSingleton<IRequiredForFlavourValidator, RequiredForFlavourValidator>();
        services.AddSingleton<IFlavourIdentifierValidator, FlavourIdentifierValidator>();
        services.AddSingleton<IFlavourOrganizationIdentifierValidator, FlavourOrganizationIdentifierValidator>();
        services.AddSingleton<IConditionalRequiredValidator, ConditionalRequiredValidator>();

        return services;
    }
}
