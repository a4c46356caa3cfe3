/*
 * Paper sizes numbered from 1; Custom is 0, the default value.
 */
namespace Melsano.Pki.Pades {
	public enum PaperSizes {
		Custom = 0,
		A0 = 1,
		A1 = 2,
		A2 = 3,
		A3 = 4,
		A4 = 5,
		A5 = 6,
		A6 = 7,
		A7 = 8,
		A8 = 9,
		Letter = 10,
		Legal = 11,
		Ledger = 12
	}
}
