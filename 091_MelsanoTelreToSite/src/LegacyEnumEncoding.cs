/*
 * Maps enum members to string codes and back, using a member's CodeAttribute code or else its
 * name. Each direction is built once per enum type by reflection and cached in a concurrent
 * dictionary, so later calls are plain lookups.
 */
using System.Collections.Concurrent;
using System.Linq;
using Melsano.DataAnnotations;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site;

public static class LegacyEnumEncoding {

  private static ConcurrentDictionary<Type, Dictionary<object, string>> typeCodes = new();
  public static string GetCode<T>(T value) {
    var codes = getCodes(typeof(T));
    // Throws KeyNotFoundException for a value that is not a declared member, such as a combination
    // of flags.
    return codes[value];
  }

  public static bool IsSensitive<T>(T value) {
    Type type = typeof(T);
    return type.GetField(value.ToString())
      .GetCustomAttributes(typeof(SensitiveAttribute), false)
      .Any();
  }

  private static ConcurrentDictionary<Type, Dictionary<string, object>> typeValues = new();
  public static T GetValue<T>(string code) {
    var values = getValues(typeof(T));
    // Surrounding whitespace is trimmed and matching ignores case; an unknown code throws
    // KeyNotFoundException.
    return (T)values[code.Trim()];
  }

  private static Dictionary<string, object> getValues(Type type) {
    return typeValues.GetOrAdd(type, createValuesDictionary);
  }

  private static Dictionary<object, string> getCodes(Type type) {
    return typeCodes.GetOrAdd(type, createCodesDictionary);
  }

  private static Dictionary<string, object> createValuesDictionary(Type type) {
    var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    foreach (object value in Enum.GetValues(type)) {
      string name = value.ToString();
      var field = type.GetField(name);
      var codeAttr = (CodeAttribute)field.GetCustomAttributes(typeof(CodeAttribute), false).FirstOrDefault();
      string key = codeAttr?.Code ?? name;
      // When two members share a code, in any letter case, the later one in Enum.GetValues order
      // wins.
      dict[key] = value;
    }
    return dict;
  }

  private static Dictionary<object, string> createCodesDictionary(Type type) {
    var dict = new Dictionary<object, string>();
    foreach (object value in Enum.GetValues(type)) {
      string originalName = value.ToString();
      var field = type.GetField(originalName);
      var codeAttr = (CodeAttribute)field.GetCustomAttributes(typeof(CodeAttribute), false).FirstOrDefault();
      string value2 = codeAttr?.Code ?? originalName;
      dict[value] = value2;
    }
    return dict;
  }

}
