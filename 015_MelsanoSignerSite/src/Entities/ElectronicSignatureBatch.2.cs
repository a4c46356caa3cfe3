/*
 * Batch entity for electronic signatures, fixing its Type to ElectronicSignature and carrying
 * storage ids for arguments and result plus flags for which verification steps the batch requires.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.Signer.Site.Entities
{
    public class ElectronicSignatureBatch : DocumentBatch
    {

        [MaxLength(200)]
        public string? ArgumentsStorageId { get; set; }

        /// <summary>
        /// The internal setter lets only code in the same assembly record the result id.
        /// </summary>
        [MaxLength(200)]
        public string? ResultStorageId { get; internal set; }

        public bool RequireSms { get; set; }
        public bool RequireWhatsapp { get; set; }
        public bool RequireAuthenticatorApp { get; set; }
        public bool RequireSelfie { get; set; }
        public bool RequireDatavalid { get; set; }
        public bool RequirePix { get; set; }
        public bool RequireLiveness { get; set; }
        public bool RequireIdScan { get; set; }

        public override Api.BatchTypes Type
        {
            get { return Api.BatchTypes.ElectronicSignature; }
        }
    }

}
