namespace Melsano.Pki.Pdf {
	public enum PdfMarkRotation {
		D0 = 0,
		D90 = 90,
		/// <summary>
		/// Each step adds 90, giving 180 and 270 degrees.
		/// </summary>
		D180 = D90 + 90,
		D270 = D180 + 90,
		// Names other versions of the SDK give (angles counter-clockwise, as in PDF).
		None = D0,
		Degrees90CounterClockwise = D90,
		Clockwise90 = D270,
	}
}
