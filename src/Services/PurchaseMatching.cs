/*
 * Declares outcome enums for a pending checkout and a registration failure, with None as
 * RegisterFailureKind's zero default.
 */
namespace Telvotia.App.Services;

public enum PendingCheckoutOutcome
{
    Completed,
    NotPaid,
    Gone,
    Expired,
    Unknown,
}

public enum RegisterFailureKind
{
    None,
    EmailTaken,
    Validation,
    RateLimited,
    Network,
    Unknown,
}
