/*
 * Configuration holding a single switch for whether the suspect list feature is enabled.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class SuspectListConfig
{
    /// <summary>
    /// Indica se a Lista de Suspeitos está habilitada.
    /// </summary>
    public bool Enabled { get; set; }
}
