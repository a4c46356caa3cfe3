/*
 * Shared fields of the validation requests. Each property is nullable or a reference, so an unset
 * field stays null, and the nested types come from RequestFields rather than ResponseFields.
 */
using System;

namespace Melsano.Datavalid.Api.Validation
{
    public class BaseValidationRequest
    {
        public string Nome { get; set; }
        public Sexo? Sexo { get; set; }
        public Nacionalidade? Nacionalidade { get; set; }
        public RequestFields.Filiacao Filiacao { get; set; }
        public RequestFields.Documento Documento { get; set; }
        public RequestFields.Endereco Endereco { get; set; }
        public RequestFields.Cnh Cnh { get; set; }
        public DateTime? DataNascimento { get; set; }
        public SituacaoCpf? SituacaoCpf { get; set; }

    }
}
