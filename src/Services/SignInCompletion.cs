namespace Telvotia.App.Services;

/// <summary>
/// Ends an email sign-in wait and coordinates the finished session, the saved login
/// defaults, and that account's timezone choice.
/// </summary>
public sealed class SignInCompletion
{
	private readonly TelvotiaApiClient _api;

	private readonly SessionStore _session;

	private readonly InstallationStore _installation;

	private readonly AppTime _time;

	private readonly LoginRememberStore _remember;

	private readonly AccountState _account;

	/// <summary>
	/// Count of open verification waits; it is only changed through Interlocked, so flows on
	/// different threads can begin and end safely.
	/// </summary>
	private int _verificationWaiters;

	public SignInCompletion(
		TelvotiaApiClient api,
		SessionStore session,
		InstallationStore installation,
		AppTime time,
		LoginRememberStore remember,
		AccountState account)
	{
		_api = api;
		_session = session;
		_installation = installation;
		_time = time;
		_remember = remember;
		_account = account;
	}

	/// <summary>
	/// Signalled when the emailed Verify link has signed the user in.
	///
	/// Count-based so that the wait stays active until every waiting flow has ended.
	/// <see cref="BeginWaitingForVerification"/> must be called before waiting and ended in a
	/// finally. A count that somehow goes negative is clamped, because a leaked count would
	/// leave incoming links mishandled from then on.
	/// </summary>
	public event Action? VerifiedLinkReceived;

	public bool IsWaitingForVerification => Volatile.Read(in _verificationWaiters) > 0;

	/// <summary>Opens another wait for a verification.</summary>
	public void BeginWaitingForVerification() => Interlocked.Increment(ref _verificationWaiters);

	/// <summary>Ends one wait opened earlier.</summary>
	public void EndWaitingForVerification()
	{
		// If an Increment runs between the Decrement and the Exchange, that wait is lost; the
		// clamp is a best-effort recovery, not an exact count.
		if (Interlocked.Decrement(ref _verificationWaiters) < 0)
			// More ends than begins. Clamp back to zero.
			Interlocked.Exchange(ref _verificationWaiters, 0);
	}

	/// <summary>
	/// Tells the app a verification link just signed the user in.
	/// </summary>
	/// <returns>False when nobody was waiting.</returns>
	public bool NotifyVerifiedLink()
	{
		// Returning false lets the caller handle a link that arrives when nobody is waiting,
		// instead of dropping it.
		if (!IsWaitingForVerification) return false;

		VerifiedLinkReceived?.Invoke();

		return true;
	}

	/// <summary>
	/// Completes login work after the wait has ended, including platform-account rejection.
	/// </summary>
	/// <returns>
	/// False when the account is platform-operations-only. The caller must treat that as
	/// "do not enter the app"; say why and send them back to sign-in.
	/// </returns>
	public async Task<bool> CompleteAsync(
		AuthTokenResponse tokens, string email, string password, bool? rememberMe)
	{
		// Clearing the session here means a rejected platform account is not restored on the next
		// launch.
		if (string.Equals(tokens.UserKind, "Platform", StringComparison.OrdinalIgnoreCase))
		{
			_session.Clear();
			return false;
		}

		// A null rememberMe leaves any saved login as it is; only an explicit true or false
		// changes it.
		if (rememberMe == true)
			await _remember.SaveAsync(email.Trim(), password);
		else if (rememberMe == false)
			_remember.Clear();

		// The last email is saved whatever rememberMe says.
		await _remember.SaveLastEmailAsync(email);

		// Drop any other account's cached data.
		_account.Clear();

		// Bind the local installation to this account. Best effort: the session is already
		// live, so a failure must not strand the user at the door.
		try
		{
			// Awaited without ConfigureAwait(false), so the continuation stays on the caller's
			// context.
			var record = await _installation.GetOrCreateAsync();

			var buildVersion = typeof(App).Assembly.GetName().Version?.ToString() ?? "0.0.0";

			await _api.BindInstallationAsync(
				record.InstallationId,
				buildVersion,
				"Windows",
				Environment.OSVersion.VersionString);
		}
		catch
		{
		}

		// Runs after the account cache has been cleared, so the default applies to the account
		// that just signed in.
		await _time.ApplyLoginDefaultAsync();

		return true;
	}
}
