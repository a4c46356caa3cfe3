using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Each member carries a short Code string as well as a number. Both are part of the contract,
	/// so neither may change once events are stored.
	/// </summary>
	public enum EventTypes
	{
		/// <summary>
		/// Codes follow an entity-prefix, underscore, action-letter shape, for example SUB with C,
		/// U or D.
		/// </summary>
		[Code("SUB_C")]
		SubscriptionCreated = 0,

		[Code("SUB_U")]
		SubscriptionUpdated = 1,

		[Code("SUB_D")]
		SubscriptionDeleted = 2,

		[Code("APK_C")]
		ApplicationKeyCreated = 3,

		[Code("APK_D")]
		ApplicationKeyDeleted = 4,

		[Code("APP_C")]
		ApplicationCreated = 5,

		[Code("APP_D")]
		ApplicationDeleted = 6,

		[Code("SUA_U")]
		SubscriptionAccessUpdated = 7,

		[Code("USR_R")]
		UserRegistered = 8,

		[Code("INV_C")]
		InviteCreated = 9,

		[Code("INV_U")]
		InviteUpdated = 10,

		[Code("INV_D")]
		InviteDeleted = 11,

		[Code("INV_F")]
		InviteFulfilled = 12,

		[Code("USR_LCK")]
		UserLocked = 13,

		[Code("APP_LCK")]
		ApplicationLocked = 14,

		[Code("USR_UNL")]
		UserUnlocked = 15,

		[Code("APP_UNL")]
		ApplicationUnlocked = 16,

		[Code("SGS_C")]
		SignatureSessionCreated = 17,

		[Code("AFP_U")]
		AcceptableFileNamePatternsUpdated = 18,

		[Code("APP_UDDM")]
		UpdatedApplicationDefaultDocumentMetadata = 19,

		[Code("SCX_C")]
		SecurityContextCreated = 20,

		[Code("SCX_U")]
		SecurityContextUpdated = 21,

		[Code("SCX_D")]
		SecurityContextDeleted = 22,

		[Code("DTS_U")]
		DateTimeSettingsUpdated = 23,

		[Code("SCA_A")]
		SubCAAdded = 24,

		[Code("SCA_D")]
		SubCADeleted = 25,

		/// <summary>
		/// Later codes add a middle segment, such as BIO_ST_U. Codes must stay unique across the
		/// enum.
		/// </summary>
		[Code("BIO_ST_U")]
		BioSettingsUpdated = 26,

		[Code("PDF_ST_U")]
		PdfSettingsUpdated = 27,

		[Code("GEN_ST_U")]
		GeneralSettingsUpdated = 28,

		[Code("BIO_EB_C")]
		BioEnrollmentBatchCreated = 29,

		[Code("THM_ST_U")]
		ThemeSettingsUpdated = 30,

		[Code("FVL_ST_U")]
		FileValidationSettingsUpdated = 31,

		[Code("WBK_ST_U")]
		WebhookSettingsUpdated = 32,

		[Code("BIO_SP_U")]
		BioSessionPageSettingsUpdated = 33,

		[Code("BIO_SG_U")]
		BioSessionGeolocationSettingsUpdated = 34,
	}
}
