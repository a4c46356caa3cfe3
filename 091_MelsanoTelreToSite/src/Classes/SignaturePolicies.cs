namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Zero is Basic, so an unset policy reads as signing with no time-stamp.
    /// </summary>
    public enum SignaturePolicies
    {
        /// <summary>
        /// Indicates the Basic PAdES signature policy
        /// </summary>
        Basic = 0,
        /// <summary>
        /// Indicates the Basic PAdES signature policy with Signature Time-Stamps
        /// </summary>
        WithTime = 1
    }
}
