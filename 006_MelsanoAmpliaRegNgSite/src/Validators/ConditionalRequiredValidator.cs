/*
 * Applies a required check unless the current HTTP request has opted out. It behaves like
 * RequiredAttribute, or like RequiredNonDefaultAttribute when NonDefault is set. Any attribute
 * other than ConditionalRequiredAttribute throws InvalidOperationException.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Validators;
using Melsano.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.AmpliaRegNg.Site.Validators
{
    public class ConditionalRequiredValidator : IConditionalRequiredValidator
    {
        public ValidationResult IsValid(object? value, ValidationContext validationContext, ValidationAttribute attribute)
        {
            var typedValidationAttribute = attribute as ConditionalRequiredAttribute
               ?? throw new InvalidOperationException();

            if (shouldSkipRequiredValidation(validationContext))
            {
                return ValidationResult.Success!;
            }

            if (!typedValidationAttribute.NonDefault)
            {
                // A fresh attribute has no custom ErrorMessage, so its own default message is
                // returned. RequiredAttribute also rejects empty and whitespace strings.
                return new RequiredAttribute().GetValidationResult(value, validationContext);
            }
            else
            {
                return new RequiredNonDefaultAttribute().GetValidationResult(value, validationContext);
            }
        }

        private bool shouldSkipRequiredValidation(ValidationContext validationContext)
        {
            // Outside a request, or without an IHttpContextAccessor service, httpContext is null
            // and validation is never skipped.
            var httpContext = validationContext.GetService<IHttpContextAccessor>()?.HttpContext;

            if (httpContext is not null && httpContext.Items.TryGetValue("SkipRequiredValidation", out object? value))
            {
                // Only a boxed bool true skips; a string "true" does not.
                return value is true;
            }

            return false;
        }
    }
}
