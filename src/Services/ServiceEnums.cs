/*
 * Status and choice enumerations shared by the app's services and pages.
 */
namespace Telvotia.App.Services;

/// <summary>
/// Ok is 0, so default(ApiCallStatus) reads as Ok.
/// </summary>
public enum ApiCallStatus
{
    Ok,
    Failed,
    RateLimited,
    Unreachable,
}

public enum DroppedFileProblem
{
    TooLarge,
    Empty,
    Unreadable,
}

public enum FileErrorAction
{
    None,
    BuyCredits,
    ContactAboutFile,
}

public enum JobFetchStatus
{
    Ok,
    NotFound,
    Failed,
    Unreachable,
    TransientHttp,
}

public enum JobPollPhase
{
    None,
    Scan,
    Process,
}

public enum JobsListView
{
    Rows,
    Error,
    NoMatches,
    EmptyPeriod,
    FirstJob,
}

/// <summary>
/// VerifyEmailPanel stops polling on Failed, WorkspaceSuspended and AccountDisabled. It counts
/// Unreachable and ServiceUnavailable as server failures, and EmailNotVerified resets that count.
/// </summary>
public enum LoginStatus
{
    Ok,
    Failed,
    EmailNotVerified,
    WorkspaceSuspended,
    AccountDisabled,
    RateLimited,
    Unreachable,
    ServiceUnavailable,
}

public enum NoticeTone
{
    Success,
    Info,
    Error,
}

public enum PasswordChangeStatus
{
    Ok,
    WrongCurrentPassword,
    Invalid,
    RateLimited,
    Failed,
}
