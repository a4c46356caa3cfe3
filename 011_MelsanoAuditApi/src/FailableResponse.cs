/*
 * Response envelope whose outcome is a nullable failure enum; the two-parameter form also adds a
 * Result.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api
{
    public class FailableResponse<TFailure>
        where TFailure : struct, Enum
    {
        /// <summary>
        /// Derived rather than stored: setting Failure to any value, even zero, makes this false.
        /// </summary>
        public bool Success => !Failure.HasValue;

        public TFailure? Failure { get; set; }
    }

    public class FailableResponse<TFailure, TResult> : FailableResponse<TFailure>
        where TFailure : struct, Enum
    {
        public TResult Result { get; set; }
    }
}
