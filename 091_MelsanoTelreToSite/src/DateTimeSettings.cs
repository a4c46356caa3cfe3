using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site;

public class DateTimeSettings {

  /// <summary>
  /// The nullable types let an unset value be told apart from an explicit choice.
  /// </summary>
  public DateTimeFormats? Format { get; set; }

  public string TimeZoneId { get; set; }

  public string CultureId { get; set;  }

  /// <summary>
  /// Whether to take UI culture from current request. If true, this setting overrides the settings of <see cref="CultureId"/>.
  /// </summary>
  public bool? UseRequestCulture { get; set; }

}
