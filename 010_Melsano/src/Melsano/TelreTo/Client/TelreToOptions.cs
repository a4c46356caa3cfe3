using Melsano.TelreTo.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Melsano.TelreTo.Client
{
	/// <summary>
	/// Configuration options for the TelreTo service client.
	/// </summary>
	public class TelreToOptions
    {
        /// <summary>
        /// Address of the TelreTo API service.
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// The API access token of a TelreTo account.
        /// </summary>
        public string ApiKey { get; set; }


        /// <summary>
        /// Timeout in seconds (default is 5 minutes).
        /// </summary>
        public TimeSpan? Timeout { get; set; }


		/// <summary>
		/// Timeout in seconds (default is 5 minutes).
		/// </summary>
		public double? TimeoutSeconds {
			// Mirrors Timeout, so it is null when no timeout is set and the client's default
			// applies.
			get {
				return Timeout?.TotalSeconds;
			}
			set {
				// Null clears Timeout; a value such as 30 gives a 30-second TimeSpan.
				Timeout = (value.HasValue ? TimeSpan.FromSeconds(value.Value) : null);
			}
		}

		/// <summary>
		/// The culture to use for the API requests. Used in error messages or guidance messages.
		/// The default is the Thread's <see cref="System.Threading.Thread.CurrentUICulture"/>.
		/// </summary>
		public CultureInfo Culture { get; set; }

        /// <summary>
        /// Configuration-friendly form of Culture; empty or null clears it, and an unknown name
        /// throws CultureNotFoundException.
        /// </summary>
        public string CultureName
        {
            get => Culture?.Name;
            set => Culture = !String.IsNullOrEmpty(value) ? new CultureInfo(value) : null;
        }


        /// <summary>
        /// TelreTo options related to biometric services.
        /// </summary>
        public RestBioOptions Bio { get; set; } = new RestBioOptions();

		/// <summary>
		/// <para>
		/// A dictionary-like object containing extra tags to be sent in the request on all methods for
		/// all instances of <see cref="TelreToService"/> and <see cref="TelreToHttpClient"/>.
		/// While it's a string->string dictionary, the actual values are required to be valid names according
		/// to the service's tag naming rules.
		/// I.e., if values given do not follow these rules, exceptions may be raised from successive calls sent
		/// using the services constructed with the configurations here.
		/// Standard names are given in the <see cref="StandardTags"/> static class.
		/// </para>
		/// <para>
		/// Tags given here are the "default" request tags. This means tags can be overriden on a per-call basis
		/// (see <c>WithTags</c> methods or the overloads taking object options)) using values with
		/// the same name, or extended by using different names. When overriding, all values will be replaced.
		/// </para>
		/// See <see cref="StandardTags"/> for a list of tag names provided by this library.
		/// </summary>
		public Dictionary<string, List<string>> StandardRequestTags { get; set; }
	}
}
