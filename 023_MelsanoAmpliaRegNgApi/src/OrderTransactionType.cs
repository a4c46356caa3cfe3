using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Broad kind of a logged order transaction; several names mirror finer entries in
    /// OrderTransactionSubtype. Numbers and codes are fixed once stored, so new members take 16
    /// onward. IdCaptureStarted (13) and IdCaptureCompleted (14) are obsolete but kept so their
    /// stored codes still map.
    /// </summary>
    public enum OrderTransactionType
    {
        /// <summary>
        /// Same names as OtpDeliveryMethods but different codes: EMAIL and SMS here, E and S there.
        /// </summary>
        [Code("EMAIL")]
        Email = 1,
        [Code("SMS")]
        Sms = 2,
        [Code("PSB_T")]
        PSBioTransaction = 3,
        [Code("PSB_C")]
        PSBioCheck = 4,
        /// <summary>
        /// Liveness process, including active, passive or hybrid, was started on a 
        /// FaceTec device.
        /// </summary>
        [Code("LV_ST")]
        LivenessStarted = 5,
        /// <summary>
        /// Liveness process, including active, passive or hybrid, was completed on a 
        /// FaceTec device.
        /// </summary>
        [Code("LV_CP")]
        LivenessCompleted = 6,
        [Code("SERP")]
        Serpro = 7,
        /// <summary>
        /// Document validation started on a device.
        /// </summary>
        [Code("DOCV_ST")]
        DocumentValidationStarted = 8,
        /// <summary>
        /// Document validation was performed
        /// </summary>
        [Code("DOCV")]
        DocumentValidation = 9,
        /// <summary>
        /// ID capture for video identification started on a device.
        /// </summary>
        [Code("VI_ST")]
        VideoIdentificationStarted = 10,
        /// <summary>
        /// ID capture for video identification completed on a device.
        /// </summary>
        [Code("VI_CP")]
        VideoIdentificationCompleted = 11,
        /// <summary>
        /// Face authentication was completed
        /// </summary>
        [Code("FA_CP")]
        FaceAuthenticationCompleted = 12,
        /// <summary>
        /// ID capture session was started
        /// </summary>
        [Code("IC_ST")]
        [System.Obsolete("The pre-validation no longer performs an id capture session")]
        IdCaptureStarted = 13,
        /// <summary>
        /// ID capture session was completed
        /// </summary>
        [Code("IC_CP")]
        [System.Obsolete("The pre-validation no longer performs an id capture session")]
        IdCaptureCompleted = 14,
        /// <summary>
        /// Document face matching was performed (ID doc x Face photo)
        /// </summary>
        [Code("DFM")]
        DocumentFaceMatching = 15,
        // Members the site (006) uses.
        [Code("LV_CP")] FaceRecognition = LivenessCompleted, // the same type under its other name: the liveness completions are LivenessCompleted transactions, the transactions report counts FaceRecognition
        [Code("PSB_T")] PsBio = PSBioTransaction, // the same type under its other name: PS-Bio enroll/verify are PSBioTransaction transactions, the transactions report counts PsBio
    }
}
