using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Telvotia.App.Models;
using Telvotia.Shared.Api;

namespace Telvotia.App.Services;

/// <summary>
/// The TELVOTIA HTTP API. Bearer calls refresh an expired access token once and retry; when the
/// refresh is refused, the saved session is cleared and <see cref="SessionExpired"/> is raised.
/// </summary>
public sealed class TelvotiaApiClient
{
	private const string LogSource = "api";

	private readonly HttpClient _http;
	private readonly SessionStore _session;
	private readonly InstallationStore _installation;
	private readonly HardwareFingerprintService _hardware;
	private readonly SemaphoreSlim _refreshGate = new(1, 1);

	public TelvotiaApiClient(
		HttpClient http,
		SessionStore session,
		InstallationStore installation,
		HardwareFingerprintService hardware)
	{
		_http = http;
		_session = session;
		_installation = installation;
		_hardware = hardware;
	}

	/// <summary>Raised (on any thread) after the saved session was cleared because it can no longer be used.</summary>
	public event Action? SessionExpired;

	/// <summary>Why the last session ended; read when <see cref="SessionExpired"/> is handled.</summary>
	public SessionEndReason LastSessionEndReason { get; private set; }

	/// <summary>Signs in; on Ok the tokens are saved as the session.</summary>
	public async Task<LoginResult> LoginAsync(string email, string password, CancellationToken ct)
	{
		var device = await GetLoginDeviceAsync(ct).ConfigureAwait(false);
		var body = new LoginRequest(email, password, device.HardwareIdHash, device.InstallationId);
		try
		{
			using var response = await _http.PostAsJsonAsync("api/auth/login", body, ct).ConfigureAwait(false);
			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					var tokens = await response.Content.ReadFromJsonAsync<AuthTokenResponse>(ct).ConfigureAwait(false);
					if (tokens is null) return new LoginResult(LoginStatus.Failed, null);
					await _session.SaveAsync(tokens, ct).ConfigureAwait(false);
					LastSessionEndReason = SessionEndReason.None;
					return new LoginResult(LoginStatus.Ok, tokens);
				case HttpStatusCode.Forbidden:
					var problem = await ReadProblemAsync(response, ct).ConfigureAwait(false);
					return new LoginResult(problem?.Code switch
					{
						"email_not_verified" => LoginStatus.EmailNotVerified,
						"workspace_suspended" => LoginStatus.WorkspaceSuspended,
						"account_disabled" => LoginStatus.AccountDisabled,
						_ => LoginStatus.Failed,
					}, null);
				case HttpStatusCode.TooManyRequests:
					return new LoginResult(LoginStatus.RateLimited, null);
				case HttpStatusCode.ServiceUnavailable:
					return new LoginResult(LoginStatus.ServiceUnavailable, null);
				default:
					return new LoginResult(LoginStatus.Failed, null);
			}
		}
		catch (Exception ex) when (IsNoAnswer(ex, ct))
		{
			return new LoginResult(LoginStatus.Unreachable, null);
		}
	}

	public Task<ApiCallStatus> ResendVerificationAsync(string email, CancellationToken ct) =>
		PostForStatusAsync("api/auth/resend-verification", new EmailRequest(email), ct);

	public Task<ApiCallStatus> ForgotPasswordAsync(string email, CancellationToken ct = default) =>
		PostForStatusAsync("api/auth/forgot-password", new EmailRequest(email), ct);

	/// <exception cref="TelvotiaNetworkException">The server did not answer.</exception>
	public async Task<ContactResult> SendContactAsync(string subject, string message, CancellationToken ct = default)
	{
		try
		{
			using var response = await SendAuthorizedAsync(
				() => JsonRequest("api/contact", new ContactRequest(subject, message)), ct).ConfigureAwait(false);
			if (response is null) return ContactResult.Failure(null, null);
			if (response.IsSuccessStatusCode)
			{
				var sent = await response.Content.ReadFromJsonAsync<ContactResponse>(ct).ConfigureAwait(false);
				return sent is { Sent: true }
					? ContactResult.Success(sent.SupportEmail)
					: ContactResult.Failure("contact_send_failed", null);
			}

			var problem = await ReadProblemAsync(response, ct).ConfigureAwait(false);
			return ContactResult.Failure(problem?.Code, problem?.Detail);
		}
		catch (Exception ex) when (IsNoAnswer(ex, ct))
		{
			throw new TelvotiaNetworkException("TELVOTIA API did not answer.", ex);
		}
	}

	/// <summary>Binds this installation to the signed-in account; throws when the server refuses it.</summary>
	public async Task BindInstallationAsync(
		string installationId, string appVersion, string platform, string osVersion, CancellationToken ct = default)
	{
		using var response = await SendAuthorizedAsync(
			() => JsonRequest("api/installations/bind", new BindInstallationRequest(installationId, appVersion, platform, osVersion)),
			ct).ConfigureAwait(false);
		response?.EnsureSuccessStatusCode();
	}

	private async Task<LoginDevice> GetLoginDeviceAsync(CancellationToken ct)
	{
		string? hardware = null, installation = null;
		// Both ids are best effort: a sign-in is never blocked by a missing device id.
		try { hardware = _hardware.GetHardwareIdHash(); }
		catch (Exception ex) { AppLog.Write(ex, LogSource); }
		try { installation = (await _installation.GetOrCreateAsync(ct).ConfigureAwait(false)).InstallationId; }
		catch (Exception ex) when (ex is not OperationCanceledException) { AppLog.Write(ex, LogSource); }
		return new LoginDevice(hardware, installation);
	}

	private async Task<ApiCallStatus> PostForStatusAsync(string path, object body, CancellationToken ct)
	{
		try
		{
			using var response = await _http.PostAsJsonAsync(path, body, ct).ConfigureAwait(false);
			return response.IsSuccessStatusCode ? ApiCallStatus.Ok
				: response.StatusCode == HttpStatusCode.TooManyRequests ? ApiCallStatus.RateLimited
				: ApiCallStatus.Failed;
		}
		catch (Exception ex) when (IsNoAnswer(ex, ct))
		{
			return ApiCallStatus.Unreachable;
		}
	}

	/// <summary>
	/// Sends with the saved access token; on a 401 refreshes once and sends again. Null when there
	/// is no usable session any more (the session has then been ended).
	/// </summary>
	private async Task<HttpResponseMessage?> SendAuthorizedAsync(Func<HttpRequestMessage> build, CancellationToken ct)
	{
		var tokens = await _session.LoadAsync(ct).ConfigureAwait(false);
		if (tokens is null)
		{
			EndSession(SessionEndReason.Expired);
			return null;
		}

		var response = await SendWithTokenAsync(build, tokens.AccessToken, ct).ConfigureAwait(false);
		if (response.StatusCode != HttpStatusCode.Unauthorized) return response;

		response.Dispose();
		var refreshed = await RefreshAsync(tokens, ct).ConfigureAwait(false);
		return refreshed is null ? null : await SendWithTokenAsync(build, refreshed.AccessToken, ct).ConfigureAwait(false);
	}

	private Task<HttpResponseMessage> SendWithTokenAsync(Func<HttpRequestMessage> build, string accessToken, CancellationToken ct)
	{
		var request = build();
		request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
		return _http.SendAsync(request, ct);
	}

	/// <summary>
	/// Swaps the refresh token for a new pair. Calls that failed together refresh only once: the
	/// later ones take the pair the first one saved.
	/// </summary>
	private async Task<AuthTokenResponse?> RefreshAsync(AuthTokenResponse stale, CancellationToken ct)
	{
		await _refreshGate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			var current = await _session.LoadAsync(ct).ConfigureAwait(false);
			if (current is null) return null;
			if (current.AccessToken != stale.AccessToken) return current;

			using var response = await _http.PostAsJsonAsync("api/auth/refresh", new RefreshRequest(current.RefreshToken), ct)
				.ConfigureAwait(false);
			if (response.IsSuccessStatusCode)
			{
				var tokens = await response.Content.ReadFromJsonAsync<AuthTokenResponse>(ct).ConfigureAwait(false);
				if (tokens is not null)
				{
					await _session.SaveAsync(tokens, ct).ConfigureAwait(false);
					return tokens;
				}
			}

			if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
			{
				var problem = await ReadProblemAsync(response, ct).ConfigureAwait(false);
				EndSession(problem?.Code == "account_disabled" ? SessionEndReason.AccountDisabled : SessionEndReason.Expired);
			}

			return null;
		}
		finally
		{
			_refreshGate.Release();
		}
	}

	private void EndSession(SessionEndReason reason)
	{
		LastSessionEndReason = reason;
		_session.Clear();
		try { SessionExpired?.Invoke(); }
		catch (Exception ex) { AppLog.Write(ex, LogSource); }
	}

	private static HttpRequestMessage JsonRequest(string path, object body) =>
		new(HttpMethod.Post, path) { Content = JsonContent.Create(body) };

	/// <summary>The error body, or null when the server sent none that parses.</summary>
	private static async Task<ApiProblemResponse?> ReadProblemAsync(HttpResponseMessage response, CancellationToken ct)
	{
		try { return await response.Content.ReadFromJsonAsync<ApiProblemResponse>(ct).ConfigureAwait(false); }
		catch (Exception ex) when (ex is System.Text.Json.JsonException or NotSupportedException) { return null; }
	}

	/// <summary>No answer: connection failed, or the request timed out (not the caller's own cancellation).</summary>
	private static bool IsNoAnswer(Exception ex, CancellationToken ct) =>
		ex is HttpRequestException || (ex is TaskCanceledException && !ct.IsCancellationRequested);
}
