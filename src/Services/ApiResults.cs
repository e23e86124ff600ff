using System.Text.Json.Serialization;
using Telvotia.Shared.Api;

namespace Telvotia.App.Services;

/// <summary>The client's digest of a failed call: HTTP status plus the server's code and detail.</summary>
public sealed record ApiProblem(int Status, string? Code, string? Detail);

/// <summary>Problem is the server's body for a failed registration, when it sent one.</summary>
public sealed record RegisterOutcome(RegisterFailureKind Failure, ApiProblemResponse? Problem);

/// <summary>
/// The token pair and account a sign-in or refresh returns; also the on-disk session form.
/// UserKind "Platform" marks a platform-operations account that may not enter the app.
/// </summary>
public sealed record AuthTokenResponse(
    [property: JsonPropertyName("accessToken")] string AccessToken,
    [property: JsonPropertyName("refreshToken")] string RefreshToken,
    [property: JsonPropertyName("userId")] Guid UserId,
    [property: JsonPropertyName("tenantId")] Guid TenantId,
    [property: JsonPropertyName("displayName")] string DisplayName = "",
    [property: JsonPropertyName("userKind")] string UserKind = "");

/// <summary>Tokens is set only for Ok.</summary>
public sealed record LoginResult(LoginStatus Status, AuthTokenResponse? Tokens);

/// <summary>Thrown by calls whose callers handle "no answer from the server" themselves.</summary>
public sealed class TelvotiaNetworkException(string message, Exception inner) : Exception(message, inner);

/// <summary>One line of feedback next to the action it came from.</summary>
public sealed record Notice(NoticeTone Tone, string Text)
{
    public static Notice Success(string text) => new(NoticeTone.Success, text);

    public static Notice Info(string text) => new(NoticeTone.Info, text);

    public static Notice Error(string text) => new(NoticeTone.Error, text);
}
