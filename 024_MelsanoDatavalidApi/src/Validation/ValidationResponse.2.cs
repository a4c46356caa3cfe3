/*
 * Top-level comparison result. The scalar fields are bool? matches, Filiacao and Cnh are qualified
 * as ResponseFields types, and Documento and Endereco also resolve to ResponseFields through the
 * using directive, not to the request types.
 */
using Melsano.Datavalid.Api.Validation.ResponseFields;

namespace Melsano.Datavalid.Api.Validation
{
    public class ValidationResponse
    {
        public bool? Nome { get; set; }
        public bool? Sexo { get; set; }
        public bool? Nacionalidade { get; set; }
        public ResponseFields.Filiacao Filiacao { get; set; }
        public ResponseFields.Cnh Cnh { get; set; }
        public Documento Documento { get; set; }
        public Endereco Endereco { get; set; }
        /// <summary>
        /// CpfDisponivel is the only non-nullable bool here, so it reads false when it is never
        /// set.
        /// </summary>
        public bool CpfDisponivel { get; set; }
        public float? NomeSimilaridade { get; set; }
        public bool? DataNascimento { get; set; }
        public bool? SituacaoCpf { get; set; }
        public BiometriaFacial BiometriaFace { get; set;  }
        public BiometriaDigital BiometriaDigital { get; set; }

    }
}
