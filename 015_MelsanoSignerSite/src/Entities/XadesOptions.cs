/*
 * Stores a flow action's XAdES signing settings: signature type, how the element to sign is
 * identified, where the signature is inserted and whether the XPath transformation is turned off.
 * Each enum is persisted through a short encoded code property. The two optional ones map null to
 * null in both directions. FlowActionId links the row to its flow action.
 */
using System;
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
        public XadesSignatureTypes SignatureType { get; set; }
        [MaxLength(4)]
        public string SignatureTypeCode
        {
            // The encoded code must fit 4 characters.
            get => EnumEncoding.GetCode(SignatureType);
            set => SignatureType = EnumEncoding.GetValue<XadesSignatureTypes>(value);
        }

        [NotMapped]
        public XadesElementIdentifierTypes? ElementToSignIdentifierType { get; set; }
        [MaxLength(5)]
        public string ElementToSignIdentifierTypeCode
        {
            // A missing type is stored as null, and a null column reads back as no type; any
            // non-null string, even an empty one, is decoded.
            get => ElementToSignIdentifierType.HasValue ? EnumEncoding.GetCode(ElementToSignIdentifierType.Value) : null;
            set => ElementToSignIdentifierType = value is not null ? EnumEncoding.GetValue<XadesElementIdentifierTypes>(value) : null;
        }
        
        public string ElementToSignIdentifier { get; set; }

        [NotMapped]
        public XadesInsertionOptions? InsertionOption { get; set; }
        [MaxLength(8)]
        public string InsertionOptionCode
        {
            get => InsertionOption.HasValue ? EnumEncoding.GetCode(InsertionOption.Value) : null;
            // Same null handling as ElementToSignIdentifierTypeCode, within 8 characters.
            set => InsertionOption = value is not null ? EnumEncoding.GetValue<XadesInsertionOptions>(value) : null;
        }

        public bool DisableXPathTransformation { get; set; }

        public Guid FlowActionId { get; set; }

        public FlowAction FlowAction { get; set; }
    }
}
