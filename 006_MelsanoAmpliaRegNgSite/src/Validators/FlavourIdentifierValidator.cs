/*
 * Checks an identifier with the injected IFlavourService. Null passes, a string passes only if the
 * service accepts it, and any other type fails with the same message.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Validators;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Flavours;

namespace Melsano.AmpliaRegNg.Site.Validators;

public class FlavourIdentifierValidator : IFlavourIdentifierValidator
{
    private readonly IFlavourService flavourService;

    public FlavourIdentifierValidator(IFlavourService flavourService)
    {
        this.flavourService = flavourService;
    }

    public ValidationResult IsValid(object? value, ValidationContext validationContext, ValidationAttribute attribute)
    {
        if (value is null)
        {
            // If the value is null, we cannot validate it, so return success
            return ValidationResult.Success!;
        }

        // An empty string is not short-circuited here; it goes to the service like any other
        // string.
        if (value is string stringValue && flavourService.ValidateIdentifier(stringValue))
        {
            return ValidationResult.Success!;
        }
        
        return new ValidationResult(attribute.ErrorMessage ?? "Invalid identifier");
    }
}
