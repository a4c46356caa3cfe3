/*
 * Kinds of file attached to a holder, numbered 1 to 34 without gaps, each paired with a short code
 * through the Code attribute. General identification and proof documents come first, then a
 * Paraguay block and a Cabo Verde block, then video and other general kinds.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api 
{
    public enum HolderFileTypes
    {
        [Code("IDENT")] Identification = 1,
        [Code("ADDPR")] AddressProof = 2,
        [Code("PIS")] Pis = 3,
        [Code("CEI")] Cei = 4,
        [Code("CAEPF")] Caepf = 5,
        [Code("VTITL")] VoterTitle = 6,
        [Code("PHOTO")] Photo = 7,
        [Code("REV")] Revocation = 8,
        /// <summary>
        /// Values 9 to 15 are the Paraguay documents; every code in this block starts with PY.
        /// </summary>
        [Code("PYID")] ParaguayId = 9,
        [Code("PYORGLAW")] ParaguayOrganicLaw = 10,
        [Code("PYCONST")] ParaguayConstitution = 11,
        [Code("PYACCR")] ParaguayAccreditation = 12,
        [Code("PYLASTACT")] ParaguayLastAct = 13,
        [Code("PYREG")] ParaguayRegistration = 14,
        [Code("PYFISCALID")] ParaguayFiscalId = 15,
        /// <summary>
        /// Values 16 to 29 are the Cabo Verde documents; every code in this block starts with CV.
        /// </summary>
        [Code("CVHLDNIF")] CaboVerdeHolderNif = 16,
        [Code("CVHLDIDEN")] CaboVerdeHolderIdentification = 17,
        [Code("CVLGNIF")] CaboVerdeLegalRepresentantNif = 18,
        [Code("CVLGIDEN")] CaboVerdeLegalRepresentantIdentification = 19,
        [Code("CVLGAPP")] CaboVerdeLegalRepresentantAppointment = 20,
        [Code("CVENTCC")] CaboVerdeEntityCommercialCertificate = 21,
        [Code("CVENTNIF")] CaboVerdeEntityNif = 22,
        [Code("CVDODEC")] CaboVerdeDomainOwnershipDeclaration = 23,
        [Code("CVLGCREC")] CaboVerdeLegalRepresentantCriminalRecord = 24,
        [Code("CVLGDESIG")] CaboVerdeLegalRepresentantDesignation = 25,
        [Code("CVTMDESIG")] CaboVerdeTechnicalManagerDesignation = 26,
        [Code("CVTMNIF")] CaboVerdeTechnicalManagerNif = 27,
        [Code("CVTMIDEN")] CaboVerdeTechnicalManagerIdentification = 28,
        [Code("CVTMCREC")] CaboVerdeTechnicalManagerCriminalRecord = 29,

        /// <summary>
        /// Values 30 and 31 are the videoconference files.
        /// </summary>
        [Code("VDOCONFREC")] VideoConferenceRecording = 30,

        [Code("VDOCONFDOC")] VideoConferenceDocument = 31,

        [Code("ENTCONST")] EntityConstitution = 32,
        [Code("VIDOC")] VideoIdentificationDocument = 33,
        [Code("ADD")] AdditionalDocument = 34

    }
}
