namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Pre-configured XML-based signature policies.
    /// </summary>
    public enum XmlPolicies
    {
        /// <summary>
        ///  XmlDSig signature policy.
        /// </summary>
        XmlDSig = 1,
        /// <summary>
        /// XAdES-BES signature policy.
        /// </summary>
        XadesBes = 2,
        /// <summary>
        /// XAdES-T signature policy.
        /// </summary>
        XadesT = 3,
        /// <summary>
        /// ICP-Brasil  policy for NF-e/NFC-e XML documents.
        /// </summary>
        BrazilNFe = 4,
        /// <summary>
        /// ICP-Brasil XAdES-ADR-BÁSICA signature policy.
        /// </summary>
        BrazilAdrBasica = 5,
        /// <summary>
        /// ICP-Brasil XAdES-ADR-TEMPO signature policy.
        /// </summary>
        BrazilAdrTempo = 6,
        /// <summary>
        /// ICP-Brasil XAdES-ADR-COMPLETA signature policy.
        /// </summary>
        BrazilAdrCompleta = 7,
        /// <summary>
        /// ICP-Brasil XAdES-ADR-ARQUIVAMENTO signature policy.
        /// </summary>
        BrazilAdrArquivamento = 8
    }
}
