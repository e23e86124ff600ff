/*
 * Carries the outcome of a checkout completion with a status code: Success fixes it at 200, and
 * Failure leaves it at 0 unless a status is passed.
 */
namespace Telvotia.App.Services;

public sealed record CheckoutCompleteResult(bool Ok, string? ErrorCode, string? ErrorDetail, int Status = 0)
{
    public static CheckoutCompleteResult Success()
    {
        return new CheckoutCompleteResult(true, null, null, 200);
    }

    public static CheckoutCompleteResult Failure(string? errorCode, string? errorDetail, int status = 0)
    {
        return new CheckoutCompleteResult(false, errorCode, errorDetail, status);
    }
}
