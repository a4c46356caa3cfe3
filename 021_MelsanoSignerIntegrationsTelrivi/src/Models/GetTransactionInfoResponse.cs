/*
 * Transaction details returned to the client: the person fields and a list of documents. Each
 * document carries its reference id, file name, description, base64 file data and optional stamp
 * options.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Models
{
    public class GetTransactionInfoResponse
    {
        [JsonProperty("cpf")] public required string Cpf { get; init; }
        [JsonProperty("name")] public required string Name { get; init; }
        [JsonProperty("documents")] public required List<TransactionDocument> Documents { get; init; }

    }

    public sealed class TransactionDocument
    {
        [JsonProperty("ref_id")] public required string RefId { get; init; }

        [JsonProperty("filename")] public required string Filename { get; init; }

        [JsonProperty("description")] public required string Description { get; init; }

        [JsonProperty("data")] public required string DataBase64 { get; init; }
        [JsonProperty("stamp_options")]
        public TransactionDocumentStampOptions? StampOptions { get; init; }
    }

    public sealed class TransactionDocumentStampOptions
    {
        /// <summary>
        /// These defaults apply whenever a value is not supplied, whether an initializer omits it
        /// or incoming JSON lacks the property: page 1, x 20, y 30.
        /// </summary>
        [JsonProperty("page")] public int Page { get; init; } = 1;
        [JsonProperty("align_x")] public int AlignX { get; init; } = 20;
        [JsonProperty("align_y")] public int AlignY { get; init; } = 30;
    }
}
