/*
 * Implements the Activate command, which reports, installs and checks the licence activation on
 * this machine. Execute first reads the current activation state and prints it, then follows one
 * path chosen by the options: -c only fails with NotActivated when the state is not Active, -r
 * prints and saves an activation request, -f activates from a given certificate file, and
 * otherwise it activates online or from a saved activation file in the current directory. Each
 * path that calls Activation.Activate then calls recheck, which reads the state again and throws
 * ActivationError unless it is Active. Failures surface as CommandException so the base Run maps
 * them to return codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using QRCoder;
using Newtonsoft.Json;
using Melsano.PkiExpress.ConsoleOutput;
using System.Security.Principal;
using Melsano.PkiExpress.Configuration;
using Melsano.PkiExpress.Licensing;
using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {
	/// <summary>
	/// Execute tests Check, then Request, then File, so when several are given only the first set
	/// one takes effect.
	/// </summary>
	internal class ActivateCommandOptions : CommonOptions {
		[ShortName("c")]
		public bool Check { get; set; }

		[ShortName("r")]
		public bool Request { get; set; }

		[ShortName("f")]
		public string File { get; set; }
	}

	internal class ActivateCommand : Command<ActivateCommandOptions> {

		public const string ActivationFileName = "pkie-activation.pem";
		public const string RequestFileName = "pkie-activation-request.pem";
		private const string ManualActivationEmailAddress = "support@pki-vendor.example";

		/// <summary>
		/// True so the base Run skips its activation check, letting this command run while no valid
		/// activation exists.
		/// </summary>
		public override bool SkipActivation {
			get {
				return true;
			}
		}

		public override string Name {
			get {
				return "Activate";
			}
		}

		public override string Description {
			get {
				return "Handles PKI Express licence";
			}
		}

		/// <summary>
		/// Only the positional licence data or path counts here; Run rejects a second positional
		/// token with BadSyntax.
		/// </summary>
		public override int? MaxArguments {
			get {
				return 1;
			}
		}

		public override IEnumerable<string> Syntax {
			get {
				return new string[] {
					"pkie-config " + Name + " [licence-data | licence-file-path] [-r] [-c] " +
						"[-f activation-certificate] [-m]",
					string.Empty,
					"Arguments",
					"    licence-data | licence-file-path                (optional)",
					"        String contents of a licence or the file path to it. Usage of this argument ",
					"        is deprecated starting version 3.0 of PKI Express.",
					string.Empty,
					"Options",
					"    -r, --request                 Generates information for an online licence request (optional)",
					"    -c, --check                   Checks whether the current licence is valid (optional)",
					"    -f <activation-certificate>, --file   Performs manual activation (optional)",
					string.Empty,
					"Examples",
					"    (execute the commands below in the directory where the licence files are saved)",
					string.Empty,
					"    Activation of a licence file given as argument (deprecated):",
					string.Empty,
					"    pkie-config " + Name + " licence.xml",
					string.Empty,
					"    Automatic activation of the saved licence:",
					string.Empty,
					"    pkie-config " + Name,
					string.Empty,
					"    Generation of the information for an online licence request:",
					string.Empty,
					"    pkie-config " + Name + " -r",
					string.Empty,
					"    Manual activation with the activation certificate, in case the licence has not ",
					"    been automatically activated online:",
					string.Empty,
					"    (the activation certificate may be solicited using the -r option, and it is ",
					"    read from the current directory)",
					string.Empty,
					"    pkie-config " + Name + " -f " + ActivationFileName,
					string.Empty,
					"    Check of the current licence; `pkie-config " + Name + "`",
					"    returns with status code 4 (NotActivated) if the licence ",
					"    is not valid:",
					string.Empty,
					"    pkie-config " + Name + " -c"
				};
			}
		}

		protected override IEnumerable<string> Execute(List<string> arguments, ActivateCommandOptions options) {
			
			License givenLicense = null;
			// Parsed before the state check, so a malformed argument fails with BadLicense before
			// any state is printed.
			if (arguments.Any()) {
				// A license argument was given
				givenLicense = parseGivenLicense(arguments[0]);
			}

			ActivationStates state;
			SignedActivation currentActivation;

			// An InvalidLicense error is downgraded to NotActive with no current activation, so
			// the flow below goes on to install a licence instead of failing.
			try {
				state = Activation.Check(false, out currentActivation);
				printActivationState(state, currentActivation);
			} catch (CommandException ce) when (ce.ReturnCode == ReturnCodes.InvalidLicense) {
				Console.WriteLine("Error in license validation: " + ce.Message +
					" Installing new licence now.");
				state = ActivationStates.NotActive;
				currentActivation = null;
			}

			if (options.Check) {

				// Return with error if the licence is not valid
				if (state != ActivationStates.Active) {
					// With -c nothing is changed: an Active state returns normally and any other
					// state exits with NotActivated and an empty message.
					throw new CommandException(string.Empty, ReturnCodes.NotActivated);
				}

			} else if (options.Request) {
				// If the "request" option was given, print the request text and return

				License license = getGivenOrSavedLicense(givenLicense, currentActivation);

				// Only prints and saves the request; no activation is attempted.
				getRequest(license);

			} else if (!string.IsNullOrEmpty(options.File)) {
				// If the "file" option was given, it's a manual activation
				activateManually(options.File);
			} else if (state == ActivationStates.Active) {

				// Check if a new licene file is given
				if (givenLicense != null) {
					// A licence given while one is already active is installed and activated
					// online, replacing the current activation.
					activate(givenLicense);
				} else {
					// Otherwise, try re-activation from existing activation files
					if (File.Exists(ActivationFileName)) {
						// currentActivation is non-null here, since printActivationState already
						// dereferenced it for the Active state; only a file with a later
						// activation date is applied.
						activateManuallyIfNewer(ActivationFileName, currentActivation);
					}
				}
			} else {
				// When not active, a saved activation file in the current directory takes
				// precedence; otherwise the licence must come from the argument or the existing
				// (possibly Stale) activation, or LicenseNeeded is thrown.
				if (File.Exists(ActivationFileName)) {
					activateManually(ActivationFileName);
				} else {
					License license = getGivenOrSavedLicense(givenLicense, currentActivation);
					activate(license);
				}
			}

			// Everything is printed directly, so a null result makes Run output nothing further.
			return null;
		}

		/// <summary>
		/// Prefers the argument licence, then the licence embedded in the existing activation, and
		/// throws LicenseNeeded when neither exists.
		/// </summary>
		private License getGivenOrSavedLicense(
				License givenLicense,
				SignedActivation currentActivation) {

			// Check if the user provided the license's binary representation as an argument
			if (givenLicense != null) {
				return givenLicense;
			} else {

				// Otherwise, try to automatically get from auto-activation
				if (currentActivation != null) {
					return License.DecodeBinary(currentActivation.TbsActivation.License);
				}
				// Otherwise, return error

				throw new CommandException(
					"The license was not given and, currently, " +
					"there is no existing license activation", ReturnCodes.LicenseNeeded);
			}
		}

		/// <summary>
		/// Stale means a licence exists but the machine serial number does not match; any other
		/// state prints nothing. The Active case requires a non-null activation.
		/// </summary>
		private void printActivationState(ActivationStates state, SignedActivation currentActivation) {
			switch (state) {

				case ActivationStates.Active:
					Console.WriteLine("There is currently an active license");
					Console.WriteLine(JsonConvert.SerializeObject(
						License.DecodeBinary(currentActivation.TbsActivation.License),
						Formatting.Indented));
					break;

				case ActivationStates.NotActive:
					Console.WriteLine("No active license was found");
					break;

				case ActivationStates.Stale:
					Console.WriteLine("There is an existing license, but the serial number is unknown");
					break;
			}
		}

		/// <summary>
		/// Any argument containing a backslash is read as a file and decoded as an XML licence;
		/// everything else must be base64 of the binary encoding. For example "C:\lic\licence.xml"
		/// is read from disk, while "licence.xml" goes to base64 decoding, fails on the dot, and
		/// ends in BadLicense.
		/// </summary>
		private License parseGivenLicense(string licenseArg) {

			// Maybe the license given as argument is actually a file path
			if (licenseArg.Contains(@"\")) {
				// XML licence files are Unicode encoded
				return License.DecodeXml(Util.ReadFile(licenseArg));
			} else {
				// User provided the license binary encoding
				byte[] licenseBytes;
				try {
					licenseBytes = Convert.FromBase64String(licenseArg);
				} catch {
					// Any base64 decoding failure, such as invalid characters or bad length,
					// becomes BadLicense.
					throw new CommandException(
						"The license given as parameter does not seem to be a base64 or a file path", ReturnCodes.BadLicense);
				}


				return License.DecodeBinary(licenseBytes);
			}
		}

		/// <summary>
		/// Decoding errors become ActivationError; exceptions from Activation.Activate itself
		/// propagate unchanged.
		/// </summary>
		private void activateManually(string activationFile) {

			// Load activation file
			Console.WriteLine("Reading activation file " + activationFile);
			string activationFileContent = Util.ReadFileText(activationFile, Util.PemFileEncoding);
			SignedActivation signedActivation;
			try {
				signedActivation = SignedActivation.Decode(activationFileContent);
			} catch (Exception ex) {
				throw new CommandException(
					"Error reading activation certificate: " + ex.Message, ReturnCodes.ActivationError);
			}

			// Activate
			Activation.Activate(signedActivation);

			// Recheck
			recheck();
		}

		/// <summary>
		/// Unlike activateManually, an unreadable file is only reported and the method returns,
		/// leaving the current activation in place.
		/// </summary>
		private void activateManuallyIfNewer(string activationFile, SignedActivation currentActivation) {

			// Load activation file
			Console.WriteLine("Verifying if there is a new activation file " + activationFile);
			SignedActivation signedActivation;
			try {
				signedActivation = SignedActivation.Decode(Util.ReadFileText(activationFile, Util.PemFileEncoding));
			} catch (Exception ex) {
				Console.WriteLine("Existing activation file could not be loaded: " + ex.Message);
				return;
			}

			// If the activation in the file is not newer than the current one, do not activate
			if (signedActivation.TbsActivation.ActivationDate <= currentActivation.TbsActivation.ActivationDate) {
				// Equal dates also skip, so running the command again with the same file changes
				// nothing.
				Console.WriteLine(string.Format(
					"The activation file {0} has activation date {1} while current activation date is {2}. Skipping activation",
					activationFile, signedActivation.TbsActivation.ActivationDate.ToLocalTime(), currentActivation.TbsActivation.ActivationDate.ToLocalTime()) + ".");
				return;
			}

			// Activate
			Activation.Activate(signedActivation);

			// Recheck
			recheck();
		}

		/// <summary>
		/// The licence is loaded into PkiConfig first, so a licence rejected there fails with
		/// InvalidLicense before any network request.
		/// </summary>
		private void activate(License license) {

			// Update Melsano.Pki.Config
			Console.WriteLine("Settings license on Pki Config...");
			try {

				PkiConfig.LoadLicense(license.GetBinaryEncoded());

			} catch (Melsano.Pki.LicenseException ex) {

				throw new CommandException(ex.Message, ReturnCodes.InvalidLicense);

			}

			Console.WriteLine("Requesting activation online...");
			SignedActivation signedActivation;
			try {

				// If the online request fails for any reason, the method prints a manual request
				// and returns without throwing, so the command still exits Ok while not activated.
				signedActivation = Activation.RequestActivation(license);

			} catch (Exception ex) {
				// Automatic activation failed
				Console.WriteLine();
				Console.WriteLine(string.Format(
						"Automatic activation failed due to the following error:\r\n\r\n{0}\r\n",
						ex));

				// Generates the activation text and prints for manual activation 
				getRequest(license);

				return;

			}

			// Activate
			Activation.Activate(signedActivation);

			// Recheck license
			recheck();
		}

		/// <summary>
		/// The PEM request is both printed and saved as RequestFileName in the working directory; a
		/// failed write is only reported, and the printed text remains usable.
		/// </summary>
		private void getRequest(License license) {

			// Obtains the the to-be-signed activation
			TbsActivation request = Activation.GetTbsActivation(license);
			string requestText = request.GetPemEncoded();

			// Print request text
			Console.WriteLine();
			Console.WriteLine("Please follow the instructions below to complete the activation:");
			Console.WriteLine();
			Console.WriteLine(requestText);
			Console.WriteLine();

			// Also write the request to the file system
			try {
				File.WriteAllText(RequestFileName, requestText, Util.PemFileEncoding);
				Console.WriteLine("Request file " + RequestFileName + " written to the current directory.");
			} catch {
				Console.WriteLine("The request file could not be written to the current directory.");
			}

			Console.WriteLine();
			Console.WriteLine("After that, execute the activate command again to confirm the activation.");
		}

		/// <summary>
		/// Uses the same non-renewing Check(false) as Execute and turns any non-Active result into
		/// ActivationError, so an activation call that returns normally but leaves no valid state
		/// still fails.
		/// </summary>
		private void recheck() {
			Console.WriteLine("Verifying...");
			SignedActivation currentActivation;
			ActivationStates state = Activation.Check(false, out currentActivation);
			printActivationState(state, currentActivation);
			if (state != ActivationStates.Active) {
				throw new CommandException("Activation check failed", ReturnCodes.ActivationError);
			}

			Console.WriteLine("Congratulations, activation completed!");
		}
	}
}
