/*
 * Immutable records describe job data exchanged as JSON, each property pinned to a camelCase name
 * through System.Text.Json attributes. They hold no logic and only carry values. JobDtcDto nests a
 * list of JobDtcCodeDto entries, and JobMetadataUpdateRequest repeats two fields of
 * JobListItemDto.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Telvotia.App.Services;

/// <summary>
/// The property: target puts each JSON name on the generated property, where the serializer reads
/// it. Status, ErrorCode and DtcStatus are free strings, not enums, so any value the JSON holds is
/// accepted.
/// </summary>
public sealed record JobListItemDto(
    [property: JsonPropertyName("id")] Guid Id,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("brandName")] string BrandName,
    [property: JsonPropertyName("ecuName")] string EcuName,
    [property: JsonPropertyName("registrationPlate")] string RegistrationPlate,
    [property: JsonPropertyName("vinOrChassis")] string VinOrChassis,
    [property: JsonPropertyName("solutionCount")] int SolutionCount,
    [property: JsonPropertyName("createdAt")] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("errorCode")] string ErrorCode,
    [property: JsonPropertyName("canClearDtc")] bool CanClearDtc,
    [property: JsonPropertyName("dtcClearsRemaining")] int DtcClearsRemaining,
    [property: JsonPropertyName("dtcStatus")] string DtcStatus);

/// <summary>
/// Both fields match JobListItemDto's JSON names, so the same plate and VIN-or-chassis values
/// serialize under identical keys.
/// </summary>
public sealed record JobMetadataUpdateRequest(
    [property: JsonPropertyName("registrationPlate")] string RegistrationPlate,
    [property: JsonPropertyName("vinOrChassis")] string VinOrChassis);

public sealed record JobSolutionDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("status")] string Status);

public sealed record JobDtcCodeDto(
    [property: JsonPropertyName("code")] string Code,
    [property: JsonPropertyName("active")] bool Active,
    [property: JsonPropertyName("occurrences")] int Occurrences);

/// <summary>
/// SelectedCodes and RemovedCodes hold bare code strings, while Codes holds full entries; no code
/// here checks that they agree.
/// </summary>
public sealed record JobDtcDto(
    [property: JsonPropertyName("canStart")] bool CanStart,
    [property: JsonPropertyName("clearsUsed")] int ClearsUsed,
    [property: JsonPropertyName("clearsRemaining")] int ClearsRemaining,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("codes")] IReadOnlyList<JobDtcCodeDto> Codes,
    [property: JsonPropertyName("selectedCodes")] IReadOnlyList<string> SelectedCodes,
    [property: JsonPropertyName("removedCodes")] IReadOnlyList<string> RemovedCodes,
    [property: JsonPropertyName("errorCode")] string ErrorCode,
    [property: JsonPropertyName("errorMessage")] string ErrorMessage);
