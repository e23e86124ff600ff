using Telvotia.App.Components;
using Telvotia.App.Localization;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Pages;

/// <summary>
/// "Forgot your password?" — emails a reset link to the account. A rate-limited
/// reply gets its own message; anything else unexpected falls back to the generic notice.
/// </summary>
public partial class ForgotPassword
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AppText Text { get; set; } = null!;
    [Inject] private TelvotiaApiClient Api { get; set; } = null!;

    private string _email = "";
    private Notice? _notice;
    private bool _busy;

    /// <summary>Asks the server to send the reset link by email.</summary>
    private async Task SendAsync()
    {
        // Blazor renders disabled="@_busy" only after this handler yields, so a quick second
        // submit can still reach here; this check keeps one request in flight.
        if (_busy) return;
        // Clear the previous result so an old success or error doesn't stay shown during a new
        // attempt.
        _notice = null;
        if (string.IsNullOrWhiteSpace(_email)) { _notice = Notice.Error(Text.T("auth.emailInvalid")); return; }

        _busy = true;
        try
        {
            // The address is trimmed before sending, and any status not matched below shows the
            // generic failure message.
            var status = await Api.ForgotPasswordAsync(_email.Trim());
            _notice = status switch
            {
                ApiCallStatus.Ok => Notice.Success(Text.T("auth.forgotOk")),
                ApiCallStatus.RateLimited => Notice.Error(Text.T("auth.rateLimited")),
                ApiCallStatus.Unreachable => Notice.Error(Text.T("error.network")),
                _ => Notice.Error(Text.T("auth.forgotFailed")),
            };
        }
        finally { _busy = false; }
    }

    /// <summary>Back to sign in.</summary>
    private void GoSignIn() => Nav.NavigateTo("/signin");
}
