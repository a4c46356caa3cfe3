/*
 * Storage shape for one session and its documents, kept separate from the session data object used
 * elsewhere. FromSessionData copies a session into this model, and Serialize produces the JSON
 * that the capsule carries under the "SessionModelV1" tag. Deserialize followed by ToSessionData
 * rebuilds a session from stored text. Stored data is written with the JSON property names below,
 * so renaming one makes previously stored sessions come back without that field.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Core.Json
{
    internal class SessionJsonModelV1 : ISerializableData
    {
        /// <summary>
        /// The capsule type tag written when storing and matched by the repository when reading; a
        /// stored capsule whose tag no longer equals this value is rejected as unsupported.
        /// </summary>
        public const string DataType = "SessionModelV1";
        public string GetDataTypeString() => DataType;


        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; private set; }
        [Newtonsoft.Json.JsonProperty("cpf")]
        public string Cpf { get; private set; }
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; private set; }
        [Newtonsoft.Json.JsonProperty("successUrl")]
        public string RedirectOnSuccessUrl { get; private set; }
        [Newtonsoft.Json.JsonProperty("errorUrl")]
        public string RedirectOnFailureUrl { get; private set; }
        [Newtonsoft.Json.JsonProperty("documents")]
        public List<SessionDocumentModelV1> Documents { get; private set; }
        /// <summary>
        /// A cancelled session stays cancelled when stored and read back (absent in older data: not cancelled).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isCancelled")]
        public bool IsCancelled { get; private set; }

        public class SessionDocumentModelV1
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public required string Id { get; init; }
            [Newtonsoft.Json.JsonProperty("name")]
            public required string Name { get; init; }
            [Newtonsoft.Json.JsonProperty("description")]
            public required string Description { get; init; }
            /// <summary>
            /// Newtonsoft writes byte arrays as base64 strings, so file content is embedded in the
            /// JSON as text.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("file")]
            public required byte[] Content { get; init; }
            [Newtonsoft.Json.JsonProperty("signedFile")]
            public required byte[]? SignedContent { get; init; }
            [Newtonsoft.Json.JsonProperty("stampOptions")]
            public SessionStampOptionsModelV1? StampOptions { get; init; }
            [Newtonsoft.Json.JsonProperty("metadata")]
            public Dictionary<string, string>? Metadata { get; internal set; }
        }

        /// <summary>
        /// Reference-type copy of the page and coordinates. FromSessionData creates one only when
        /// the source options have a value, and ToSessionData turns null back into no options.
        /// </summary>
        public class SessionStampOptionsModelV1
        {
            [Newtonsoft.Json.JsonProperty("page")]
            public int Page { get; init; }
            [Newtonsoft.Json.JsonProperty("x")]
            public int X { get; init; }
            [Newtonsoft.Json.JsonProperty("y")]
            public int Y { get; init; }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static SessionJsonModelV1 Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<SessionJsonModelV1>(json);
        }

        /// <summary>
        /// Private, so code outside this class obtains instances only through FromSessionData or
        /// Deserialize.
        /// </summary>
        private SessionJsonModelV1() { }

        /// <summary>
        /// Copies field by field, with renames between the two shapes: the source FileName is
        /// written as "name" and RedirectOnErrorUrl as "errorUrl". Signed content stays null for a
        /// document that has no signed file.
        /// </summary>
        public static SessionJsonModelV1 FromSessionData(TelrivikSessionData sessionData)
        {
            return new SessionJsonModelV1
            {
                Cpf = sessionData.Cpf,
                Code = sessionData.Code,
                Name = sessionData.Name,
                RedirectOnSuccessUrl = sessionData.RedirectOnSuccessUrl,
                RedirectOnFailureUrl = sessionData.RedirectOnErrorUrl,
                IsCancelled = sessionData.IsCancelled,
                Documents = [.. sessionData.Documents.Select(d => new SessionDocumentModelV1
                {
                    Id = d.Id,
                    Name = d.FileName,
                    Description = d.Description,
                    Metadata = d.Metadata,
                    Content = d.File.Content,
                    SignedContent = d.SignedFile?.Content,
                    StampOptions = d.StampOptions.HasValue
                        ? new SessionStampOptionsModelV1
                        {
                            Page = d.StampOptions.Value.Page,
                            X = d.StampOptions.Value.X,
                            Y = d.StampOptions.Value.Y
                        }
                        : null
                })]
            };
        }

        /// <summary>
        /// Inverse of FromSessionData. Byte arrays are wrapped back into file objects through
        /// FromBytes, and null signed content or null stamp options become null on the result, so a
        /// session without them round-trips unchanged in those fields.
        /// </summary>
        public TelrivikSessionData ToSessionData()
        {
            return new TelrivikSessionData
            {
                Code = Code,
                Cpf = Cpf,
                Name = Name,
                RedirectOnSuccessUrl = RedirectOnSuccessUrl,
                RedirectOnErrorUrl = RedirectOnFailureUrl,
                IsCancelled = IsCancelled,
                Documents = [.. Documents.Select(d => new TelrivikDocumentData
                {
                    Id = d.Id,
                    FileName = d.Name,
                    Description = d.Description,
                    Metadata = d.Metadata,
                    File = TelrivikFile.FromBytes(d.Content),
                    SignedFile = d.SignedContent != null ? TelrivikFile.FromBytes(d.SignedContent) : null,
                    StampOptions = d.StampOptions != null
                        ? new TelrivikStampOptions
                        {
                            Page = d.StampOptions.Page,
                            X = d.StampOptions.X,
                            Y = d.StampOptions.Y
                        }
                        : null
                })]
            };
        }
    }
}
