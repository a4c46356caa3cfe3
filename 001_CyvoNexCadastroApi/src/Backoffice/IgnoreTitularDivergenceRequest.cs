/*
 * Carries a collection of notary office ids for the backoffice ignore-divergence request.
 */
using System;
using System.Collections.Generic;

namespace CyvoNex.Cadastro.Api.Backoffice
{
    public class IgnoreTitularDivergenceRequest
    {
        public IEnumerable<Guid> CartorioIds { get; set; }
    }
}
