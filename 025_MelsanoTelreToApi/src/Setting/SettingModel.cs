/*
 * A setting keyed by the Settings enum, with a string value and sensitivity and nullability flags.
 */
namespace Melsano.TelreTo.Api.Setting
{
	public class SettingModel
	{
		public Settings Key { get; set; }
		public string Value { get; set; }
		public bool IsSensitive { get; set; }
		public bool IsNullable { get; set; }
	}
}
