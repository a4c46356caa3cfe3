/*
 * One settable string per named kind of file, covering agreements, dossiers, video conference
 * items, liveness and face trails, SAF search results and a range of reports. No property has an
 * initializer. Any value that configuration or a caller never assigns stays null. The class has no
 * behavior of its own. Callers read the property that matches the file they handle. Adding a new
 * kind of file means adding a property here and giving it a value wherever these names are bound.
 */
namespace Melsano.AmpliaRegNg.Site
{
	public class FileNames
	{
		public string Agreement { get; set; }
		public string AgreementPreview { get; set; }
		public string Dossier { get; set; }
        public string AdditionalDossier { get; set; }
        public string VideoConference { get; set; }
		public string VideoConferenceSubtitles { get; set; }
        public string VideoConferencePhoto { get; set; }
		public string SignedValidationAgreement { get; set; }
		public string AgreementSignature { get; set; }
		public string CertificateUsedForOnlineIssuance { get; set; }
		public string RevocationRequestLetter { get; set; }
		public string Csr { get; set; }
        public string CumulativeCertificatesByTypeReport { get; set; }
        public string OrderExport { get; set; }
        public string AuditTrail { get; set; }
        public string SafSearchReportByOrderData { get; set; }
        public string SafSearchReportByQuery { get; set; }
        public string LivenessImage { get; set; }
        public string LegacyLivenessTrail { get; set; }
        public string LivenessTrail { get; set; }
        public string FaceAuthenticationTrail { get; set; }
        public string PreValidationDocumentCaptureTrail { get; set; }
        public string LivenessAttemptNumber { get; set; }
        public string DailyReport { get; set; }
        public string DocumentValidationReport { get; set; }
        public string VideoIdentificationReport { get; set; }
        public string VideoIdentification { get; set; }
        public string RegistrationAgentsReport { get; set; }
        public string CarReport { get; set; }
        public string OrdersReport { get; set; }
        public string OrderTransactionsReport { get; set; }
        public string PSBioReport { get; set; }
        public string PSBioCpfExistsReport { get; set; }
        public string DevicesReport { get; set; }
    }
}
