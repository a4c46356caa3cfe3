/*
 * Data context contract whose only member is the SettingsTable set of Setting rows, for code that
 * needs just settings.
 */
using System.Data.Common;
using Melsano.Pki;
using Melsano.TelreTo.Site.Models;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.Entity;
using Microsoft.AspNet.Identity;
using Melsano.TelreTo.Site.Classes.Cache;
using System.Collections.Concurrent;

namespace Melsano.TelreTo.Site.Classes {
	public interface ISettingStoreContext {
		DbSet<Setting> SettingsTable { get; set; }
	}
}
