using System;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A marks session (positions of signature marks), stored as JSON: the request it was opened with, either a
/// session request or a whole document creation request, and when it was opened (its expiry counts from there).
/// </summary>
public class MarksSessionJson
{
    public DateTimeOffset Date { get; set; }
    public CreateDocumentRequest CreateData { get; set; }
    public MarksSessionCreateRequest SessionData { get; set; }

    public static MarksSessionJson Create(MarksSessionCreateRequest request) => new() { Date = DateTimeOffset.Now, SessionData = request };

    public static MarksSessionJson Create(CreateDocumentRequest request) => new() { Date = DateTimeOffset.Now, CreateData = request };
}
