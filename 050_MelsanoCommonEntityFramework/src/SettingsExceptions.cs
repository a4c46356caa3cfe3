/*
 * Exceptions raised by settings reads and writes, which the settings manager passes to
 * WrapException before throwing.
 */
using System;

namespace Melsano.CommonEntityFramework
{
    public class SettingNotConfiguredException : Exception
    {
        public SettingNotConfiguredException() : base("The target setting is not configured.") { }
    }

    public class RequiredSettingException : Exception
    {
        public RequiredSettingException() : base("The target setting is required and cannot be erased.") { }
    }

    public class SettingCastException : Exception
    {
        public Type TargetType { get; private set; }
        public string OriginalValue { get; private set; }

        public SettingCastException(Type targetType, string originalValue)
            : base(string.Format("The target setting's value ({1}) could not be converted to {0}.", targetType, originalValue))
        {
            TargetType = targetType;
            OriginalValue = originalValue;
        }
    }

    public class InvalidSettingFormatException : Exception
    {
        public InvalidSettingFormatException() : base("The target setting does not accept the value's format.") { }
    }
}
