/*
 * Success is derived: it is true exactly when Failure is null, so any set enum value, zero
 * included, means failure.
 */
using System;

namespace Melsano.AmpliaRegNg.Api
{
    public class FailableResponse<TFailure> where TFailure : struct, Enum
    {
        public bool Success => !Failure.HasValue;

        public TFailure? Failure { get; set; }
    }
}
