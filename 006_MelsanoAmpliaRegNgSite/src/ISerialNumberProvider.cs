/// <summary>
/// Gives each new certificate a unique serial number.
/// </summary>
public interface ISerialNumberProvider
{
    string Generate();
}
