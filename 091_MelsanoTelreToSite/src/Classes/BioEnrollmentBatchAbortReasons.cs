using Melsano.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Values are stored by their Code attribute, so renaming a member is harmless but changing a
    /// code breaks rows already written.
    /// </summary>
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "<Pending>")]
    public enum BioEnrollmentBatchAbortReasons
    {
        /// <summary>
        /// Error: The maximum number of caller identity verification attempts has been exceeded.
        /// </summary>
        [Code("FVL")]
        ExternalIdentityVerificationLimitExceeded = 1
    }
}
