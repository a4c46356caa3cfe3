namespace Melsano.AmpliaRegNg.Api.Validators
{
    // One validator per validation attribute of this API; the site registers the implementations
    // and the attributes get them from the ValidationContext.

    public interface IBirthDateValidator : IValidator { }

    public interface IConditionalRequiredValidator : IValidator { }

    public interface IFlavourIdentifierValidator : IValidator { }

    public interface IFlavourOrganizationIdentifierValidator : IValidator { }

    public interface IPhoneNumberValidator : IValidator { }

    public interface IRequiredForFlavourValidator : IValidator { }
}
