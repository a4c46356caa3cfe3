using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DatabaseGeneratedAttribute = System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// Represents a session of a datavalid operation.
	/// </summary>
	public class DatavalidSession
	{
		/// <summary>
		/// Blob ID.
		/// </summary>
		[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Guid Id { get; set; }

		/// <summary>
		/// ID of the associated biometric session.
		/// </summary>
		public Guid BioSessionId { get; set; }
		/// <summary>
		/// Associated biometric session.
		/// </summary>
		public BioSession BioSession { get; set; }

		/// <summary>
		/// The citizen's CPF (needed for a per-CPF limit).
		/// </summary>
		[Required]
		[MaxLength(11)]
		public string Cpf { get; set; }

		/// <summary>
		/// Flag indicating whether this session has been processed or not.
		/// </summary>
		public bool Processed { get; set; }

		/// <summary>
		/// Flag indicating whether this session has timed out or not.
		/// </summary>
		public bool TimedOut { get; set; }

		/// <summary>
		/// Flag indicating whether an "auto" matching has been attempted or not.
		/// </summary>
		public bool? FaceBiometricsAvailable { get; set; }

		/// <summary>
		/// Percentage similarity between the reference document image and the
		/// face in this session, when requested and applicable.
		/// </summary>
		public Single? FaceBiometricsSimilarity { get; set; }

		/// <summary>
		/// ID of the transaction generated. Provisional value is a zero Guid.
		/// </summary>
		public Guid? TransactionId { get; set; }
		/// <summary>
		/// The transaction corresponding to this session, if any.
		/// </summary>
		public Transaction Transaction { get; set; }

		/// <summary>
		/// ID of the prepared image for this session.
		/// </summary>
		public Guid? PreparedImageId { get; set; }
		/// <summary>
		/// The prepared image, if any.
		/// </summary>
		public BioSessionDataBlob PreparedImage { get; set; }

		/// <summary>
		/// Comma-separated list of image validation violations for the last picture taken.
		/// </summary>
		[MaxLength(50)]
		public string Violations { get; set; }

		/// <summary>
		/// If an unexpected response is returned by Datavalid and returning an error to the client,
		/// this property will store the expected error code that should be returned. This is because
		/// Datavalid might change a HTTP 200 result into another HTTP code, and we need to use the
		/// correct code when sending a response to the client.
		/// </summary>
		public int? HttpErrorCode { get; set; }
	}
}
