namespace Melsano.AmpliaRegNg.Site.Classes.Csv;

/// <summary>
/// One registration agent per row of the CAR report (DOC-ICP-05.03). With no Index attributes,
/// columns follow property declaration order.
/// </summary>
public class CarCsvModel
{
    public string Identifier { get; set; }
    public string Identification { get; set; }
    public string Name { get; set; }
    public string SocialName { get; set; }
    public string MotherName { get; set; }
    public DateTime? BirthDate { get; set; }
    public string RelationshipType { get; set; }
    public string Address { get; set; }
    public string MunicipalityOfWork { get; set; }
    public string WorkZipCode { get; set; }
    public string CarEducationLevel { get; set; }
    public string RegistrationAuthorityIdentifier { get; set; }
    public string EmissionProfile { get; set; }
    public DateTime UpdateDate { get; set; }
    public string CertificateIssuerCommonName { get; set; }
    public string CertificateSerialNumber { get; set; }
    public string Status { get; set; }
}
