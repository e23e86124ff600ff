/*
 * Holds the data types for job responses. JobDetailDto maps JSON fields by explicit names, and
 * JobFetchResult wraps the outcome of fetching one job as a status plus either the job or an
 * ApiProblem.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telvotia.App.Services;

/// <summary>
/// The attribute names fix the JSON keys, so renaming a C# parameter does not change the wire
/// format.
/// </summary>
public sealed record JobDetailDto(
    [property: JsonPropertyName("id")] Guid Id,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("brandName")] string BrandName,
    [property: JsonPropertyName("ecuName")] string EcuName,
    [property: JsonPropertyName("registrationPlate")] string RegistrationPlate,
    [property: JsonPropertyName("vinOrChassis")] string VinOrChassis,
    [property: JsonPropertyName("solutions")] IReadOnlyList<JobSolutionDto> Solutions,
    [property: JsonPropertyName("filesCost")] int FilesCost,
    [property: JsonPropertyName("canDownload")] bool CanDownload,
    [property: JsonPropertyName("originalFileName")] string OriginalFileName,
    [property: JsonPropertyName("resultFileName")] string? ResultFileName,
    [property: JsonPropertyName("resultSha256")] string? ResultSha256,
    [property: JsonPropertyName("createdAt")] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("updatedAt")] DateTimeOffset? UpdatedAt,
    [property: JsonPropertyName("errorCode")] string? ErrorCode,
    [property: JsonPropertyName("errorMessage")] string? ErrorMessage,
    [property: JsonPropertyName("dtc")] JobDtcDto? Dtc);

/// <summary>
/// Each factory fills at most one payload: Ok carries the job, Failed carries the problem, and
/// NotFound and Unreachable carry neither.
/// </summary>
public sealed record JobFetchResult(
    JobFetchStatus Status,
    JobDetailDto? Job,
    ApiProblem? Problem)
{
    /// <summary>
    /// This is true only for Unreachable and TransientHttp. Ok, NotFound and Failed are not
    /// transient.
    /// </summary>
    public bool IsTransient =>
        Status is JobFetchStatus.Unreachable or JobFetchStatus.TransientHttp;

    public static JobFetchResult Ok(JobDetailDto job) => new(JobFetchStatus.Ok, job, null);

    public static JobFetchResult NotFound() => new(JobFetchStatus.NotFound, null, null);

    public static JobFetchResult Failed(ApiProblem problem) => new(JobFetchStatus.Failed, null, problem);

    public static JobFetchResult Unreachable() => new(JobFetchStatus.Unreachable, null, null);
}
