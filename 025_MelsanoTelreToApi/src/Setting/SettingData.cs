/*
 * Carries a single setting value as a string.
 */
namespace Melsano.TelreTo.Api.Setting
{
	public class SettingData
	{
		public string Value { get; set; }
	}
}
