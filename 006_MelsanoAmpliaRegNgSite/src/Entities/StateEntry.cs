using System.ComponentModel.DataAnnotations;

using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// Entrada de controle de estado (log)
///
/// Usado para verificar se algum job já foi executado
/// </summary>
public class StateEntry {
	/// <summary>
	/// Key is the primary key, so each job key can be recorded only once.
	/// </summary>
	[Key]
	[MaxLength(100)]
	public string Key { get; set; }

	[MaxLength(255)]
	public string Value { get; set; }
}
