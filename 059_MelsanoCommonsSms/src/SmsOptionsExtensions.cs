/*
 * Works out from the SMS options whether sending is on: true, false, or null when the options
 * alone cannot decide.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace Melsano.Commons.Sms
{
	internal static class SmsOptionsExtensions
	{
		public static bool? IsConfigured(this SmsOptions options)
		{
#pragma warning disable 612
			if (!String.IsNullOrEmpty(options.Type))
#pragma warning restore 612
			{
				return true;
			}

			return null;
		}

		public static bool? IsEnabled(this SmsOptions options)
		{
			// Disabled wins over everything else. Next comes an explicit Enabled, then a non-empty
			// Type meaning true; otherwise the result is null.
			if (options.Disabled)
			{
				return false;
			}
#pragma warning disable 612
			if (options.Enabled.HasValue)
#pragma warning restore 612
			{
#pragma warning disable 612
				return options.Enabled.Value;
#pragma warning restore 612
			}

			return options.IsConfigured();
		}
	}
}
