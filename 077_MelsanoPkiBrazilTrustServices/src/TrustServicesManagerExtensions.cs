using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Melsano.Pki.BrazilTrustServices {
	/// <summary>
	/// Helpers that run discovery and then start an authentication with every discovered service in
	/// a single call.
	/// </summary>
	public static class TrustServicesManagerExtensions {

		/// <summary>
		/// Calls DiscoverByCpfAsync, then calls StartAuth for each service disocvered, returning the list of results.
		/// </summary>
		/// <param name="manager">The TruestServicesManager on which to call the methods</param>
		/// <param name="cpf">The CPF used to search for services whose certificates contains that CPF</param>
		/// <param name="redirectUrl">The URL to which the user should be redirected after the authentication completes (or fails).</param>
		/// <param name="sessionType">The type of session to start.</param>
		/// <param name="customState">A string you want to associate with this authentication. This string can be retrieved (unchanged) in the CompleteAuth method.</param>
		/// <param name="throwExceptions">Whether exceptions should be thrown, false if WebExceptions should be silenced.</param>
		public static async Task<List<TrustServiceAuthParameters>> DiscoverByCpfAndStartAuthAsync(this ITrustServicesManager manager, string cpf, string redirectUrl, TrustServiceSessionTypes sessionType, string customState, bool throwExceptions) {
			// Passes a null lifetime, which leaves the session lifetime to StartAuth's own
			// handling.
			return await DiscoverByCpfAndStartAuthAsync(manager, cpf, redirectUrl, sessionType, customState, throwExceptions, null);
		}

		/// <summary>
		/// Calls DiscoverByCpfAsync, then calls StartAuth for each service disocvered, returning the list of results.
		/// </summary>
		/// <param name="manager">The TruestServicesManager on which to call the methods</param>
		/// <param name="cpf">The CPF used to search for services whose certificates contains that CPF</param>
		/// <param name="redirectUrl">The URL to which the user should be redirected after the authentication completes (or fails).</param>
		/// <param name="sessionType">The type of session to start.</param>
		/// <param name="customState">A string you want to associate with this authentication. This string can be retrieved (unchanged) in the CompleteAuth method.</param>
		/// <param name="throwExceptions">Whether exceptions should be thrown, false if WebExceptions should be silenced.</param>
		public static async Task<List<TrustServiceAuthParameters>> DiscoverByCpfAndStartAuthAsync(this ITrustServicesManager manager, string cpf, string redirectUrl, TrustServiceSessionTypes sessionType, string customState = null, bool throwExceptions = false, TimeSpan? lifetime = null) {
			// With throwExceptions false, services that fail during discovery are left out rather
			// than ending the whole call.
			var services = await manager.DiscoverByCpfAsync(cpf, throwExceptions);
			// StartAuth runs in order for each discovered service. The CPF is passed to each one,
			// and an empty discovery returns an empty list.
			return services.ConvertAll(s => manager.StartAuth(s.Service, redirectUrl, sessionType, cpf, customState, lifetime));
		}

		/// <summary>
		/// Calls DiscoverByCnpjAsync, then calls StartAuth for each service disocvered, returning the list of results.
		/// </summary>
		/// <param name="manager">The TruestServicesManager on which to call the methods</param>
		/// <param name="cnpj">The CNPJ used to search for services whose certificates contains that CNPJ</param>
		/// <param name="redirectUrl">The URL to which the user should be redirected after the authentication completes (or fails).</param>
		/// <param name="sessionType">The type of session to start.</param>
		/// <param name="customState">A string you want to associate with this authentication. This string can be retrieved (unchanged) in the CompleteAuth method.</param>
		/// <param name="throwExceptions">Whether exceptions should be thrown, false if WebExceptions should be silenced.</param>
		public static async Task<List<TrustServiceAuthParameters>> DiscoverByCnpjAndStartAuthAsync(this ITrustServicesManager manager, string cnpj, string redirectUrl, TrustServiceSessionTypes sessionType, string customState, bool throwExceptions) {
			// Passes a null lifetime, which leaves the session lifetime to StartAuth's own
			// handling.
			return await DiscoverByCnpjAndStartAuthAsync(manager, cnpj, redirectUrl, sessionType, customState, throwExceptions, null);
		}

		/// <summary>
		/// Calls DiscoverByCnpj, then calls StartAuth for each service disocvered, returning the list of results.
		/// </summary>
		/// <param name="manager">The TruestServicesManager on which to call the methods</param>
		/// <param name="cnpj">The CNPJ used to search for services whose certificates contains that CNPJ</param>
		/// <param name="redirectUrl">The URL to which the user should be redirected after the authentication completes (or fails).</param>
		/// <param name="sessionType">The type of session to start.</param>
		/// <param name="customState">A string you want to associate with this authentication. This string can be retrieved (unchanged) in the CompleteAuth method.</param>
		/// <param name="throwExceptions">Whether exceptions should be thrown, false if WebExceptions should be silenced.</param>
		public static async Task<List<TrustServiceAuthParameters>> DiscoverByCnpjAndStartAuthAsync(this ITrustServicesManager manager, string cnpj, string redirectUrl, TrustServiceSessionTypes sessionType, string customState = null, bool throwExceptions = false, TimeSpan? lifetime = null) {
			// With throwExceptions false, services that fail during discovery are left out rather
			// than ending the whole call.
			var services = await manager.DiscoverByCnpjAsync(cnpj, throwExceptions);
			// The CNPJ goes to StartAuth in the same argument slot the CPF overload uses.
			return services.ConvertAll(s => manager.StartAuth(s.Service, redirectUrl, sessionType, cnpj, customState, lifetime));
		}

		/// <summary>
		/// Calls DiscoverByDocumentAsync, then calls StartAuth for each service disocvered, returning the list of results.
		/// </summary>
		/// <param name="manager">The TruestServicesManager on which to call the methods</param>
		/// <param name="documentType">The type of the document used to search for services whose certificates contains it</param>
		/// <param name="documentValue">The CPF of CNPJ number</param>
		/// <param name="redirectUrl">The URL to which the user should be redirected after the authentication completes (or fails).</param>
		/// <param name="sessionType">The type of session to start.</param>
		/// <param name="customState">A string you want to associate with this authentication. This string can be retrieved (unchanged) in the CompleteAuth method.</param>
		/// <param name="throwExceptions">Whether exceptions should be thrown, false if WebExceptions should be silenced.</param>
		public static async Task<List<TrustServiceAuthParameters>> DiscoverByDocumentAndStartAuthAsync(this ITrustServicesManager manager, DocumentType documentType, string documentValue, string redirectUrl, TrustServiceSessionTypes sessionType, string customState, bool throwExceptions) {
			// Passes a null lifetime, which leaves the session lifetime to StartAuth's own
			// handling.
			return await DiscoverByDocumentAndStartAuthAsync(manager, documentType, documentValue, redirectUrl, sessionType, customState, throwExceptions, null);
		}

		/// <summary>
		/// Calls DiscoverByDocumentAsync, then calls StartAuth for each service disocvered, returning the list of results.
		/// </summary>
		/// <param name="manager">The TruestServicesManager on which to call the methods</param>
		/// <param name="documentType">The type of the document used to search for services whose certificates contains it</param>
		/// <param name="documentValue">The CPF or CNPJ number</param>
		/// <param name="redirectUrl">The URL to which the user should be redirected after the authentication completes (or fails).</param>
		/// <param name="sessionType">The type of session to start.</param>
		/// <param name="customState">A string you want to associate with this authentication. This string can be retrieved (unchanged) in the CompleteAuth method.</param>
		/// <param name="throwExceptions">Whether exceptions should be thrown, false if WebExceptions should be silenced.</param>
		public static async Task<List<TrustServiceAuthParameters>> DiscoverByDocumentAndStartAuthAsync(this ITrustServicesManager manager, DocumentType documentType, string documentValue, string redirectUrl, TrustServiceSessionTypes sessionType, string customState = null, bool throwExceptions = false, TimeSpan? lifetime = null) {
			var services = await manager.DiscoverByDocumentAsync(documentType, documentValue, throwExceptions);
			// The raw document value is passed to StartAuth whatever documentType is.
			return services.ConvertAll(s => manager.StartAuth(s.Service, redirectUrl, sessionType, documentValue, customState, lifetime));
		}
	}
}
