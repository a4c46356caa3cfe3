/*
 * SAF search kinds numbered from 0, so Query is the enum's default value.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SafSearchTypes
    {
        Query = 0,
        Top = 1,
        OrderData = 2,
        // Members the site (006) uses.
        GenericSearchByFeature = 3,
        SearchByOrderData = 4,
        Test = 5,
        Validation = 6,
    }
}
