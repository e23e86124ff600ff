/*
 * Declares enums for why a session ended and how resuming one went; None is each enum's default.
 */
namespace Telvotia.App.Services;

public enum SessionEndReason
{
    None,
    Expired,
    AccountDisabled,
}

public enum SessionResume
{
    None,
    Ok,
    Rejected,
    Unreachable,
}
