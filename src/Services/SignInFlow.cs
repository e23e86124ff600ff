namespace Telvotia.App.Services;

/// <summary>Where a session that ended goes.</summary>
public static class SessionEnd
{
    /// <summary>The sign-in route, with a reason the sign-in page explains.</summary>
    public static string SignInRoute(SessionEndReason reason) => reason switch
    {
        SessionEndReason.Expired => "/signin?reason=expired",
        SessionEndReason.AccountDisabled => "/signin?reason=disabled",
        _ => "/signin",
    };
}

/// <summary>Wait between two verification emails.</summary>
public static class ResendCooldown
{
    public static readonly TimeSpan Length = TimeSpan.FromSeconds(60);

    /// <summary>Whole seconds left, rounded up; 0 when there is no cooldown or it has passed.</summary>
    public static int SecondsLeft(DateTimeOffset? until, DateTimeOffset now) =>
        until is { } end && end > now ? (int)Math.Ceiling((end - now).TotalSeconds) : 0;
}

/// <summary>Pause of the verification poll.</summary>
public static class VerifyPolling
{
    private static readonly TimeSpan BaseDelay = TimeSpan.FromSeconds(5);

    private static readonly TimeSpan MaxDelay = TimeSpan.FromSeconds(60);

    /// <summary>5 s, doubled for each consecutive server failure, at most 60 s.</summary>
    public static TimeSpan NextDelay(int serverFailures) =>
        TimeSpan.FromSeconds(Math.Min(MaxDelay.TotalSeconds, BaseDelay.TotalSeconds * (1 << Math.Clamp(serverFailures, 0, 4))));
}

/// <summary>The desktop window was brought to the front; raised by the window, read by pages.</summary>
public sealed class AppActivation
{
    public event Action? Activated;

    public void NotifyActivated() => Activated?.Invoke();
}
