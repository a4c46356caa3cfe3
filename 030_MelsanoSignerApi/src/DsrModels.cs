namespace Melsano.Signer.Api
{
    /// <summary>
    /// Defines the status of LGPD subject data request
    /// </summary>
    public enum DsrRequestStatus
    {
        /// <summary>
        /// The request is awaiting processing.
        /// </summary>
        Pending,
        /// <summary>
        /// Processing is under way.
        /// </summary>
        InProgress,

        /// <summary>
        /// The request has been fulfilled.
        /// </summary>
        Completed,
        
        /// <summary>
        /// Processing interrupted. Will not be fulfilled.
        /// </summary>
        Cancelled,

        // The answer the site gives at once: whether the subject was found.
        Found,
        NotFound
    }

    /// <summary>
    /// Defines the basic types of LGPD subject data request.
    /// </summary>
    public enum DsrSubjectRequestType
    {
        /// <summary>
        /// Requests all the personal data that the organization keeps on the subject.
        /// </summary>
        Access,
        /// <summary>
        /// Requests anonymization of the subject personal data for future analytics without compromising their identity.
        /// </summary>
        Port,
        /// <summary>
        /// Requests complete removal of the subject from records.
        /// </summary>
        Erasure,
        // Members the site uses that this version lacked (appended).
        None
    }

    /// <summary>
    /// Defines the types data that can aid identifying a subject.
    /// </summary>
    public enum DsrSubjectIdentityType
    {
        /// <summary>
        /// Individual Debtors Register - Accepts only numeric digits. Can automatically complete with left padding zeroes. Brazilian standard.
        /// </summary>
        ID_CPF,
        /// <summary>
        /// Valid email address.
        /// </summary>
        CONTACT_EMAIL,
        /// <summary>
        /// Valid phone number. It is recommended to use the international E.164 format.
        /// </summary>
        CONTACT_PHONE,
        /// <summary>
        /// Subject's first name (or given name).
        /// </summary>
        NAME_FIRST,
        /// <summary>
        /// Subject's last name (or family name or surname).
        /// </summary>
        NAME_LAST,
        /// <summary>
        /// Residential street name.
        /// </summary>
        GEO_STREET_NAME,
        /// <summary>
        /// State or Province. Consider expressing this data in full rather than using abbreviations.
        /// </summary>
        GEO_PROVINCE,
        /// <summary>
        /// Zip code or equivalent.
        /// </summary>
        GEO_POSTAL_CODE,
        /// <summary>
		/// Date on which the subject was born. It is recommended to use the ISO format (yyyy-mm-dd).
        /// </summary>
        DEMOGRAPHIC_DOB,
        /// <summary>
        /// The name of the city where the subject lives.
        /// </summary>
        GEO_CITY_NAME,
        /// <summary>
        /// Residential ISO country code or country name.
        /// </summary>
        GEO_COUNTRY,
        // Members the site uses that this version lacked (appended).
        CpfNumber,
        Email,
        LastName,
        Name,
        Phone
    }
}
