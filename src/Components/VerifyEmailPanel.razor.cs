using System.Threading;
using Telvotia.App.Localization;
using Telvotia.App.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telvotia.App.Components;

/// <summary>
/// Заглушка на время проверки письма: адрес, повторная отправка с обратным отсчётом и опрос проверки.
///
/// Опрос - повторный вход с теми же данными: пока письмо не подтверждено, вход не проходит.
/// Когда письмо окажется подтверждено, панель входит в сеанс сама (<see cref="OnVerified"/>),
/// чтобы человеку не пришлось вводить пароль второй раз.
/// </summary>
public class VerifyEmailPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Пауза после ответа 429: проверять раньше - только расходовать ту же квоту лимита.
    /// </summary>
    private static readonly TimeSpan RateLimitBackoff = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Стопор на случай, когда письмо так и не открыли: иначе пустая вкладка проверяла бы вечно.
    /// Человек видит заглушку всё это время, отдельное предупреждение тут избыточно.
    /// </summary>
    private static readonly TimeSpan MaxBackgroundPolling = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Минимальный промежуток между проверками, которые запущены не сигналом об открытой ссылке.
    /// </summary>
    private static readonly TimeSpan MinCheckGap = TimeSpan.FromSeconds(4);

    /// <summary>
    /// One token source covers the poll loop, the cooldown ticker and requests in flight; Dispose
    /// cancels them all.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// До какого момента не трогать проверку после ответа 429.
    /// </summary>
    private DateTimeOffset _rateLimitedUntil = DateTimeOffset.MinValue;

    /// <summary>
    /// MinValue means the first check is never held back by MinCheckGap.
    /// </summary>
    private DateTimeOffset _lastCheckAt = DateTimeOffset.MinValue;

    private DateTimeOffset? _cooldownUntil;
    private DateTimeOffset _startedAt;
    /// <summary>
    /// Counts consecutive network or 503 failures for the poll backoff; any other non-terminal
    /// result sets it back to 0.
    /// </summary>
    private int _serverFailures;
    private bool _busy;
    private bool _checking;
    /// <summary>
    /// Records that a forced check arrived while another was running, so it reruns once that one
    /// ends and the signal is not lost.
    /// </summary>
    private bool _recheck;
    private bool _verified;
    private bool _stopped;
    private bool _waiting;
    private Notice? _notice;

    /// <summary>Пароль для <see cref="CheckAsync"/>. Без пароля заглушка сама не проверяет -
    /// опрашивать нечем.</summary>
    [Parameter]
    public string? Password { get; set; }

    /// <summary>
    /// Адрес для проверки и для повторной отправки. Пока он пуст, кнопка повтора недоступна.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string Email { get; set; } = "";

    /// <summary>
    /// False, если письмо при регистрации отправить не удалось: тогда вместо "отправлено на ..."
    /// показывается предупреждение.
    /// </summary>
    [Parameter]
    public bool EmailSent { get; set; } = true;

    /// <summary>
    /// Отсчёт уже идёт: регистрация только что прислала письмо и сразу переходит сюда - повторно
    /// его отсылать тут бессмысленно (сервер откажет по тому же лимиту), поэтому первая
    /// попытка откладывается на полную длину.
    /// </summary>
    [Parameter]
    public bool StartWithCooldown { get; set; }

    /// <summary>
    /// Письмо подтверждено и вход выполнен - передаются полученные токены.
    /// </summary>
    [Parameter]
    public EventCallback<AuthTokenResponse> OnVerified { get; set; }

    /// <summary>
    /// Polling needs the password, because a check is a full sign-in. Terminal results set _stopped
    /// and end polling for good.
    /// </summary>
    private bool CanPoll => !_stopped && !string.IsNullOrEmpty(Password);

    private int CooldownLeft => ResendCooldown.SecondsLeft(_cooldownUntil, DateTimeOffset.UtcNow);

    [Inject]
    private SignInCompletion Completion { get; set; } = null!;

    [Inject]
    private AppActivation Activation { get; set; } = null!;

    [Inject]
    private AppText Text { get; set; } = null!;

    [Inject]
    private TelvotiaApiClient Api { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "verify-panel");

        if (EmailSent)
        {
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "verify-sent");
            builder.AddContent(4, string.Format(Text.T("auth.sentTo"), Email));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "verify-sent verify-sent-warn");
            builder.AddAttribute(7, "role", "alert");
            builder.AddContent(8, Text.T("auth.sendFailedOnRegister"));
            builder.CloseElement();
        }

        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "small verify-credits");
        builder.AddContent(11, Text.T("auth.freeCreditsAfterVerify"));
        builder.CloseElement();

        if (CanPoll)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "verify-wait");
            builder.AddAttribute(14, "role", "status");
            builder.AddAttribute(15, "aria-live", "polite");
            builder.AddMarkupContent(16, "<span class=\"spinner spinner-sm\" aria-hidden=\"true\"></span> ");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "small");
            builder.AddContent(19, _verified ? Text.T("auth.verifiedSigningIn") : Text.T("auth.waitingForVerify"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<StatusBanner>(20);
        builder.AddComponentParameter(21, nameof(StatusBanner.Notice), _notice);
        builder.CloseComponent();

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "btn btn-secondary btn-block");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "disabled", _busy || _verified || CooldownLeft > 0 || string.IsNullOrWhiteSpace(Email));
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResendAsync));
        builder.AddContent(27, CooldownLeft > 0
            ? string.Format(Text.T("auth.resendIn"), CooldownLeft)
            : Text.T("auth.resendVerify"));
        builder.CloseElement();

        builder.OpenComponent<SupportLink>(28);
        builder.AddComponentParameter(29, nameof(SupportLink.Subject), Text.T("auth.verifyModalTitle"));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _startedAt = DateTimeOffset.UtcNow;
        // If the registration e-mail failed, the cooldown is skipped, so the person can resend at
        // once.
        if (StartWithCooldown && EmailSent)
        {
            StartCooldown();
        }
        Activation.Activated += OnActivated;
        // Only a panel that can poll subscribes to link signals; StopWaiting relies on _waiting to
        // unsubscribe exactly once.
        if (CanPoll)
        {
            _waiting = true;
            Completion.BeginWaitingForVerification();
            Completion.VerifiedLinkReceived += OnVerifiedLink;
            // Fire-and-forget; the loop ends through _cts, the 30-minute cap, or a verified or
            // stopped state.
            _ = PollLoopAsync(_cts.Token);
        }
    }

    /// <summary>
    /// Человек уже здесь: один лишний запрос, зато вернувшись в окно и увидев заглушку, он
    /// видит письмо открытым, а не дожидается, пока догонит фоновая проверка.
    /// </summary>
    private void OnActivated()
    {
        _ = InvokeAsync(() => CheckAsync(force: false));
    }

    /// <summary>
    /// Ссылку из письма открыли: проверка сразу, без выдержки <see cref="MinCheckGap"/>.
    /// Приходит через <see cref="SignInCompletion"/>.
    /// </summary>
    private void OnVerifiedLink()
    {
        _ = InvokeAsync(() => CheckAsync(force: true));
    }

    /// <summary>
    /// Фоновый опрос: пауза, затем проверка; не дольше <see cref="MaxBackgroundPolling"/>.
    /// </summary>
    private async Task PollLoopAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested && !_verified && !_stopped)
            {
                // после 429 ждём до конца выдержки, иначе - обычную паузу опроса
                DateTimeOffset now = DateTimeOffset.UtcNow;
                // The delay is taken before the first check, so nothing is requested the moment
                // the panel opens.
                await Task.Delay(_rateLimitedUntil > now 
                    ? _rateLimitedUntil - now 
                    : VerifyPolling.NextDelay(_serverFailures), ct);
                // Measured from OnInitialized, so with a 30-minute cap a panel left open longer
                // simply stops polling; window activation can still trigger checks.
                if (DateTimeOffset.UtcNow - _startedAt > MaxBackgroundPolling)
                {
                    return;
                }
                // Checks are marshalled to the UI thread, so the state flags are only touched
                // there and need no locks.
                await InvokeAsync(() => CheckAsync(force: false));
            }
        }
        catch (OperationCanceledException)
        {
            // обычное завершение
        }
    }

    /// <summary>Один запрос проверки в UI-потоке (<see cref="OnActivated"/>, опрос,
    /// сигнал об открытой ссылке).</summary>
    private async Task CheckAsync(bool force)
    {
        // While a 429 backoff is running, even forced link signals are dropped; the poll loop
        // resumes when it ends.
        if (_verified || !CanPoll || _cts.IsCancellationRequested || DateTimeOffset.UtcNow < _rateLimitedUntil)
        {
            return;
        }
        if (_checking)
        {
            // |= keeps an earlier forced request even if a later unforced one arrives.
            _recheck |= force;
            return;
        }
        // по сигналу об открытой ссылке проверка идёт без паузы: человек нажал ссылку на почте,
        // и задержка в несколько секунд читалась как "ничего не произошло"
        if (!force && DateTimeOffset.UtcNow - _lastCheckAt < MinCheckGap)
        {
            return;
        }
        // до первого же await: два сообщения "письмо открыто", пришедшие подряд, иначе успеют
        // обе пройти проверку
        _lastCheckAt = DateTimeOffset.UtcNow;
        _checking = true;
        try
        {
            // Both the poll loop and the link signal use the trimmed e-mail with the same
            // password, so they repeat the same sign-in.
            LoginResult result = await Api.LoginAsync(Email.Trim(), Password ?? "", _cts.Token);
            switch (result.Status)
            {
                // Ok without tokens is treated like the default case and does not count as
                // verified.
                case LoginStatus.Ok when result.Tokens is not null:
                    _verified = true;
                    _notice = null;
                    StopWaiting();
                    // The panel rerenders to show "signing in" before the parent's callback runs,
                    // because that callback may navigate away.
                    StateHasChanged();
                    await OnVerified.InvokeAsync(result.Tokens);
                    break;
                case LoginStatus.RateLimited:
                    // The poll loop waits out this time instead of its normal delay.
                    _rateLimitedUntil = DateTimeOffset.UtcNow + RateLimitBackoff;
                    break;
                case LoginStatus.WorkspaceSuspended:
                    _stopped = true;
                    StopWaiting();
                    _notice = Notice.Error(Text.T("auth.workspaceSuspended"));
                    break;
                case LoginStatus.AccountDisabled:
                    _stopped = true;
                    StopWaiting();
                    _notice = Notice.Error(Text.T("auth.accountDisabled"));
                    break;
                case LoginStatus.Failed:
                    // Пароль не совпал - ждать больше нечего.
                    _stopped = true;
                    StopWaiting();
                    break;
                case LoginStatus.Unreachable:
                case LoginStatus.ServiceUnavailable:
                    _serverFailures++;
                    break;
                default:
                    // Covers EmailNotVerified and similar answers: the server replied, so the
                    // failure backoff starts over.
                    _serverFailures = 0;
                    break;
            }
        }
        catch (OperationCanceledException)
        {
            // экран закрыли - считывать больше нечего
        }
        finally
        {
            _checking = false;
        }

        if (_recheck && !_verified && !_cts.IsCancellationRequested)
        {
            _recheck = false;
            // The rerun is forced, so MinCheckGap cannot swallow the link signal that arrived in
            // the meantime.
            await CheckAsync(force: true);
            return;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Больше не ждать сигнала об открытой ссылке.
    /// </summary>
    private void StopWaiting()
    {
        // Guards against unsubscribing twice when a terminal result and Dispose both call this.
        if (!_waiting)
        {
            return;
        }
        _waiting = false;
        Completion.VerifiedLinkReceived -= OnVerifiedLink;
        Completion.EndWaitingForVerification();
    }

    private async Task ResendAsync()
    {
        if (CooldownLeft > 0 || _busy)
        {
            return;
        }
        _busy = true;
        _notice = null;
        try
        {
            // The resend request has no cancellation token, so it finishes even after the panel is
            // disposed.
            switch (await Api.ResendVerificationAsync(Email.Trim(), default))
            {
                case ApiCallStatus.Ok:
                    _notice = Notice.Success(Text.T("auth.resendOk"));
                    StartCooldown();
                    break;
                case ApiCallStatus.RateLimited:
                    _notice = Notice.Error(Text.T("auth.rateLimited"));
                    // On a 429 the cooldown also starts, so the button is not pressed again into
                    // the same limit.
                    StartCooldown();
                    break;
                case ApiCallStatus.Unreachable:
                    _notice = Notice.Error(Text.T("error.network"));
                    break;
                default:
                    _notice = Notice.Error(Text.T("auth.resendFailed"));
                    break;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Calling this again restarts the cooldown and starts another ticker; the earlier ticker ends
    /// by itself once the shared deadline passes.
    /// </summary>
    private void StartCooldown()
    {
        _cooldownUntil = DateTimeOffset.UtcNow + ResendCooldown.Length;
        _ = TickCooldownAsync(_cts.Token);
    }

    /// <summary>Раз в секунду перерисовать отсчёт, пока он не кончится.</summary>
    private async Task TickCooldownAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested && CooldownLeft > 0)
            {
                // With a whole-second countdown, a 1000 ms tick redraws about once per displayed
                // number.
                await Task.Delay(1000, ct);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException)
        {
            // экран закрыли
        }
    }

    /// <summary>
    /// Unsubscribing before cancelling keeps late events from scheduling checks on a disposed
    /// panel.
    /// </summary>
    public void Dispose()
    {
        Activation.Activated -= OnActivated;
        StopWaiting();
        _cts.Cancel();
    }
}
