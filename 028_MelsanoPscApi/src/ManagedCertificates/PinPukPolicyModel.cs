/*
 * Combines one password policy for the PIN, another for the PUK, and the allowed
 * PinPukSaveOptions.
 */
using System.Collections.Generic;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class PinPukPolicyModel
    {
        public PasswordPolicyModel PinPolicy { get; set; }
        public PasswordPolicyModel PukPolicy { get; set; }

        public List<PinPukSaveOptions> SaveOptions { get; set; }
    }
}
