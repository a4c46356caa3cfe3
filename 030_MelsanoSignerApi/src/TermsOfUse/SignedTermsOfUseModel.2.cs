/*
 * Extends the terms-of-use version details with the date of signature.
 */
using System;

namespace Melsano.Signer.Api.TermsOfUse
{
    public class SignedTermsOfUseModel : TermsOfUseModel
    {
        public DateTimeOffset SignatureDate { get; set; }

    }

}
