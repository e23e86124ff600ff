/*
 * Declares the records that catalog JSON is read into: brands, ECU entries tied to a brand by
 * BrandId, solutions, and a capabilities flag. Each property maps to the key named in its
 * JsonPropertyName attribute.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace Telvotia.App.Services;

public sealed record CatalogBrandDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name
);

public sealed record CatalogEcuDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("brandId")] string BrandId
);

/// <summary>
/// Files is a decimal, so a fractional JSON number is accepted here.
/// </summary>
public sealed record CatalogSolutionDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("category")] string Category,
    [property: JsonPropertyName("files")] decimal Files
);

public sealed record CatalogCapabilitiesDto(
    [property: JsonPropertyName("supportsEcuDetect")] bool SupportsEcuDetect
);
