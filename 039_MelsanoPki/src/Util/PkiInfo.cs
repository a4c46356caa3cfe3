using System;
using System.Collections.Concurrent;
using System.Reflection;
using Melsano.Pki.Util.Licensing;

namespace Melsano.Pki.Util
{
	/// <summary>
	/// Gives general information about the PKI system.
	/// </summary>
	public static class PkiInfo
	{
		/// <summary>
		/// Gets the license information associated to this instance of the PKI system.
		/// </summary>
		public static LicenseInfo License
		{
			// Each read retries the licence check while no validated licence exists; a failed
			// check is only logged, so this getter never throws for licence problems and returns
			// null instead.
			get
			{
				// if no validated license is available, check
				if (LicenseManager.ValidatedLicense == null)
				{
					try
					{
						LicenseManager.Check();
					}
					catch (Exception ex)
					{
						Logger.Info(ex, "License could not be validated");
					}
				}

				if (LicenseManager.ValidatedLicense != null)
				{
					// A fresh LicenseInfo wraps the validated licence on every read.
					return new LicenseInfo(LicenseManager.ValidatedLicense);
				}

				return null;
			}
		}


		/// <summary>
		/// Gets the version of Melsano PKI.
		/// </summary>
		public static Version Version
		{
			get
			{
				// Reports the version of the assembly holding this code, not of the calling
				// application.
				return Assembly.GetExecutingAssembly().GetName().Version;
			}
		}
	}
}
