/*
 * Abstract persisted record of one agent's run over a set of documents, holding total,
 * initialized, completed and error counters, a start time saved as UTC, and a status saved as a
 * string code through EnumEncoding. It also offers Newtonsoft JSON helpers that write an object
 * into a rewound UTF-8 memory stream and read one back.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// A DocumentBatch is a set of Document from the same Type, operation or workflow
/// </summary>
public abstract class DocumentBatch
{   
    [NotMapped]
    public abstract BatchTypes Type { get; }
    public Guid Id { get; set; }

    public Agent Agent { get; set; }
    public Guid AgentId { get; set; }

    public int TotalDocumentsCount { get; set; }
    public int InitializedCount { get; set; }
    public int CompletedCount { get; set; }

    public int ErrorCount { get; set; }

        
    [NotMapped]
    public bool HasItemWithError => ErrorCount > 0;

    [NotMapped]
    public DateTimeOffset? DateStarted { get; set; }

    /// <summary>
    /// The stored value is read as UTC with offset zero; null clears DateStarted.
    /// </summary>
    public DateTime? DateStartedUtc
    {
        get => DateStarted?.UtcDateTime;
        set => DateStarted = value is null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }

    [NotMapped]
    public DocumentBatchStatus Status { get; set; }

    [MaxLength(8)]
    public string StatusCode
    {
        get => EnumEncoding.GetCode(Status);
        set => Status = EnumEncoding.GetValue<DocumentBatchStatus>(value);
    }

    public Stream Serialize<T>(T obj)
    {
        var jsonSerializer = new JsonSerializer();
        var stream = new MemoryStream();

        // leaveOpen true keeps the MemoryStream open after the writer is disposed, and disposing
        // the writer flushes the JSON into it.
        using (var streamWriter = new StreamWriter(stream, Encoding.UTF8, -1, true))
        {
            jsonSerializer.Serialize(streamWriter, obj);
        }

        // Rewound so the caller reads from the start.
        stream.Position = 0;
        return stream;
    }

    public T Deserialize<T>(Stream stream)
    {
        var jsonSerializer = new JsonSerializer();
            
        // Disposing the reader also closes the passed stream, so the caller cannot reuse it.
        using var reader = new StreamReader(stream, Encoding.UTF8);
        using JsonReader json = new JsonTextReader(reader);
        return jsonSerializer.Deserialize<T>(json);
    }
}
