using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A subject's FaceTec face map (table FaceTecFaceMaps); the map itself is in blob storage, encrypted
/// under EncryptionKey when one is set.
/// </summary>
public class FaceTecFaceMap
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	public Guid SubjectId { get; set; }
	public FaceTecSubject? Subject { get; set; }
	public Guid? EncryptionKeyId { get; set; }
	public FaceTecEncryptionKey? EncryptionKey { get; set; }
	public bool HasBlob { get; set; }
	public int SdkMajorVersion { get; set; } = 9;

	[NotMapped]
	public DateTimeOffset DateCreated { get; set; }
	public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

	/// <summary>
	/// The subjects whose current face map this is (FaceTecSubject.CurrentFaceMap).
	/// </summary>
	public List<FaceTecSubject>? CurrentOf { get; set; }
}

/// <summary>
/// A FaceTec server public key (table FaceTecEncryptionKeys), named by its thumbprint.
/// </summary>
public class FaceTecEncryptionKey
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	[Required, MaxLength(64)]
	public string Thumbprint { get; set; } = default!;
	[Required, MaxLength(300)]
	public byte[] PublicKey { get; set; } = default!;
}
