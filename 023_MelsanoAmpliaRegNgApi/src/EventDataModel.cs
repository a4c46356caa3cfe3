/*
 * Flat bag of optional details attached to one event, keyed by the non-nullable EventId. Every
 * other field is nullable or a reference type, so an event can leave unrelated fields null. It
 * groups order reasons, device and user agent, face, QR code, basic and liveness results, fraud
 * and status strings, an external analysis block, OTP purpose, agency data and an email.
 */
using Melsano.AmpliaRegNg.Api.Devices;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api
{
    public class EventDataModel
    {
        public int EventId { get; set; }

        public string UserAgent { get; set; }

        public DeviceSummary Device { get; set; }

        /// <summary>
        /// The four reason enums are separate nullable fields, so an event may carry none, one or
        /// several of them. ReasonDesc is independent free text.
        /// </summary>
        public OrderDeclineReasons? OrderDeclineReason { get; set; }

        public OrderPendencyReasons? OrderPendencyReason { get; set; }

        public OrderRevocationReasons? OrderRevocationReason { get; set; }

        public OrderUnlockReasons? OrderUnlockReason { get; set; }

        public string ReasonDesc { get; set; }

        public bool? OrderFromQueue { get; set; }

        public bool? FaceValidationResponseAvailable { get; set; }

        /// <summary>
        /// The face probability is a string while the similarity is a float, so the two are not
        /// directly comparable values.
        /// </summary>
        public string FaceValidationProbability { get; set; }

        public float? FaceValidationSimilarity { get; set; }

        public bool? QRCodeValidationSuccess { get; set; }

        public float? QRCodeValidationNameSimilarity { get; set; }

        public bool? BasicValidationSuccess { get; set; }

        /// <summary>
        /// Basic-validation name similarity is kept per source, in separate RFB and CNH fields.
        /// </summary>
        public float? BasicValidationNameSimilarityRFB { get; set; }

        public float? BasicValidationNameSimilarityCNH { get; set; }

        public FileModel SuspectedFaceBiometrics { get; set; }

        public List<SafFeatureValueModel> SafQuery { get; set; }

        public string LocalStatus { get; set; }

        public string PsbioStatus { get; set; }

        public string CacheStatus { get; set; }

        public bool? ConfirmedFraud { get; set; }

        public bool? LivenessSuccess { get; set; }

        public Guid? LivenessAttemptId { get; set; }

        /// <summary>
        /// This block describes one external analysis: a numeric id and status code, the status
        /// name, product and reason texts, and two float scores.
        /// </summary>
        public int? AcertpixAnaliseId { get; set; }

        public int? AcertpixStatus { get; set; }

        public string AcertpixStatusName { get; set; }

        public string AcertpixProduct { get; set; }

        public string AcertpixMotivoTexto { get; set; }

        public float? AcertpixSimilarity { get; set; }

        public float? AcertpixDocumentoscopiaScore { get; set; }

        public OtpPurposes? OtpPurpose { get; set; }

        public string NorletraPSBioAgencyId { get; set; }

        public string NorletraPSBioAgencyType { get; set; }

        /// <summary>
        /// Uses the sources enum from the site services namespace, the same type that
        /// CpfExistsWithSourceResponse.Source holds.
        /// </summary>
        public Site.Services.NorletraPSBio.NorletraPSBioSources? NorletraPSBioSource { get; set; }
        public bool? DocumentFaceMatched { get; set; }
        public int? DocumentMatchLevel { get; set; }
        public string EmailAddress { get; set; }
    }
}
