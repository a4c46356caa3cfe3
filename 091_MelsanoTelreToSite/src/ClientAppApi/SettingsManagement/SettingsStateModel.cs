namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    /// <typeparam name="T">Type with current or default model.</typeparam>
    public class SettingsStateModel<T>
    {
        /// <summary>
        /// The subscription's own values; members may be null where nothing overrides the default.
        /// </summary>
        public T Current { get; set; }
        public T Default { get; set; }
    }
}
