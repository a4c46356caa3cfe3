/*
 * Routes each attribute's IsValid call through DeferValidation. DeferValidation first asks the
 * ValidationContext's service provider for an IValidator<TAttribute>, so a registered service
 * overrides the built-in one. Only if none is found does it fall back to the default table.
 * RemovePunctuation is the text normalizer used by the CPF and CNPJ checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Melsano.DataAnnotations
{
    internal static class InternalExtensions
    {
        /// <summary>
        /// One shared validator instance per attribute type, keyed by exact type. The values are
        /// stored as object because each implements a different IValidator&lt;T&gt;.
        /// </summary>
        private static readonly Dictionary<Type, object> DefaultValidators = new Dictionary<Type, object>
        {
            [typeof(AtLeastOnePropertyAttribute)] = new AtLeastOnePropertyValidator(),
            [typeof(CnpjAttribute)]               = new CnpjValidator(),
            [typeof(CpfAttribute)]                = new CpfValidator(),
            [typeof(DateOnlyAttribute)]           = new DateOnlyValidator(),
            [typeof(EmailAttribute)]              = new EmailValidator(),
            [typeof(NoTimeZoneAttribute)]         = new NoTimeZoneValidator(),
            [typeof(RequiredNonDefaultAttribute)] = new RequiredNonDefaultValidator(),
        };

        public static string RemovePunctuation(this string s)
        {
            // char.IsPunctuation removes '.', '-', '/' and other Unicode punctuation, but keeps
            // spaces and symbols such as '+'.
            return new string(s.ToCharArray().Where(c => !char.IsPunctuation(c)).ToArray());
        }

        public static ValidationResult DeferValidation<TAttribute>(this ValidationContext validationContext, object value, TAttribute attribute)
            where TAttribute : ValidationAttribute
        {
            var validator = validationContext.GetService(typeof(IValidator<TAttribute>));
            if (validator == null)
            {
                object validatorObj;
                // Throws rather than passing when neither the services nor the table supply a
                // matching validator.
                if (!DefaultValidators.TryGetValue(typeof(TAttribute), out validatorObj) || !(validatorObj is IValidator<TAttribute>))
                {
                    throw new InvalidOperationException($"No service is registered to validate {typeof(TAttribute)}");
                }

                validator = validatorObj as IValidator<TAttribute>;
            }

            return ((IValidator<TAttribute>)validator).Validate(value, validationContext, attribute);
        }
    }
}
