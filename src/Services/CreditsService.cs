/*
 * Records that map camelCase JSON keys onto credit balances, credit packs, purchase and usage
 * history, and checkout sessions. CheckoutStartResult wraps a checkout attempt so callers get
 * either a response or an error code, never both.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace Telvotia.App.Services;

/// <summary>
/// Balances are decimals, so fractional file counts can appear. The last two parameters default to
/// null, which lets these keys be absent.
/// </summary>
public sealed record CreditsSummaryResponse(
    [property: JsonPropertyName("availableFiles")] decimal AvailableFiles,
    [property: JsonPropertyName("reservedFiles")] decimal ReservedFiles,
    [property: JsonPropertyName("packs")] IReadOnlyList<CreditPackDto> Packs,
    [property: JsonPropertyName("purchases")] IReadOnlyList<PurchaseHistoryItemDto> Purchases,
    [property: JsonPropertyName("signupGrantStatus")] string? SignupGrantStatus = null,
    [property: JsonPropertyName("freeScansRemainingToday")] int? FreeScansRemainingToday = null);

/// <summary>
/// PriceEur is nullable, so a pack may have no euro price.
/// </summary>
public sealed record CreditPackDto(
    [property: JsonPropertyName("id")] Guid Id,
    [property: JsonPropertyName("code")] string Code,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("files")] int Files,
    [property: JsonPropertyName("priceEur")] decimal? PriceEur);

public sealed record PurchaseHistoryItemDto(
    [property: JsonPropertyName("id")] Guid Id,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("files")] int Files,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("at")] DateTimeOffset At);

/// <summary>
/// Counts spent credits, unlike the file counts in the other records.
/// </summary>
public sealed record CreditUsageItemDto(
    [property: JsonPropertyName("id")] Guid Id,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("credits")] int Credits,
    [property: JsonPropertyName("at")] DateTimeOffset At);

/// <summary>
/// Read Response only when Ok is true; a failure carries null there and fills ErrorCode and
/// ErrorDetail instead.
/// </summary>
public sealed record CheckoutStartResult(bool Ok, CheckoutResponse? Response, string? ErrorCode, string? ErrorDetail)
{
    public static CheckoutStartResult Success(CheckoutResponse response) => new(true, response, null, null);

    public static CheckoutStartResult Failure(string errorCode, string errorDetail) => new(false, null, errorCode, errorDetail);
}

/// <summary>
/// CheckoutUrl is the address for the checkout session named by SessionId.
/// </summary>
public sealed record CheckoutResponse(
    [property: JsonPropertyName("sessionId")] string SessionId,
    [property: JsonPropertyName("checkoutUrl")] string CheckoutUrl);
