using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Validators
{
    /// <summary>
    /// Validador
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Retorna o resultado da validação do valor em validationContext do atributo.
        /// </summary>
        ValidationResult IsValid(object value, ValidationContext validationContext, ValidationAttribute attribute);

    }
}
