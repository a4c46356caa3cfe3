/*
 * Checks certificates against a list of typed requirements, with one private handler per
 * requirement type held in a fixed dictionary. ValidateRequirements is meant to run first: it
 * rejects bad arguments and returns normalized copies. CheckCertificate then asks the matching
 * handler about each requirement in turn. Any type missing from the dictionary raises an
 * ApiException in both paths.
 */
using Melsano.Pki;
using static Melsano.Pki.IcpBrasilCertificateFields;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.TelreTo.Site.Services
{
	public class CertificateRequirementsHandler
	{
		public List<CertificateRequirement> ValidateRequirements(List<CertificateRequirement> requirements)
		{
			var normalizedRequirements = new List<CertificateRequirement>();
			// A null list yields an empty result instead of an error, and the first bad
			// requirement throws, so no partial list is returned.
			requirements?.ForEach(r =>
			{
				var handler = getHandler(r.Type);
				normalizedRequirements.Add(handler.ValidateRequirement(r));
			});
			return normalizedRequirements;
		}

		public bool CheckCertificate(PKCertificate certificate, List<CertificateRequirement> requirements, out CertificateRequirement unfulfilledRequirement)
		{
			// FirstOrDefault stops at the first requirement the certificate fails and reports it.
			// An empty list gives true with a null out value. A null list is not accepted here.
			unfulfilledRequirement = requirements.FirstOrDefault(r =>
			{
				var handler = getHandler(r.Type);
				return !handler.CheckCertificate(certificate, r);
			});
			return unfulfilledRequirement is null;
		}

		private IRequirementHandler getHandler(CertificateRequirementTypes requirementType)
		{
			// Only the two types registered below are supported. Any other enum value throws a
			// bad-request ApiException.
			if (!handlers.TryGetValue(requirementType, out var handler))
				throw new ApiException(ErrorCodesV2.CertificateRequirementsBadRequirementType, $"Bad certificate requirement type: {requirementType}");
			return handler;
		}

		/// <summary>
		/// The handlers hold no state, so one shared set per instance serves every call.
		/// </summary>
		private readonly Dictionary<CertificateRequirementTypes, IRequirementHandler> handlers = new()
		{
			[CertificateRequirementTypes.CryptoDevice] = new CryptoDeviceRequirementHandler(),
			[CertificateRequirementTypes.Cpf] = new CpfRequirementHandler(),
		};

		private interface IRequirementHandler
		{
			CertificateRequirement ValidateRequirement(CertificateRequirement requirement);
			bool CheckCertificate(PKCertificate certificate, CertificateRequirement requirement);
		}

		private class CryptoDeviceRequirementHandler : IRequirementHandler
		{
			private static readonly CertificateTypes[] AcceptableTypes = [ CertificateTypes.A3, CertificateTypes.A4 ];

			public CertificateRequirement ValidateRequirement(CertificateRequirement requirement)
			{
				if (!string.IsNullOrEmpty(requirement.Argument))
					throw new ApiException(ErrorCodesV2.CertificateRequirementsBadRequirementArgument, $"The {CertificateRequirementTypes.CryptoDevice} certificate requirement does not take an argument");
				return requirement;
			}

			public bool CheckCertificate(PKCertificate certificate, CertificateRequirement requirement)
			{
				// Only the A3 and A4 certificate types pass. The requirement's argument is
				// ignored, since validation already forced it to be empty.
				return AcceptableTypes.Contains(certificate.PkiBrazil.CertificateType);
			}
		}

		private class CpfRequirementHandler : IRequirementHandler
		{
			public CertificateRequirement ValidateRequirement(CertificateRequirement requirement)
			{
				if (string.IsNullOrEmpty(requirement.Argument))
					throw new ApiException(ErrorCodesV2.CertificateRequirementsBadRequirementArgument, $"The {CertificateRequirementTypes.Cpf} certificate requirement requires an argument");
				// The CPF may contain punctuation. Its normalized form is what gets stored in the
				// returned copy.
				if (!Util.IsValidCpfIgnoringPunctuation(requirement.Argument, out var normalizedCpf))
					throw new ApiException(ErrorCodesV2.CertificateRequirementsBadRequirementArgument, $"Bad CPF: '{requirement.Argument}'");
				return new CertificateRequirement
				{
					Type = CertificateRequirementTypes.Cpf,
					Argument = normalizedCpf,
				};
			}

			public bool CheckCertificate(PKCertificate certificate, CertificateRequirement requirement)
			{
				// This is an exact string comparison, so it relies on the argument already being
				// normalized by ValidateRequirement. A punctuated argument would never match.
				return certificate.PkiBrazil.CPF == requirement.Argument;
			}
		}
	}
}
