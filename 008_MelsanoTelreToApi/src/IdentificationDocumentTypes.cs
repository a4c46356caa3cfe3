namespace Melsano.TelreTo.Api {

	/// <summary>
	/// Document types
	/// </summary>
	public enum IdentificationDocumentTypes {
        /// <summary>
        /// Explicit values start at 1, so default(IdentificationDocumentTypes) matches no member.
        /// </summary>
        NationalId = 1,
        DriverLicense = 2,
        Passport = 3,
        ForeignId = 4,
        MilitaryId = 5,
        ProfessionalId = 6,
        StudentId = 7,
        Other = 8,

        // Names another version of the site gives the same types.
        PhotoIdentification = NationalId,
        DriversLicence = DriverLicense,
        StudentIdDocument = StudentId,
        UnknownIdentificationDocument = Other,
    }

}
