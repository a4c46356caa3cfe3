/*
 * Three modes a field can take, numbered from one.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum FieldModes
    {
        Disabled = 1,
        Optional = 2,
        Required = 3
    };
}
