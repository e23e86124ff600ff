using Telvotia.App.Localization;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;

namespace Telvotia.App.Components;

/// <summary>
/// Реакция на протухший токен: сборка очищает сохранённый вход и возвращает на экран входа.
/// </summary>
public class SessionExpiryHost : ComponentBase, IDisposable
{
    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private AccountState Account { get; set; } = null!;

    [Inject]
    private TelvotiaApiClient Api { get; set; } = null!;

    /// <summary>
    /// The handler subscribes to a client whose lifetime may outlast this component; Dispose must
    /// unsubscribe, or an expired session would still call into a removed component.
    /// </summary>
    protected override void OnInitialized() => Api.SessionExpired += OnSessionExpired;

    private void OnSessionExpired()
    {
        // Событие может прийти не на UI-потоке; Account - не наблюдаемый объект,
        // дёргать компоненты только из UI-потока.
        InvokeAsync(() =>
        {
            // The stored sign-in is cleared even on auth pages, so a stale token is never reused.
            Account.Clear();

            // Если мы уже на входе/регистрации - переход не нужен.
            var current = Nav.ToBaseRelativePath(Nav.Uri);
            // Prefix match on the base-relative path, so for example "signin?reason=x" also counts
            // as already on sign-in.
            if (current.StartsWith("signin", StringComparison.OrdinalIgnoreCase)
                || current.StartsWith("register", StringComparison.OrdinalIgnoreCase)
                || current.StartsWith("forgot-password", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // The reason is read at dispatch time, so the sign-in page can explain why the session
            // ended.
            Nav.NavigateTo(SessionEnd.SignInRoute(Api.LastSessionEndReason));
        });
    }

    public void Dispose() => Api.SessionExpired -= OnSessionExpired;
}
