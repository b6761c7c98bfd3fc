/*
 * Lazily yields, for each object in the current tokens, the values of the properties in Names, in
 * that order. Missing properties and non-object tokens are skipped, or throw when errorWhenNoMatch
 * is set.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Globalization;
using Newtonsoft.Json.Utilities;
using System.Linq;

namespace Newtonsoft.Json.Linq.JsonPath
{
	internal class FieldMultipleFilter : PathFilter
	{
		public List<string> Names { get; set; }

		public override IEnumerable<JToken> ExecuteFilter(JToken root, IEnumerable<JToken> current, bool errorWhenNoMatch)
		{
			foreach (JToken t in current)
			{
				if (t is JObject o)
				{
					foreach (string name in Names)
					{
						JToken v = o[name];
						if (v != null)
						{
							yield return v;
						}
						else if (errorWhenNoMatch)
						{
							throw new JsonException(StringUtils.FormatWith("Property '{0}' does not exist on JObject.", CultureInfo.InvariantCulture, name));
						}
					}
					// Without this, matched objects would fall through to the non-object error.
					continue;
				}
				if (errorWhenNoMatch)
				{
					// For example, Names ["a","b"] on a JArray gives "Properties 'a', 'b' not
					// valid on JArray."
					throw new JsonException(StringUtils.FormatWith("Properties {0} not valid on {1}.", CultureInfo.InvariantCulture, string.Join(", ", Names.Select(n => "'" + n + "'").ToArray()), t.GetType().Name));
				}
			}
		}
	}
}
