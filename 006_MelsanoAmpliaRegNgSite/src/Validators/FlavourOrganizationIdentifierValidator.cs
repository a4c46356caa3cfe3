/*
 * Checks an organization identifier with IFlavourService. Null and empty values pass, and any
 * non-string value fails.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Validators;
using Melsano.AmpliaRegNg.Site.Services.Flavours;

namespace Melsano.AmpliaRegNg.Site.Validators;

public class FlavourOrganizationIdentifierValidator : IFlavourOrganizationIdentifierValidator
{
    private readonly IFlavourService flavourService;

    public FlavourOrganizationIdentifierValidator(IFlavourService flavourService)
    {
        this.flavourService = flavourService;
    }

    public ValidationResult IsValid(object? value, ValidationContext validationContext, ValidationAttribute attribute)
    {
        // The test uses ToString, so a non-string value with empty text also passes. A non-empty
        // one, such as 42, reaches the type check below and fails.
        if(string.IsNullOrEmpty(value?.ToString()))
        {
            return ValidationResult.Success!;
        }

        if (value is string stringValue && flavourService.ValidateOrganizationIdentifier(stringValue))
        {
            return ValidationResult.Success!;
        }

        return new ValidationResult(attribute.ErrorMessage ?? "Invalid identifier");
    }
}
