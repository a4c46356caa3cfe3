/*
 * Holds a Flavours value and hands validation to the IRequiredForFlavourValidator from the
 * ValidationContext's services, passing itself so that validator can read Flavour. AddressRequest
 * puts it on ZipCode and District with Flavours.Brazil.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RequiredForFlavourAttribute : ValidationAttribute
    {
        /// <summary>
        /// Property of flavour
        /// </summary>
        public Flavours Flavour { get; private set; }

        /// <summary>
        /// Creates a new <see cref="RequiredForFlavourAttribute"/>
        /// </summary>
        public RequiredForFlavourAttribute(Flavours flavour)
        {
            // Flavour has a private setter, so it keeps the value given here for the attribute's
            // lifetime.
            Flavour = flavour;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return (validationContext.GetService(typeof(Validators.IRequiredForFlavourValidator)) as Validators.IRequiredForFlavourValidator).IsValid(value, validationContext, this);
        }
    }
}
