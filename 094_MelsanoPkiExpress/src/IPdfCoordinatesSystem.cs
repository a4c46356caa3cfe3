namespace Melsano.PkiExpress
{
	using Api = Melsano.TelreTo.Api;

	/// <summary>
	/// Page measurement units and optimization used to place visible signatures; a null unit leaves
	/// the choice to the consumer.
	/// </summary>
	public interface IPdfCoordinatesSystem
	{
		/// <summary>
		/// Measurement units of coordinates on PDF pages.
		/// </summary>
		Api.PadesSignature.PadesMeasurementUnits? MeasurementUnits { get; }

		/// <summary>
		/// Page optimization model.
		/// </summary>
		Api.PadesSignature.PadesPageOptimizationModel PageOptimization { get; }
	}
}
