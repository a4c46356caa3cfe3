/*
 * Implements ISerialNumberProvider by returning Util.GenerateUniqueSerialNumber() as a string.
 */
using Melsano.AmpliaRegNg.Site.Classes;

public class SerialNumberProvider : ISerialNumberProvider
{
    public string Generate()
    {
        return Util.GenerateUniqueSerialNumber().ToString();
    }
}
