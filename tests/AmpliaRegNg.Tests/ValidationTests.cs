/*
 * Checks contact data validation the way the site runs it. validate builds a service provider that
 * holds only the site's phone validator and passes it in the ValidationContext, so the
 * [PhoneNumber] attribute can resolve that validator. The CPF test calls the site's static
 * check-digit routine directly.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Validators;
using Melsano.AmpliaRegNg.Site.Validators;
using Microsoft.Extensions.DependencyInjection;

namespace AmpliaRegNg.Tests;

// Order/holder contact data: the API's [PhoneNumber] attribute resolves the site's validator from
// the validation context, as the site registers it.
public class ValidationTests
{
    class Contact
    {
        /// <summary>
        /// The fixed ErrorMessage lets the test assert the exact text.
        /// </summary>
        [PhoneNumber(ErrorMessage = "bad phone")]
        public string Phone { get; set; }
    }

    static List<ValidationResult> validate(string phone)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IPhoneNumberValidator, PhoneNumberValidator>();
        var model = new Contact { Phone = phone };
        var results = new List<ValidationResult>();
        // The last argument makes the validator run every property attribute, not only [Required].
        Validator.TryValidateObject(model, new ValidationContext(model, services.BuildServiceProvider(), null), results, true);
        return results;
    }

    [Theory]
    [InlineData("+55 61 99999-1234", true)]
    [InlineData("5561999991234", true)]
    [InlineData("", true)]
    [InlineData("+55 12", false)]
    public void PhoneNumber_ValidatedBySiteValidator(string phone, bool valid)
    {
        var results = validate(phone);
        Assert.Equal(valid, results.Count == 0);
        if (!valid) Assert.Equal("bad phone", results.Single().ErrorMessage);
    }

    [Theory]
    [InlineData("529.982.247-25", true)]
    [InlineData("52998224725", true)]
    [InlineData("529.982.247-26", false)]
    public void Cpf_CheckDigits(string cpf, bool valid) => Assert.Equal(valid, Melsano.AmpliaRegNg.Site.Validators.Validations.IsValidCPF(cpf));
}
