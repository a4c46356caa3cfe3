/*
 * Names events, each paired with a short string code through the Code attribute. Primary members
 * take the numbers 0 through 38 with no gaps. Every alias below them reuses a primary's number and
 * repeats that primary's code, so any name for an event gives the same number and code, and no two
 * distinct numbers share a code. Because aliases share numbers, Enum.ToString on a stored value
 * may return an alias name instead of the primary one.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	public enum EventTypes
	{
		/// <summary>
		/// Zero is a real event here, so default(EventTypes) and any unset field read as
		/// SubscriptionCreated, code SUB_C.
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

		[Code("BIO_ST_U")]
		BioSettingsUpdated = 26,

		[Code("PDF_ST_U")]
		PdfSettingsUpdated = 27,

		[Code("GEN_ST_U")]
		GeneralSettingsUpdated = 28,

		/// <summary>
		/// Enrollment batch events share the BIO_EB_ prefix: C here at 29, then A, P, R and S at 35
		/// to 38.
		/// </summary>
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
		// Names the site's services use for the events above (another generation of the names): same values and codes.
		[Code("SCX_C")]
		SecurityContextCreate = SecurityContextCreated,
		[Code("SCX_U")]
		SecurityContextUpdate = SecurityContextUpdated,
		[Code("SCX_D")]
		SecurityContextDelete = SecurityContextDeleted,
		[Code("SGS_C")]
		SignatureSessionCreate = SignatureSessionCreated,
		/// <summary>
		/// SubCARemoved equals SubCADeleted, 25, and encodes as SCA_D, so a removal and a deletion
		/// are stored identically.
		/// </summary>
		[Code("SCA_D")]
		SubCARemoved = SubCADeleted,
		[Code("APP_UDDM")]
		ApplicationDefaultDocumentMetadataUpdate = UpdatedApplicationDefaultDocumentMetadata,
		[Code("AFP_U")]
		SubscriptionAcceptablePatternsChange = AcceptableFileNamePatternsUpdated,
		[Code("BIO_SG_U")]
		SubscriptionBioSessionGeolocationSettingsChange = BioSessionGeolocationSettingsUpdated,
		[Code("BIO_SP_U")]
		SubscriptionBioSessionPageSettingsChange = BioSessionPageSettingsUpdated,
		[Code("BIO_ST_U")]
		SubscriptionBioSettingsChange = BioSettingsUpdated,
		[Code("DTS_U")]
		SubscriptionDateTimeSettingsChange = DateTimeSettingsUpdated,
		[Code("FVL_ST_U")]
		SubscriptionFileValidationSettingsChange = FileValidationSettingsUpdated,
		[Code("PDF_ST_U")]
		SubscriptionPdfSettingsChange = PdfSettingsUpdated,
		[Code("GEN_ST_U")]
		SubscriptionSettingsChange = GeneralSettingsUpdated,
		[Code("THM_ST_U")]
		SubscriptionThemeSettingsChange = ThemeSettingsUpdated,
		[Code("WBK_ST_U")]
		SubscriptionWebhookSettingsChange = WebhookSettingsUpdated,
		[Code("BIO_EB_C")]
		BatchCreated = BioEnrollmentBatchCreated,

		// Enrollment batch state changes (the site's BioEnrollmentBatchService).
		[Code("BIO_EB_A")]
		BatchAborted = 35,
		/// <summary>
		/// Batch state changes continue the numbering at 35 after the last earlier primary, 34;
		/// aliases use no new numbers, so the next free number is 39.
		/// </summary>
		[Code("BIO_EB_P")]
		BatchPaused = 36,
		[Code("BIO_EB_R")]
		BatchResumed = 37,
		[Code("BIO_EB_S")]
		BatchSuspended = 38,
		/// <summary>
		/// Second name for 38 with the same BIO_EB_S code, so parsing either name gives the same
		/// value.
		/// </summary>
		[Code("BIO_EB_S")]
		BioEnrollmentBatchSuspended = BatchSuspended,
		// Names the engine's application, key, subscription, user and invite routes give the events above.
		[Code("APP_C")]
		CreateApplication = ApplicationCreated,
		[Code("APP_D")]
		AppDeleted = ApplicationDeleted,
		[Code("APK_C")]
		AppSecretCreated = ApplicationKeyCreated,
		[Code("APK_D")]
		AppSecretDeleted = ApplicationKeyDeleted,
		[Code("SUB_C")]
		CreateSubscription = SubscriptionCreated,
		[Code("SUB_U")]
		UpdateSubscription = SubscriptionUpdated,
		[Code("USR_R")]
		CreateUser = UserRegistered,
		[Code("INV_U")]
		InviteModified = InviteUpdated,
		/// <summary>
		/// Three names for value 7 with code SUA_U; once stored as a number or a code, a root
		/// grant, a sub grant and an access update cannot be told apart.
		/// </summary>
		[Code("SUA_U")]
		GrantRootAccess = SubscriptionAccessUpdated,
		[Code("SUA_U")]
		RootGrantGranted = SubscriptionAccessUpdated,
		[Code("SUA_U")]
		SubGrantGranted = SubscriptionAccessUpdated,
	}
}
