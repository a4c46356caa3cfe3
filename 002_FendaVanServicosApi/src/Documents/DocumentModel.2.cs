/*
 * Defines document contracts: a summary with ids, names, title, type, creation date and completion
 * flag, and a full model that adds signers.
 */
using FendaVan.Servicos.Api.Signers;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Documents
{
    public interface IDocumentSummary
    {
        Guid Id { get; set; }
        string Title { get; set; }
        bool IsComplete { get; set; }
        Guid ProponentId { get; set; }
        string Proponent { get; set; }
        Guid NotarysOfficeId { get; set; }
        string NotarysOffice { get; set; }
        DocumentType Type { get; set; }
        DateTimeOffset DateCreated { get; set; }
    }
    /// <summary>
    /// Any implementer must supply every summary member plus a settable signer list.
    /// </summary>
    public interface IDocumentModel: IDocumentSummary
    {
        List<SignerModel> Signers { get; set; }
    }
}
