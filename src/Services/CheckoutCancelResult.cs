/*
 * Carries the outcome of a checkout cancel: Success sets Ok with no error fields, while Failure
 * clears Ok and keeps the given code and detail.
 */
namespace Telvotia.App.Services;

public sealed record CheckoutCancelResult(bool Ok, string? ErrorCode, string? ErrorDetail)
{
    public static CheckoutCancelResult Success()
    {
        return new CheckoutCancelResult(true, null, null);
    }

    public static CheckoutCancelResult Failure(string? errorCode, string? errorDetail)
    {
        return new CheckoutCancelResult(false, errorCode, errorDetail);
    }
}
