/*
 * Each record is one POST body built by TelvotiaApiClient. Login and refresh go out without a
 * bearer token. Contact and installation binding go through the authorized send that refreshes on
 * a 401. One email body serves both resend-verification and forgot-password.
 */
using System.Text.Json.Serialization;

namespace Telvotia.App.Models;

/// <summary>
/// JSON bodies the API client sends; field names are the server's camelCase keys.
/// </summary>
public sealed record LoginRequest(
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("password")] string Password,
    [property: JsonPropertyName("hardwareIdHash")] string? HardwareIdHash,
    [property: JsonPropertyName("installationId")] string? InstallationId);

/// <summary>
/// Carries the saved session's refresh token; it is sent only when the stored access token still
/// matches the stale one.
/// </summary>
public sealed record RefreshRequest(
    [property: JsonPropertyName("refreshToken")] string RefreshToken);

public sealed record EmailRequest(
    [property: JsonPropertyName("email")] string Email);

public sealed record ContactRequest(
    [property: JsonPropertyName("subject")] string Subject,
    [property: JsonPropertyName("message")] string Message);

public sealed record BindInstallationRequest(
    [property: JsonPropertyName("installationId")] string InstallationId,
    [property: JsonPropertyName("appVersion")] string AppVersion,
    [property: JsonPropertyName("platform")] string Platform,
    [property: JsonPropertyName("osVersion")] string OsVersion);
