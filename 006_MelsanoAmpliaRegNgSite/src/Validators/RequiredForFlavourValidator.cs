/*
 * Makes a field required for one flavour only. It fails when the value is null and the service's
 * current flavour equals the attribute's, and passes otherwise, including for empty strings.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Validators;
using Melsano.AmpliaRegNg.Site.Services.Flavours;

namespace Melsano.AmpliaRegNg.Site.Validators;

public class RequiredForFlavourValidator : IRequiredForFlavourValidator
{
    private readonly IFlavourService flavourService;

    public RequiredForFlavourValidator(IFlavourService flavourService)
    {
        this.flavourService = flavourService;
    }

    public ValidationResult IsValid(
        object? value, ValidationContext validationContext,
        ValidationAttribute attribute)
    {
        // The attribute is cast and read only when value is null, because && stops at the first
        // false operand.
        if (value is null && flavourService.Flavour == (attribute as RequiredForFlavourAttribute)!.Flavour)
        {
            return new ValidationResult(attribute.ErrorMessage ?? "Field is required");
        }
        return ValidationResult.Success!;
    }
}
