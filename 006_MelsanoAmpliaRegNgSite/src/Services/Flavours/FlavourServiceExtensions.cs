/*
 * Maps a state code to its display name through the flavour's States, returning the code itself
 * when unknown, e.g. "XX-9" gives "XX-9".
 */
using Melsano.AmpliaRegNg.Api.Addresses;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours
{
	public static class FlavourServiceExtensions
	{
		public static string GetStateName(this IFlavourService service, string code)
		{
			if (!service.States.TryGetValue(code, out var state))
			{
				return code;
			}
			return state.Name;
		}
	}
}
