/*
 * Request and response shapes for managing notification providers per channel: a catalog of
 * provider types and their fields, configured entries with order and state, details with values
 * and secret states, save, test, enable and reorder requests, plus per-channel delivery summaries
 * and paged error lists. Save and test requests share one shape, the test adding an optional id
 * and a destination.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Notifications.Providers
{
	/// <summary>
	/// Counts for one channel; ProvidersWithAuthenticationFailure lists provider names as strings.
	/// </summary>
	public class NotificationChannelSummaryModel
	{
		public NotificationChannel Channel { get; set; }
		public int Total { get; set; }
		public int Successes { get; set; }
		public int Failures { get; set; }
		public int AuthenticationFailures { get; set; }
		public List<string> ProvidersWithAuthenticationFailure { get; set; }
	}

	public class NotificationErrorModel
	{
		public Guid Id { get; set; }
		public NotificationChannel Channel { get; set; }
		public string ProviderName { get; set; }
		public DateTimeOffset AttemptDate { get; set; }
		public NotificationFailureKind? FailureKind { get; set; }
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// A page of errors; NextBeforeDate and NextBeforeId are nullable and typed like an item's
	/// AttemptDate and Id.
	/// </summary>
	public class NotificationErrorPageModel
	{
		public List<NotificationErrorModel> Items { get; set; }
		public DateTimeOffset? NextBeforeDate { get; set; }
		public Guid? NextBeforeId { get; set; }
	}

	public class NotificationProviderCatalogModel
	{
		public List<NotificationProviderTypeModel> Types { get; set; }
		public bool IsUiConfigurationEnabled { get; set; }
		public string ManualUrl { get; set; }
	}

	/// <summary>
	/// Id is nullable here, unlike in the details model; PerformanceScore is a decimal and Order an
	/// int.
	/// </summary>
	public class NotificationProviderEntryModel
	{
		public Guid? Id { get; set; }
		public NotificationChannel Channel { get; set; }
		public string ProviderName { get; set; }
		public int Order { get; set; }
		public bool HasData { get; set; }
		public decimal PerformanceScore { get; set; }
		public bool IsEnabled { get; set; }
		public string ProviderType { get; set; }
		public NotificationProviderOrigin Origin { get; set; }
		public bool IsInCatalog { get; set; }
		public bool HasConfigurationError { get; set; }
		public DateTimeOffset? LastAuthenticationFailureDate { get; set; }
	}

	/// <summary>
	/// Pairs an entry id with an Order value.
	/// </summary>
	public class NotificationProviderEntryReorderItem
	{
		public Guid Id { get; set; }
		public int Order { get; set; }
	}

	public class NotificationProviderFieldModel
	{
		public string Key { get; set; }
		public NotificationProviderFieldKind Kind { get; set; }
		public bool Required { get; set; }
		public string DefaultValue { get; set; }
		public List<string> Options { get; set; }
	}

	/// <summary>
	/// Values holds plain strings per key, while Secrets maps each key to a
	/// NotificationProviderSecretState rather than a string.
	/// </summary>
	public class NotificationProviderDetailsModel
	{
		public Guid Id { get; set; }
		public NotificationChannel Channel { get; set; }
		public string ProviderName { get; set; }
		public string ProviderType { get; set; }
		public NotificationProviderOrigin Origin { get; set; }
		public bool IsEnabled { get; set; }
		public bool IsInCatalog { get; set; }
		public bool HasConfigurationError { get; set; }
		public Dictionary<string, string> Values { get; set; }
		public Dictionary<string, NotificationProviderSecretState> Secrets { get; set; }
	}

	public class NotificationProviderSetEnabledRequest
	{
		public bool IsEnabled { get; set; }
	}

	/// <summary>
	/// Secrets here maps keys to strings, unlike the details model, which exposes only a
	/// NotificationProviderSecretState per key.
	/// </summary>
	public class NotificationProviderSaveRequest
	{
		public string ProviderName { get; set; }
		public string ProviderType { get; set; }
		public Dictionary<string, string> Values { get; set; }
		public Dictionary<string, string> Secrets { get; set; }
	}

	/// <summary>
	/// Inherits all save fields; Id is nullable and Destination is a plain string.
	/// </summary>
	public class NotificationProviderTestRequest : NotificationProviderSaveRequest
	{
		public Guid? Id { get; set; }
		public string Destination { get; set; }
	}

	/// <summary>
	/// FailureKind is nullable, as in NotificationErrorModel.
	/// </summary>
	public class NotificationProviderTestResult
	{
		public bool Success { get; set; }
		public string ErrorMessage { get; set; }
		public NotificationFailureKind? FailureKind { get; set; }
	}

	public class NotificationProviderTypeModel
	{
		public NotificationChannel Channel { get; set; }
		public string Type { get; set; }
		public List<NotificationProviderFieldModel> Fields { get; set; }
	}
}
