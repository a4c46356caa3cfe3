/*
 * Tests the Cpf and Cnpj data annotation attributes through Validator, and the
 * Validations.IsValidCPF helper with and without punctuation.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Common;
using Melsano.DataAnnotations;

namespace Commons.Tests;

public class ValidationTests
{
    private class Holder
    {
        [Cpf]
        public string? Cpf { get; set; }

        [Cnpj]
        public string? Cnpj { get; set; }
    }

    private static List<ValidationResult> validate(Holder model)
    {
        var results = new List<ValidationResult>();
        // validateAllProperties must be true, or the attributes on the properties are not
        // evaluated.
        Validator.TryValidateObject(model, new ValidationContext(model), results, validateAllProperties: true);
        return results;
    }

    [Fact]
    public void Cpf_and_cnpj_attributes_accept_valid_numbers_with_punctuation()
    {
        Assert.Empty(validate(new Holder { Cpf = "529.982.247-25", Cnpj = "11.222.333/0001-81" }));
    }

    [Fact]
    public void Cpf_attribute_rejects_a_wrong_check_digit()
    {
        // The Cnpj property is left null, and only one error comes back, so a null Cnpj adds none.
        var result = Assert.Single(validate(new Holder { Cpf = "529.982.247-26" }));
        Assert.Equal("Invalid CPF", result.ErrorMessage);
    }

    [Fact]
    public void Common_validations_check_cpf_digits_and_format()
    {
        Assert.True(Validations.IsValidCPF("529.982.247-25"));
        // The same digits as the valid CPF, but with the last check digit changed from 5 to 6.
        Assert.False(Validations.IsValidCPF("52998224726"));
        Assert.True(Validations.IsValidCPF("529.982.247-25", ignorePunctuation: false));
        // Ten digits, one short of a CPF, are rejected.
        Assert.False(Validations.IsValidCPF("5299822472", ignorePunctuation: false));
    }
}
