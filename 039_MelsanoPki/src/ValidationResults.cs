using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melsano.Pki
{

	/// <summary>
	/// Represents validation results.
	/// </summary>
	public class ValidationResults
	{

		/// <summary>
		/// Creates a new empty ValidationResults.
		/// </summary>
		public ValidationResults()
		{
			this.PassedChecks = new List<ValidationItem>();
			this.Errors = new List<ValidationItem>();
			this.Warnings = new List<ValidationItem>();
			_validatedCertificates = new List<ValidatedCertificate>();
		}

		/// <summary>
		/// Gets a list of passed checks for this validation.
		/// </summary>
		public List<ValidationItem> PassedChecks
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a list of errors for this validation.
		/// </summary>
		public List<ValidationItem> Errors
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a list of warnings for this validation.
		/// </summary>
		public List<ValidationItem> Warnings
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the reference date/time used for the validation.
		/// </summary>
		public DateTimeOffset? DateReference
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets the number of checks performed for this signature validation.
		/// </summary>
		public int ChecksPerformed
		{
			get
			{
				// Every item counts as one check, e.g. 5 passed, 1 error and 2 warnings give 8.
				return this.PassedChecks.Count + this.Errors.Count + this.Warnings.Count;
			}
		}

		/// <summary>
		/// Gets a value that indicates if the validation succeeded.
		/// 
		/// The validation succeeds when there are no errors (warnings are allowed).
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.Errors.Count == 0;
			}
		}

		/// <summary>
		/// Gets a value that indicates whether there are any errors.
		/// </summary>
		public bool HasErrors
		{
			get
			{
				return this.Errors.Count > 0;
			}
		}

		/// <summary>
		/// Gets a value that indicates whether there are any warnings.
		/// </summary>
		public bool HasWarnings
		{
			get
			{
				return this.Warnings.Count > 0;
			}
		}


		/// <summary>
		/// Adds a failed check to the list of errors or warnings of this validation, based on the specified failure levels.
		/// </summary>
		/// <param name="item">ValidationItem to add  to the list of errors or warnings.</param>
		/// <param name="failureLevels">Failure levels to used to determine whether to add the validation item to the list of errors or warnings.</param>
		internal void AddFailure(ValidationItem item, FailureLevelDictionary failureLevels)
		{
			// Levels other than Error or Warning drop the failure entirely, so it is not counted
			// as a check.
			ValidationFailureLevels level = failureLevels[item.Type];
			if (level == ValidationFailureLevels.Error)
			{
				this.Errors.Add(item);
			}
			else if (level == ValidationFailureLevels.Warning)
			{
				this.Warnings.Add(item);
			}
		}

		/// <summary>
		/// Adds a failed check to the list of errors or warnings of this validation, based on the specified failure level.
		/// </summary>
		/// <param name="item">ValidationItem to add to the list of errors or warnings.</param>
		/// <param name="requirementLevel">Failure level to used to determine whether to add the validation item to the list of errors or warnings.</param>
		internal void AddFailure(ValidationItem item, ValidationRequirementLevels requirementLevel)
		{
			// Must and MustNot become errors, Should and ShouldNot warnings; any other requirement
			// level drops the item.
			if (requirementLevel == ValidationRequirementLevels.Must || requirementLevel == ValidationRequirementLevels.MustNot)
			{
				this.Errors.Add(item);
			}
			else if (requirementLevel == ValidationRequirementLevels.Should || requirementLevel == ValidationRequirementLevels.ShouldNot)
			{
				this.Warnings.Add(item);
			}
		}

		/// <summary>
		/// Adds a passed validation check to this validation.
		/// </summary>
		/// <param name="message">Message of the passed validation check to be added.</param>
		/// <param name="args">Arguments for string formatting to be done on the message.</param>
		public void AddPassedCheck(string message, params object[] args)
		{
			this.PassedChecks.Add(new ValidationItem(ValidationItemTypes.Success, message, args));
		}

		/// <summary>
		/// Adds a passed validation check to this validation.
		/// </summary>
		/// <param name="item">ValidationItem containing the details of the passed validation check to be added.</param>
		public void AddPassedCheck(ValidationItem item)
		{
			this.PassedChecks.Add(item);
		}

		/// <summary>
		/// Adds a validation failure to this validation.
		/// </summary>
		/// <param name="item">ValidationItem containing the details of the validation failure to be added.</param>
		public void AddError(ValidationItem item)
		{
			this.Errors.Add(item);
		}

		/// <summary>
		/// Adds a warning to this validation.
		/// </summary>
		/// <param name="item">ValidationItem containing the details of the warning to be added.</param>
		public void AddWarning(ValidationItem item)
		{
			this.Warnings.Add(item);
		}

		private List<ValidatedCertificate> _validatedCertificates;

		/// <summary>
		/// Adds a certificate validated in this validation, if not added already.
		/// </summary>
		/// <param name="certificate">Validated certificate to add.</param>
		public void AddValidatedCertificate(Certificate certificate)
		{
			getOrAddValidatedCertificate(certificate);
		}

		/// <summary>
		/// Associates a CRL used in the validation with the corresponding certificate, if not already done.
		/// </summary>
		/// <param name="validatedCertificate">Certificate validated in this validation and for which the CRL was used.</param>
		/// <param name="crl">CRL to add.</param>
		public void AddUsedCrl(Certificate validatedCertificate, Crl crl)
		{
			// The CRL is appended to the certificate's list without a duplicate check, so adding
			// it twice records it twice.
			getOrAddValidatedCertificate(validatedCertificate).UsedRevocationValues.UsedCrls.Add(crl);
		}

		/// <summary>
		/// Associates a OCSP resposne used in the validation with the corresponding certificate, if not already done.
		/// </summary>
		/// <param name="validatedCertificate">Certificate validated in this validation and for which the OCSP response was used.</param>
		/// <param name="ocsp">OCSP resposne to add.</param>
		public void AddUsedOcsp(Certificate validatedCertificate, Ocsp ocsp)
		{
			getOrAddValidatedCertificate(validatedCertificate).UsedRevocationValues.UsedOcsps.Add(ocsp);
		}

		/// <summary>
		/// Gets certificates validated in this validation.
		/// 
		/// This list is sorted in certificate chain order: the first certificate is the signing certificate itself and the last is the most distant certificate in the chain.
		/// </summary>
		/// <returns>A list of validated certificates.</returns>
		public List<Certificate> GetValidatedCertificates()
		{
			return getValidatedCertificates().ConvertAll(c => c.Certificate);
		}

		/// <summary>
		/// Gets a list of CRLs that were used for validating a given certificate.
		/// </summary>
		/// <param name="validatedCertificate">Certificate for which to get a list of used CRLs.</param>
		/// <returns>A list of CRLs used for validating the given certificate.</returns>
		public List<Crl> GetUsedCrls(Certificate validatedCertificate)
		{
			// Asking for an unknown certificate registers it, so these getters change the set of
			// validated certificates.
			return getOrAddValidatedCertificate(validatedCertificate).UsedRevocationValues.UsedCrls;
		}

		/// <summary>
		/// Gets a list of OCSP responses that were used for validating a given certificate.
		/// </summary>
		/// <param name="validatedCertificate">Certificate for which to get a list of used OCSP responses.</param>
		/// <returns>A list of OCSP responses used for validating the given certificate.</returns>
		public List<Ocsp> GetUsedOcsps(Certificate validatedCertificate)
		{
			return getOrAddValidatedCertificate(validatedCertificate).UsedRevocationValues.UsedOcsps;
		}

		/// <summary>
		/// Gets a list of revocation values (CRLs and OCSP responses) used by this signature validation.
		/// </summary>
		/// <param name="validatedCertificate">The certificate for which to fetch the UsedRevocationValues.</param>
		/// <returns>The UsedRevocationValues for the given certificate.</returns>
		public UsedRevocationValues GetUsedRevocationValues(Certificate validatedCertificate)
		{
			return getOrAddValidatedCertificate(validatedCertificate).UsedRevocationValues;
		}

		/// <summary>
		/// Gets a list of all CRLs (for all certificates) used in this validation.
		/// </summary>
		/// <returns>A list of all CRLs used in this validation.</returns>
		public List<Crl> GetAllUsedCrls()
		{
			return getValidatedCertificates().SelectMany(vc => vc.UsedRevocationValues.UsedCrls).ToList();
		}

		/// <summary>
		/// Gets a list of all OCSP reponses (for all certificates) used in this validation.
		/// </summary>
		/// <returns>A list of all OCSP responses used in this validation.</returns>
		public List<Ocsp> GetAllUsedOcsps()
		{
			return getValidatedCertificates().SelectMany(vc => vc.UsedRevocationValues.UsedOcsps).ToList();
		}

		/// <summary>
		/// Gets a list of revocation values (CRLs and OCSP responses) used by this signature validation.
		/// </summary>
		/// <returns>A list of revocation values used by this signature validation.</returns>
		public List<UsedRevocationValues> GetAllUsedRevocationValues()
		{
			return getValidatedCertificates().Select(vc => vc.UsedRevocationValues).ToList();
		}



		/// <summary>
		/// Merges another ValidationResult into this.
		/// </summary>
		/// <param name="other">ValidationResults to add to this.</param>
		public void MergeWith(ValidationResults other)
		{
			// A null other is ignored.
			if (other == null)
			{
				return;
			}
			// Items are appended, not de-duplicated.
			this.PassedChecks.AddRange(other.PassedChecks);
			this.Errors.AddRange(other.Errors);
			this.Warnings.AddRange(other.Warnings);
			// Certificates already known here or in nested results receive the other side's
			// revocation data; new ones are added at this level.
			foreach (var vc in other._validatedCertificates)
			{
				getOrAddValidatedCertificate(vc.Certificate).MergeWith(vc);
			}
			// The earlier of the two reference dates is kept, e.g. merging 10:00 into 11:00 leaves
			// 10:00; a null date never replaces a set one.
			if (other.DateReference != null && (DateReference == null || other.DateReference.Value < DateReference.Value))
			{
				this.DateReference = other.DateReference;
			}
		}

		/// <summary>
		/// Checks if the validation results contains a validation item of a certain type.
		/// </summary>
		/// <param name="failureType">Type of validation item to check.</param>
		/// <param name="recursive">Determines whether to be recursive.</param>
		/// <returns>A value that indicates whether a certain failure type has occured.</returns>
		public bool ContainsFailure(ValidationItemTypes failureType, bool recursive = false)
		{
			// Only errors and warnings are searched; passed checks are never treated as failures.
			if (this.Errors.Any(f => f.Type == failureType) || this.Warnings.Any(f => f.Type == failureType))
			{
				return true;
			}
			// Recursion looks only into inner results of errors and warnings.
			if (recursive)
			{
				foreach (ValidationItem vi in this.Errors)
				{
					if (vi.InnerValidationResults != null)
					{
						if (vi.InnerValidationResults.ContainsFailure(failureType, true))
						{
							return true;
						}
					}
				}
				foreach (ValidationItem vi in this.Warnings)
				{
					if (vi.InnerValidationResults != null)
					{
						if (vi.InnerValidationResults.ContainsFailure(failureType, true))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets a string representation of this object.
		/// </summary>
		/// <returns>A string representation of this object.</returns>
		public override string ToString()
		{
			return this.ToString(0);
		}

		/// <summary>
		/// Gets the validated certificates, in reverse order of their recursive collection.
		/// </summary>
		private List<ValidatedCertificate> getValidatedCertificates()
		{
			var list = this.getValidatedCertificatesRecursive();
			list.Reverse();
			return list;
		}


		/// <summary>
		/// Recursively, gets a list of validated certificates and their used revocation values.
		/// </summary>
		private List<ValidatedCertificate> getValidatedCertificatesRecursive()
		{
			// Nested results are gathered in passed, warning, error order, followed by this
			// level's own certificates; changing this order changes the reported chain order.
			var list = new List<ValidatedCertificate>();
			foreach (var item in this.PassedChecks)
			{
				if (item.InnerValidationResults != null)
				{
					list.AddRange(item.InnerValidationResults.getValidatedCertificatesRecursive());
				}
			}
			foreach (var item in this.Warnings)
			{
				if (item.InnerValidationResults != null)
				{
					list.AddRange(item.InnerValidationResults.getValidatedCertificatesRecursive());
				}
			}
			foreach (var item in this.Errors)
			{
				if (item.InnerValidationResults != null)
				{
					list.AddRange(item.InnerValidationResults.getValidatedCertificatesRecursive());
				}
			}
			list.AddRange(_validatedCertificates);
			return list;
		}

		/// <summary>
		/// Gets a string representation of this object, at a given indentation level.
		/// </summary>
		/// <param name="indent">Indentation level to use.</param>
		/// <returns>A string representation of this object.</returns>
		internal string ToString(int indent)
		{
			string sIndent = new string('\t', indent);
			StringBuilder s = new StringBuilder();
			s.Append(getSummary(indent));
			if (this.Errors.Count > 0)
			{
				s.AppendLine();
				s.AppendLine(sIndent + Language.GetString(ValidationMessageKeys.Errors));
				// Each item sits one tab deeper than its section heading.
				s.Append(string.Join(Environment.NewLine, this.Errors.Select(vi => sIndent + "\t" + vi.ToString(indent))));
			}
			if (this.Warnings.Count > 0)
			{
				s.AppendLine();
				s.AppendLine(sIndent + Language.GetString(ValidationMessageKeys.Warnings));
				s.Append(string.Join(Environment.NewLine, this.Warnings.Select(vi => sIndent + "\t" + vi.ToString(indent))));
			}
			if (this.PassedChecks.Count > 0)
			{
				s.AppendLine();
				s.AppendLine(sIndent + Language.GetString(ValidationMessageKeys.PassedChecks));
				s.Append(string.Join(Environment.NewLine, this.PassedChecks.Select(vi => sIndent + "\t" + vi.ToString(indent))));
			}
			return s.ToString();
		}

		private ValidatedCertificate getOrAddValidatedCertificate(Certificate certificate)
		{
			// Lookup covers nested results as well, so a certificate already validated in an inner
			// result is reused rather than added here again.
			var list = this.getValidatedCertificates();
			var cert = list.Find(c => c.Certificate.Equals(certificate));
			if (cert != null)
			{
				return cert;
			}
			// Not found, create it
			cert = new ValidatedCertificate(certificate);
			// A new certificate is always recorded at this level, not in any nested result.
			_validatedCertificates.Add(cert);
			return cert;
		}


		/// <summary>
		/// Pairs one certificate with the CRLs and OCSP responses used to check it.
		/// </summary>
		private class ValidatedCertificate
		{
			public ValidatedCertificate(Certificate certificate)
			{
				this.Certificate = certificate;
				this.UsedRevocationValues = new UsedRevocationValues();
			}

			public Certificate Certificate
			{
				get;
				private set;
			}

			public UsedRevocationValues UsedRevocationValues
			{
				get;
				private set;
			}

			public void MergeWith(ValidatedCertificate other)
			{
				// Merging data from a different certificate throws.
				if (!other.Certificate.Equals(this.Certificate))
				{
					throw new InvalidOperationException();
				}
				this.UsedRevocationValues.MergeWith(other.UsedRevocationValues);
			}
		}

		/// <summary>
		/// Gets an overall validation results summary.
		/// </summary>
		public string Summary => this.getSummary(0);

		private string getSummary(int indent)
		{
			string sIndent = new string('\t', indent);
			StringBuilder s = new StringBuilder();
			s.Append(sIndent + Language.GetString(ValidationMessageKeys.Results));
			// A results object without any item reports "no checks" instead of the counts.
			if (this.ChecksPerformed == 0)
			{
				s.Append(Language.GetString(ValidationMessageKeys.NoChecks));
			}
			else
			{
				s.AppendFormat(Language.GetString(ValidationMessageKeys.NChecks, this.ChecksPerformed));
				if (this.Errors.Count > 0)
				{
					s.AppendFormat(Language.GetString(ValidationMessageKeys.NErrors, this.Errors.Count));
				}
				if (this.Warnings.Count > 0)
				{
					s.AppendFormat(Language.GetString(ValidationMessageKeys.NWarnings, this.Warnings.Count));
				}
				if (this.PassedChecks.Count > 0)
				{
					// "All passed" replaces the passed count only when there are neither errors
					// nor warnings.
					if (this.Errors.Count == 0 && this.Warnings.Count == 0)
					{
						s.Append(Language.GetString(ValidationMessageKeys.AllPassed));
					}
					else
					{
						s.AppendFormat(Language.GetString(ValidationMessageKeys.NPassed, this.PassedChecks.Count));
					}
				}
			}
			return s.ToString();
		}
	}

}
