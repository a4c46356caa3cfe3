/*
 * Exposes the fields of an ICP-Brasil certificate as read-only properties, each handing its parser
 * method to a per-field holder whose GetValue supplies the value. Some holders serve several
 * properties: the three RG properties read one tuple, the two OAB properties another, and the five
 * electoral properties one DadosEleitorais object.
 */
using System;

namespace Melsano.Pki {
	/// <summary>
	/// The fields of an ICP-Brasil certificate, each read on first use.
	/// </summary>
	public partial class IcpBrasilCertificateFields {

		public string CPF => cpfValue.GetValue(getCPF);

		public string CpfFormatted => cpfFormattedValue.GetValue(getCpfFormatted);

		public string Cnpj => cnpjValue.GetValue(getCnpj);

		public string CnpjFormatted => cnpjFormattedValue.GetValue(getCnpjFormatted);

		public string Responsavel => responsavelValue.GetValue(getResponsavel);

		public string CompanyName => companyNameValue.GetValue(getCompanyName);

		public DateTime? DateOfBirth => dateOfBirthValue.GetValue(getDateOfBirth);

		public CertificateTypes CertificateType => certificateTypeValue.GetValue(getCertificateType);

		/// <summary>
		/// RGNumero, RGEmissor and RGEmissorUF read Item1, Item2 and Item3 of the tuple in
		/// rgFieldsValue; when that tuple is null, all three give null.
		/// </summary>
		public string RGNumero => rgFieldsValue.GetValue(getRGFields)?.Item1;

		public string RGEmissor => rgFieldsValue.GetValue(getRGFields)?.Item2;

		public string RGEmissorUF => rgFieldsValue.GetValue(getRGFields)?.Item3;

		/// <summary>
		/// OabNumero and OabUF read Item1 and Item2 of the tuple in oabFieldsValue, and both give
		/// null when that tuple is null.
		/// </summary>
		public string OabNumero => oabFieldsValue.GetValue(getOabFields)?.Item1;

		public string OabUF => oabFieldsValue.GetValue(getOabFields)?.Item2;

		/// <summary>
		/// When dadosEleitorais is null, all five electoral properties give null.
		/// </summary>
		public string TituloEleitor => dadosEleitorais?.Titulo;

		public string ZonaEleitoral => dadosEleitorais?.ZonaEleitoral;

		public string SecaoEleitoral => dadosEleitorais?.SecaoEleitoral;

		public string MunicipioEleitoral => dadosEleitorais?.Municipio;

		public string UFEleitoral => dadosEleitorais?.UF;

		/// <summary>
		/// The NIS (PIS/PASEP) of the basic data: the 11 characters at offset 19, which getTitulo
		/// reads.
		/// </summary>
		public string NIS => nis.GetValue(getTitulo);

		/// <summary>
		/// The CEI (INSS registration, 12 digits).
		/// </summary>
		public string Cei => getINSS();

		public string RegistroIdentidadeCivil => registroIdentidadeCivil.GetValue(getRegistroIdentidadeCivil);

		public string Matricula => matricula.GetValue(getSigepe);

		/// <summary>
		/// The electoral properties above all go through this one property and its holder.
		/// </summary>
		private DadosEleitorais dadosEleitorais => dadosEleitoraisValue.GetValue(getDadosEleitorais);
	}
}
