/*
 * Template field input kinds with explicit values 0 to 10 and no Code strings; Text at 0 is the
 * default.
 */
namespace Melsano.Signer.Api
{
    public enum TemplateFieldTypes
    {
        Text = 0,
        Email = 1,
        Date = 2,
        ZipCode = 3,
        Identifier = 4,
        CompanyIdentifier = 5,
        MobilePhone = 6,
        SingleChoice = 7,
        Checkbox = 8,
        Number = 9,
        Currency = 10
    }
}
