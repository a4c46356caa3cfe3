using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Validators
{
    /// <summary>
    /// Return ValidationResult.Success, which is null, when the value passes. DataAnnotations
    /// treats any other result as a failure.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Validates a CPF or CNPJ value
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="validationContext"><see cref="ValidationContext"/></param>
        /// <param name="attribute"><see cref="ValidationAttribute"/></param>
        /// <returns><see cref="ValidationResult"/></returns>
        ValidationResult IsValid (object value, ValidationContext validationContext, ValidationAttribute attribute);
    }
}
