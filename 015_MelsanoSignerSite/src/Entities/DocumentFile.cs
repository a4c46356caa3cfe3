using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Representa um arquivo que faz parte de um Documento
/// </summary>
public class DocumentFile
{
    /// <summary>
    /// Identificador
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Nome
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Name { get; set; }

    /// <summary>
    /// Chave de referência
    /// </summary>
    [Required]
    [MaxLength(20)]
    public string Key { get; set; }

    /// <summary>
    /// Indica que o arquivo foi assinado.
    /// </summary>
    public bool IsSigned { get; set; }

    /// <summary>
    /// Informa se esse arquivo foi usado para o documento original ou se é um resultado.
    /// </summary>
    [NotMapped]
    public DocumentFileTypes Type { get; set; }

    /// <summary>
    /// Required column. Every DocumentFileTypes code must fit in 3 characters, and Type's default
    /// value is stored when Type is never set.
    /// </summary>
    [Required]
    [MaxLength(3)]
    public string TypeCode
    {
        get => EnumEncoding.GetCode(Type);
        // A stored code that EnumEncoding cannot map fails here when the row is loaded.
        set => Type = EnumEncoding.GetValue<DocumentFileTypes>(value);
    }

    /// <summary>
    /// Nome do arquivo
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Filename { get; set; }

    /// <summary>
    /// Identificador do conteúdo do documento armazenado
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string FileStorageId { get; set; }

    /// <summary>
    /// Tamanho do arquivo
    /// </summary>
    [Required]
    public long FileSize { get; set; }

    /// <summary>
    /// Mime-type do arquivo
    /// </summary>
    [Required]
    [MaxLength(255)]
    public string MimeType { get; set; }

    /// <summary>
    /// ChecksumMd5
    /// </summary>
    [Required]
    [MaxLength(40)]
    public string ChecksumMd5 { get; set; }

    /// <summary>
    /// Data de criação
    /// </summary>
    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// Data de criação (somente UTC)
    /// </summary>
    public DateTime CreationDateUtc
    {
        // Only the UTC instant is kept. For example, 09:00 at -03:00 is stored as 12:00.
        get => CreationDate.UtcDateTime;
        // The stored value is always read as UTC, so CreationDate comes back with a zero offset.
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    /// <summary>
    /// Operador que realizou a inclusão do arquivo.
    /// </summary>
    public Guid CreatedById { get; set; }

    public Agent CreatedBy { get; set; }

    /// <summary>
    /// Referência ao Documento desse arquivo
    /// </summary>
    public Guid DocumentId { get; set; }

    /// <summary>
    /// Owning document. StartPage and NumberPages below refer to positions inside this document's
    /// original file.
    /// </summary>
    public Document Document { get; set; }

    /// <summary>
    /// Página de início que o arquivo embutido no documento original representa.
    /// </summary>
    public int? StartPage { get; set; }

    /// <summary>
    /// Quantidade de página que o arquivo embutido no documento original representa.
    /// </summary>
    public int? NumberPages { get; set; }
}
