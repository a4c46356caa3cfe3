using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Melsano.Pki;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.Pki.Issuer
{
	/// <summary>
	/// Base class for Subject Alternative Name (SAN) encoders in the ICP-Brasil standards.
	/// </summary>
	public abstract class IcpBrasilSanEncoding
	{
		/// <summary>
		/// Properties are stored as given; nothing is validated or normalized until an encoder's
		/// Encode runs.
		/// </summary>
		private string email;
		private string cpf;
		private string rg;
		private DateTime? dataNascimento;

		/// <summary>
		/// The normalized fields start empty so that an unset input still pads to an all-zero field
		/// of fixed width.
		/// </summary>
		private string cpfNormalized = string.Empty;
		private string socialIdNormalized = string.Empty;
		private string rgNormalized = string.Empty;
		private string dataNascimentoNormalized = string.Empty;

		private string socialId;

		private string rgEmissor;

		private string rgEmissorUf;

		/// <summary>
		/// Email address.
		/// </summary>
		public string Email
		{
			internal get { return email; }
			set
			{
				email = value;
			}
		}

		/// <summary>
		/// CPF number.
		/// </summary>
		public string Cpf
		{
			internal get { return cpf; }
			set
			{
				cpf = value;
			}
		}

		/// <summary>
		/// RG number.
		/// </summary>
		public string Rg
		{
			internal get { return rg; }
			set
			{
				rg = value;
			}
		}

		/// <summary>
		/// Date of birth.
		/// </summary>
		public DateTime? DataNascimento
		{
			internal get { return dataNascimento; }
			set
			{
				dataNascimento = value;
			}
		}

		/// <summary>
		/// Social ID (PIS/PASEP/NIT/CI).
		/// </summary>
		public string SocialId
		{
			internal get { return socialId; }
			set
			{
				socialId = value;
			}
		}

		/// <summary>
		/// RG's issuer.
		/// </summary>
		public string RgEmissor
		{
			internal get { return rgEmissor; }
			set
			{
				rgEmissor = value;
			}
		}

		/// <summary>
		/// State in which the RG was issued.
		/// </summary>
		public string RgEmissorUf
		{
			internal get { return rgEmissorUf; }
			set
			{
				rgEmissorUf = value;
			}
		}

		/// <summary>
		/// Protected constructor.
		/// </summary>
		protected IcpBrasilSanEncoding()
		{ }

		/// <summary>
		/// Normalize the parameters to fixed lengths (padding with zeros).
		/// </summary>
		protected void NormalizeParameters()
		{
			// Normalize CPF
			if (!string.IsNullOrEmpty(Cpf))
			{
				// Non-digits are stripped, so "123.456.789-09" becomes "12345678909"; the pad
				// below widens only and never truncates longer input.
				cpfNormalized = onlyNumbers(Cpf);
			}
			// CPF is fixed at 11 characters, so an unset CPF becomes eleven zeros.
			cpfNormalized = cpfNormalized.PadLeft(11, '0');

			// Normalize Social ID
			if (!string.IsNullOrEmpty(SocialId))
			{
				socialIdNormalized = onlyNumbers(SocialId);
			}
			socialIdNormalized = socialIdNormalized.PadLeft(11, '0');

			// Normalize RG
			if (!string.IsNullOrEmpty(Rg))
			{
				rgNormalized = onlyNumbers(Rg);
			}
			// RG is padded to 15 characters, e.g. "1234567" becomes "000000001234567".
			rgNormalized = rgNormalized.PadLeft(15, '0');

			// Normalize Date of Birth
			if (DataNascimento.HasValue)
			{
				// Date of birth is written day, month, year as 8 digits, e.g. 5 March 1980 becomes
				// "05031980".
				dataNascimentoNormalized = DataNascimento.Value.ToString("ddMMyyyy");
			}
			dataNascimentoNormalized = dataNascimentoNormalized.PadLeft(8, '0');
		}

		/// <summary>
		/// Creates an OtherName with the given OID and value.
		/// </summary>
		/// <param name="oid">Numeric identifier of the name.</param>
		/// <param name="value">Value that must be associated with the OID, as a string.</param>
		private static Asn1Encodable createOtherName(string oid, string value)
		{
			var vector = new Asn1EncodableVector();
			vector.Add(new DerObjectIdentifier(oid));

			vector.Add(new DerTaggedObject(true, 0, new DerOctetString(Encoding.ASCII.GetBytes(value))));

			return new DerSequence(vector);
		}

		/// <summary>
		/// Encodes the basic data to a string.
		/// </summary>
		private string encodeBasicData()
		{
			var result = new StringBuilder();
			result.Append(dataNascimentoNormalized);
			result.Append(cpfNormalized);
			result.Append(socialIdNormalized);
			result.Append(rgNormalized);

			// The issuer and its state are appended only if either is set; a null part
			// concatenates as empty, so "SSP" with "SP" appends "SSPSP".
			if (RgEmissor != null || RgEmissorUf != null)
			{
				result.Append((RgEmissor + RgEmissorUf));
			}

			return result.ToString();
		}

		private static string onlyNumbers(string value)
		{
			return Regex.Replace(value, @"\D", string.Empty);
		}

		/// <summary>
		/// Unlike onlyNumbers, letters are kept, so a CNPJ containing letters survives
		/// normalization.
		/// </summary>
		private static string onlyAlphaNummeric(string value)
		{
			return Regex.Replace(value, @"[^0-9a-zA-Z]+", string.Empty);
		}

		private static void checkEmail(string email)
		{
			if (!string.IsNullOrEmpty(email))
			{
				// The pattern ignores case, and the top-level part must be at least 2 letters.
				var regex = new Regex(@"^([a-z0-9_\-\.]+)@([a-z0-9_\-\.]+)\.([a-z]{2,})$", RegexOptions.IgnoreCase);
				
				// A null or empty email is accepted and skipped, matching the encoders, which omit
				// the Rfc822Name in that case.
				if (!regex.Match(email).Success || !DerIA5String.IsIA5String(email))
				{
					throw new ArgumentException("Invalid email address: " + email);
				}
			}
		}

		/// <summary>
		/// Encoder for SAN inside ICP-Brasil certificates to applications.
		/// </summary>
		public class Aplicacao : IcpBrasilSanEncoding, ISanEncoding
		{
			private string nomeEmpresarial;
			private string cnpj;
			private string cnpjNormalized = string.Empty;
			private string nomeEmpresarialNormalized = string.Empty;
			private string nomeResponsavel;
			private string nomeResponsavelNormalized = string.Empty;

			/// <summary>
			/// Company name.
			/// </summary>
			public string NomeEmpresarial
			{
				internal get { return nomeEmpresarial; }
				set
				{
					nomeEmpresarial = value;
				}
			}

			/// <summary>
			/// CNPJ number.
			/// </summary>
			public string Cnpj
			{
				internal get { return cnpj; }
				set
				{
					cnpj = value;
				}
			}

			/// <summary>
			/// Responsible person's name.
			/// </summary>
			public string NomeResponsavel
			{
				internal get { return nomeResponsavel; }
				set
				{
					nomeResponsavel = value;
				}
			}

			/// <summary>
			/// Hides the base NormalizeParameters by name; the base step runs first so basic data
			/// is ready for encodeBasicData.
			/// </summary>
			private void normalizeParameters()
			{
				// Unlike the other encoders, this one never checks or encodes Email.
				NormalizeParameters();

				// Normalize CNPJ
				if (!string.IsNullOrEmpty(Cnpj))
				{
					// CNPJ keeps letters and digits and is padded to 14 characters.
					cnpjNormalized = onlyAlphaNummeric(Cnpj);
				}
				cnpjNormalized = cnpjNormalized.PadLeft(14, '0');

				// Normalize NomeEmpresarial
				if (!string.IsNullOrEmpty(NomeEmpresarial))
				{
					// Names are copied unchanged with no padding; if unset they stay empty and are
					// still encoded as empty OtherNames.
					nomeEmpresarialNormalized = NomeEmpresarial;
				}

				// Normalize NomeResponsavel
				if (!string.IsNullOrEmpty(NomeResponsavel))
				{
					nomeResponsavelNormalized = NomeResponsavel;
				}
			}

			/// <summary>
			/// Encodes the instance to an encoded SAN.
			/// </summary>
			public byte[] Encode()
			{
				// Normalization must precede encoding, since the OtherNames read the normalized
				// fields.
				normalizeParameters();

				var vector = new Asn1EncodableVector();
				// COMPANY NAME

				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNomeEmpresarial, nomeEmpresarialNormalized)
					)
				);

				// CNPJ
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNumeroCNPJ, cnpjNormalized)))
						;

				// RESPONSIBLE PERSON NAME
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNomeResponsavel, nomeResponsavelNormalized)
					)
				);

				// BASIC DATA
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaDadosResponsavel, encodeBasicData())
					)
				);

				return new DerSequence(vector).GetDerEncoded();
			}
		}

		/// <summary>
		/// Encoder for SAN inside ICP-Brasil certificates to individuals.
		/// </summary>
		public class PessoaFisica : IcpBrasilSanEncoding, ISanEncoding
		{
			private string nomeSocial;
			private string inss;
			private string inssNormalized = string.Empty;
			private string tituloEleitor;
			private string zonaEleitoral;
			private string secaoEleitoral;
			private string municipioEleitor;
			private string tituloEleitorNormalized = string.Empty;
			private string zonaEleitoralNormalized = string.Empty;
			private string secaoEleitoralNormalized = string.Empty;
			private string ufEleitor;

			/// <summary>
			/// Social name.
			/// </summary>
			public string NomeSocial
			{
				internal get { return nomeSocial; }
				set
				{
					nomeSocial = value;
				}
			}

			/// <summary>
			/// INSS number.
			/// </summary>
			public string Inss
			{
				internal get { return inss; }
				set
				{
					inss = value;
				}
			}

			/// <summary>
			/// Voter's registration number.
			/// </summary>
			public string TituloEleitor
			{
				internal get { return tituloEleitor; }
				set
				{
					tituloEleitor = value;
				}
			}

			/// <summary>
			/// Voter's zone.
			/// </summary>
			public string ZonaEleitoral
			{
				internal get { return zonaEleitoral; }
				set
				{
					zonaEleitoral = value;
				}
			}

			/// <summary>
			/// Voter's district.
			/// </summary>
			public string SecaoEleitoral
			{
				internal get { return secaoEleitoral; }
				set
				{
					secaoEleitoral = value;
				}
			}

			/// <summary>
			/// Voter's municipality.
			/// </summary>
			public string MunicipioEleitor
			{
				internal get { return municipioEleitor; }
				set
				{
					municipioEleitor = value;
				}
			}

			/// <summary>
			/// Voter's state.
			/// </summary>
			public string UfEleitor
			{
				internal get { return ufEleitor; }
				set
				{
					ufEleitor = value;
				}
			}

			private string encodeINSS()
			{
				return inssNormalized;
			}

			private string encodeVotingData()
			{
				var result = new StringBuilder();
				result.Append(tituloEleitorNormalized);
				result.Append(zonaEleitoralNormalized);
				result.Append(secaoEleitoralNormalized);

				if (MunicipioEleitor != null || UfEleitor != null)
				{
					result.Append((MunicipioEleitor + UfEleitor));
				}

				// Voting data is 12 + 3 + 4 = 19 fixed characters, leaving 22 for municipality
				// plus state; a longer total throws.
				if (result.Length > 41)
				{
					throw new ArgumentException("IN71 - Field length of voting data is greater than MaximumLength of 41: " + result.ToString());
				}

				return result.ToString();
			}

			private void normalizeParameters()
			{
				NormalizeParameters();

				// Normalize INSS
				if (!string.IsNullOrEmpty(Inss))
				{
					// INSS is taken as given, without stripping non-digits, then padded to 12.
					inssNormalized = Inss;
				}
				inssNormalized = inssNormalized.PadLeft(12, '0');

				// Normalize TituloEleitor
				if (!string.IsNullOrEmpty(TituloEleitor))
				{
					tituloEleitorNormalized = onlyNumbers(TituloEleitor);
				}
				tituloEleitorNormalized = tituloEleitorNormalized.PadLeft(12, '0');

				// Normalize ZonaEleitoral
				if (!string.IsNullOrEmpty(ZonaEleitoral))
				{
					// Zone and section are not stripped of non-digits and are padded to 3 and 4;
					// longer values widen the voting data.
					zonaEleitoralNormalized = ZonaEleitoral;
				}
				zonaEleitoralNormalized = zonaEleitoralNormalized.PadLeft(3, '0');

				// Normalize SecaoEleitoral
				if (!string.IsNullOrEmpty(SecaoEleitoral))
				{
					secaoEleitoralNormalized = SecaoEleitoral;
				}
				secaoEleitoralNormalized = secaoEleitoralNormalized.PadLeft(4, '0');

				// Check email
				checkEmail(Email);
			}

			/// <summary>
			/// Encodes the instance to an encoded SAN.
			/// </summary>
			public byte[] Encode()
			{
				normalizeParameters();

				var vector = new Asn1EncodableVector();

				// BASIC DATA
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaFisicaDadosBasicos, encodeBasicData())
					)
				);

				// INSS DATA
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaFisicaNumeroINSS, encodeINSS())
					)
				);

				// VOTING DATA
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaFisicaDadosEleitorais, encodeVotingData())
					)
				);

				// SOCIAL NAME
				if (!string.IsNullOrEmpty(NomeSocial))
				{
					vector.Add(
						new Org.BouncyCastle.Asn1.X509.GeneralName(
							Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
							createOtherName(Oids.IcpBrasil.SanNomeSocial, nomeSocial)
						)
					);
				}

				// EMAIL
				if (!string.IsNullOrEmpty(Email))
				{
					vector.Add(
						new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.Rfc822Name, new DerIA5String(Email))
					);
				}

				return new DerSequence(vector).GetDerEncoded();
			}
		}

		/// <summary>
		/// Encoder for SAN inside ICP-Brasil certificates to legal entities.
		/// </summary>
		public class PessoaJuridica : IcpBrasilSanEncoding, ISanEncoding
		{
			private string nomeResponsavel;
			private string cnpj;
			private string inss;
			private string inssNormalized = string.Empty;
			private string cnpjNormalized = string.Empty;
			private string nomeResponsavelNormalized = string.Empty;

			/// <summary>
			/// Responsible person's name.
			/// </summary>
			public string NomeResponsavel
			{
				internal get { return nomeResponsavel; }
				set
				{
					nomeResponsavel = value;
				}
			}

			/// <summary>
			/// CNPJ number.
			/// </summary>
			public string Cnpj
			{
				internal get { return cnpj; }
				set
				{
					cnpj = value;
				}
			}

			/// <summary>
			/// INSS number.
			/// </summary>
			public string Inss
			{
				internal get { return inss; }
				set
				{
					inss = value;
				}
			}

			/// <summary>
			/// Same order as the other encoders: base normalization first, then the fields of this
			/// class, then the email check.
			/// </summary>
			private void normalizeParameters()
			{
				NormalizeParameters();

				// Normalize INSS
				if (!string.IsNullOrEmpty(Inss))
				{
					inssNormalized = Inss;
				}
				inssNormalized = inssNormalized.PadLeft(12, '0');

				// Normalize CNPJ
				if (!string.IsNullOrEmpty(Cnpj))
				{
					cnpjNormalized = onlyAlphaNummeric(Cnpj);
				}
				cnpjNormalized = cnpjNormalized.PadLeft(14, '0');

				// Normalize NomeResponsavel
				if (!string.IsNullOrEmpty(NomeResponsavel))
				{
					nomeResponsavelNormalized = NomeResponsavel;
				}

				checkEmail(Email);
			}

			/// <summary>
			/// Encodes the instance to an encoded SAN.
			/// </summary>
			public byte[] Encode()
			{
				normalizeParameters();

				var vector = new Asn1EncodableVector();

				// BASIC DATA
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaDadosResponsavel, encodeBasicData())
					)
				);

				// RESPONSIBLE PERSON NAME
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNomeResponsavel, nomeResponsavelNormalized)
					)
				);

				// CNPJ
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNumeroCNPJ, cnpjNormalized)
					)
				);

				// INSS
				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNumeroINSS, inssNormalized)
					)
				);

				// EMAIL
				if (!string.IsNullOrEmpty(Email))
				{
					vector.Add(
						new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.Rfc822Name, new DerIA5String(Email))
					);
				}

				return new DerSequence(vector).GetDerEncoded();
			}
		}

		/// <summary>
		/// Encoder for SAN inside ICP-Brasil certificates used for issuing electronic seals.
		/// </summary>
		public class SeloEletronico : ISanEncoding
		{
			private string cnpj;
			private string email;

			/// <summary>
			/// CNPJ of the manager responsible for the electronic seal.
			/// </summary>
			public string Cnpj
			{
				internal get { return cnpj; }
				set
				{
					cnpj = value;
				}
			}

			/// <summary>
			/// Email of the manager responsible for the electronic seal.
			/// </summary>
			public string Email
			{
				internal get { return email; }
				set
				{
					email = value;
				}
			}

			/// <summary>
			/// Encodes the instance to an encoded SAN.
			/// </summary>
			public byte[] Encode()
			{ 
				// Normalize CNPJ
				string cnpjNormalized = string.Empty;
				if (!string.IsNullOrEmpty(Cnpj))
				{
					// An unset CNPJ still yields an OtherName of fourteen zeros.
					cnpjNormalized = onlyAlphaNummeric(Cnpj);
				}
				cnpjNormalized = cnpjNormalized.PadLeft(14, '0');

				// Email is checked before the sequence is built, so an invalid address throws
				// before any encoding.
				checkEmail(Email);

				var vector = new Asn1EncodableVector();

				vector.Add(
					new Org.BouncyCastle.Asn1.X509.GeneralName(
						Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
						createOtherName(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNumeroCNPJ, cnpjNormalized)
					)
				);

				if (!string.IsNullOrEmpty(Email))
				{
					vector.Add(
						new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.Rfc822Name, new DerIA5String(Email))
					);
				}

				return new DerSequence(vector).GetDerEncoded();
			}
		}
	}
}
