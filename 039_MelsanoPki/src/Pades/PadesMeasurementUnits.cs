#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Unit in which positions and sizes of the visual are given.
	/// </summary>
	public enum PadesMeasurementUnits {
		Centimeters = 1,
		PdfPoints = 2,
		/// <summary>
		/// Millimetres (PDF marks).
		/// </summary>
		Millimeter = 3,
		/// <summary>
		/// Percentages of the enclosing rectangle: left, right and width of its width, top,
		/// bottom and height of its height (PDF marks).
		/// </summary>
		Percentage = 4,
		// Name other versions of the SDK give.
		Cm = Centimeters,
	}
}
