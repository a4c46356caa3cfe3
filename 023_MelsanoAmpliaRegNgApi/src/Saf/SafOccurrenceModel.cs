/*
 * Full detail of an SAF occurrence, nesting entity summaries, the involved person, documents,
 * attachments, diligences and a codename around the occurrence's own number, location and flags.
 * SafOccurrenceSummary is the shorter listing form.
 */
using Melsano.Spa.Api;
#nullable enable

namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafOccurrenceModel
{
	public Guid Id { get; set; }
	public bool Top { get; set; }
	public string? Number { get; set; }
	public bool PendingSync { get; set; }
	public bool PendingProcess { get; set; }
	/// <summary>
	/// AR and AC are both SafEntitySummary values and start null until assigned.
	/// </summary>
	public SafEntitySummary AR { get; set; } = null!;
	public SafEntitySummary AC { get; set; } = null!;
	public string Type { get; set; } = null!;
	public string? CertificateNumber { get; set; }
	public string City { get; set; } = null!;
	public string State { get; set; } = null!;
	public string? Description { get; set; }
	public DateTime? Date { get; set; }
	public string? InformantName { get; set; }
	public string? InformantCpf { get; set; }
	public string? CertificateType { get; set; } // Descrição Tipo Certificado
	public SafOccurrencePersonSummary Person { get; set; } = null!;
	public List<SafOccurrenceAttachmentSummary>? Attachments { get; set; }
	public List<SafOccurrenceDocumentSummary>? Documents { get; set; }
	public SafEntitySummary? Codename { get; set; } // Codename são Nomes de Guerra
	public List<SafOccurrenceDiligenceSummary>? Diligences { get; set; }
	/// <summary>
	/// Nullable int, so an unset validation differs from zero.
	/// </summary>
	public int? Validation { get; set; }
}

/// <summary>
/// Attachment entry pairing a description and name with its typed category and the FileModel that
/// holds the file.
/// </summary>
public class SafOccurrenceAttachmentSummary
{
	public string Description { get; set; } = null!;
	public string Name { get; set; } = null!;
	public SafEntitySummary Type { get; set; } = null!;
	public FileModel File { get; set; } = null!;
}
