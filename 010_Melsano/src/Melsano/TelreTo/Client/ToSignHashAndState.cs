/*
 * Carries the parameters a caller must sign plus a State string; both are required, and a null
 * argument throws ArgumentNullException at construction.
 */
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Client
{
    public class ToSignHashAndState
    {
        public SignatureParameters ToSign { get; }

        [Obsolete("Use ToSign instead")]
        public DigestAlgorithmAndValue ToSignHash
        {
            get
            {
                // Rebuilt on each read from the algorithm's digest algorithm and the Hash array.
                return new DigestAlgorithmAndValue(ToSign.SignatureAlgorithm.DigestAlgorithm, ToSign.Hash);
            }
        }

        public String State { get; }

        internal ToSignHashAndState(SignatureParametersModel toSign, String state)
        {
            ToSign = new SignatureParameters(toSign ?? throw new ArgumentNullException(nameof(toSign)));
            State = state ?? throw new ArgumentNullException(nameof(state));
        }
    }
}
