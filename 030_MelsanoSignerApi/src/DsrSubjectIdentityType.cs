/*
 * Identity attribute kinds for a DSR subject, numbered 0 (ID_CPF) to 10 (GEO_COUNTRY); inserting a
 * member shifts later values.
 */
namespace Melsano.Signer.Api
{
    public enum DsrSubjectIdentityType
    {
        ID_CPF,
        CONTACT_EMAIL,
        CONTACT_PHONE,
        NAME_FIRST,
        NAME_LAST,
        GEO_STREET_NAME,
        GEO_PROVINCE,
        GEO_POSTAL_CODE,
        DEMOGRAPHIC_DOB,
        GEO_CITY_NAME,
        GEO_COUNTRY

    }
}
