#nullable disable

using Melsano.Spa.Engine;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// An identification document of a specific biometric subject.
/// </summary>
public class BioIdentificationDocument
{
	/// <summary>
	/// The ID of the identification document.
	/// </summary>
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	/// <summary>
	/// The ID of the subject.
	/// </summary>
	public Guid SubjectId { get; set; }

	/// <summary>
	/// The subscription specifier of the document's subject.
	/// </summary>
	public SubscriptionSpecifier SubscriptionSpecifier => new(Subject.SubscriptionId);

	/// <summary>
	/// The subject to whom the document belongs.
	/// </summary>
	public BioSubject Subject { get; set; }

	/// <summary>
	/// All subjects in which this identification document is the identification document that defines 
	/// which the current face image of the subject.
	/// </summary>
	public List<BioSubject> CurrentOf { get; set; }

	/// <summary>
	/// Indicates that this document matched the face image of the subject.
	/// </summary>
	public bool MatchedSubjectFace { get; set; }

	/// <summary>
	/// The ID of the enrollmment session where the document was enrolled.
	/// </summary>
	public Guid EnrollmentId { get; set; }

	/// <summary>
	/// The enrollmment session where the document was enrolled.
	/// </summary>
	public BioSession Enrollment { get; set; }

	/// <summary>
	/// The date/time when the document was enrolled.
	/// </summary>
	[NotMapped]
	public DateTimeOffset DateEnrolled { get; set; }

	/// <summary>
	/// Provides the Entity Framework mapping to <see cref="DateEnrolled"/>.
	/// </summary>
	public DateTime DateEnrolledUtc
	{
		// Stored as a UTC DateTime; the original offset is not kept. For example, 10:00 at +02:00
		// is stored as 08:00.
		get => DateEnrolled.UtcDateTime;
		// Read back with a zero offset, so a value loaded from the database always has offset
		// +00:00 whatever offset it was saved with.
		set => DateEnrolled = new DateTimeOffset(value, TimeSpan.Zero);
	}

	/// <summary>
	/// Each entry is a face matching session run against this document.
	/// </summary>
	public List<BioIdentificationDocumentFaceMatchingSession> FaceMatchingSessions { get; set; }
}
