using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    /// <summary>
    /// Fails for null and for a value equal to a new instance of its runtime type, such as 0,
    /// Guid.Empty or false.
    /// </summary>
    internal class RequiredNonDefaultValidator : IValidator<RequiredNonDefaultAttribute>
    {
        public ValidationResult Validate(object value, ValidationContext validationContext, RequiredNonDefaultAttribute attribute)
        {
            // Activator.CreateInstance needs a parameterless constructor, so a reference type
            // without one has no default instance and any non-null value of it counts as set.
            Type type = value?.GetType();
            if (value != null && ((!type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null) || !object.Equals(value, Activator.CreateInstance(type))))
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(attribute.ErrorMessage ?? $"The {validationContext.MemberName} field cannot be empty.");
        }
    }
}
