// Stand-in for the TELVOTIA API server: only the calls the desktop client makes (login, refresh,
// resend-verification, forgot-password, contact, installations/bind) plus the verification link
// its printed mail holds. Accounts come from the JSON file named by --accounts, read again on each
// request; tokens live in memory; mail is printed to the console.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TelvotiaServer;

public sealed class Account
{
	public string Email { get; set; } = "";
	public string Password { get; set; } = "";
	public string DisplayName { get; set; } = "";
	public string UserKind { get; set; } = "Customer";
	public bool Verified { get; set; }
	public bool Disabled { get; set; }
	public bool Suspended { get; set; }
}

public sealed record LoginBody(string Email, string Password, string? HardwareIdHash, string? InstallationId);

public sealed record RefreshBody(string RefreshToken);

public sealed record EmailBody(string Email);

public sealed record ContactBody(string Subject, string Message);

public sealed record BindBody(string InstallationId, string AppVersion, string Platform, string OsVersion);

public static class StandInServer
{
	public const string SupportEmail = "support@vendor.example";

	/// <summary>Builds the server from its command line; everything it "sends" goes to <paramref name="console"/>.</summary>
	public static WebApplication Create(string[] args, TextWriter? console = null)
	{
		var builder = WebApplication.CreateBuilder(args);
		builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		var app = builder.Build();
		var server = new ServerState(
			app.Configuration["accounts"] ?? "accounts.json",
			TimeSpan.FromSeconds(int.Parse(app.Configuration["token-seconds"] ?? "900")),
			TextWriter.Synchronized(console ?? Console.Out));

		app.MapPost("/api/auth/login", (LoginBody body) => server.Login(body));
		app.MapPost("/api/auth/refresh", (RefreshBody body) => server.Refresh(body.RefreshToken));
		app.MapPost("/api/auth/resend-verification", (EmailBody body, HttpRequest request) =>
			server.ResendVerification(body.Email, $"{request.Scheme}://{request.Host}"));
		app.MapPost("/api/auth/forgot-password", (EmailBody body) => server.ForgotPassword(body.Email));
		app.MapGet("/verify", (string? token) => server.Verify(token));
		app.MapPost("/api/contact", (ContactBody body, HttpRequest request) => server.WithAccount(request, account =>
		{
			if (string.IsNullOrWhiteSpace(body.Subject) || string.IsNullOrWhiteSpace(body.Message))
			{
				return Problem(422, "validation_failed", "Subject and message are required.");
			}

			server.Print($"Contact message from {account.Email}\nSubject: {body.Subject}\n\n{body.Message}");
			return Results.Ok(new { sent = true, supportEmail = SupportEmail });
		}));
		app.MapPost("/api/installations/bind", (BindBody body, HttpRequest request) => server.WithAccount(request, account =>
		{
			server.Print($"Installation {body.InstallationId} bound to {account.Email} ({body.Platform} {body.OsVersion}, app {body.AppVersion})");
			return Results.NoContent();
		}));
		return app;
	}

	internal static IResult Problem(int status, string code, string detail) =>
		Results.Json(new { code, detail }, statusCode: status);
}

internal sealed class ServerState(string accountsPath, TimeSpan accessLifetime, TextWriter console)
{
	private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
	private static readonly TimeSpan MailGap = TimeSpan.FromSeconds(60);
	private const int LoginsPerMinute = 10;

	private readonly object _fileGate = new();
	private readonly ConcurrentDictionary<string, (string Email, DateTimeOffset Expires)> _access = new();
	private readonly ConcurrentDictionary<string, string> _refresh = new();
	private readonly ConcurrentDictionary<string, string> _verifyTokens = new();
	private readonly ConcurrentDictionary<string, DateTimeOffset> _lastMail = new();
	private readonly ConcurrentDictionary<string, Queue<DateTimeOffset>> _logins = new();

	public void Print(string text) => console.WriteLine($"---- {DateTimeOffset.UtcNow:O}\n{text}\n");

	public IResult Login(LoginBody body)
	{
		var email = Normalize(body.Email);
		if (!TakeLoginSlot(email)) return StandInServer.Problem(429, "rate_limited", "Too many sign-in attempts.");

		var account = Find(email);
		if (account is null || !FixedTimeEquals(account.Password, body.Password ?? ""))
		{
			return StandInServer.Problem(401, "invalid_credentials", "Email or password is wrong.");
		}

		if (Refusal(account) is { } refused) return refused;
		if (!account.Verified) return StandInServer.Problem(403, "email_not_verified", "Verify your email first.");

		Print($"Sign-in of {account.Email} from device {body.HardwareIdHash ?? "-"}, installation {body.InstallationId ?? "-"}");
		return Results.Ok(Issue(account));
	}

