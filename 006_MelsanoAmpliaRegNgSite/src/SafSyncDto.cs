/*
 * Copies the collections of a SAF sync or restore response into mutable List properties, so one
 * DTO shape carries either result. Both constructors map the same eight collections one to one.
 */
using System.Collections.Generic;
using System.Linq;
using Melsano.SafClient;

namespace Melsano.AmpliaRegNg.Site
{
    public class SafSyncDto
    {
        public List<TAutoridade> Autoridades { get; set; }
        public List<TTipoDeDocumento> TiposDeDocumentos { get; set; }
        public List<TCodinome> Codinomes { get; set; }
        public List<TTipoDeCaracteristica> TiposDeCaracteristicas { get; set; }
        public List<TOpcaoDeCaracteristica> OpcoesDeCaracteristicas { get; set; }
        public List<TDiligencia> Diligencias { get; set; }
        public List<TOrgaoEmissor> OrgaosEmissores { get; set; }
        public List<TNumeroOcorrencia> Ocorrencias { get; set; }

        /// <summary>
        /// Each ?.ToList() builds a new list from the response array. A missing array stays null
        /// instead of becoming an empty list, so readers see null rather than an empty list.
        /// </summary>
        public SafSyncDto(TRespostaSincroniza resposta)
        {
            Autoridades = resposta.autoridades?.ToList();
            TiposDeDocumentos = resposta.tiposDeDocumentos?.ToList();
            Codinomes = resposta.codinomes?.ToList();
            TiposDeCaracteristicas = resposta.tiposDeCaracteristicas?.ToList();
            OpcoesDeCaracteristicas = resposta.opcoesDeCaracteristicas?.ToList();
            Diligencias = resposta.diligencias?.ToList();
            OrgaosEmissores = resposta.orgaosEmissores?.ToList();
            Ocorrencias = resposta.ocorrencias?.ToList();
        }

        /// <summary>
        /// Same mapping as the sync constructor, so a change to one set of fields needs the same
        /// change here.
        /// </summary>
        public SafSyncDto(TRespostaRestaura resposta)
        {
            Autoridades = resposta.autoridades?.ToList();
            TiposDeDocumentos = resposta.tiposDeDocumentos?.ToList();
            Codinomes = resposta.codinomes?.ToList();
            TiposDeCaracteristicas = resposta.tiposDeCaracteristicas?.ToList();
            OpcoesDeCaracteristicas = resposta.opcoesDeCaracteristicas?.ToList();
            Diligencias = resposta.diligencias?.ToList();
            OrgaosEmissores = resposta.orgaosEmissores?.ToList();
            Ocorrencias = resposta.ocorrencias?.ToList();
        }
    }
}
