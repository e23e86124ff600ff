/*
 * Defines the result of a contact request and the JSON reply, whose sent and supportEmail keys
 * bind to Sent and SupportEmail.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace Telvotia.App.Services;

public sealed record ContactResult(bool Ok, string SupportEmail, string? ErrorCode, string? ErrorDetail)
{
    public static ContactResult Success(string supportEmail)
    {
        return new ContactResult(true, supportEmail, null, null);
    }

    public static ContactResult Failure(string? errorCode, string? errorDetail)
    {
        // Failure supplies a fixed address, so SupportEmail is set on both paths and callers need
        // no null check.
        return new ContactResult(false, "support@vendor.example", errorCode, errorDetail);
    }
}

public sealed record ContactResponse(
    [property: JsonPropertyName("sent")] bool Sent,
    [property: JsonPropertyName("supportEmail")] string SupportEmail
);
