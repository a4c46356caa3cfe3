/*
 * Minimal holder view with id and name.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class HolderSummary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
