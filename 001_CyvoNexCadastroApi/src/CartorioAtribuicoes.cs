/*
 * Enumerates notary office duties numbered explicitly from 1 to 7. Only some members carry a
 * Description attribute, and the rest carry none.
 */
using System.ComponentModel;

namespace CyvoNex.Cadastro.Api
{
    public enum CartorioAtribuicoes
    {
        Notas = 1,
        Civil = 2,
        [Description("Imóveis")] Imoveis = 3,
        Protesto = 4,
        [Description("Títulos e Documentos")] TitulosDocumentos = 5,
        [Description("Desconhecido")] Desconhecido = 6,
        Outros = 7,
    }
}
