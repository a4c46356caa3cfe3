/*
 * Enumerates the kinds of file that can be attached for a holder, each with an explicit number and
 * a Code string from Melsano.DataAnnotations. The numbers run from 1 to 112 with no gaps or
 * repeats, and no two members share a code, so a number or a code maps back to exactly one member.
 * No member is declared as an alias of another.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum HolderFileTypes
    {
        /// <summary>
        /// Numbers are explicit, so a stored value keeps its meaning if members are reordered; a
        /// new member needs the next unused number, 113, and a code not already taken in this enum.
        /// </summary>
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
        /// Members 9 to 15 form the Paraguay group, and each of their codes begins with PY.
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
        /// Members 16 to 29 form the Cabo Verde group, every code beginning with CV; the holder has
        /// NIF and identification entries, while the legal representative and the technical manager
        /// each also have designation and criminal record entries.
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
        /// The three video conference members share the VDOCONF prefix, and VDOCONFDOCB is kept
        /// apart from VDOCONFDOC by its trailing B.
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
        CertificateUsedForOnlineIssuance = 36,
        // Members the site (006) uses.
        [Code("AD")] ActaDirectiva = 37,
        /// <summary>
        /// AdditionalDoc (38, ADDITIONALD) is a separate member from AdditionalDocument (35, ADD),
        /// so a value or code of one never maps to the other.
        /// </summary>
        [Code("ADDITIONALD")] AdditionalDoc = 38,
        [Code("ARLP")] AtoRepresentanteLegal_Pj = 39,
        [Code("ADOC")] AutenticacionDigitalOtorgamientoCertificado = 40,
        [Code("AFM")] AuthorizationFormModel = 41,
        [Code("AOC")] AutorizacionOtorgamientoCertificado = 42,
        [Code("BI")] BI = 43,
        [Code("BCD")] BarCodeDoc = 44,
        [Code("BIOMETRICS")] Biometrics = 45,
        [Code("CD")] CPFDocument = 46,
        [Code("CP")] CarteiraProfissional = 47,
        [Code("CATEGORIAPR")] CategoriaProfissional = 48,
        [Code("CI")] CedulaIdentidad = 49,
        [Code("CE")] CertificadoExencion = 50,
        [Code("CM")] CertificadoMatrimonial = 51,
        [Code("CR")] CertificadoReservista = 52,
        [Code("CEQR")] CnpjEnterpriseQueryResult = 53,
        /// <summary>
        /// Several codes here, such as COMPROVANTE, CONSTITUTIO and REPRESENTAC, are the first
        /// eleven letters of the member name in upper case, so two long names that start alike
        /// would give the same code under that pattern.
        /// </summary>
        [Code("COMPROVANTE")] ComprovanteEndereco = 54,
        [Code("CONSTITUTIO")] Constitution = 55,
        [Code("CTF")] ConstitutiveTradeFile = 56,
        [Code("DSCA")] DigitalSignatureCompanyArticles = 57,
        [Code("DSFF")] DigitalSignatureFRForm = 58,
        [Code("DSGC")] DigitalSignatureGeneralCensus = 59,
        [Code("DSP")] DigitalSignaturePassport = 60,
        [Code("DSS")] DigitalSignatureStatute = 61,
        [Code("DBC")] DocBasicoCedula = 62,
        [Code("DBPA")] DocBasicoPy_Acta = 63,
        [Code("DBPAD")] DocBasicoPy_ActaDesignacion = 64,
        [Code("DBPCRL")] DocBasicoPy_CedulaRepresentanteLegal = 65,
        [Code("DBPE")] DocBasicoPy_Estatutos = 66,
        [Code("DBPR")] DocBasicoPy_RUC = 67,
        [Code("DEQ")] DocEnterpriseQuery = 68,
        [Code("DPJPRL")] DocumentacionPersonaJuridicaPrivadaRepresentanteLegal = 69,
        [Code("DPJPRLL")] DocumentacionPersonaJuridicaPrivadaRepresentantesLegalesLODR = 70,
        [Code("DOCUMENTACI")] DocumentacionPersonaJuridicaPublicaRepresentanteLegal = 71,
        [Code("DOPEJUPUREL")] DocumentacionPersonaJuridicaPublicaRepresentantesLegales = 72,
        /// <summary>
        /// DPJPRLL (70) and DPJPRLL2 (73) differ only by the trailing 2, which keeps the private
        /// and public LODR members apart.
        /// </summary>
        [Code("DPJPRLL2")] DocumentacionPersonaJuridicaPublicaRepresentantesLegalesLODR = 73,
        [Code("DP")] DocumentoPix = 74,
        [Code("FACE")] Face = 75,
        [Code("HC")] HolderCertificate = 76,
        [Code("IQR")] ICPBQueryResult = 77,
        [Code("IDF")] IdDocumentFront = 78,
        [Code("IDENTIFICAC")] Identificacao = 79,
        /// <summary>
        /// IdentificationDocument (80, ID), Identification (1, IDENT) and Identificacao (79,
        /// IDENTIFICAC) are three distinct members, each with its own number and code.
        /// </summary>
        [Code("ID")] IdentificationDocument = 80,
        [Code("IC")] IdentityCard = 81,
        [Code("PV")] PhotoValid = 82,
        [Code("PVP")] PreValidationPhoto = 83,
        [Code("PORD")] ProofOfResidenceDocument = 84,
        [Code("PROXY")] Proxy = 85,
        /// <summary>
        /// The legal representation members use RLP, then RLP2 to RLP9 in declaration order, except
        /// 87 and 88, whose codes are REPRESENTAC and RELEPJ.
        /// </summary>
        [Code("RLP")] RepresentacaoLegalPFEN = 86,
        [Code("REPRESENTAC")] RepresentacaoLegalPFPR = 87,
        [Code("RELEPJ")] RepresentacaoLegalPJARDIRD = 88,
        [Code("RLP2")] RepresentacaoLegalPJARDIRF = 89,
        [Code("RLP3")] RepresentacaoLegalPJARDREV = 90,
        [Code("RLP4")] RepresentacaoLegalPJARDSIE = 91,
        [Code("RLP5")] RepresentacaoLegalPJARDSIF = 92,
        [Code("RLP6")] RepresentacaoLegalPJARDSPE = 93,
        [Code("RLP7")] RepresentacaoLegalPJARDSPF = 94,
        [Code("RLP8")] RepresentacaoLegalPJEPECON = 95,
        [Code("RLP9")] RepresentacaoLegalPJEPEDIR = 96,
        /// <summary>
        /// From 97 to 100 the code is the whole member name in upper case, which makes these the
        /// four longest codes in the enum.
        /// </summary>
        [Code("REPRESENTACAOLEGALPJEPEREV")] RepresentacaoLegalPJEPEREV = 97,
        [Code("REPRESENTACAOLEGALPJEPESIE")] RepresentacaoLegalPJEPESIE = 98,
        [Code("REPRESENTACAOLEGALPJEPESPE")] RepresentacaoLegalPJEPESPE = 99,
        [Code("REPRESENTACAOLEGALPJOUTR")] RepresentacaoLegalPJOUTR = 100,
        [Code("RRL")] RevocationRequestLetter = 101,
        [Code("SD")] SelfDeclaration = 102,
        [Code("SCA")] SslCompanyArticles = 103,
        [Code("SFF")] SslFRForm = 104,
        [Code("SP")] SslPassport = 105,
        [Code("SPF")] SslPaymentForm = 106,
        [Code("TE")] TituloEleitor = 107,
        [Code("TP")] TituloProfesional = 108,
        [Code("VCF")] VideoConferenceFile = 109,
        [Code("VCP")] VideoConferencePhoto = 110,
        [Code("VCS")] VideoConferenceScript = 111,
        /// <summary>
        /// VideoIdentification (112, VI) is distinct from VideoIdentificationDocument (34, VIDOC).
        /// </summary>
        [Code("VI")] VideoIdentification = 112,
    }
}
