/*
 * Converts a value of one enum type to another by member name, not numeric value. It throws
 * InvalidOperationException when the conversion fails, for example when the target lacks that
 * name. TransformEnum takes both types as generic parameters, while Cast reads the source type at
 * run time from a boxed Enum.
 */
using System;

namespace Melsano.Spa.Api
{
    public static class EnumConversion
    {
        /// <summary>
        /// Converts and enum type into another enum type
        /// </summary>
        public static TOutputEnum TransformEnum<TInputEnum, TOutputEnum>(this TInputEnum inputType, string errorMessage = null)
        {
            // A value with no named member gives null here, which makes Enum.Parse throw and lands
            // in the catch below.
            var name = Enum.GetName(typeof(TInputEnum), inputType);
            try
            {
                // Matching is by name and case-sensitive, so A.Red maps to B.Red even if their
                // numbers differ, but not to B.RED.
                return (TOutputEnum)Enum.Parse(typeof(TOutputEnum), name);
            }
            catch
            {
                // Every parse failure becomes this exception, with the caller's errorMessage if
                // one was given.
                throw new InvalidOperationException(errorMessage ?? $"'{typeof(TOutputEnum).Name}' does not include all items from '{typeof(TInputEnum).Name}' enum: '{name}' is missing.");
            }
        }

        public static TOutputEnum Cast<TOutputEnum>(this Enum inputType, string errorMessage = null) 
        {
            var name = Enum.GetName(inputType.GetType(), inputType);
            try
            {
                return (TOutputEnum)Enum.Parse(typeof(TOutputEnum), name);
            }
            catch
            {
                throw new InvalidOperationException(errorMessage ?? $"'{typeof(TOutputEnum).Name}' does not include all items from '{inputType.GetType().Name}' enum: '{name}' is missing.");
            }            
        }
    }
}
