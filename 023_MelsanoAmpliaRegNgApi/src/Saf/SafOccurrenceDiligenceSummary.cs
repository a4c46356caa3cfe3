namespace Melsano.AmpliaRegNg.Api.Saf;

/// <summary>
/// Extends the entity summary with Result; null is neither OK nor failure.
/// </summary>
public class SafOccurrenceDiligenceSummary : SafEntitySummary
{
	public bool? Result { get; set; } // Resultado da diligencia para o tipo => true = OK, false = Falha
}
