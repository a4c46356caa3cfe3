using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Kinds of file attached to an order holder. Each number and code is fixed once stored, so new
    /// kinds take 37 onward with a code not used in this enum.
    /// </summary>
    public enum HolderFileTypes
    {
        [Code("IDENT")]
        Identification = 1,
        [Code("ADDPR")]
        AddressProof = 2,
        [Code("PIS")]
        Pis = 3,
        [Code("CEI")]
        Cei = 4,
        [Code("CAEPF")]
        Caepf = 5,
        [Code("VTITL")]
        VoterTitle = 6,
        [Code("PHOTO")]
        Photo = 7,
        [Code("REV")]
        Revocation = 8,
        /// <summary>
        /// 9 to 15 are Paraguay documents, all coded with a PY prefix.
        /// </summary>
        [Code("PYID")]
        ParaguayId = 9,
        [Code("PYORGLAW")]
        ParaguayOrganicLaw = 10,
        [Code("PYCONST")]
        ParaguayConstitution = 11,
        [Code("PYACCR")]
        ParaguayAccreditation = 12,
        [Code("PYLASTACT")]
        ParaguayLastAct = 13,
        [Code("PYREG")]
        ParaguayRegistration = 14,
        [Code("PYFISCALID")]
        ParaguayFiscalId = 15,
        /// <summary>
        /// 16 to 29 are Cabo Verde documents, all coded with a CV prefix.
        /// </summary>
        [Code("CVHLDNIF")]
        CaboVerdeHolderNif = 16,
        [Code("CVHLDIDEN")]
        CaboVerdeHolderIdentification = 17,
        [Code("CVLGNIF")]
        CaboVerdeLegalRepresentantNif = 18,
        [Code("CVLGIDEN")]
        CaboVerdeLegalRepresentantIdentification = 19,
        [Code("CVLGAPP")]
        CaboVerdeLegalRepresentantAppointment = 20,
        [Code("CVENTCC")]
        CaboVerdeEntityCommercialCertificate = 21,
        [Code("CVENTNIF")]
        CaboVerdeEntityNif = 22,
        [Code("CVDODEC")]
        CaboVerdeDomainOwnershipDeclaration = 23,
        [Code("CVLGCREC")]
        CaboVerdeLegalRepresentantCriminalRecord = 24,
        [Code("CVLGDESIG")]
        CaboVerdeLegalRepresentantDesignation = 25,
        [Code("CVTMDESIG")]
        CaboVerdeTechnicalManagerDesignation = 26,
        [Code("CVTMNIF")]
        CaboVerdeTechnicalManagerNif = 27,
        [Code("CVTMIDEN")]
        CaboVerdeTechnicalManagerIdentification = 28,
        [Code("CVTMCREC")]
        CaboVerdeTechnicalManagerCriminalRecord = 29,
        /// <summary>
        /// 30 to 32 come from a video conference; 32 is the back side of the document in 31.
        /// </summary>
        [Code("VDOCONFREC")]
        VideoConferenceRecording = 30,
        [Code("VDOCONFDOC")]
        VideoConferenceDocument = 31,
        [Code("VDOCONFDOCB")]
        VideoConferenceDocumentBack = 32,
        [Code("ENTCONST")]
        EntityConstitution = 33,
        [Code("VIDOC")]
        VideoIdentificationDocument = 34,
        [Code("ADD")]
        AdditionalDocument = 35,
        [Code("CERTUSEDOI")]
        CertificateUsedForOnlineIssuance = 36
    }
}
