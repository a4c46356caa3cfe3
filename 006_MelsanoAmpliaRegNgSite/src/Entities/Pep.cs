using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.AmpliaRegNg.Site.Entities;


/// <summary>
/// Entity representing a Politically Exposed Person (PEP)
/// </summary>
public class Pep
{
    /// <summary>
    /// Maximum allowed length for the CPF field
    /// </summary>
    public const int CpfMaxLength = 11;

    /// <summary>
    /// Maximum allowed length for the Name field
    /// </summary>
    public const int NameMaxLength = 200;

    /// <summary>
    /// Unique identifier for the entity
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Guid Id { get; set; }

    /// <summary>
    /// CPF number of the politically exposed person, maximum of 11 digits.
    /// Must only contain numeric digits, with leading zeros.
    /// </summary>
    [Required]
    [MaxLength(CpfMaxLength)]
    public string Cpf { get; set; }

    /// <summary>
    /// Name of the politically exposed person, maximum of 200 characters
    /// </summary>
    [Required]
    [MaxLength(NameMaxLength)]
    public string Name { get; set; }
}
