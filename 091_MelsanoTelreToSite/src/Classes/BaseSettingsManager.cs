/*
 * Reads and writes application settings stored as string key/value rows in an Entity Framework
 * table, with each key being an enum member name. The constructor scans the enum's fields once for
 * Sensitive and Required attributes. Those cached sets drive masking in GetDisplayValue, the
 * required check in Set and SetAsync, and the flags in the SettingInfo indexer. The typed getters
 * all start from GetStringValue, which treats a missing row and an empty value alike. Parse
 * failures are turned into SettingCastException and passed through the subclass's WrapException,
 * and subclasses also supply ValidateSetting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Melsano.CommonEntityFramework;
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes {

	/// <summary>
	/// Base class for all custom settings manager implementations.
	/// </summary>
	public abstract class BaseSettingsManager<TEnum> {

		/// <summary>
		/// Sensitive values of at least this length show only their first two and last two
		/// characters, and shorter ones show as four asterisks.
		/// </summary>
		private const int MinimumLengthForHint = 20;
		private readonly HashSet<TEnum> SensitiveSettings = new HashSet<TEnum>();
		private readonly HashSet<TEnum> RequiredSettings = new HashSet<TEnum>();

		protected abstract Exception WrapException(TEnum key, Exception exception);
		protected abstract bool ValidateSetting(TEnum key, string value);

		protected DbContext Context { get; private set; }
		protected IDbSet<Setting> Table { get; private set; }

		protected BaseSettingsManager(ISettingStoreContext context) {
			Context = context as DbContext;
			// The cast is required because saving goes through Context, while reads go through the
			// SettingsTable of the interface.
			if (Context == null)	throw new ArgumentException("The context argument must be a class that derives from System.Data.Entity.DbContext", "context");
			Table = context.SettingsTable;
			// The sensitive and required sets are filled once here, and nothing changes them
			// afterwards.
			CacheAttributes();
		}

		#region Value getters

		protected virtual string GetDisplayValue(TEnum key) {
			string value = GetStringValue(key, true);
			if (String.IsNullOrEmpty(value) || !SensitiveSettings.Contains(key)) return value;
			else if (value.Length >= MinimumLengthForHint) {
				// For example, the 20-character value ABCDEFGHIJKLMNOPQRST is displayed as AB..ST.
				return String.Format("{0}..{1}", value.Substring(0, 2), value.Substring(value.Length - 2, 2));
			} else {
				return "****";
			}
		}

		/// <summary>
		/// Gets the setting named by a given key as a string. If the setting does not exist, the allowNull parameter tells whether to return null or throw.
		/// </summary>
		protected string GetStringValue(TEnum key, bool allowNull = true) {
			// Rows are keyed by the enum member's name, so renaming a member detaches it from its
			// stored value.
			string keyCode = key.ToString();
			var setting = Table.FirstOrDefault(s => s.Key == keyCode);
			// An empty stored value counts as not configured, the same as a missing row.
			if (setting != null && !String.IsNullOrEmpty(setting.Value)) {
				return setting.Value;
			} else if (!allowNull) {
				throw WrapException(key, new SettingNotConfiguredException());
			} else {
				return null;
			}
		}

		protected List<byte[]> GetByteArrayCollectionValue(TEnum key, bool allowNull = true) {
			string arrayValue = GetStringValue(key, allowNull);
			// A missing or empty value yields an empty list. Otherwise the value is a
			// comma-separated list of Base64 items, and AQI=,Aw== becomes the arrays {1,2} and
			// {3}. A single bad item fails the whole value.
			if (String.IsNullOrEmpty(arrayValue)) return new List<byte[]>();
			else {
				try {
					return arrayValue.Split(',').Select(p => Convert.FromBase64String(p)).ToList();
				} catch {
					throw WrapException(key, new SettingCastException(typeof(List<byte[]>), arrayValue));
				}
			}
		}

		protected byte[] GetByteArrayValue(TEnum key, bool allowNull = true) {
			string strValue = GetStringValue(key, allowNull);
			if (String.IsNullOrEmpty(strValue)) {
				if(!allowNull) throw WrapException(key, new SettingNotConfiguredException());
				return null;
			} else {
				try {
					return Convert.FromBase64String(strValue);
				} catch {
					throw WrapException(key, new SettingCastException(typeof(byte[]), strValue));
				}
			}
		}

		protected decimal GetDecimalValue(TEnum key) {
			string value = GetStringValue(key);
			// A missing setting reads as zero.
			if (value == null) return decimal.Zero;
			try {
				// TryParse does not throw, so text that cannot be parsed also yields zero. With
				// the invariant culture, 1,234.5 reads as 1234.5.
				decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decimalValue);
				return decimalValue;
			} catch {
				throw WrapException(key, new SettingCastException(typeof(decimal), value));
			}
		}

		protected bool GetBoolValue(TEnum key) {
			// allowNull is false here, so a missing value throws the wrapped
			// SettingNotConfiguredException instead of returning false.
			return GetValue(key, bool.Parse, false);
		}

		protected bool? GetNullableBoolValue(TEnum key) {
			return GetValue(key, s => (bool?)bool.Parse(s), true);
		}

		protected int? GetNullableIntValue(TEnum key) {
			return GetValue(key, s => (int?)int.Parse(s), true);
		}

		protected byte[] GetBinaryBase64Value(TEnum key, bool allowNull = true) {
			return GetValue(key, s => Convert.FromBase64String(s), allowNull);
		}

		protected Uri GetUriValue(TEnum key, bool allowNull = true) {
			return GetValue(key, s => new Uri(s), allowNull);
		}

		/// <summary>
		/// Enum.TryParse is case-sensitive here, and a missing value or an unknown name returns
		/// defaultValue. With allowNull false, a missing value throws first.
		/// </summary>
		protected T GetEnumValue<T>(TEnum key, T defaultValue = default(T), bool allowNull = true) where T : struct {
			var stringValue = GetStringValue(key, allowNull);
			T enumValue;
			if (stringValue == null || !Enum.TryParse(stringValue, out enumValue)) {
				return defaultValue;
			} else {
				return enumValue;
			}
		}


		/// <summary>
		/// Any exception from the parser is wrapped as a SettingCastException naming T, and a
		/// missing value with allowNull returns default(T).
		/// </summary>
		protected T GetValue<T>(TEnum key, Func<string, T> parser, bool allowNull = true) {
			string stringValue = GetStringValue(key, allowNull);
			if (stringValue == null) return default(T);
			try {
				return parser.Invoke(stringValue);
			} catch {
				throw WrapException(key, new SettingCastException(typeof(T), stringValue));
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Gets setting info for the given key.
		/// </summary>
		/// <param name="key">The key name.</param>
		public SettingInfo<TEnum> this[TEnum key] {
			get {
				// A new SettingInfo is built from the cached attribute sets on each access, so it
				// never reads the stored value.
				return new SettingInfo<TEnum> {
					Key = key,
					IsSensitive = SensitiveSettings.Contains(key),
					IsRequired = RequiredSettings.Contains(key)
				};
			}
		}

		/// <summary>
		/// Enumerate all SettingInfo objects mapped for the Enum parameter TEnum.
		/// </summary>
		public IEnumerable<SettingInfo<TEnum>> Enumerate() {
			// The sequence is lazy and yields one SettingInfo per enum value.
			return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(s => this[s]);
		}

		/// <summary>
		/// Sets a setting with the given key to the given value and saves the changes.
		/// </summary>
		public async Task SetAsync(TEnum key, string value) {
			// An empty value is rejected only for required keys and skips ValidateSetting. Stored
			// empty values are later read back as not configured.
			if (String.IsNullOrEmpty(value)) {
				if (RequiredSettings.Contains(key)) throw WrapException(key, new RequiredSettingException());
			} else {
				if (!ValidateSetting(key, value)) throw WrapException(key, new InvalidSettingFormatException());
			}
			string keyCode = key.ToString();
			var existingSetting = Table.FirstOrDefault(s => s.Key == keyCode);
			if (existingSetting != null) {
				existingSetting.Value = value;
			} else {
				Table.Add(new Setting { Key = keyCode, Value = value });
			}
			// SaveChangesAsync writes every pending change on the context, including changes made
			// through Set.
			await Context.SaveChangesAsync();
		}

		/// <summary>
		/// Sets a setting with the given key to the given value, without saving the changes.
		/// </summary>
		public void Set(TEnum key, string value) {
			// Validation and the upsert match SetAsync, but the change stays pending until the
			// caller saves the context.
			if (String.IsNullOrEmpty(value)) {
				if (RequiredSettings.Contains(key)) throw WrapException(key, new RequiredSettingException());
			} else {
				if (!ValidateSetting(key, value)) throw WrapException(key, new InvalidSettingFormatException());
			}
			string keyCode = key.ToString();
			var existingSetting = Table.FirstOrDefault(s => s.Key == keyCode);
			if (existingSetting != null) {
				existingSetting.Value = value;
			} else {
				Table.Add(new Setting { Key = keyCode, Value = value });
			}
		}

		#endregion

		private void CacheAttributes() {
			Type enumType = typeof(TEnum);
			foreach (TEnum key in Enum.GetValues(enumType)) {
				// Each member's field is looked up by its name to read the attributes declared on
				// it.
				var fi = enumType.GetField(key.ToString());
				var attributes = fi.GetCustomAttributes(false).Cast<Attribute>();
				if (attributes.Any(a => a is SensitiveAttribute)) {
					SensitiveSettings.Add(key);
				}
				if (attributes.Any(a => a is RequiredAttribute)) {
					RequiredSettings.Add(key);
				}
			}
		}

	}
}
