/*
 * Lists notary office positions, each with a display description and a three-letter code.
 * Numbering starts at 1, so the value 0 names no position.
 */
using Melsano.DataAnnotations;
using System.ComponentModel;

namespace CyvoNex.Cadastro.Api
{
    public enum CargosCartorio
    {
        [Description("Tabelião")]
        [Code("TAB")] Tabeliao = 1,

        [Description("Substituto")]
        [Code("SUB")] Substituto = 2,

        [Description("Escrevente")]
        [Code("ESC")] Escrevente = 3,
    }
}
