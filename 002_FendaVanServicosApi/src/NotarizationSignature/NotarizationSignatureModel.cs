/*
 * One signer's entry in a notarization: name, CPF, email, birth date, status and signature field
 * name.
 */
using System;

namespace FendaVan.Servicos.Api.NotarizationSignature
{
    public class NotarizationSignatureModel
    {
        public Guid Id { get; set; }
        public string SignerName { get; set; }
        public string SignerCpf { get; set; }
        public string SignerEmailAddress { get; set; }
        /// <summary>
        /// Birth date is a nullable DateTime without offset, unlike the DateTimeOffset dates used
        /// elsewhere.
        /// </summary>
        public DateTime? SignerDateOfBirth { get; set; }
        public NotarizationSignatureStatus Status { get; set; }
        public string SignatureFieldName { get; set; }
    }


}
