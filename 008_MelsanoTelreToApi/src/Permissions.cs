namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Values run from 1 to 39 without gaps. Stored grants depend on them, so new permissions only
	/// take the next number and existing ones are never renumbered.
	/// </summary>
	public enum Permissions
	{
		/// <summary>
		/// Zero is not defined, so a default value names no permission.
		/// </summary>
		Read = 1,
		Write = 2,
		ManageAgents = 3,
		HangfireAccess = 4,
		Lookup = 5,
		ViewChildRoles = 6,
		ContactWebhooks = 7,
		EditUsers = 8,
		ViewAgentEvents = 9,
		ViewAgentActions = 10,
		ViewSubscriptionEvents = 11,
		ViewInvites = 12,
		ViewUsers = 13,
		ViewApplications = 14,
		CreateSignatureSessions = 15,
		ViewSignatureSession = 16,
		ViewDocument = 17,
		ManageSettings = 18,
		InspectSignatures = 19,
		ManageSecurityContexts = 20,
		PerformSignature = 21,
		PerformCertificateAuthentication = 22,
		IssueTimestamps = 23,
		MonitorTimestamping = 24,
		ViewTimestampRequests = 25,
		ViewTransactions = 26,
		UseFaceTecProxy = 27,
		PerformDiagnostics = 28,
		PerformBioSessions = 29,
		ViewBioSessions = 30,
		ViewSensitiveBioData = 31,
		UseVideoIdentifications = 32,
		AddMarks = 33,
		AddStampOnPdf = 34,
		ViewBioSubjects = 35,
		ViewInvoices = 36,
		PerformEnrollmentBatches = 37,
		ViewEnrollmentBatches = 38,
		DeleteBioSubjects = 39,
	}
}
