using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes method to provide actual <see cref="SpaDefaultPageParameters"/>.
	/// </summary>
	public interface ISpaDefaultPageParametersProvider
	{
		/// <summary>
		/// Gets the <see cref="SpaDefaultPageParameters"/> for a request.
		/// </summary>
		ValueTask<SpaDefaultPageParameters> GetAsync();
	}
}
