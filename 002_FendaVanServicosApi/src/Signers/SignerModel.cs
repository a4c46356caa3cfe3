/*
 * Stored signer view: Guid id, Name, Cpf, a HasSigned flag and a nullable Date.
 */
using System;

namespace FendaVan.Servicos.Api.Signers
{
    public class SignerModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Cpf { get; set; }
        public bool HasSigned { get; set; }
        public DateTimeOffset? Date { get; set; }
    }
}
