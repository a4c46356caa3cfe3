/*
 * Formats a time as a culture short date-time followed by a suffix such as "GMT+2".
 */
namespace Melsano.TelreTo.Site;

public static class DateTimeOffsetExtensions {

  public static string ToGmtString(this DateTimeOffset dateTimeOffset) {
    return $"{dateTimeOffset:g} GMT{dateTimeOffset:%z}";
  }

}
