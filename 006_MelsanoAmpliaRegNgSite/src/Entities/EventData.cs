/*
 * Holds extra data attached to an engine event, keyed by the event's id: device details, order
 * reasons, validation results from several checks, OTP purpose and NorletraPSBio details. Enum
 * values are saved only as short code strings through EnumEncoding, with NotMapped typed
 * properties beside them. Two complex objects are saved as JSON text, in opposite directions.
 * SafQuery is rebuilt from SafQueryJson on each read. NorletraPSBioStatus lives as an object, and
 * its JSON is produced whenever NorletraPSBioStatusJson is read.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.Spa.Engine;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Entities
{
	public class EventData
	{
		/// <summary>
		/// Key is needed here because EventId does not match the Id or EventDataId names that EF
		/// picks as the primary key by convention.
		/// </summary>
		[Key]
		public int EventId { get; set; }
		
		public Spa.Engine.Entities.Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles> Event { get; set; }
		
		[MaxLength(500)]
		public string UserAgent { get; set; }
		
		/// <summary>
		/// Nullable so an event can be stored without a device; by EF naming convention it serves
		/// as the foreign key for the Device navigation below.
		/// </summary>
		public Guid? DeviceId { get; set; }
		
		public Device Device { get; set; }
		
		/// <summary>
		/// Only the short code is stored, and OrderUnlockReason is its typed view. Null maps to
		/// null both ways. The same pattern repeats for the other reason codes, OtpPurposeCode and
		/// NorletraPSBioSourceCode.
		/// </summary>
		[MaxLength(8)]
		public string OrderUnlockReasonCode {
			get {
				if (OrderUnlockReason == null)
					return null;

				return EnumEncoding.GetCode(OrderUnlockReason.Value);
			}
			set {
				OrderUnlockReason = value == null ? null : EnumEncoding.GetValue<OrderUnlockReasons>(value);
			}
		}

		[NotMapped]
		public OrderUnlockReasons? OrderUnlockReason { get; set; }
		
		/// <summary>
		/// Follows the same code and typed-view pattern as OrderUnlockReasonCode, with room for ten
		/// characters.
		/// </summary>
		[MaxLength(10)]
		public string OrderDeclineReasonCode {
			get {
				if (OrderDeclineReason == null)
					return null;

				return EnumEncoding.GetCode(OrderDeclineReason.Value);
			}
			set {
				OrderDeclineReason = value == null ? null : EnumEncoding.GetValue<OrderDeclineReasons>(value);
			}
		}

		[NotMapped]
		public OrderDeclineReasons? OrderDeclineReason { get; set; }
		
		[MaxLength(10)]
		public string OrderPendencyReasonCode {
			get {
				if (OrderPendencyReason == null)
					return null;

				return EnumEncoding.GetCode(OrderPendencyReason.Value);
			}
			set {
				OrderPendencyReason = value == null ? null : EnumEncoding.GetValue<OrderPendencyReasons>(value);
			}
		}

		[NotMapped]
		public OrderPendencyReasons? OrderPendencyReason { get; set; }
		
		[MaxLength(10)]
		public string OrderRevocationReasonCode {
			get {
				if (OrderRevocationReason == null)
					return null;

				return EnumEncoding.GetCode(OrderRevocationReason.Value);
			}
			set {
				OrderRevocationReason = value == null ? null : EnumEncoding.GetValue<OrderRevocationReasons>(value);
			}
		}

		[NotMapped]
		public OrderRevocationReasons? OrderRevocationReason { get; set; }

		/// <summary>
		/// Free text of at most fifty characters, kept apart from the coded reasons above.
		/// </summary>
		[MaxLength(50)]
		public string ReasonDesc { get; set; }
		
		public bool? OrderFromQueue { get; set; }

		public bool? FaceValidationResponseAvailable { get; set; }

		[MaxLength(50)]
		public string FaceValidationProbability { get; set; }

		public float? FaceValidationSimilarity { get; set; }

		public bool? QRCodeValidationSuccess { get; set; }

		public float? QRCodeValidationNameSimilarity { get; set; }

		public bool? BasicValidationSuccess { get; set; }

		public float? BasicValidationNameSimilarityRFB { get; set; }

		public float? BasicValidationNameSimilarityCNH { get; set; }

		public Guid? SuspectedFaceBiometricsBlobId { get; set; }
		
		public string SuspectedFaceBiometricsMimeType { get; set; }

		[NotMapped]
		public SafQueryData SafQuery {
			// Each get deserializes a fresh object. Changing its members without assigning
			// SafQuery back leaves SafQueryJson untouched, so those changes are never saved.
			get => 
				SafQueryJson == null ?
					null :
					JsonConvert.DeserializeObject<SafQueryData>(SafQueryJson);

			// Assigning null clears the JSON column instead of storing the text "null".
			set => SafQueryJson = value != null ? JsonConvert.SerializeObject(value) : null;
		}

		public string SafQueryJson { get; set; }

		[NotMapped]
		public NorletraPSBioStatusModel NorletraPSBioStatus { get; set; }

		/// <summary>
		/// This is serialized from NorletraPSBioStatus on every read, so EF saves the object's current
		/// state. Null or empty JSON clears the object.
		/// </summary>
		public string NorletraPSBioStatusJson {
			get => NorletraPSBioStatus == null ? null : JsonConvert.SerializeObject(NorletraPSBioStatus);
			set
			{
				NorletraPSBioStatus = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<NorletraPSBioStatusModel>(value) : null;
			}
		}

		public bool? LivenessSuccess { get; set; }

		public Guid? LivenessAttemptId { get; set; }

		public Guid? LivenessImageBlobId { get; set; }
		
		public bool? DocumentFaceMatched { get; set; }
		
		public int? DocumentMatchLevel { get; set; }
		
		public int? AcertpixAnaliseId { get; set; }
		
		public int? AcertpixStatus { get; set; }
		
		[MaxLength(100)]
		public string AcertpixStatusName { get; set; }
		
		[MaxLength(50)]
		public string AcertpixProduct { get; set; }

		[MaxLength(500)]
		public string AcertpixMotivoTexto { get; set; }

        public float? AcertpixSimilarity { get; set; }

        public float? AcertpixDocumentoscopiaScore { get; set; }

		/// <summary>
		/// MaxLength limits the stored column, so any code EnumEncoding returns for an OtpPurposes
		/// value has to fit in three characters, and two for NorletraPSBioSourceCode.
		/// </summary>
		[MaxLength(3)]
		public string OtpPurposeCode {
			get {
				if (OtpPurpose == null)
					return null;

				return EnumEncoding.GetCode(OtpPurpose.Value);
			}
			set {
				OtpPurpose = value == null ? null : EnumEncoding.GetValue<OtpPurposes>(value);
			}
		}

		[NotMapped]
		public OtpPurposes? OtpPurpose { get; set; }
		
		/// <summary>
		/// Stored as given: unlike Holder.EmailAddress, no normalized copy is kept here.
		/// </summary>
		[MaxLength(200)]
		public string EmailAddress { get; set; }
		
		[MaxLength(500)]
		public string NorletraPSBioAgencyId { get; set; }
		
		[MaxLength(500)]
		public string NorletraPSBioAgencyType { get; set; }

		[MaxLength(2)]
		public string NorletraPSBioSourceCode {
			get {
				if (NorletraPSBioSource == null)
					return null;

				return EnumEncoding.GetCode(NorletraPSBioSource.Value);
			}
			set {
				NorletraPSBioSource = value == null ? null : EnumEncoding.GetValue<NorletraPSBioSources>(value);
			}
		}

		[NotMapped]
		public NorletraPSBioSources? NorletraPSBioSource { get; set; }
	}
}
