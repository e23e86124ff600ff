using System.Net;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Telvotia.App.Services;

namespace Telvotia.App.Tests;

/// <summary>The API client as AddTelvotiaApp builds it, against the stand-in server.</summary>
public class ApiClientTests
{
	[Fact]
	public async Task Login_saves_the_session_and_sends_the_device_ids()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var result = await services.GetRequiredService<TelvotiaApiClient>().LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default);

		Assert.Equal(LoginStatus.Ok, result.Status);
		Assert.Equal("Anna Weber", (await services.GetRequiredService<SessionStore>().LoadAsync())!.DisplayName);
		var installation = await services.GetRequiredService<InstallationStore>().GetOrCreateAsync();
		var hardware = services.GetRequiredService<HardwareFingerprintService>().GetHardwareIdHash();
		// The server prints this line only after a successful login, with the hash and
		// installation id from the request body, so a match shows the client sent both and that
		// GetOrCreateAsync returns the installation used at login.
		Assert.Contains($"from device {hardware}, installation {installation.InstallationId}", env.ServerConsole.ToString());
	}

	[Fact]
	public async Task Refused_logins_map_to_their_status_and_save_nothing()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();
		// The server's Refusal check runs before its Verified check, so once suspended is set,
		// this account's right password maps to WorkspaceSuspended rather than EmailNotVerified;
		// Find rereads the accounts file on each request, so the edit applies to the next login.
		env.EditAccount(TestEnv.Unverified, a => a["suspended"] = true);

		Assert.Equal(LoginStatus.Failed, (await api.LoginAsync(TestEnv.Verified, "wrong", default)).Status);
		Assert.Equal(LoginStatus.AccountDisabled, (await api.LoginAsync(TestEnv.Disabled, TestEnv.DisabledPassword, default)).Status);
		Assert.Equal(LoginStatus.WorkspaceSuspended, (await api.LoginAsync(TestEnv.Unverified, TestEnv.UnverifiedPassword, default)).Status);
		Assert.Null(await services.GetRequiredService<SessionStore>().LoadAsync());
		// The server allows 10 attempts per normalized email in a rolling minute, failures
		// included: the wrong one above plus these nine fill the window, so the eleventh is
		// refused with 429 although its password is right.
		for (var i = 0; i < 9; i++) await api.LoginAsync(TestEnv.Verified, "wrong", default);
		Assert.Equal(LoginStatus.RateLimited, (await api.LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default)).Status);
	}

	[Theory]
	[InlineData(HttpStatusCode.ServiceUnavailable, "{}", LoginStatus.ServiceUnavailable)]
	[InlineData(HttpStatusCode.Forbidden, "{\"code\":\"something_else\"}", LoginStatus.Failed)]
	[InlineData(HttpStatusCode.InternalServerError, "oops", LoginStatus.Failed)]
	public async Task Answers_the_stand_in_never_gives_map_too(HttpStatusCode status, string body, LoginStatus expected)
	{
		await using var env = new TestEnv();
		using var services = env.Services(new FixedAnswer(status, body));

		Assert.Equal(expected, (await services.GetRequiredService<TelvotiaApiClient>().LoginAsync("a@b.example", "pw", default)).Status);
	}

	[Fact]
	public async Task Unverified_account_signs_in_after_the_mailed_link_is_opened()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();

		Assert.Equal(LoginStatus.EmailNotVerified, (await api.LoginAsync(TestEnv.Unverified, TestEnv.UnverifiedPassword, default)).Status);
		Assert.Equal(ApiCallStatus.Ok, await api.ResendVerificationAsync(TestEnv.Unverified, default));
		// Verification mail goes out at most once per address in 60 seconds, so an immediate
		// second ask is RateLimited.
		Assert.Equal(ApiCallStatus.RateLimited, await api.ResendVerificationAsync(TestEnv.Unverified, default));
		// Opening the link spends its one-use token and sets verified in the accounts file, which
		// the next login reads.
		using (var browser = new HttpClient())
		{
			(await browser.GetAsync(env.VerifyLink())).EnsureSuccessStatusCode();
		}

		Assert.Equal(LoginStatus.Ok, (await api.LoginAsync(TestEnv.Unverified, TestEnv.UnverifiedPassword, default)).Status);
		// The server writes camelCase, indented JSON, which puts a space after the colon, so
		// spaces are stripped before matching.
		Assert.Contains("\"verified\":true", File.ReadAllText(env.AccountsPath).Replace(" ", ""));
	}

	[Fact]
	public async Task Forgot_password_is_accepted_once_a_minute()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();

		Assert.Equal(ApiCallStatus.Ok, await api.ForgotPasswordAsync(TestEnv.Verified));
		Assert.Contains("Subject: Reset your password", env.ServerConsole.ToString());
		// Reset mails have their own 60-second gap per address, kept apart from verification
		// mails.
		Assert.Equal(ApiCallStatus.RateLimited, await api.ForgotPasswordAsync(TestEnv.Verified));
	}

	[Fact]
	public async Task Contact_message_is_sent_and_answered_with_the_support_address()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();
		await api.LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default);

		Assert.Equal(ContactResult.Success("support@vendor.example"), await api.SendContactAsync("Help", "My file"));
		Assert.Contains("Subject: Help", env.ServerConsole.ToString());
	}

	[Fact]
	public async Task Expired_access_token_is_refreshed_and_the_call_retried()
	{
		await using var env = await TestEnv.StartAsync(tokenSeconds: 1);
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();
		var first = (await api.LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default)).Tokens!;
		// With one-second tokens this wait leaves the access token expired, so the contact call
		// gets 401 and succeeds only after a refresh and retry; the refresh spends the old refresh
		// token and issues a new pair, hence the changed stored access token.
		await Task.Delay(1200);

		Assert.True((await api.SendContactAsync("Help", "Later")).Ok);
		Assert.NotEqual(first.AccessToken, (await services.GetRequiredService<SessionStore>().LoadAsync())!.AccessToken);
	}

	[Fact]
	public async Task Dead_refresh_token_ends_the_session_as_expired()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();
		var session = services.GetRequiredService<SessionStore>();
		// This server issued neither token, so the contact call gets 401 and the refresh is
		// refused as invalid_refresh_token.
		await session.SaveAsync(new AuthTokenResponse("dead-access", "dead-refresh", Guid.NewGuid(), Guid.NewGuid()));
		var expired = 0;
		api.SessionExpired += () => expired++;

		Assert.False((await api.SendContactAsync("Help", "Anyone?")).Ok);
		Assert.Equal((1, SessionEndReason.Expired), (expired, api.LastSessionEndReason));
		Assert.Null(await session.LoadAsync());
	}

	[Fact]
	public async Task Refresh_of_a_disabled_account_ends_the_session_as_disabled()
	{
		await using var env = await TestEnv.StartAsync(tokenSeconds: 1);
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();
		await api.LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default);
		env.EditAccount(TestEnv.Verified, a => a["disabled"] = true);
		// The wait lets the access token expire; while it is live, the server's own disabled check
		// would refuse the contact call directly, and the refresh path that answers
		// account_disabled would go untested.
		await Task.Delay(1200);

		var result = await api.SendContactAsync("Help", "Locked out");
		Assert.Equal(SessionEndReason.AccountDisabled, api.LastSessionEndReason);
		Assert.Null(await services.GetRequiredService<SessionStore>().LoadAsync());
		Assert.False(result.Ok);
	}

	[Fact]
	public async Task Nothing_listening_is_unreachable_or_a_network_exception()
	{
		await using var env = new TestEnv();
		using var services = env.Services();
		var api = services.GetRequiredService<TelvotiaApiClient>();
		// The saved session lets the contact call run as signed in, so it reaches the network and
		// throws, while login and forgot-password report Unreachable as statuses.
		await services.GetRequiredService<SessionStore>().SaveAsync(new AuthTokenResponse("a", "r", Guid.NewGuid(), Guid.NewGuid()));

		Assert.Equal(LoginStatus.Unreachable, (await api.LoginAsync(TestEnv.Verified, "pw", default)).Status);
		Assert.Equal(ApiCallStatus.Unreachable, await api.ForgotPasswordAsync(TestEnv.Verified));
		await Assert.ThrowsAsync<TelvotiaNetworkException>(() => api.SendContactAsync("Help", "Hello?"));
	}

	[Fact]
	public async Task Platform_account_is_refused_and_its_session_cleared()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var tokens = (await services.GetRequiredService<TelvotiaApiClient>().LoginAsync(TestEnv.Platform, TestEnv.PlatformPassword, default)).Tokens!;

		// The server issues tokens whatever the UserKind, so the refusal comes from CompleteAsync,
		// which also drops the saved session and keeps no login although remember is true.
		Assert.False(await services.GetRequiredService<SignInCompletion>().CompleteAsync(tokens, TestEnv.Platform, TestEnv.PlatformPassword, true));
		Assert.Null(await services.GetRequiredService<SessionStore>().LoadAsync());
		Assert.Null(await services.GetRequiredService<LoginRememberStore>().LoadAsync());
	}

	[Fact]
	public async Task Completion_remembers_or_forgets_the_login_binds_the_installation_and_sets_the_zone()
	{
		await using var env = await TestEnv.StartAsync();
		using var services = env.Services();
		var completion = services.GetRequiredService<SignInCompletion>();
		var remember = services.GetRequiredService<LoginRememberStore>();
		var tokens = (await services.GetRequiredService<TelvotiaApiClient>().LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default)).Tokens!;

		// The email is passed with spaces around it and must be remembered trimmed; the server
		// prints the bind call that the completion makes.
		Assert.True(await completion.CompleteAsync(tokens, $" {TestEnv.Verified} ", TestEnv.VerifiedPassword, true));
		Assert.Equal(new RememberedLogin(TestEnv.Verified, TestEnv.VerifiedPassword), await remember.LoadAsync());
		Assert.Contains("bound to " + TestEnv.Verified, env.ServerConsole.ToString());
		Assert.NotNull(await services.GetRequiredService<TimezoneStore>().LoadAsync());

		// Completing without remember forgets the stored password yet keeps the last email.
		Assert.True(await completion.CompleteAsync(tokens, TestEnv.Verified, TestEnv.VerifiedPassword, false));
		Assert.Null(await remember.LoadAsync());
		Assert.Equal(TestEnv.Verified, await remember.LoadLastEmailAsync());
	}
}
