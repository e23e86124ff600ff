/*
 * On load, the page shows a reason notice, or skips straight into the app when a session is saved,
 * or prefills the form from the remember store. SignInAsync then calls the API and routes the
 * result: Ok goes through CompleteAsync, an unverified email opens the verification panel, and any
 * other status becomes one error notice. _busy stops a second submission while a login is in
 * flight, and it is reset in a finally block even when the call throws.
 */
using Telvotia.App.Components;
using Telvotia.App.Localization;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Pages;

/// <summary>
/// Sign in with email and password. An unverified account waits here in the verification panel;
/// every successful sign-in goes through <see cref="SignInCompletion"/> before the app opens.
/// </summary>
public partial class SignIn
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AppText Text { get; set; } = null!;
    [Inject] private TelvotiaApiClient Api { get; set; } = null!;
    [Inject] private SignInCompletion Completion { get; set; } = null!;
    [Inject] private LoginRememberStore Remember { get; set; } = null!;
    [Inject] private SessionStore Session { get; set; } = null!;

    private string _email = "";
    private string _password = "";
    private bool _rememberMe;
    private Notice? _notice;
    private bool _busy;
    private bool _verifyPending;

    protected override async Task OnInitializedAsync()
    {
        var q = AppQuery.Parse(Nav.ToAbsoluteUri(Nav.Uri).Query);
        AppQuery.TryGet(q, "reason", out var reason);
        // A reason in the query, as built by SessionEnd.SignInRoute, blocks the automatic session
        // skip, so a user sent back because the session expired or the account was disabled stays
        // on this page.
        if (reason == "expired") _notice = Notice.Info(Text.T("auth.sessionExpired"));
        else if (reason == "disabled") _notice = Notice.Error(Text.T("auth.accountDisabled"));
        // Without a reason, a saved session opens the app straight away.
        else if (await Session.LoadAsync() is not null)
        {
            Nav.NavigateTo("/contact");
            return;
        }

        // A remembered login fills both fields and ticks the box; otherwise only the last email is
        // prefilled, left empty when none is saved.
        if (await Remember.LoadAsync() is { } remembered)
        {
            _email = remembered.Email;
            _password = remembered.Password;
            _rememberMe = true;
        }
        else
        {
            _email = await Remember.LoadLastEmailAsync() ?? "";
        }
    }

    private async Task SignInAsync()
    {
        // Same guard as ForgotPassword: disabled="@_busy" renders only after this handler yields.
        if (_busy) return;
        _notice = null;
        if (string.IsNullOrWhiteSpace(_email)) { _notice = Notice.Error(Text.T("auth.emailInvalid")); return; }

        _busy = true;
        try
        {
            // The email is trimmed but the password is sent exactly as typed; with
            // CancellationToken.None, leaving the page does not abort the call.
            var result = await Api.LoginAsync(_email.Trim(), _password, CancellationToken.None);
            if (result.Status == LoginStatus.Ok && result.Tokens is not null)
            {
                await CompleteAsync(result.Tokens);
                return;
            }

            // EmailNotVerified shows the verification panel instead of a notice; any status not
            // listed below, including Ok without tokens, reads as auth.failed.
            _verifyPending = result.Status == LoginStatus.EmailNotVerified;
            if (_verifyPending) return;
            _notice = Notice.Error(Text.T(result.Status switch
            {
                LoginStatus.RateLimited => "auth.rateLimited",
                LoginStatus.Unreachable => "error.network",
                LoginStatus.ServiceUnavailable => "auth.serviceUnavailable",
                LoginStatus.WorkspaceSuspended => "auth.workspaceSuspended",
                LoginStatus.AccountDisabled => "auth.accountDisabled",
                _ => "auth.failed",
            }));
        }
        finally { _busy = false; }
    }

    /// <summary>Signed in, here or from the verification panel: finish and open the app.</summary>
    private async Task CompleteAsync(AuthTokenResponse tokens)
    {
        if (await Completion.CompleteAsync(tokens, _email, _password, _rememberMe))
        {
            Nav.NavigateTo("/contact");
            return;
        }

        // A false from Completion closes the verification panel, in case the call came from there,
        // and shows the platform refusal instead.
        _verifyPending = false;
        _notice = Notice.Error(Text.T("auth.platformNotAllowed"));
    }

    private void GoForgotPassword() => Nav.NavigateTo("/forgot-password");
}
