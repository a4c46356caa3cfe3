/*
 * Licence flags where each feature also sets the bits it builds on, so Pades is 1|2|4 = 7.
 */
namespace Melsano.Pki.Util.Licensing
{
	[System.Flags]
	internal enum Features
	{
		Certificate = (1 << 0),
		Cades = Certificate | (1 << 1),
		Pades = Cades | (1 << 2),
		Xml = Certificate | (1 << 3),
		Xades = Xml | Cades | (1 << 4),
		CertAuth = Certificate | (1 << 5),
		CA = Certificate | (1 << 6)
	}
}
