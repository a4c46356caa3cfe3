/*
 * Describes one validated signer: subject name and Cpf, issuer name, organization, the check
 * results, a nullable signing time and a BStampSignerModel.
 */
using FendaVan.Servicos.Api.Blockchain;
using System;

namespace FendaVan.Servicos.Api
{
    public class ValidationResponse
    {
        public string SubjectName { get; set; }
        public string SubjectCpf { get; set; }
        public string IssuerName { get; set; }
        public string Organization { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
        public DateTimeOffset? SigningTime { get; set; }
        public BStampSignerModel BStamp { get; set; }
    }
}
