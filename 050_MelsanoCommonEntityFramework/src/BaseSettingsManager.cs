/*
 * Stores settings as key/value rows in a Setting table, using the names of TEnum's members as
 * keys. The typed getters go through GetStringValue, which treats a missing or empty row as unset,
 * then parse the text and wrap failures through the subclass's WrapException. Sensitive and
 * Required attributes on enum members are read once in the constructor. They drive masking in
 * GetDisplayValue and the empty-value check in SetAsync. SetAsync validates the value, updates or
 * inserts the row and saves through the context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Melsano.DataAnnotations;

namespace Melsano.CommonEntityFramework
{
    public class SettingInfo<TEnum>
    {
        public TEnum Key { get; set; }
        public bool IsSensitive { get; set; }
        public bool IsRequired { get; set; }
    }

    public abstract class BaseSettingsManager<TEnum>
    {
        protected DbContext Context { get; private set; }
        protected IDbSet<Setting> Table { get; private set; }

        private const int MinimumLengthForHint = 20;
        private readonly HashSet<TEnum> SensitiveSettings = new HashSet<TEnum>();
        private readonly HashSet<TEnum> RequiredSettings = new HashSet<TEnum>();

        /// <summary>
        /// The context must be both an ISettingStoreContext and a DbContext, because SetAsync saves
        /// through the DbContext.
        /// </summary>
        protected BaseSettingsManager(ISettingStoreContext context)
        {
            Context = context as DbContext;

            if (Context == null)
                throw new ArgumentException("The context argument must be a class that derives from System.Data.Entity.DbContext", "context");

            Table = context.SettingsTable;

            CacheAttributes();
        }

        protected string GetDisplayValue(TEnum key)
        {
            string value = GetStringValue(key);

            // Only sensitive keys are masked. A 26-character value shows only its first two and
            // last two characters, as in "ab..yz", while any value of 1 to 19 characters shows as
            // "****".
            if (string.IsNullOrEmpty(value) || !SensitiveSettings.Contains(key))
                return value;
            else if (value.Length >= MinimumLengthForHint)
                return string.Format("{0}..{1}", value.Substring(0, 2), value.Substring(value.Length - 2, 2));
            else
                return "****";
        }

        protected string GetStringValue(TEnum key, bool allowNull = true)
        {
            var keyCode = key.ToString();
            var entry = Table.FirstOrDefault(s => s.Key == keyCode);

            // An empty stored string counts the same as a missing row, and with allowNull false
            // both throw the wrapped SettingNotConfiguredException.
            if (entry != null && !string.IsNullOrEmpty(entry.Value))
                return entry.Value;
            else if (!allowNull)
                throw WrapException(key, new SettingNotConfiguredException());
            else
                return null;
        }

        protected List<byte[]> GetByteArrayCollectionValue(TEnum key, bool allowNull = true)
        {
            var textValue = GetStringValue(key, allowNull);

            if (string.IsNullOrEmpty(textValue))
                return new List<byte[]>();

            try
            {
                // The text is a comma-separated list of Base64 items, so "AAE=,Ag==" yields two
                // arrays. A single bad item fails the whole read with a wrapped
                // SettingCastException.
                return textValue
                    .Split(',')
                    .Select(p => Convert.FromBase64String(p))
                    .ToList();
            }
            catch
            {
                throw WrapException(key, new SettingCastException(typeof(List<byte[]>), textValue));
            }
        }

        protected bool? GetNullableBoolValue(TEnum key)
        {
            return GetValue(key, s => (bool?)bool.Parse(s));
        }

        protected int? GetNullableIntValue(TEnum key)
        {
            return GetValue(key, s => (int?)int.Parse(s));
        }

        protected byte[] GetBinaryBase64Value(TEnum key, bool allowNull = true)
        {
            return GetValue(key, s => Convert.FromBase64String(s), allowNull);
        }

        protected Uri GetUriValue(TEnum key, bool allowNull = true)
        {
            return GetValue(key, s => new Uri(s), allowNull);
        }


        protected T GetEnumValue<T>(TEnum key, T defaultValue = default(T), bool allowNull = true) where T:struct
        {
            var textValue = GetStringValue(key, allowNull);

            T value;

            // Unlike GetValue, unparseable text does not throw here. It falls back to
            // defaultValue, as a missing setting does when allowNull is true.
            if (textValue != null
                && Enum.TryParse<T>(textValue, out value))
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }

        protected T GetValue<T>(TEnum key, Func<string, T> parser, bool allowNull = true)
        {
            var textValue = GetStringValue(key, allowNull);

            // A missing setting yields default(T), for example null for int? or Uri. Only
            // exceptions from the parser are wrapped as SettingCastException.
            if (textValue == null)
                return default(T);

            try
            {
                return parser(textValue);
            }
            catch
            {
                throw WrapException(key, new SettingCastException(typeof(T), textValue));
            }
        }

        public SettingInfo<TEnum> this[TEnum key]
        {
            get
            {
                // Built fresh on each call from the cached attribute sets, so any key gets a
                // result, even one that was never stored.
                return new SettingInfo<TEnum>
                {
                    Key = key,
                    IsSensitive = SensitiveSettings.Contains(key),
                    IsRequired = RequiredSettings.Contains(key)
                };
            }
        }

        public IEnumerable<SettingInfo<TEnum>> Enumerate()
        {
            return Enum.GetValues(typeof(TEnum))
                .Cast<TEnum>()
                .Select(s => this[s]);
        }

        public async Task SetAsync(TEnum key, string value)
        {
            // Validate setting if it has been set (either for first time or to a new value)
            if (string.IsNullOrEmpty(value))
            {
                // Clearing a required setting is refused before any database access.
                if (RequiredSettings.Contains(key))
                    throw WrapException(key, new RequiredSettingException());
            }
            else if (!ValidateSetting(key, value))
            {
                throw WrapException(key, new InvalidSettingFormatException());
            }

            // An empty value reaches this point without validation and is stored as is, so later
            // reads treat it as unset.
            var keyCode = key.ToString();
            var entry = Table.FirstOrDefault(s => s.Key == keyCode);

            // Updates the tracked row or adds a new one; nothing reaches the database until
            // SaveChangesAsync.
            if (entry != null)
                entry.Value = value;
            else
                Table.Add(new Setting { Key = keyCode, Value = value });

            await Context.SaveChangesAsync();
        }

        private void CacheAttributes()
        {
            var keyType = typeof(TEnum);

            foreach (var key in Enum.GetValues(keyType).Cast<TEnum>())
            {
                // Finds each member's field by name and reads its attributes without inheritance.
                var attributes = keyType.GetField(key.ToString()).GetCustomAttributes(false).Cast<Attribute>();

                if (attributes.Any(a => a is SensitiveAttribute))
                    SensitiveSettings.Add(key);

                if (attributes.Any(a => a is System.ComponentModel.DataAnnotations.RequiredAttribute))
                    RequiredSettings.Add(key);
            }
        }

        protected abstract Exception WrapException(TEnum key, Exception exception);
        protected abstract bool ValidateSetting(TEnum key, string value);
    }
}
