/*
 * Open-order query categories, explicitly valued 1 to 3.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OpenOrderQueryType
    {
        InValidation = 1,
        Pending = 2,
        Other = 3
    }
}
