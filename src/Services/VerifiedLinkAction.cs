/*
 * Declares the actions a verified link can lead to; Ignore, listed first, is the enum's default
 * value.
 */
namespace Telvotia.App.Services;

public enum VerifiedLinkAction
{
    Ignore,
    CheckVerification,
    OpenNewJob,
    OpenSignIn,
}
