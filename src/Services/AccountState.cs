namespace Telvotia.App.Services;

/// <summary>
/// The signed-in account's details for the shell, read from the saved session on first use and
/// kept in memory until <see cref="Clear"/>.
/// </summary>
public sealed class AccountState
{
    private readonly SessionStore _session;
    private string? _displayName;

    public AccountState(SessionStore session) => _session = session;

    public async Task<string?> GetDisplayNameAsync(CancellationToken ct = default) =>
        _displayName ??= (await _session.LoadAsync(ct))?.DisplayName;

    /// <summary>Drops the cached details, so the next read comes from the session again.</summary>
    public void Clear() => _displayName = null;
}