	public IResult Refresh(string? refreshToken)
	{
		if (refreshToken is null || !_refresh.TryRemove(refreshToken, out var email) || Find(email) is not { } account)
		{
			return StandInServer.Problem(401, "invalid_refresh_token", "Sign in again.");
		}

		return account.Disabled
			? StandInServer.Problem(403, "account_disabled", "This account is disabled.")
			: Results.Ok(Issue(account));
	}

	public IResult ResendVerification(string email, string baseUrl)
	{
		email = Normalize(email);
		if (!TakeMailSlot("verify:" + email)) return StandInServer.Problem(429, "rate_limited", "Wait a minute before asking again.");

		// Unknown or already verified addresses get the same answer, so the call reveals nothing.
		if (Find(email) is { Verified: false } account)
		{
			var token = NewToken();
			_verifyTokens[token] = email;
			Print($"To: {account.Email}\nSubject: Verify your email\n\nOpen this link to verify your email:\n{baseUrl}/verify?token={token}");
		}

		return Results.Accepted();
	}

	public IResult ForgotPassword(string email)
	{
		email = Normalize(email);
		if (!TakeMailSlot("reset:" + email)) return StandInServer.Problem(429, "rate_limited", "Wait a minute before asking again.");

		if (Find(email) is { } account)
		{
			Print($"To: {account.Email}\nSubject: Reset your password\n\nA password reset was asked for this account. Open the reset page on the web to choose a new password.");
		}

		return Results.Accepted();
	}

	public IResult Verify(string? token)
	{
		if (token is null || !_verifyTokens.TryRemove(token, out var email))
		{
			return Results.Text("This verification link is not valid.", statusCode: 404);
		}

		lock (_fileGate)
		{
			var accounts = Load();
			foreach (var account in accounts.Where(a => Normalize(a.Email) == email)) account.Verified = true;
			File.WriteAllText(accountsPath, JsonSerializer.Serialize(accounts, Json));
		}

		Print($"{email} verified.");
		return Results.Text("Email verified. You can go back to the TELVOTIA app.");
	}

	/// <summary>Runs <paramref name="action"/> for the account behind a live Bearer access token; 401 otherwise.</summary>
	public IResult WithAccount(HttpRequest request, Func<Account, IResult> action)
	{
		var header = request.Headers.Authorization.ToString();
		var token = header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : "";
		if (!_access.TryGetValue(token, out var entry) || entry.Expires <= DateTimeOffset.UtcNow
			|| Find(entry.Email) is not { } account)
		{
			return StandInServer.Problem(401, "unauthorized", "Access token missing or expired.");
		}

		return Refusal(account) ?? action(account);
	}

	private static IResult? Refusal(Account account) =>
		account.Disabled ? StandInServer.Problem(403, "account_disabled", "This account is disabled.")
		: account.Suspended ? StandInServer.Problem(403, "workspace_suspended", "This Workspace is suspended.")
		: null;

	private object Issue(Account account)
	{
		var email = Normalize(account.Email);
		var access = NewToken();
		var refresh = NewToken();
		_access[access] = (email, DateTimeOffset.UtcNow + accessLifetime);
		_refresh[refresh] = email;
		return new
		{
			accessToken = access,
			refreshToken = refresh,
			userId = IdFor("user:" + email),
			tenantId = IdFor("tenant:" + email),
			displayName = account.DisplayName,
			userKind = account.UserKind,
		};
	}

	private Account? Find(string email)
	{
		lock (_fileGate)
		{
			return Load().FirstOrDefault(a => Normalize(a.Email) == email);
		}
	}

	private List<Account> Load() =>
		JsonSerializer.Deserialize<List<Account>>(File.ReadAllBytes(accountsPath), Json) ?? [];

	private bool TakeLoginSlot(string email)
	{
		var now = DateTimeOffset.UtcNow;
		var recent = _logins.GetOrAdd(email, _ => new Queue<DateTimeOffset>());
		lock (recent)
		{
			while (recent.Count > 0 && now - recent.Peek() >= TimeSpan.FromMinutes(1)) recent.Dequeue();
			if (recent.Count >= LoginsPerMinute) return false;
			recent.Enqueue(now);
			return true;
		}
	}

	private bool TakeMailSlot(string key)
	{
		var now = DateTimeOffset.UtcNow;
		var last = _lastMail.GetOrAdd(key, DateTimeOffset.MinValue);
		return now - last >= MailGap && _lastMail.TryUpdate(key, now, last);
	}

	private static string Normalize(string? email) => (email ?? "").Trim().ToLowerInvariant();

	private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
		.Replace('+', '-').Replace('/', '_').TrimEnd('=');

	private static Guid IdFor(string text) => new(SHA256.HashData(Encoding.UTF8.GetBytes(text))[..16]);

	private static bool FixedTimeEquals(string expected, string given) =>
		CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(given));
}
