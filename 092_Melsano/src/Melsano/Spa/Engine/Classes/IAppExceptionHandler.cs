using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Classes
{
	/// <summary>
	/// Exposes method to handle application exceptions.
	/// </summary>
	public interface IAppExceptionHandler
	{
		/// <summary>
		/// Handles exceptions occured in the application.
		/// </summary>
		Task HandleAsync(HttpContext context);
	}
}
