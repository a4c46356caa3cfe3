#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Spa.Engine
{
    public class ModelValidationException : Exception
    {
        // It's a dictionary with, as the keys, field names, and, as the values, lists of validation errors.
        public Dictionary<string, List<string>> Errors { get; private set; }

        // Constructor
        /// <summary>
        /// A validation error on one parameter.
        /// </summary>
        public static ModelValidationException ForParameter(string parameterName, string error)
        {
            return new ModelValidationException(new Dictionary<string, List<string>> { [parameterName] = new List<string> { error } });
        }

        public ModelValidationException(Dictionary<string, List<string>> errors, Exception? innerException = null)
            : base(formatMessage(errors), innerException)
        {
            // Keeps the caller's dictionary itself, so later changes to it show in Errors but not
            // in Message, which is built once.
            Errors = errors;
        }

        // Formats a message given the errors
        private static string formatMessage(Dictionary<string, List<string>> errors)
        {
            string message = "One or more validation errors occurred: ";

            // With null errors the message is just the fixed prefix.
            if (errors != null)
            {
                message += string.Join(';', errors.Select(e => e.Key + ": " + string.Join(", ", e.Value ?? new List<string>())));
            }

            return message;
        }
    }
}
