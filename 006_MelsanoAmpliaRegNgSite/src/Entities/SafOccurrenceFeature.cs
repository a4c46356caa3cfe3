/*
 * Join row linking one SafOccurrence to one SafFeatureValue, each side held as a foreign key plus
 * a navigation, with its own caller-assigned Guid key.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SafOccurrenceFeature {
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Guid OccurenceId { get; set; }
	public SafOccurrence Occurence { get; set; }

	public Guid FeatureId { get; set; }
	public SafFeatureValue Feature { get; set; }
}
