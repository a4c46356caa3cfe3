namespace Melsano.Pki.Pades {
	/// <summary>
	/// Base class for positioning of visual signatures
	/// </summary>
	public abstract class PadesVisualPositioning {

		/// <summary>
		/// Gets or sets the page the signature will be applied to
		/// </summary>
		public int PageNumber { get; set; }

		/// <summary>
		/// Gets or sets the measurement unit of all dimensions
		/// </summary>
		public PadesMeasurementUnits MeasurementUnits { get; set; }

		/// <summary>
		/// Gets or sets the page optimization for the autopositioned signature
		/// </summary>
		public PadesPageOptimization PageOptimization { get; set; }

	}
}
