/*
 * Stores the XAdES signing options for one flow action: the signature type, how the element to
 * sign is identified, and where the signature is inserted. Each enum is persisted as a string code
 * through EnumEncoding.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    public class XadesOptions
    {
        public Guid Id { get; set; }

        [NotMapped]
        public Api.XadesSignatureTypes SignatureType { get; set; }

        /// <summary>
        /// SignatureType is not nullable, so a code is always written, up to 4 characters.
        /// </summary>
        [MaxLength(4)]
        public string SignatureTypeCode
        {
            get => EnumEncoding.GetCode(SignatureType);
            set => SignatureType = EnumEncoding.GetValue<XadesSignatureTypes>(value);
        }

        [NotMapped]
        public XadesElementIdentifierTypes? ElementToSignIdentifierType { get; set; }

        [MaxLength(5)]
        public string ElementToSignIdentifierTypeCode
        {
            // Null passes through in both directions. The code may be up to 5 characters.
            get => ElementToSignIdentifierType != null ? EnumEncoding.GetCode(ElementToSignIdentifierType.Value) : null;
            set => ElementToSignIdentifierType = value != null ? EnumEncoding.GetValue<XadesElementIdentifierTypes>(value) : null;
        }

        public string ElementToSignIdentifier { get; set; }

        [NotMapped]
        public XadesInsertionOptions? InsertionOption { get; set; }

        [MaxLength(8)]
        public string InsertionOptionCode
        {
            get => InsertionOption != null ? EnumEncoding.GetCode(InsertionOption.Value) : null;
            // Uses the same null handling as the element identifier type, with codes up to 8
            // characters.
            set => InsertionOption = value != null ? EnumEncoding.GetValue<XadesInsertionOptions>(value) : null;
        }

        public bool DisableXPathTransformation { get; set; }

        /// <summary>
        /// Non-nullable, so each options row belongs to exactly one flow action.
        /// </summary>
        public Guid FlowActionId { get; set; }
        public FlowAction FlowAction { get; set; }
    }
}
