/*
 * Turns ICP-Brasil (Brazilian PKI) certificate orders into subject names and SAN data, and reads
 * such data back out of issued certificates. ValidateOrder checks the CPF, CNPJ, phone, email and
 * template rules, and stores the CPF and CNPJ in their normalized form. Then FormatPKCertificate
 * builds the subject through GenerateSubjectNameModel and FormatCommonName, and the SAN through
 * GenerateSan. NormalizeName and AllowedSpecialCharacters share the character cleaning between
 * these steps. Throughout, a non-empty Cnpj marks a company (PJ) order and an empty one a person
 * (PF) order. FillFromCertificateAsync fills only the blanks from an existing certificate, while
 * DecodePKCertificate builds new parameters from it.
 */
using Melsano.Spa.Engine;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using NameModel = Melsano.Pki.Issuer.NameModel;
namespace Melsano.Amplia.Site.CertificateFormatting
{
	/// <summary>
	/// Subclasses supply the concrete parameter types and can override the virtual steps to change
	/// the common name, subject or SAN.
	/// </summary>
	public abstract class PkiBrazilBaseCertificateFormatter<TCertificateParameters, TTemplateParameters> :
		BaseCertificateFormatter<TCertificateParameters, TTemplateParameters>
		where TCertificateParameters: PkiBrazilCertificateParameters
		where TTemplateParameters: PkiBrazilTemplateParameters
	{
		private const string PkiBrazilCertificatePoliciesOid = "2.16.76.1.2"; //ICP-Brasil CertificatePolicies
		protected readonly Microsoft.Extensions.Logging.ILogger Logger;
		/// <summary>
		/// Used only in ValidateOrder, to replace a given phone number with its parsed form.
		/// </summary>
		private readonly IPhoneNumberHandler phoneNumberHandler;

		public PkiBrazilBaseCertificateFormatter(
			Microsoft.Extensions.Logging.ILogger logger,
			IPhoneNumberHandler phoneNumberHandler
			)
			: base()
		{
			this.Logger = logger;
			this.phoneNumberHandler = phoneNumberHandler;
		}

		/// <summary>
		/// Copies a certificate value only when the parameter is empty and the certificate value is
		/// not, so values the user typed are kept. OAB and RG are copied as groups, decided by
		/// whether their number is present. Nis and Cei are the exception: they are overwritten
		/// every time, even with a null value from the certificate.
		/// </summary>
		protected override void FillFromCertificateAsync(TCertificateParameters certParams, PKCertificate certificate)
		{
			if (String.IsNullOrEmpty(certParams.Name))
			{
				if (!String.IsNullOrEmpty(certificate.PkiBrazil.Responsavel))
				{
					certParams.Name = certificate.PkiBrazil.Responsavel;
				}
			}

			if (String.IsNullOrEmpty(certParams.EmailAddress))
			{
				if (!String.IsNullOrEmpty(certificate.EmailAddress))
				{
					certParams.EmailAddress = certificate.EmailAddress;
				}
			}

			if (String.IsNullOrEmpty(certParams.Cpf))
			{
				if (!String.IsNullOrEmpty(certificate.PkiBrazil.CPF))
				{
					certParams.Cpf = certificate.PkiBrazil.CPF;
				}
			}

			if (String.IsNullOrEmpty(certParams.Cnpj))
			{
				if (!String.IsNullOrEmpty(certificate.PkiBrazil.Cnpj))
				{
					certParams.Cnpj = certificate.PkiBrazil.Cnpj;
				}
			}

			if (String.IsNullOrEmpty(certParams.CompanyName))
			{
				if (!String.IsNullOrEmpty(certificate.PkiBrazil.CompanyName))
				{
					certParams.CompanyName = certificate.PkiBrazil.CompanyName;
				}
			}

			if (!certParams.BirthDate.HasValue)
			{
				if (certificate.PkiBrazil.DateOfBirth.HasValue)
				{
					certParams.BirthDate = certificate.PkiBrazil.DateOfBirth;
				}
			}

			if (String.IsNullOrEmpty(certParams.OabNumero))
			{
				if (!String.IsNullOrEmpty(certificate.PkiBrazil.OabNumero))
				{
					certParams.OabNumero = certificate.PkiBrazil.OabNumero;
					// The UF goes with the number as a pair, even when the certificate's UF is
					// itself empty.
					certParams.OabUF = certificate.PkiBrazil.OabUF;
				}
			}

			if (String.IsNullOrEmpty(certParams.RGNumero))
			{
				if (!String.IsNullOrEmpty(certificate.PkiBrazil.RGNumero))
				{
					certParams.RGNumero = certificate.PkiBrazil.RGNumero;
					certParams.RGEmissor = certificate.PkiBrazil.RGEmissor;
					certParams.RGEmissorUF = certificate.PkiBrazil.RGEmissorUF;
				}
			}

			// NIS and INSS cannot be overridden by user
			certParams.Nis = certificate.PkiBrazil.NIS;
			certParams.Cei = certificate.PkiBrazil.Cei;
		}

		/// <summary>
		/// The subject and the SAN are built from the same certParams, so any change made while
		/// building the subject is visible to GenerateSan.
		/// </summary>
		protected override void FormatPKCertificate(PKCertificateGenerator certGen, TCertificateParameters certParams, TTemplateParameters templateParams, KeyMedia? keyMedia)
		{
			//Subject
			var nameModel = GenerateSubjectNameModel(certParams, templateParams);

			//Uses only a subset of the user's name, so there wont be invalid chars, or accents
			certGen.SubjectName = NameGenerator.GenerateFromModel(nameModel, NameGeneratorTypePolicies.SMimeSubjectDN);

			//SAN
			certGen.SanFields = GenerateSan(certParams, templateParams);
		}

		protected virtual NameModel GenerateSubjectNameModel(TCertificateParameters certParams, TTemplateParameters templateParams)
		{
			NameModel nameModel = new NameModel();
			nameModel.CommonName = FormatCommonName(certParams, templateParams);
			// Order values win over template values; templateParams may be null (immediate API
			// issue), in which case the fallback yields null.
			nameModel.OrganizationalUnit = certParams.OrganizationalUnits?.Any() == true ? certParams.OrganizationalUnits : templateParams?.OrganizationalUnits;
			nameModel.Organization = !String.IsNullOrEmpty(certParams.Organization) ? certParams.Organization : templateParams?.Organization;
			nameModel.Country = !String.IsNullOrEmpty(certParams.Country) ? certParams.Country : templateParams?.Country;
			// Locality and state have no template fallback and are cleaned without uppercasing,
			// e.g. " São  Paulo" becomes "Sao  Paulo".
			nameModel.Locality = !String.IsNullOrEmpty(certParams.Locality) ? NormalizeName(certParams.Locality, uppercase: false) : null;
			nameModel.StateName = !String.IsNullOrEmpty(certParams.StateName) ? NormalizeName(certParams.StateName, uppercase: false) : null;

			return nameModel;
		}

		protected virtual string FormatCommonName(TCertificateParameters certParams, TTemplateParameters templateParams)
		{
			// The PJ/PF choice follows the Cnpj alone: Cnpj "11222333000181" with CompanyName
			// "Acme Ltda" gives name "Acme Ltda" and identifier "11222333000181"; without a Cnpj,
			// Name and Cpf are used.
			var name = !String.IsNullOrEmpty(certParams.Cnpj) ? certParams.CompanyName : certParams.Name;
			var identifier = !String.IsNullOrEmpty(certParams.Cnpj) ? certParams.Cnpj : certParams.Cpf;

			//normalize the name prior to concatenating anything
			var result = name.Trim();

			//Uppercase and remove accents from the name?
			if (certParams.NormalizeCommonName ?? templateParams?.NormalizeCommonName ?? true)
			{
				// Order setting first, then template, then true by default, so normalization is on
				// unless something turns it off.
				result = NormalizeName(result, uppercase: true);
			}

			//add the identifier to the CommonName?
			if (certParams.AppendIdentifierToCommonName ?? templateParams?.AppendIdentifierToCommonName ?? false)
			{
				// Appended after normalization, so the identifier is never filtered; e.g. "ACME
				// LTDA" becomes "ACME LTDA:11222333000181". Off by default.
				result = result + ":" + identifier;
			}

			return result;
		}

		/// <summary>
		/// Steps run trim, strip diacritics, optionally uppercase, map each whitespace char to one
		/// space (runs are not collapsed), then drop every char that is not a letter, a digit or in
		/// AllowedSpecialCharacters. For example, "Ação\tX_1" with uppercase gives "ACAO X1".
		/// Char.IsLetterOrDigit also keeps non-Latin letters.
		/// </summary>
		protected virtual string NormalizeName(string s, bool uppercase = true)
		{
			s = s.Trim();
			s = s.RemoveDiacritics();

			if (uppercase)
			{
				s = s.ToUpper();
			}

			//Replace all whitespaces with a simple space
			s = Regex.Replace(s, @"\s", " ");

			//Remove all invalid characters
			s = new string(s.Where(c => Char.IsLetterOrDigit(c) || AllowedSpecialCharacters.Contains(c)).ToArray());

			return s;
		}

		/// <summary>
		/// Only PJ SANs carry the CNPJ and the responsible person's name. That name is always
		/// uppercased and normalized, whatever NormalizeCommonName says. OAB data is not written to
		/// either form.
		/// </summary>
		protected virtual ISanEncoding GenerateSan(TCertificateParameters certParams, TTemplateParameters templateParams)
		{
			if (!String.IsNullOrEmpty(certParams.Cnpj)) // PJ
			{
				var pjSan = new IcpBrasilSanEncoding.PessoaJuridica();
				pjSan.Cpf = certParams.Cpf;
				pjSan.Cnpj = certParams.Cnpj;
				//performs the uppercasing and removal of diacritics and invalid characters
				pjSan.NomeResponsavel = NormalizeName(certParams.Name, uppercase: true);
				pjSan.DataNascimento = certParams.BirthDate;
				pjSan.Email = certParams.EmailAddress;
				pjSan.Rg = certParams.RGNumero;
				pjSan.RgEmissor = certParams.RGEmissor;
				pjSan.RgEmissorUf = certParams.RGEmissorUF;
				pjSan.SocialId = certParams.Nis;
				pjSan.Inss = certParams.Cei;
				return pjSan;
			}
			else // PF
			{
				var pfSan = new IcpBrasilSanEncoding.PessoaFisica();
				pfSan.Cpf = certParams.Cpf;
				pfSan.DataNascimento = certParams.BirthDate;
				pfSan.Email = certParams.EmailAddress;
				pfSan.Rg = certParams.RGNumero;
				pfSan.RgEmissor = certParams.RGEmissor;
				pfSan.RgEmissorUf = certParams.RGEmissorUF;
				pfSan.SocialId = certParams.Nis;
				pfSan.Inss = certParams.Cei;
				return pfSan;
			}
		}

		//this method shouldnt throw exceptions (unless extremely severe ones)
		protected override CertificateCommonParameters GetCommonParametersAsync(TCertificateParameters certParams, TTemplateParameters templateParams)
		{
			// Alias, type, identifier and display name all switch on Cnpj, e.g. "Acme Ltda
			// (formatted CNPJ)" with type "e-CNPJ". For PF orders the Cnpj and CompanyName
			// keywords are simply empty or null entries.
			var result = new CertificateCommonParameters()
			{
				Alias = !String.IsNullOrEmpty(certParams.Cnpj) ?
				  $"{certParams.CompanyName} ({Util.FormatCnpj(certParams.Cnpj)})" :
				  $"{certParams.Name} ({Util.FormatCpf(certParams.Cpf)})",

				CertificateType = !String.IsNullOrEmpty(certParams.Cnpj) ? "e-CNPJ" : "e-CPF",

				SubjectIdentifier = !String.IsNullOrEmpty(certParams.Cnpj) ? certParams.Cnpj : certParams.Cpf,

				SubjectDisplayName = !String.IsNullOrEmpty(certParams.Cnpj) ? certParams.CompanyName : certParams.Name,

				EmailAddress = certParams.EmailAddress,

				// keywords for text search
				Keywords = new[]
				{
					certParams.Name,
					certParams.Cpf,
					certParams.EmailAddress,

					certParams.Cnpj,
					certParams.CompanyName,
				},

				PhoneNumber = certParams.PhoneNumber
			};

			return result;
		}

		/// <summary>
		/// Each differing field adds one EntityChange holding the current value, then the new one;
		/// an empty result means the templates match on every field checked.
		/// </summary>
		protected override List<EntityChange> CompareTemplates(TTemplateParameters currentParameters, TTemplateParameters newParameters)
		{
			var result = new List<EntityChange>();

			if (newParameters.Country != currentParameters.Country)
			{
				result.Add(new EntityChange(nameof(newParameters.Country), currentParameters.Country, newParameters.Country));
			}
			if (newParameters.Organization != currentParameters.Organization)
			{
				result.Add(new EntityChange(nameof(newParameters.Organization), currentParameters.Organization, newParameters.Organization));
			}

			// OU lists are compared as joined strings, so a null list and an empty list count as
			// equal, and order matters.
			var currentOrgUnits = String.Join(", ", currentParameters.OrganizationalUnits ?? new List<string>());
			var newOrgUnits = String.Join(", ", newParameters.OrganizationalUnits ?? new List<string>());

			if (newOrgUnits != currentOrgUnits)
			{
				result.Add(new EntityChange(nameof(newParameters.OrganizationalUnits), currentOrgUnits, newOrgUnits));
			}
			if (newParameters.AllowCustomCountry != currentParameters.AllowCustomCountry)
			{
				result.Add(new EntityChange(nameof(newParameters.AllowCustomCountry), currentParameters.AllowCustomCountry, newParameters.AllowCustomCountry));
			}
			if (newParameters.AllowCustomOrganization != currentParameters.AllowCustomOrganization)
			{
				result.Add(new EntityChange(nameof(newParameters.AllowCustomOrganization), currentParameters.AllowCustomOrganization, newParameters.AllowCustomOrganization));
			}
			if (newParameters.AllowCustomOrganizationalUnits != currentParameters.AllowCustomOrganizationalUnits)
			{
				result.Add(new EntityChange(nameof(newParameters.AllowCustomOrganizationalUnits), currentParameters.AllowCustomOrganizationalUnits, newParameters.AllowCustomOrganizationalUnits));
			}
			if (newParameters.AppendIdentifierToCommonName != currentParameters.AppendIdentifierToCommonName)
			{
				result.Add(new EntityChange(nameof(newParameters.AppendIdentifierToCommonName), currentParameters.AppendIdentifierToCommonName, newParameters.AppendIdentifierToCommonName));
			}
			if (newParameters.NormalizeCommonName != currentParameters.NormalizeCommonName)
			{
				result.Add(new EntityChange(nameof(newParameters.NormalizeCommonName), currentParameters.NormalizeCommonName, newParameters.NormalizeCommonName));
			}

			return result;
		}

		/// <summary>
		/// Validates, then normalizes the same instance in place and returns it. Any failure throws
		/// an ApiException with a specific error code, and the first failing check wins.
		/// </summary>
		protected override TCertificateParameters ValidateOrder(TCertificateParameters certParams, TTemplateParameters templateParams)
		{
			//Validate CPF/CNPJ
			if (!Util.IsValidCpf(certParams.Cpf))
			{
				// A valid CPF is required for every order, PJ included, since the PJ SAN also
				// carries the responsible person's CPF.
				throw new ApiException(ErrorCodes.InvalidCpf, $"Invalid CPF: {certParams.Cpf}");
			}

			// Normalized only after validation, so the check sees the raw input and later steps
			// get the normalized form.
			certParams.Cpf = Util.RemovePunctuation(certParams.Cpf);

            //only one of [CNPJ,CompanyName] can be informed
			var hasCnpj = !String.IsNullOrEmpty(certParams.Cnpj);
			var hasCompanyName = !String.IsNullOrEmpty(certParams.CompanyName);
			// True when exactly one of the two is filled; both filled (PJ) or neither (PF) passes.
			if (hasCnpj != hasCompanyName)
			{
				throw new ApiException(ErrorCodes.InvalidCpfCnpj, $"An order can either have both CNPJ and CompanyName filled or neither, but not only one of them");
			}

			if (hasCnpj)
			{
				if (!Util.IsValidCnpj(certParams.Cnpj))
				{
					throw new ApiException(ErrorCodes.InvalidCnpj, $"Invalid CNPJ: {certParams.Cnpj}");
				}
				certParams.Cnpj = Util.RemovePunctuation(certParams.Cnpj);
			}

			//Parse the phone number if there is one
			if (!String.IsNullOrEmpty(certParams.PhoneNumber))
			{
				try
				{
					// The stored number is replaced by the handler's output; a FormatException
					// from it becomes InvalidPhoneNumber below.
					certParams.PhoneNumber = phoneNumberHandler.ParsePhoneNumber(certParams.PhoneNumber);
				}
				catch (FormatException exc)
				{
					throw new ApiException(ErrorCodes.InvalidPhoneNumber, errorMessage: exc.Message, innerException: exc);
				}
			}

			//validate email
			if(!String.IsNullOrEmpty(certParams.EmailAddress))
			{
				if(!Regex.IsMatch(certParams.EmailAddress, "^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,}$"))
				{
					throw new ApiException(ErrorCodes.InvalidEmailAddress, "Invalid email address: \"" + certParams.EmailAddress + "\"");
				}
			}
			
			//if template parameters were not provided, ignore restrictions (it is an API client call for immediate cert issue)
			if (templateParams != null)
			{
				//validate CC template restrictions
				if (!templateParams.AllowCustomCountry && !String.IsNullOrEmpty(certParams.Country) && certParams.Country != templateParams.Country)
				{
					throw new ApiException(ErrorCodes.CertificateParameterValueRestrictedByTemplate, $"The template forbids a {nameof(certParams.Country)} other than \"{templateParams.Country}\" (hint: omit the {nameof(certParams.Country)} field)");
				}
				if (!templateParams.AllowCustomOrganization && !String.IsNullOrEmpty(certParams.Organization) && certParams.Organization != templateParams.Organization)
				{
					throw new ApiException(ErrorCodes.CertificateParameterValueRestrictedByTemplate, $"The template forbids a {nameof(certParams.Organization)} other than \"{templateParams.Organization}\" (hint: omit the {nameof(certParams.Organization)} field)");
				}
				if (!templateParams.AllowCustomOrganizationalUnits)
				{
					// A non-empty OU list must match the template's list exactly, element by
					// element and in order; an empty or null list passes.
					if (certParams.OrganizationalUnits?.Any() == true &&
						!certParams.OrganizationalUnits.SequenceEqual(templateParams.OrganizationalUnits ?? new List<string>()))
					{
						throw new ApiException(ErrorCodes.CertificateParameterValueRestrictedByTemplate, $"The template forbids a {nameof(certParams.OrganizationalUnits)} other than {Newtonsoft.Json.JsonConvert.SerializeObject(templateParams.OrganizationalUnits ?? new List<string>())} (hint: omit the {nameof(certParams.OrganizationalUnits)} field)");
					}
				}
			}

			return certParams;
		}

		protected override TCertificateParameters DecodePKCertificate(PKCertificate certificate)
		{
			// Activator.CreateInstance<T> needs a public parameterless constructor on the concrete
			// parameter type, or it throws at run time.
			var result = Activator.CreateInstance<TCertificateParameters>();

			// Unlike FillFromCertificateAsync, every field here is taken as-is from the
			// certificate, nulls included. PhoneNumber and the template flags are not set.
			result.Name = certificate.PkiBrazil.Responsavel;
			result.EmailAddress = certificate.EmailAddress;

			result.Cnpj = certificate.PkiBrazil.Cnpj;
			result.CompanyName = certificate.PkiBrazil.CompanyName;
			result.Cpf = certificate.PkiBrazil.CPF;

			result.BirthDate = certificate.PkiBrazil.DateOfBirth;

			result.OabNumero = certificate.PkiBrazil.OabNumero;
			result.OabUF = certificate.PkiBrazil.OabUF;

			result.RGNumero = certificate.PkiBrazil.RGNumero;
			result.RGEmissor = certificate.PkiBrazil.RGEmissor;
			result.RGEmissorUF = certificate.PkiBrazil.RGEmissorUF;

			result.OrganizationalUnits = certificate.SubjectName.GetValues("2.5.4.11");
			result.Organization = certificate.SubjectName.Organization;
			result.Country = certificate.SubjectName.Country;
			result.StateName = certificate.SubjectName.StateName;
			result.Locality = certificate.SubjectName.Locality;

			result.Nis = certificate.PkiBrazil.NIS;
			result.Cei = certificate.PkiBrazil.Cei;

			return result;
		}

		/// <summary>
		/// Punctuation that NormalizeName keeps; any character left out, such as '_', '&lt;', '['
		/// or '~', is removed.
		/// </summary>
		private static readonly char[] AllowedSpecialCharacters = new[] {
			' ', '!', '"', '#', '$', '%', '&', '\'', '(', ')', '*', '+', ',', '-', '.', '/', ':', ';', '=', '?', '@', '\\',
		};
	}
}
