/*
 * Identifies a municipality by its Guid, its name and its state (UF).
 */
using System;

namespace CyvoNex.Cadastro.Api.Cartorios
{
    public class MunicipioModel
    {
        public string Nome { get; set; }
        public Guid Id { get; set; }
        public UF Uf { get; set; }
    }
}
