namespace Melsano.Pki.Pades
{
    /// <summary>
    /// The facts about the signature that are read from the document on first use.
    /// </summary>
    public partial class PadesSignerInfo
    {
        /// <summary>
        /// Whether the signature is a document timestamp (RFC 3161) rather than a signature.
        /// </summary>
        public bool IsTsp => m_isTimestamp.GetValue(isTimestamp, true);

        /// <summary>
        /// Whether the document's DSS holds a VRI entry for this signature.
        /// </summary>
        public bool HasVri => m_hasVri.GetValue(hasVri, true);

        /// <summary>
        /// The visible representation of the signature, if any.
        /// </summary>
        public PadesVisualRepresentationInfo VisualRepresentation => getVisualRepresentationInfo();
    }
}
