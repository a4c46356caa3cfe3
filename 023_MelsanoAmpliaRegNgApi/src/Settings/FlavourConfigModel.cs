/*
 * Flavour settings sent to clients: UI labels, registration agent statuses and the list of states.
 */
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Configuration;
#nullable enable

namespace Melsano.AmpliaRegNg.Api.Settings
{
	public class FlavourConfigModel
	{
		public Labels Labels { get; set; } = null!;
		public List<RegistrationAgentStatus> RegistrationAgentStatus { get; set; } = null!;
		public List<StateModel> States { get; set; } = null!;
	}
}
