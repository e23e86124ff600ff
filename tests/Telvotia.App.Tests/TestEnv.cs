/*
 * Test fixture with a temp folder per instance, an optional local API server, and a service
 * provider wired to both. StartAsync copies accounts.json from the test output, starts
 * StandInServer on a port the OS picks and records the bound address. Configure registers the app
 * services on that folder and address. DisposeAsync stops the server before deleting the folder.
 */
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Telvotia.App.Services;
using TelvotiaServer;

namespace Telvotia.App.Tests;

/// <summary>
/// A temp directory for the local stores, the stand-in API server on a free 127.0.0.1 port, and
/// the services as <see cref="TelvotiaServiceCollectionExtensions.AddTelvotiaApp"/> composes them.
/// </summary>
public sealed class TestEnv : IAsyncDisposable
{
	/// <summary>
	/// Email and password pairs, one for each kind of account the tests sign in as.
	/// </summary>
	public const string Verified = "anna@garage.example";
	public const string VerifiedPassword = "verified-pass-1";
	public const string Unverified = "new@garage.example";
	public const string UnverifiedPassword = "unverified-pass-1";
	public const string Platform = "ops@vendor.example";
	public const string PlatformPassword = "platform-pass-1";
	public const string Disabled = "gone@garage.example";
	public const string DisabledPassword = "disabled-pass-1";

	private WebApplication? _server;

	/// <summary>
	/// Runs once when the test assembly loads, before any test, so every AppLog write goes to a
	/// fresh temp folder.
	/// </summary>
	[ModuleInitializer]
	internal static void KeepLogsInTemp() =>
		AppLog.DirectoryOverride = Directory.CreateTempSubdirectory("telvotia-log-").FullName;

	/// <summary>
	/// Each instance gets its own folder, so tests running in parallel never share stored files.
	/// </summary>
	public string Dir { get; } = Directory.CreateTempSubdirectory("telvotia-").FullName;

	/// <summary>What the stand-in printed: mail, sign-ins, contact messages.</summary>
	public StringWriter ServerConsole { get; } = new();

	public string AccountsPath => Path.Combine(Dir, "accounts.json");

	/// <summary>Nothing listens here until <see cref="StartAsync"/>.</summary>
	public Uri ApiAddress { get; private set; } = new("http://127.0.0.1:9/");

	/// <summary>
	/// Port 0 lets the OS pick a free port. After StartAsync, Urls holds the bound address, and the
	/// trailing slash makes relative request paths resolve under it.
	/// </summary>
	public static async Task<TestEnv> StartAsync(int tokenSeconds = 900)
	{
		var env = new TestEnv();
		File.Copy(Path.Combine(AppContext.BaseDirectory, "accounts.json"), env.AccountsPath);
		env._server = StandInServer.Create(
			["--urls", "http://127.0.0.1:0", "--accounts", env.AccountsPath, "--token-seconds", tokenSeconds.ToString()],
			env.ServerConsole);
		await env._server.StartAsync();
		env.ApiAddress = new Uri(env._server.Urls.First() + "/");
		return env;
	}

	public IServiceCollection Configure(IServiceCollection services, HttpMessageHandler? handler = null)
	{
		// The stores and the HttpClient are added after AddTelvotiaApp; when a single instance is
		// resolved the later registration wins, so services use this folder and address.
		services.AddTelvotiaApp();
		services.AddSingleton(new SessionStore(Dir));
		services.AddSingleton(new InstallationStore(Dir));
		services.AddSingleton(new TimezoneStore(Dir));
		services.AddSingleton(new LoginRememberStore(Dir));
		// A handler such as FixedAnswer takes the place of the network.
		services.AddSingleton(new HttpClient(handler ?? new HttpClientHandler()) { BaseAddress = ApiAddress });
		return services;
	}

	public ServiceProvider Services(HttpMessageHandler? handler = null) =>
		Configure(new ServiceCollection(), handler).BuildServiceProvider();

	/// <summary>
	/// Returns the first verify link the server printed, or an empty string if none has been
	/// printed yet.
	/// </summary>
	public string VerifyLink() =>
		Regex.Match(ServerConsole.ToString(), @"http://\S+/verify\?token=\S+").Value;

	public void EditAccount(string email, Action<JsonObject> edit)
	{
		// Single throws unless exactly one account has that email, and the whole file is then
		// rewritten.
		var accounts = JsonNode.Parse(File.ReadAllText(AccountsPath))!.AsArray();
		edit(accounts.Single(a => (string?)a!["email"] == email)!.AsObject());
		File.WriteAllText(AccountsPath, accounts.ToJsonString());
	}

	public async ValueTask DisposeAsync()
	{
		if (_server is not null) await _server.DisposeAsync();
		// An IOException while deleting the folder is swallowed, so cleanup cannot fail a test.
		try { Directory.Delete(Dir, recursive: true); }
		catch (IOException) { }
	}
}

/// <summary>Answers every request with one status and JSON body, for answers the stand-in never gives.</summary>
public sealed class FixedAnswer(HttpStatusCode status, string body = "{}") : HttpMessageHandler
{
	/// <summary>
	/// Ignores the request, building a new response with the same status and body on every call.
	/// </summary>
	protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
		Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") });
}
