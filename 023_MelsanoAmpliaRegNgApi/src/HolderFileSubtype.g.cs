namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Holder file subtypes, linked to holder-supplied sub-documents related to a certification order
    /// </summary>
    public enum HolderFileSubtypes
    {
        /// <summary>
        /// RG document
        /// </summary>
        [DataAnnotations.Code("RG")]
        Rg = 1,
        /// <summary>
        /// CNH document
        /// </summary>
        [DataAnnotations.Code("CNH")]
        Cnh = 2,
        /// <summary>
        /// DNI document
        /// </summary>
        [DataAnnotations.Code("DNI")]
        Dni = 3,
        /// <summary>
        /// CTPS document
        /// </summary>
        [DataAnnotations.Code("CTPS")]
        CTPS = 4,
        /// <summary>
        /// Passport
        /// </summary>
        [DataAnnotations.Code("PAS")]
        Passport = 5,
        /// <summary>
        /// RNE document
        /// </summary>
        [DataAnnotations.Code("RNE")]
        RNE = 6,
        /// <summary>
        /// CIN document
        /// </summary>
        [DataAnnotations.Code("CNI")]
        CIN = 7,
        /// <summary>
        /// OAB document
        /// </summary>
        [DataAnnotations.Code("OAB")]
        OAB = 8,
        /// <summary>
        /// CRC document
        /// </summary>
        [DataAnnotations.Code("CRC")]
        CRC = 9,
        /// <summary>
        /// CRM document
        /// </summary>
        [DataAnnotations.Code("CRM")]
        CRM = 10,
        /// <summary>
        /// Professional license including OAB, CRC, CRM and all the other professional license documents to be delivered by the holder
        /// </summary>
        [DataAnnotations.Code("PROFLIC")]
        ProfessionalLicense = 11,
        /// <summary>
        /// Undefined document (may have no image)
        /// </summary>
        [DataAnnotations.Code("UNDEF")]
        Undefined = 12,
        // Members the site (006) uses.
        [DataAnnotations.Code("CF")] CIE_Frente = 13,
        [DataAnnotations.Code("CV")] CIE_Verso = 14,
        [DataAnnotations.Code("CNH")] CNH = Cnh,
        [DataAnnotations.Code("CPF_FRE")] CPF_Frente = 15,
        [DataAnnotations.Code("CRNM_FR")] CRNM_Frente = 16,
        [DataAnnotations.Code("CRNM_VE")] CRNM_Verso = 17,
        [DataAnnotations.Code("CNHFRON")] CnhFront = 18,
        [DataAnnotations.Code("DC")] DigitalCnh = 19,
        [DataAnnotations.Code("DL")] DriverLicense = 20,
        [DataAnnotations.Code("RA")] RG_Antigo = 21,
        [DataAnnotations.Code("RF")] RG_Frente = 22,
        [DataAnnotations.Code("RN")] RG_Novo = 23,
        [DataAnnotations.Code("RNE_FRE")] RNE_Frente = 24,
        [DataAnnotations.Code("RV")] RNE_Verso = 25,
        [DataAnnotations.Code("RNM_FRE")] RNM_Frente = 26,
    }
}
