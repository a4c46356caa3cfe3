/*
 * Collects validation messages per parameter name and turns them into one
 * ModelValidationException, either on demand through Build or only when at least one error was
 * appended.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Engine;

public class ModelValidationExceptionBuilder
{
    /// <summary>
    /// Maps each parameter to its messages in append order; a parameter's list is created on its
    /// first error.
    /// </summary>
    private readonly Dictionary<string, List<string>> errors;
    private Exception? innerException;

    public ModelValidationExceptionBuilder(Exception? innerException = null)
    {
        this.innerException = innerException;
        errors = new Dictionary<string, List<string>>();
    }

    public ModelValidationException Build()
    {
        return new ModelValidationException(errors, innerException);
    }

    public void AppendError(string parameter, string message)
    {
        if (!errors.TryGetValue(parameter, out var value))
        {
            value = (errors[parameter] = new List<string>());
        }

        value.Add(message);
    }

    /// <summary>
    /// Does nothing when no error was appended, so it can end a validation pass without a separate
    /// check.
    /// </summary>
    public void ThrowIfAny()
    {
        if (errors.Count > 0)
        {
            throw Build();
        }
    }
}
