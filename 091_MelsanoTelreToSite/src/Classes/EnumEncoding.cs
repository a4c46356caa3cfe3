/*
 * Translates enum values to short string codes and back, for storing enums as text and listing
 * them. A member's code comes from its CodeAttribute, or from its name when it has none. The two
 * lookup tables for each enum type are built by reflection on first use and cached in concurrent
 * dictionaries, so later calls only do a dictionary lookup.
 */
using Melsano.DataAnnotations;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Enum;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;

namespace Melsano.TelreTo.Site.Classes
{
	public static class EnumEncoding
	{
		/// <summary>
		/// Per-type caches, one from value to code and one from code to value. GetOrAdd may run a
		/// factory more than once when first uses race, but only one dictionary is kept per type.
		/// </summary>
		private static ConcurrentDictionary<Type, Dictionary<object, string>> typeCodes = new ConcurrentDictionary<Type, Dictionary<object, string>>();
		private static ConcurrentDictionary<Type, Dictionary<string, object>> typeValues = new ConcurrentDictionary<Type, Dictionary<string, object>>();

		public static string GetCode<T>(T value)
		{
			// Throws KeyNotFoundException when the value is not a defined member, for example an
			// undefined cast or a flag combination.
			return getCodes(typeof(T))[value];
		}

		public static bool IsSensitive<T>(T value)
		{
			var type = typeof(T);
			bool showSensitiveMessage = type.GetField(value.ToString())
				.GetCustomAttributes(typeof(SensitiveAttribute), false).Any();

			return showSensitiveMessage;
		}

		public static T GetValue<T>(string code)
		{
			// Matching ignores case and surrounding spaces, so a code that comes back padded from
			// a fixed-length column, or in other casing, still resolves.
			return (T)getValues(typeof(T))[code.Trim()];
		}

		private static Dictionary<string, object> getValues(Type type)
		{
			return typeValues.GetOrAdd(type, createValuesDictionary);
		}

		private static Dictionary<object, string> getCodes(Type type)
		{
			return typeCodes.GetOrAdd(type, createCodesDictionary);
		}

		private static Dictionary<string, object> createValuesDictionary(Type type)
		{
			// When two members share a code, the later member overwrites the earlier one, so that
			// code decodes to the later member.
			var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (var value in Enum.GetValues(type))
			{
				var name = value.ToString();
				var field = type.GetField(name);
				var attr = (CodeAttribute)field.GetCustomAttributes(typeof(CodeAttribute), false).FirstOrDefault();
				var code = attr?.Code ?? name;
				dict[code] = value;
			}
			return dict;
		}

		private static Dictionary<object, string> createCodesDictionary(Type type)
		{
			var dict = new Dictionary<object, string>();
			foreach (var value in Enum.GetValues(type))
			{
				var name = value.ToString();
				var field = type.GetField(name);
				var attr = (CodeAttribute)field.GetCustomAttributes(typeof(CodeAttribute), false).FirstOrDefault();
				var code = attr?.Code ?? name;
				dict[value] = code;
			}
			return dict;
		}

		public static List<EnumModel> GetList<T>()
		{
			var type = typeof(T);
			var values = getValues(type);
			var listItems = new List<EnumModel>();
			foreach (var pair in values)
			{
				bool showParameter = type.GetField(pair.Value.ToString())
							.GetCustomAttributes(typeof(ShowParameterAttribute), false).Any();

				listItems.Add(new EnumModel
				{
					Name = pair.Value.ToString(),
					Code = pair.Key,
					ShowParameter = showParameter
				});
			}

			return listItems;
		}
	}
}
