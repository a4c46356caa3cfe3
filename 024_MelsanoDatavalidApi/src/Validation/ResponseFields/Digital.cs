/*
 * All three members are non-nullable, so an unset result reads as PolegarDireito, Baixissima and
 * 0.
 */
namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    public class Digital
    {
        public Posicao Posicao { get; set; }
        public Probabilidade Probabilidade { get; set; }
        public float Similaridade { get; set; }
    }
}
