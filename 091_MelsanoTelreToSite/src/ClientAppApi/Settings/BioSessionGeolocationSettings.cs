/*
 * Holds the geolocation capture settings for bio sessions. Each field is nullable, so an unset
 * value can be told apart from a chosen one. The state model adds lists of the capture types and
 * capture policies that can be chosen.
 */
using Melsano.TelreTo.Api;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Settings
{
	public class BioSessionGeolocationSettings
	{
		public BioSessionGeolocationCaptureTypes? CaptureType { get; set; }

		public BioSessionGeolocationCapturePolicies? CapturePolicy { get; set; }

		public int? BestEffortMaxAttempts { get; set; }

		public bool? BestEffortShowInstructions { get; set; }
	}

	public class BioSessionGeolocationSettingsStateModel : SettingsStateModel<BioSessionGeolocationSettings>
	{
		public List<BioSessionGeolocationCaptureTypes> AvailableCaptureTypes { get; set; }

		public List<BioSessionGeolocationCapturePolicies> AvailableCapturePolicies { get; set; }
	}
}
