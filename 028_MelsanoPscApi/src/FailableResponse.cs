/*
 * Base response whose Success is derived, true exactly when Failure is null.
 */
using System;

namespace Melsano.Psc.Api
{
    public abstract class FailableResponse<TFailure> where TFailure : struct, Enum
    {
        public bool Success => !Failure.HasValue;
        public TFailure? Failure { get; set; }
    }
}
