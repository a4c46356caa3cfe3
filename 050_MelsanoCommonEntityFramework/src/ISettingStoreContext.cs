/*
 * Exposes the Setting table that a context provides to BaseSettingsManager.
 */
using System.Data.Entity;

namespace Melsano.CommonEntityFramework
{
    public interface ISettingStoreContext
    {
        DbSet<Setting> SettingsTable { get; set; }
    }
}
