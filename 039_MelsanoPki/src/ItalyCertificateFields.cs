using Melsano.Pki;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Pki
{
	/// <summary>
	/// Additional fields in Italian certificates.
	/// </summary>
	public partial class ItalyCertificateFields
	{
		private PKCertificate Certificate;
		private string SerialNumber;
		private LazyLoadedValue _FiscalCode;
		private LazyLoadedValue _IdCarta;
		private CertificateTypes _CertificateType;

		/// <summary>
		/// Types of Italian digital certificates
		/// </summary>
		public enum CertificateTypes : int
		{
			/// <summary>
			/// Certificate type is undefined
			/// </summary>
			Undefined = 0,

			/// <summary>
			/// Carta Nazionale dei Servizi (CNS).
			/// </summary>
			Cns,

			/// <summary>
			/// Firma Digitale.
			/// </summary>
			DigitalSignature
		}

		/// <summary>
		/// Creates a new instance from a certificate.
		/// </summary>
		/// <param name="certificate">PKCertificate.</param>
		public ItalyCertificateFields(PKCertificate certificate)
		{
			Certificate = certificate;

			// The subject serial number is read once at construction and is used only for
			// digital-signature certificates.
			this.SerialNumber = certificate.SubjectName.SerialNumber;

			// KeyUsage must match exactly; a certificate with any extra usage bit is Undefined.
			if (certificate.KeyUsage == KeyUsage.NonRepudiation)
			{
				setCertificateType(CertificateTypes.DigitalSignature);
			}

			else if (certificate.KeyUsage == (KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment))
			{
				setCertificateType(CertificateTypes.Cns);
			}

			else
			{
				setCertificateType(CertificateTypes.Undefined);
			}
		}

		/// <summary>
		/// Return CertificateTypes.
		/// </summary>
		public CertificateTypes CertificateType
		{
			get { return _CertificateType; }
		}

		private void setCertificateType(CertificateTypes CertificateType)
		{
			_CertificateType = CertificateType;
		}

		/// <summary>
		/// Any exception while reading is swallowed and returns null, so callers see null rather
		/// than a failure.
		/// </summary>
		private string getFiscalCode()
		{
			try
			{
				if (CertificateType == CertificateTypes.Undefined)
				{
					return null;
				}

				// Firma
				if (CertificateType == CertificateTypes.DigitalSignature)
				{
					// Expected format is '1:xxxxxxxxxxxxxxxx'
					if (SerialNumber == null || SerialNumber.Length < 4 || SerialNumber[2] != ':')
					{
						return null;
					}

					string value = SerialNumber.Substring(3);
					if (validateFiscalCodePattern(value))
					{
						return value;
					}
				}
				else
				{
					// CN = Cognome Nome/xxxxxxxxxxxxxxxx
					// Extracts the fiscal code only
					if ((Certificate.SubjectName.CommonName ?? string.Empty).Length >= 16)
					{
						string value = Certificate.SubjectName.CommonName.Substring(0, 16);

						if (validateFiscalCodePattern(value))
						{
							return value;
						}
					}
				}
			}
			catch
			{ }

			return null;
		}

		private string getIdCarta()
		{
			// The card identifier comes from the DN qualifier only for digital-signature
			// certificates.
			return (CertificateType == CertificateTypes.DigitalSignature) ? Certificate.SubjectName.DNQualifier : null;
		}

		private bool validateFiscalCodePattern(string arg)
		{
			// Normal case
			if (arg.Length == 16)
			{
				// According to http://www.agenziaentrate.gov.it/wps/content/Nsilib/Nsi/Schede+- Strumenti/Codice+fiscale/tabelle+is+cf/calcolo+e+controllo+del+omocodici1,+carattere+di+controllo
				return Regex.IsMatch(
						arg,
						"^[A-Z]{3}[A-Z]{3}[0-9]{2}[A-Z][0-9]{2}[A-Z][0-9]{3}[A-Z]$"
					);
			}

			return false;
		}
	}
}
