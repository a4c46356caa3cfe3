namespace Melsano.PkiExpress
{
	using Melsano.Pki.Pades;
	using Melsano.WebPki.CommonApi;

	/// <summary>
	/// Page measurement units and optimization used to place visible signatures; a null unit leaves
	/// the choice to the consumer.
	/// </summary>
	public interface IPdfCoordinatesSystem
	{
		/// <summary>
		/// Measurement units of coordinates on PDF pages.
		/// </summary>
		PadesMeasurementUnits? MeasurementUnits { get; }

		/// <summary>
		/// Page optimization model.
		/// </summary>
		PadesPageOptimizationModel PageOptimization { get; }
	}
}
