/*
 * Parses a URL query string into a dictionary whose keys ignore case. It splits on '&' and
 * unescapes both sides of the first '='. A part without '=' maps to an empty value, and a later
 * duplicate key overwrites an earlier one. For example, "?a=1&A=2&b" gives a="2" and b="". TryGet
 * treats a missing value and a blank value the same way.
 */
namespace Telvotia.App.Services;

internal static class AppQuery
{
    public static Dictionary<string, string> Parse(string? query)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(query))
        {
            return result;
        }

        foreach (var part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = part.IndexOf('=');
            if (equals < 0)
            {
                result[Uri.UnescapeDataString(part)] = string.Empty;
                continue;
            }

            var key = Uri.UnescapeDataString(part[..equals]);
            var value = Uri.UnescapeDataString(part[(equals + 1)..]);
            result[key] = value;
        }

        return result;
    }

    public static bool TryGet(Dictionary<string, string> query, string key, out string value)
    {
        if (query.TryGetValue(key, out var found) && !string.IsNullOrWhiteSpace(found))
        {
            value = found;
            return true;
        }

        value = string.Empty;
        return false;
    }
}
