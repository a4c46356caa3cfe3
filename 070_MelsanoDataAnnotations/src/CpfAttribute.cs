using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    /// <summary>
    ///    Attribute to validate Brazilian's CPF numbers (Individual Taxpayer Registry)
    /// </summary>
    /// <remarks>
    ///     More info in https://receita.fazenda.gov.br/pessoafisica/cpf
    /// </remarks>
    [AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
    public class CpfAttribute : ValidationAttribute
    {
        /// <summary>
        /// The value and this instance go to DeferValidation. This attribute has no settings beyond
        /// those it inherits from ValidationAttribute.
        /// </summary>
        protected override ValidationResult IsValid (object value, ValidationContext validationContext)
        {
            return validationContext.DeferValidation (value, this);
        }
    }
}
