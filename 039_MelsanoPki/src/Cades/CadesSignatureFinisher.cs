using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melsano.Pki.Cades {
	/// <summary>
	/// An object to finish a CADES signature.
	/// </summary>
	/// <remarks>
	/// After invoking the constructor, you can set some properties of the object to customize the signature-finishing
	/// process and then invoke the <see cref="PerformStep"/> method to start the signature-finishing process.
	///
	/// After the step finishes, you can call some methods of the object to check the process state and flags, get new
	/// updated signatures, etc.
	/// ## Finishing steps
	/// ### 1) Add signature timestamps
	///
	/// This step will add signature timestamps, if required by the policy and not present. 
	///
	/// If this step fails for a signer, it will generate a warning and the status of the step for that signer will
	/// remain as non-completed, i.e. `IsCompleted` will be `false`. Call the `GetWarnings` method of this class to see
	/// why it could not be added.
	///
	/// ### 2) Validate the signature
	///
	/// This step will check if the elements of the signature are all valid. Validation failures that are likely to be
	/// resolved later (grace period not yet elapsed, revocation status unknown) will result in a delay to the next
	/// step. For others, the step for the corresponding signer will be completed with errors.
	///
	/// ### 3) Finish the signature
	///
	/// This step will add CRLs as defined by policy, adjust references and values and add revocation reference
	/// timestamp, CAdES-C timestamp, and archive timestamp, each one only if it is not yet present.
	/// </remarks>
	public class CadesSignatureFinisher {
		#region First constructor and private variables

		/// <summary>
		/// Holds the editable copy that all timestamps and CRLs are added to; Signature is
		/// refreshed from it after changes, so the two can differ within a step.
		/// </summary>
		private CadesSignatureEditor currentSignature;
		/// <summary>
		/// Maps each signer of the signature given to the constructor to its position. Lookups in
		/// GetErrors and GetWarnings use these original signer objects, and a signer object taken
		/// from a later, edited signature may not be found here.
		/// </summary>
		private Dictionary<CadesSignerInfo, int> signerToIndexMap;
		/// <summary>
		/// Keyed by signer index, with one list per signer created up front so AddError never meets
		/// a missing key.
		/// </summary>
		private Dictionary<int, List<string>> errorsBySigner;
		private Dictionary<int, List<string>> warningsBySigner;
		private bool stepPerformed;
		/// <summary>
		/// Holds the earliest retry time requested by any signer during the current step; null
		/// means no signer asked for a delay.
		/// </summary>
		private DateTimeOffset? nextStepTime;
		private ICadesPolicyMapperBySignerInfo policyMapper;
		private ITimestampRequester timestampRequester;
		private Stores.IReferencedCrlStore crlStore;

		/// <summary>
		/// Gets the signature being (possibly partially) finished.
		/// </summary>
		public CadesSignature Signature { get; private set; }

		/// <summary>
		/// Gets/sets a value indicating whether it should use only CRLs issued after the grace period defined by the
		/// policy.
		/// </summary>
		/// <remarks>
		/// The adequate CRLs for signature-finishing are, by order of preference:
		///
		/// 1. A CRL issued just before the signature date;
		/// 2. A CRL issued after the signature date but inside the grace period;
		/// 3. A CRL issued after the grace period.
		///
		/// However, this could delay the signature finishing process (since the CRL issued after the grace period
		/// wouldn't be available until the grace period is completed). Using the property below the finisher will try
		/// to use only CRLs issued after the grace period.
		/// </remarks>
		public bool UseOnlyCrlsIssuedAfterGracePeriod { get; set; }

		/// <summary>
		/// Gets the time when next step should be performed, or <c>null</c> if the next step time cannot be
		/// predetermined.
		/// </summary>
		/// <remarks>
		/// This property will contain a value only if this class has any method that requires network access (e.g. for
		/// timestamping or CRL retrieval) and returned a delay. Otherwise, it will be <c>null</c>.
		/// </remarks>
		public DateTimeOffset? NextStepTime {
			get {
				// Reading before the first PerformStep is refused, because nextStepTime is
				// meaningless until a step has run.
				if (!stepPerformed)
					throw new InvalidOperationException("This method can only be called after PerformStep()");
				// The add 5 seconds is because it's probably better that a process trying to finish a signature wait a
				// little more (after the time is up) than to low-probability-risk finishing the signature before the
				// time is up, e.g. CRL next update is in 2 hours, better wait for 2 hours + 5 seconds instead of 2
				// hours and if it had finished 1ms before the time was up, consider it not finished...
				return nextStepTime + TimeSpan.FromSeconds(5);
			}
		}

		/// <summary>
		/// Gets the time to wait for the next step to be performed, or <c>null</c> if the next step delay cannot be
		/// predetermined.
		/// </summary>
		/// <remarks>
		/// This property will contain a value only if this class has any method that requires network access (e.g. for
		/// timestamping or CRL retrieval) and returned a delay. Otherwise, it will be <c>null</c>.
		/// </remarks>
		public TimeSpan? NextStepDelay {
			get {
				if (NextStepTime != null) {
					// Subtracting the current time turns the padded retry time into a wait; for
					// example, a retry time two hours from now gives 2 h 0 min 5 s.
					TimeSpan ret = NextStepTime.Value - PkiTimeProvider.Now;
					// A retry time already in the past gives zero rather than a negative wait.
					if (ret < TimeSpan.Zero)
						return TimeSpan.Zero;
					return ret;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the signature finishing process is finished or if it should be called again
		/// (for potentially finishing the signature).
		/// </summary>
		/// <remarks>
		/// If you's like, you can check <see cref="NextStepTime"/> or <see cref="NextStepDelay"/> to know when the next
		/// step should be performed. If not, just try later :-).
		/// </remarks>
		public bool IsSignatureFinished {
			get {
				// A step must have run, and any requested retry time must have passed. With no
				// delay requested, the first completed step counts as finished even if errors or
				// warnings were recorded.
				return stepPerformed && (nextStepTime == null || nextStepTime < PkiTimeProvider.Now);
			}
		}

		/// <summary>
		/// Gets a value indicating whether all waitable steps including all it's delays and retries have been completed
		/// with no errors.
		/// </summary>
		/// <remarks>
		/// This property defines whether the beginning of the signature finishing process was completed successfully.
		/// Errors or warnings occurred in later executions of the signature finishing process (e.g. recurrent attempts
		/// to append a CAdES-A timestamp at later moments) are not considered.
		/// </remarks>
		public bool Completed {
			get {
				// Errors and warnings are cleared at the start of every PerformStep, so this
				// reflects only the latest step.
				return !HasWarnings && !HasErrors;
			}
		}

		/// <summary>
		/// Gets a list of actions that were done while performing the last step.
		/// </summary>
		public List<string> PerformedActions { get; private set; }

		/// <summary>
		/// Gets a value indicating whether any signers' step has errors.
		/// </summary>
		public bool HasErrors {
			get {
				// This is true only when some signer's list is non-empty; a signature with no
				// signers has no lists and reports no errors.
				return errorsBySigner.Values.FirstOrDefault(x => x.Count > 0) != null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether any signers' step has warnings.
		/// </summary>
		public bool HasWarnings {
			get {
				return warningsBySigner.Values.FirstOrDefault(x => x.Count > 0) != null;
			}
		}

		/// <summary>
		/// Initializes the step values for the first execution of the signature finishing process.
		/// </summary>
		private void initializeStepValues() {
			// Creates new lists rather than clearing the old ones, so lists returned earlier by
			// GetErrors or GetWarnings keep the previous step's messages.
			errorsBySigner = new Dictionary<int, List<string>>();
			warningsBySigner = new Dictionary<int, List<string>>();
			PerformedActions = new List<string>();

			// Uses the signer count of Signature as it is now; adding timestamps is not expected
			// to change the number of signers.
			for (int i = 0; i < Signature.Signers.Count; i++) {
				errorsBySigner[i] = new List<string>();
				warningsBySigner[i] = new List<string>();
			}
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of this class for finishing the specified CAdES signature.
		/// </summary>
		/// <param name="cadesSignature">The CAdES signature to be finished.</param>
		public CadesSignatureFinisher(CadesSignature cadesSignature) {
			Signature = cadesSignature;
			// Every change is made through this editor, and the caller's CadesSignature object is
			// not edited in place.
			currentSignature = CadesSignatureEditor.Open(cadesSignature);

			signerToIndexMap = new Dictionary<CadesSignerInfo, int>();
			// If the same signer object appears twice, the later index overwrites the earlier one.
			for (int i = 0; i < cadesSignature.Signers.Count; i++) {
				signerToIndexMap[cadesSignature.Signers[i]] = i;
			}

			UseOnlyCrlsIssuedAfterGracePeriod = false;

			initializeStepValues();
		}
		#endregion

		#region Set required external variables

		/// <summary>
		/// Sets a timestamp requester, which will be used by this class for potentially adding timestamps to
		/// the signature.
		/// </summary>
		public void SetTimestampRequester(ITimestampRequester timestampRequester) {
			this.timestampRequester = timestampRequester;
		}

		/// <summary>
		/// Sets a mapper used to map signer info objects to a policy governing the generation of their attributes.
		/// </summary>
		/// <param name="policyMapper">The policy mapper.</param>
		public void SetPolicyMapper(ICadesPolicyMapperBySignerInfo policyMapper) {
			this.policyMapper = policyMapper;
		}

		/// <summary>
		/// Sets a mapper used to map signer certificates to a policy governing the generation of their attributes.
		/// </summary>
		/// <param name="policyMapper">The policy mapper.</param>
		public void SetPolicyMapper(ICadesPolicyMapper policyMapper) {
			// Wraps a certificate-based mapper so that the rest of the class only has to deal with
			// per-signer-info lookups.
			SetPolicyMapper(new CadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper));
		}

		/// <summary>
		/// Sets a CAdES [default] policy to be used for all signers.
		/// </summary>
		/// <param name="policy">The policy.</param>
		public void SetPolicy(CadesPolicySpec policy) {
			// With a static mapper, every signer gets the same policy.
			SetPolicyMapper((ICadesPolicyMapperBySignerInfo)new CadesStaticPolicyMapper(policy));
		}

		/// <summary>
		/// Sets a CrlStore.
		/// </summary>
		public void SetCrlStore(Stores.IReferencedCrlStore crlStore) {
			this.crlStore = crlStore;
		}
		#endregion

		#region Error and warning accessors

		/// <summary>
		/// Gets a value indicating whether the signature-finishing process is done for a specific signer. Actions can
		/// range from one to many steps depending on the policy.
		/// </summary>
		/// <param name="signer">The signer.</param>
		/// <returns>A value indicating whether the signature-finisher process is done.</returns>
		public bool IsCompleted(CadesSignerInfo signer) {
			// A signer counts as completed only when it has neither warnings nor errors. A step
			// that was only delayed, for example inside the grace period, records neither, so the
			// signer still reports true.
			return GetWarnings(signer).Count == 0 && GetErrors(signer).Count == 0;
		}

		internal void AddError(int signerIndex, String error, params object[] messageParams) {
			// The error text is used as a composite format string, so any literal braces in a
			// message would make string.Format throw.
			errorsBySigner[signerIndex].Add(string.Format(error, messageParams));
		}

		internal void AddWarning(int signerIndex, String message, params object[] messageParams) {
			warningsBySigner[signerIndex].Add(string.Format(message, messageParams));
		}

		/// <summary>
		/// Gets the error messages.
		/// </summary>
		/// <returns>The messages.</returns>
		public List<string> GetAllErrors() {
			List<string> ret = new List<string>();
			foreach (List<string> messagesForSigner in errorsBySigner.Values) {
				ret.AddRange(messagesForSigner);
			}
			return ret;
		}

		/// <summary>
		/// Gets the warning messages.
		/// </summary>
		/// <returns>The messages.</returns>
		public List<string> GetAllWarnings() {
			List<string> ret = new List<string>();
			foreach (List<string> messagesForSigner in warningsBySigner.Values) {
				ret.AddRange(messagesForSigner);
			}
			return ret;
		}

		/// <summary>
		/// Gets a list of messages containing information about errors occurred during signature-finishing process,
		/// if any.
		/// </summary>
		/// <param name="signer">The signer.</param>
		/// <returns>The messages.</returns>
		public List<string> GetErrors(CadesSignerInfo signer) {
			// Throws KeyNotFoundException for a signer that is not one of the original signer
			// objects.
			return errorsBySigner[signerToIndexMap[signer]];
		}

		/// <summary>
		/// Gets a list of messages containing information about warnings occurred during signature-finishing process,
		/// if any.
		/// </summary>
		/// <param name="signer">The signer.</param>
		/// <returns>The messages.</returns>
		public List<string> GetWarnings(CadesSignerInfo signer) {
			return warningsBySigner[signerToIndexMap[signer]];
		}
		#endregion

		#region Perform step

		/// <summary>
		/// Performs this step.
		/// </summary>
		public void PerformStep() {
			// Clears the previous step's messages and delay so the outcome reflects only this run.
			resetStepValues();

			// 1) Add the signature timestamps, if needed
			addSignatureTimestamps();

			// 2) Validate
			validateSignatures();

			// This is set last, so if an exception escapes the step, NextStepTime keeps throwing
			// and IsSignatureFinished stays false.
			stepPerformed = true;
		}

		/// <summary>
		/// Resets the step values, if they were changed by a previous execution of this method.
		/// </summary>
		private void resetStepValues() {
			// On the first call the constructor has already initialized these values, so nothing
			// is reset.
			if (stepPerformed) {
				initializeStepValues();
				nextStepTime = null;
				stepPerformed = false;
			}
		}

		/// <summary>
		/// Adds the signature timestamp if requested by the policy and not yet present.
		/// </summary>
		private void addSignatureTimestamps() {
			bool signatureChanged = false;
			for (int i = 0; i < Signature.Signers.Count; i++) {
				// The signer is read from the editor's current state so that a timestamp added to
				// an earlier signer is taken into account.
				CadesSignerInfo signer = currentSignature.Signature.Signers[i];
				CadesPolicySpec policy = policyMapper.GetPolicy(signer);
				// Any requirement level other than NotAdd asks for a signature timestamp. If the
				// signer already has one, nothing is added.
				if (policy.AttributeGeneration.SignatureTimestamp != GenerationRequirementLevels.NotAdd &&
					signer.SignatureTimeStamps.Count == 0) {
					// Requires a signature timestamp and doesn't have one yet.
					if (PkiTimeProvider.Now >= signer.SigningCertificate.ValidityEnd) {
						// It is too late to apply the timestamp since the certificate has expired. A timestamp
						// can never be generated after the signing certificate is expired, because the signature
						// timestamp concept requires that the certificate is valid at the time of signature.

						if (policy.AttributeGeneration.SignatureTimestamp == GenerationRequirementLevels.Should) {
							// Add a warning
							AddWarning(i,
								"Signer '{0}' signature timestamp could not be included in the signature because " +
								"its signer certificate is no longer valid",
								signer.SigningCertificate.SubjectDisplayName);
						} else {
							// Add an error
							AddError(i,
								"Signer '{0}' signature timestamp could not be included in the signature because " +
								"its signer certificate is no longer valid",
								signer.SigningCertificate.SubjectDisplayName);
						}
						// Moves on to the next signer; earlier successes are still copied back into
						// Signature below.
						continue;
					} else {
						// Try to add the timestamp
						try {
							currentSignature.AddSignatureTimestamp(signer, timestampRequester);
							signatureChanged = true;
						} catch (Exception ex) {
							// A failed request is only a warning and sets no retry time, so the
							// signature timestamp is attempted again only on the next PerformStep
							// call.
							AddWarning(i,
								"Signer '{0}' - could not add a signature timestamp to the signature: {1}",
								signer.SigningCertificate.SubjectDisplayName, ex.Message);
						}
					}
				}
			}

			if (signatureChanged) {
				// Signature is refreshed only when a timestamp was actually added, so validation
				// sees the new attributes.
				Signature = currentSignature.GetSignature();
			}
		}

		/// <summary>
		/// Validates the signature.
		/// </summary>
		private void validateSignatures() {
			// The loop bound is read again on each pass from the refreshed Signature.
			for (int i = 0; i < Signature.Signers.Count; i++) {
				// Get the fresh copy of this signature
				Signature = currentSignature.Signature;

				// Same signer indexing on fresh copy
				CadesSignerInfo signer = Signature.Signers[i];

				// Get the policy for this signer
				CadesPolicySpec policy = policyMapper.GetPolicy(signer);

				// We don't try to validate a signature without signature timestamp if we know we are required to have
				// one.
				if (policy.AttributeGeneration.SignatureTimestamp == GenerationRequirementLevels.Must &&
					signer.SignatureTimeStamps.Count == 0) {
					// do nothing
				} else {
					// Get the date reference (signature timestamp or signer's local time).
					bool useSigningTimeFromLocalMachineClock;
					// The out flag is read but not used afterwards.
					DateTimeOffset dateReference = signer.GetDateReference(out useSigningTimeFromLocalMachineClock);

					// Know how long it will take for the grace period to elapse, because we don't want the client to
					// retry unless the grace period has elapsed, which is when any signature error should start being
					// detected.
					TimeSpan gracePeriodLength = signer.SigningCertificate.GetCertificateChain()
						.Max(cert => {
							// The longest grace period over the whole chain is used, so a retry
							// waits for the slowest certificate. For example, periods of 1 h and
							// 24 h give 24 h.
							return policy.GracePeriodCatalog.GetGracePeriod(cert);
						});
					// While still inside the grace period, the signer is skipped with neither a
					// warning nor an error; only the retry time is set.
					if (PkiTimeProvider.Now < dateReference + gracePeriodLength) {
						// we're inside the grace period, unless something REALLY is wrong with the system clock, we're
						// sure to get a good result and finish this signature once it has elapsed
						updateNextStepTime(dateReference + gracePeriodLength);
						// Skips validation for this signer but keeps processing the others.
						continue;
					}

					// Try to validate the signature
					CertificateValidationOptions validationOptions = new CertificateValidationOptions(policy) {
						CertificateStore = Signature,
						DateReference = dateReference,
						GracePeriodCatalog = policy.GracePeriodCatalog,
						ValidationLevels = policy.ValidationLevels
					};
					// This option only tightens the validation; it does not fetch newer revocation
					// data itself.
					if (UseOnlyCrlsIssuedAfterGracePeriod) {
						// This option is translated to:
						validationOptions.SetFailureLevel(
							ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod,
							ValidationFailureLevels.Error);
						// Meaning if we find a revocation data issued before the grace period, the entire certificate
						// will be considered to have failed revocation check instead of ignoring the revocation data
						// which was issued before the grace period.
					}

					// The signature itself is passed as the certificate store, so the certificates
					// and CRLs it already embeds can be used.
					ValidationResults validationResults = signer.SigningCertificate.Validate(validationOptions);

					if (validationResults.IsValid) {
						// Validation results are OK, we can (try to) finish the signature now using the signature with
						// the validation results
						finishSignature(i, validationResults, policy);
					} else {
						// Check if UseOnlyCrlsIssuedAfterGracePeriod was used and revocation data before grace period
						// was found
						if (UseOnlyCrlsIssuedAfterGracePeriod &&
							validationResults.ContainsFailure(ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod)) {

							// Get the next update of the CRLs
							DateTimeOffset? nextCrlUpdate = null;

							// Only CRLs already in the local cache are considered, and no download
							// happens here.
							foreach (CrlDistributionPoint cdp in signer.SigningCertificate.CrlDistributionPoints) {
								if (Stores.LocalCrlCache.Instance.TryGet(cdp.Uri, out Crl crl)) {
									// The earliest NextUpdate is kept; for example, cached CRLs
									// due in 3 h and 1 h lead to a retry in 1 h.
									if (!nextCrlUpdate.HasValue || crl.NextUpdate < nextCrlUpdate.Value) {
										nextCrlUpdate = crl.NextUpdate;
									}
								}
							}

							if (nextCrlUpdate.HasValue) {
								// update the next step time to the next CRL issuance
								updateNextStepTime(nextCrlUpdate.Value);
							} else {
								// When no cached CRL is found, a fixed retry delay is used
								// instead.
								updateNextStepTime(PkiConfig.SignatureFinisherRetryTimeout);
							}
						} else if (validationResults.ContainsFailure(ValidationItemTypes.CertificateRevocationStatusUnknown)) {
							// CertificateRevocationStatusUnknown is a validation problem that is likely to be
							// resolved in the future (at least most of the time). So we leave this as a delay.
							updateNextStepTime(PkiConfig.SignatureFinisherRetryTimeout);
						} else {
							// Other problems like "Certificate is revoked" won't be fixed, so we just report it as
							// an error.
							AddError(i, new ValidationException(validationResults).Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks archivetimestamp integrity to avoid including certificates/crls in the signature that will not
		/// be protected by any archive timestamp.
		/// </summary>
		/// <param name="signerIndex">The index of the signer.</param>
		/// <param name="policy">The policy to be used to get the archive timestamp policy.</param>
		private void checkArchivetimestampIntegrity(int signerIndex, CadesPolicySpec policy) {

			// Check archivetimestamp integrity
			if (policy.AttributeGeneration.IncludeCertificatesInSignedData != InclusionLevel.No ||
				policy.AttributeGeneration.IncludeCrlsInSignedData) {
				
				// This uses the current Signature, so when archive timestamps are disabled, any
				// signer that has an archive timestamp triggers the error for this signer.
				if (policy.AttributeGeneration.ArchiveTimestamp == GenerationRequirementLevels.NotAdd &&
					Signature.Signers.Exists(delegate (CadesSignerInfo s) {
					return s.ArchiveTimestamps.Count > 0;
				})) {
					AddError(signerIndex,
						"Inconsistent policy: when certificates/crls are to be included in the signed data " +
						"structure, archive timestamp cannot be disabled.");
				}
			}
		}

		/// <summary>
		/// Finishes the specified signature.
		/// </summary>
		/// <param name="signerIndex">The index of the signer.</param>
		/// <param name="validationResults">The validation results (can be modified and revalidated).</param>
		/// <param name="policy">The CAdES policy to be used for finishing the signature.</param>
		private void finishSignature(int signerIndex, ValidationResults validationResults, CadesPolicySpec policy) {
			// Make sure the policy has each of its requirements enforeced or, if not possible, a proper exception
			// raised.
			policy.CheckIntegrity();

			// Get the latest signer object before editing its state
			CadesSignerInfo signer = currentSignature.Signature.Signers[signerIndex];

			// Check archivetimestamp integrity
			checkArchivetimestampIntegrity(signerIndex, policy);

			// Try to append CRLs to be included
			if (policy.AttributeGeneration.IncludeCrlsInSignedData) {
				// Takes the CRLs from the validation just performed, then re-reads the signer
				// because the edit replaces signer objects.
				currentSignature.AddCrl(validationResults.GetAllUsedCrls());
				PerformedActions.Add(string.Format("Added CRLs to signer \"{0}\"", signer.SigningCertificate.SubjectDisplayName));
				// Fetch the latest signer object before editing its state
				signer = currentSignature.Signature.Signers[signerIndex];
			}

			// If adjusting fails, the method stops here, so no later timestamps are added until a
			// retry.
			try {
				// Adjust references and values for including CRLs and OCSP responses, set the adjusted values
				currentSignature.AdjustReferencesAndValues(signer, policy, crlStore);

				// Fetch the latest signer object before editing its state
				signer = currentSignature.Signature.Signers[signerIndex];
			} catch (Exception ex) {
				// The whole exception, including its stack trace, is formatted into the warning,
				// unlike the other handlers, which use only Message.
				AddWarning(signerIndex, "Cannot adjust the spefication: the signature is not compliant to API's policy. {0}", ex);
				updateNextStepTime(PkiConfig.SignatureFinisherRetryTimeout);
				return;
			}

			// Try to append a cert-crl-timestamp
			if (policy.AttributeGeneration.CertCrlsReferencesTimestamp != GenerationRequirementLevels.NotAdd &&
				signer.CertCrlTimestamp.Count == 0) {
				// The timestamp is attempted only when the policy asks for one and none is
				// present, so retries do not stack duplicates.
				try {
					currentSignature.AddCertCrlTimestampReferences(signer, timestampRequester);
					PerformedActions.Add(string.Format("Added cert-crl timestamp to signer \"{0}\"", signer.SigningCertificate.SubjectDisplayName));

					// Fetch the latest signer object before editing its state
					signer = currentSignature.Signature.Signers[signerIndex];
				} catch (Exception ex) {
					// Adding a timestamp failed, we don't do it.
					AddWarning(
						signerIndex,
						string.Format(
							"Cannot create cert-crl timestamp for signer “{0}”: " +
							"the signature is not compliant to API's policy. {1}",
							signer.SigningCertificate.SubjectDisplayName,
							ex.Message));
					// A failed timestamp requests a retry, and the steps that follow still run
					// with the current signer.
					updateNextStepTime(PkiConfig.SignatureFinisherRetryTimeout);
				}
				
			}

			// Try to append a cades-c-timestamp
			if (policy.AttributeGeneration.CadesCTimeStamp != GenerationRequirementLevels.NotAdd &&
				signer.CadesCTimestamps.Count == 0) {
				// Same pattern as the cert-crl timestamp: it is added only when required and
				// absent, and it runs after the references have been adjusted.
				try {
					currentSignature.AddCadesCTimestamp(signer, timestampRequester, policy.CadesCTimestampPolicy, crlStore);

					PerformedActions.Add(string.Format("Added cades-c timestamp to signer \"{0}\"", signer.SigningCertificate.SubjectDisplayName));

					// Fetch the latest signer object before editing its state
					signer = currentSignature.Signature.Signers[signerIndex];
				} catch (Exception ex) {
					// Adding a timestamp failed, we don't do it.
					AddWarning(
						signerIndex,
						string.Format(
							"Cannot create cades-c timestamp for signer “{0}”: " +
							"the signature is not compliant to API's policy. {1}",
							signer.SigningCertificate.SubjectDisplayName,
							ex.Message));

					// The retry time only ever moves earlier, because updateNextStepTime keeps the
					// soonest time.
					updateNextStepTime(PkiConfig.SignatureFinisherRetryTimeout);
				}
			}

			// Try to append archive timestamp
			if (policy.AttributeGeneration.ArchiveTimestamp != GenerationRequirementLevels.NotAdd &&
				signer.ArchiveTimestamps.Count == 0) {
				// The archive timestamp is attempted last, so it covers the CRLs and timestamps
				// added above in this same step.
				try {
					currentSignature.AddArchiveTimestamp(
						signer,
						timestampRequester,
						policy.CurrentArchiveTimestampPolicy,
						crlStore);
					PerformedActions.Add(string.Format("Added archive timestamp to signer \"{0}\"", signer.SigningCertificate.SubjectDisplayName));

					// Fetch the latest signer object before editing its state
					signer = currentSignature.Signature.Signers[signerIndex];
				} catch (Exception ex) {
					// Adding a timestamp failed, we don't do it.
					AddWarning(
						signerIndex,
						string.Format(
							"Cannot create archive timestamp for signer “{0}”: " +
							"the signature is not compliant to API's policy. {1}",
							signer.SigningCertificate.SubjectDisplayName,
							ex.Message));
					updateNextStepTime(PkiConfig.SignatureFinisherRetryTimeout);
				}
			}
		}

		/// <summary>
		/// Updates the next step time member variable if a sooner time is found.
		/// </summary>
		/// <param name="next">The next.</param>
		private void updateNextStepTime(DateTimeOffset next) {
			// Keeps the minimum, so the caller retries as soon as any signer might progress. A
			// later request never postpones an earlier one.
			if (nextStepTime == null || next < nextStepTime.Value) {
				nextStepTime = next;
			}
		}

		/// <summary>
		/// Updates the next step time member variable if a sooner time is found.
		/// </summary>
		/// <param name="delay">The delay from now.</param>
		private void updateNextStepTime(TimeSpan delay) {
			// The delay is measured from the current time when it is requested, not from the start
			// of the step.
			updateNextStepTime(PkiTimeProvider.Now + delay);
		}
		#endregion

		#region Get signatures

		/// <summary>
		/// Gets the signature processed by this class object after one of the
		/// <see cref="PerformStep"/> method calls.
		/// </summary>
		/// <returns>A new instance of the <see cref="CadesSignature"/> class.</returns>
		public CadesSignature GetSignature() {
			// Returns the editor's current state, which includes edits made after the last refresh
			// of Signature.
			return currentSignature.GetSignature();
		}

		/// <summary>
		/// Gets the encoded signature of this object in the specified stream.
		/// </summary>
		/// <param name="stream">The target stream.</param>
		public void GetSignature(Stream stream) {
			currentSignature.GetSignature(stream);
		}

		/// <summary>
		/// Gets the signature encoded into a DER structure.
		/// </summary>
		/// <returns>A byte array containing the DER encoded signature.</returns>
		public byte[] GetSignatureEncoded() {
			return currentSignature.GetSignatureEncoded();
		}
		#endregion
	}
}
