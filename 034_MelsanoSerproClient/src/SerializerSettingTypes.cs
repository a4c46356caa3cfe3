/*
 * Internal choice between snake_case and camelCase naming; 0 matches neither member.
 */
namespace Melsano.SerproClient;

internal enum SerializerSettingTypes
{
    Snake = 1, Camel = 2
}
