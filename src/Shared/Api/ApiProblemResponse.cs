using System.Text.Json.Serialization;

namespace Telvotia.Shared.Api;

/// <summary>
/// The API's error body. Errors maps a field name to its messages and is null when the server
/// sent none.
/// </summary>
public sealed record ApiProblemResponse(
    [property: JsonPropertyName("code")] string? Code,
    [property: JsonPropertyName("detail")] string? Detail,
    [property: JsonPropertyName("errors")] IReadOnlyDictionary<string, string[]>? Errors = null);
