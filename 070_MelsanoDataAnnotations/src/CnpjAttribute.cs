using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    /// <summary>
    ///     Attribute to validate Brazilian's CNPJ numbers (Corporate Taxpayer Registry)
    /// </summary>
    /// <remarks>
    ///     More info in https://receita.fazenda.gov.br/pessoajuridica/cnpj
    /// </remarks>
    [AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
    public class CnpjAttribute : ValidationAttribute
    {
        /// <summary>
        /// Only properties and fields can carry this attribute. The value and this instance go to
        /// DeferValidation, which decides validity.
        /// </summary>
        protected override ValidationResult IsValid (object value, ValidationContext validationContext)
        {
            return validationContext.DeferValidation (value, this);
        }
    }
}
