using Melsano.Signer.Api;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities
{
    public class ElectronicSignatureBatch : DocumentBatch
    {
        [MaxLength(200)]
        public string ArgumentsStorageId { get; set; }

        /// <summary>
        /// The batch's documents with the flow action signed in each, stored as JSON.
        /// </summary>
        public string DocumentsJson { get; set; }

        /// <summary>
        /// A new list on every read (changes are kept by setting it again).
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public List<Classes.ElectronicSignatureBatchDocument> Documents
        {
            get => DocumentsJson == null ? new() : Newtonsoft.Json.JsonConvert.DeserializeObject<List<Classes.ElectronicSignatureBatchDocument>>(DocumentsJson);
            set => DocumentsJson = value == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The internal setter means only code in this assembly can record the result.
        /// </summary>
        [MaxLength(200)]
        public string ResultStorageId { get; internal set; }

        /// <summary>
        /// Each flag requires one more verification step from the signer before the batch's
        /// signatures proceed.
        /// </summary>
        public bool RequireSms { get; set; }
        public bool RequireWhatsapp { get; set; }
        public bool RequireAuthenticatorApp { get; set; }
        public bool RequireSelfie { get; set; }
        public bool RequireDatavalid { get; set; }
        public bool RequirePix { get; set; }
        public bool RequireLiveness { get; set; }
        public bool RequireIdScan { get; set; }
        public override BatchTypes Type => BatchTypes.ElectronicSignature;
    }
}
