namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Numbering starts at 1, so a zero value is not a valid policy. The values are fixed, so any
    /// new policy needs a new number rather than a reused one.
    /// </summary>
    public enum PadesPolicies
    {
        /// <summary>
        /// Basic PAdES signature, without timestamps.
        /// </summary>
        Basic = 1,
        /// <summary>
        /// PAdES-T signature, i.e. with a document timestamp.
        /// </summary>
        PadesT = 2,
        /// <summary>
        /// ICP-Brasil PAdES-ADR-BÁSICA signature.
        /// </summary>
        BrazilAdrBasica = 3,
        /// <summary>
        /// ICP-Brasil PAdES-ADR-TEMPO signature.
        /// </summary>
        BrazilAdrTempo = 4,
        /// <summary>
        /// DALTALIN Legacy Brazilian policy for PAdES. It is compatible with the policies accepted in 2019.
        /// </summary>
        DaltalinLegacy = 5,
        /// <summary>
        /// Policy specified by Adobe, which is compatible with the Adobe Reader version in use.
        /// </summary>
        AdobeReader = 6
    }
}
