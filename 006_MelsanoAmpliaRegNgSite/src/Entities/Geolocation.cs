/*
 * EF Core owned type holding a latitude, longitude and accuracy reading.
 */
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Entities;

[Owned]
public class Geolocation
{
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public double Accuracy { get; set; }
}
