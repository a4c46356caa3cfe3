/*
 * Wraps one optional access validation type; null means none was given.
 */
using Melsano.Signer.Api.Attributes;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentAccessValidationTypeModel
    {
        public DocumentAccessValidationType? Type { get; set; }
    }
}
