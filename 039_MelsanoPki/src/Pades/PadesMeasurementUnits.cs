#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Unit in which positions and sizes of the visual are given.
	/// </summary>
	public enum PadesMeasurementUnits {
		Centimeters = 1,
		PdfPoints = 2,
		// Name other versions of the SDK give.
		Cm = Centimeters,
	}
}
