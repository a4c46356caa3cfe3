/*
 * Holds a stored phone entry with the same fields as CartorioTelefoneData plus a Guid Id that
 * identifies the entry.
 */
using System;
using System.Security;

namespace CyvoNex.Cadastro.Api.Cartorios
{
    public class CartorioTelefoneModel
    {
        public Guid Id { get; set; }

        public string Telefone { get; set; }

        public string Ramal { get; set; }

        public string Contato { get; set; }

        public TipoTelefone Tipo { get; set; }
    }
}
