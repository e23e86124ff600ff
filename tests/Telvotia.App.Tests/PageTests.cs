using System.Net.Http;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Telvotia.App.Components;
using Telvotia.App.Layout;
using Telvotia.App.Localization;
using Telvotia.App.Pages;
using Telvotia.App.Services;

namespace Telvotia.App.Tests;

/// <summary>Pages and components rendered with the services from AddTelvotiaApp, against the stand-in server.</summary>
public sealed class PageTests : IAsyncLifetime
{
	private static readonly AppText Text = new();
	private readonly BunitContext _ctx = new();
	private TestEnv _env = null!;

	/// <summary>
	/// Steps awaited with WaitForAssertion include real HTTP round trips to the server, hence the
	/// longer timeout.
	/// </summary>
	static PageTests() => BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);

	private NavigationManager Nav => _ctx.Services.GetRequiredService<NavigationManager>();

	private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

	private async Task StartAsync(bool server = true, string at = "/signin")
	{
		_env = server ? await TestEnv.StartAsync() : new TestEnv();
		// Configure adds to the context's services, so it runs before Nav first resolves anything
		// from them.
		_env.Configure(_ctx.Services);
		// The starting URI carries the query that some pages read, such as reason=expired or the
		// contact prefills.
		Nav.NavigateTo(at);
	}

	private IRenderedComponent<SignIn> SignInWith(string email, string password)
	{
		var page = _ctx.Render<SignIn>();
		page.Find("#signin-email").Input(email);
		page.Find("#signin-password").Input(password);
		page.Find("form").Submit();
		return page;
	}

	[Fact]
	public async Task Sign_in_with_blank_email_is_refused_before_any_request()
	{
		await StartAsync();
		var page = SignInWith(" ", "pw");

		// This is checked without waiting, so the blank email must be refused during the submit
		// itself.
		Assert.Contains(Text.T("auth.emailInvalid"), page.Markup);
		Assert.Equal("", _env.ServerConsole.ToString());
	}

	[Fact]
	public async Task Good_credentials_reach_contact_and_remember_me_prefills_the_next_visit()
	{
		await StartAsync();
		var page = _ctx.Render<SignIn>();
		page.Find("#signin-remember").Change(true);
		page.Find("#signin-email").Input(TestEnv.Verified);
		page.Find("#signin-password").Input(TestEnv.VerifiedPassword);
		page.Find("form").Submit();
		page.WaitForAssertion(() => Assert.EndsWith("/contact", Nav.Uri));

		Nav.NavigateTo("/signin");
		// With a session saved, a fresh sign-in page sends the user straight on to contact.
		_ctx.Render<SignIn>();
		Assert.EndsWith("/contact", Nav.Uri);

		// Only the session is cleared; the remembered login survives and is loaded asynchronously
		// into the next page's fields.
		Get<SessionStore>().Clear();
		Nav.NavigateTo("/signin");
		var next = _ctx.Render<SignIn>();
		next.WaitForAssertion(() => Assert.Equal(TestEnv.Verified, next.Find("#signin-email").GetAttribute("value")));
		Assert.Equal(TestEnv.VerifiedPassword, next.Find("#signin-password").GetAttribute("value"));
		Assert.True(next.Find("#signin-remember").HasAttribute("checked"));
	}

	[Theory]
	[InlineData(TestEnv.Verified, "wrong", "auth.failed")]
	[InlineData(TestEnv.Platform, TestEnv.PlatformPassword, "auth.platformNotAllowed")]
	[InlineData(TestEnv.Disabled, TestEnv.DisabledPassword, "auth.accountDisabled")]
	public async Task Refused_sign_in_says_why_and_stays(string email, string password, string key)
	{
		await StartAsync();
		// Wrong password and disabled come from the server's 401 and 403, while the platform
		// account is signed in by the server and refused by the app; in each case the page stays
		// on sign-in.
		var page = SignInWith(email, password);

		page.WaitForAssertion(() => Assert.Contains(Text.T(key), page.Markup));
		Assert.EndsWith("/signin", Nav.Uri);
	}

	[Fact]
	public async Task Expired_reason_is_explained_even_with_a_saved_session()
	{
		await StartAsync(at: "/signin?reason=expired");
		// A saved session would normally move sign-in on to contact, as in the remember test;
		// reason=expired must keep the page and explain why.
		await Get<SessionStore>().SaveAsync(new AuthTokenResponse("a", "r", Guid.NewGuid(), Guid.NewGuid()));
		var page = _ctx.Render<SignIn>();

		page.WaitForAssertion(() => Assert.Contains(Text.T("auth.sessionExpired"), page.Markup));
		Assert.EndsWith("/signin?reason=expired", Nav.Uri);
	}

	[Fact]
	public async Task Unverified_account_waits_in_the_panel_resends_once_and_signs_in_after_the_link()
	{
		await StartAsync();
		var page = SignInWith(TestEnv.Unverified, TestEnv.UnverifiedPassword);
		// The server only answers email_not_verified here and mails nothing until the resend.
		page.WaitForAssertion(() => Assert.Contains(string.Format(Text.T("auth.sentTo"), TestEnv.Unverified), page.Markup));
		Assert.Contains(Text.T("auth.verifyModalBody"), page.Markup);

		page.Find(".verify-panel .btn").Click();
		page.WaitForAssertion(() => Assert.Contains(Text.T("auth.resendOk"), page.Markup));
		var resend = page.Find(".verify-panel .btn");
		Assert.True(resend.HasAttribute("disabled"));
		// The server allows one verification mail per address per minute, and the button counts
		// that minute down; accepting 60 or 59 allows for a second ticking over before the check.
		Assert.Matches(@"Resend in (60|59) s", resend.TextContent);

		using (var browser = new HttpClient()) (await browser.GetAsync(_env.VerifyLink())).EnsureSuccessStatusCode();
		// The notice must be accepted while the panel waits, after which the page reaches contact.
		Assert.True(Get<SignInCompletion>().NotifyVerifiedLink());
		page.WaitForAssertion(() => Assert.EndsWith("/contact", Nav.Uri));
		// Exactly one mail shows that only the click sent one: neither the refused login nor the
		// panel sent its own.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(_env.ServerConsole.ToString(), "Subject: Verify your email"));
	}

	[Fact]
	public async Task Forgot_password_checks_the_email_then_sends_once_a_minute()
	{
		await StartAsync(at: "/forgot-password");
		var page = _ctx.Render<ForgotPassword>();
		page.Find("form").Submit();
		Assert.Contains(Text.T("auth.emailInvalid"), page.Markup);

		page.Find("#forgot-email").Input(TestEnv.Verified);
		page.Find("form").Submit();
		page.WaitForAssertion(() => Assert.Contains(Text.T("auth.forgotOk"), page.Markup));
		// A second submit within the minute hits the server's 60-second gap for reset mails.
		page.Find("form").Submit();
		page.WaitForAssertion(() => Assert.Contains(Text.T("auth.rateLimited"), page.Markup));
		page.Find("button.linkish").Click();
		Assert.EndsWith("/signin", Nav.Uri);
	}

	[Fact]
	public async Task Contact_is_prefilled_from_the_query_cut_to_the_field_limits()
	{
		// No server is needed, since only the query prefill is tested; 150 and 4100 characters
		// exceed the limits, which the page cuts to 120 and 4000.
		await StartAsync(server: false, at: $"/contact?subject={new string('s', 150)}&message={new string('m', 4100)}");
		var page = _ctx.Render<Contact>();

		Assert.Equal(120, page.Find("#contact-subject").GetAttribute("value")!.Length);
		Assert.Equal(4000, page.Find("#contact-message").GetAttribute("value")!.Length);
	}

	[Fact]
	public async Task Contact_refuses_empty_fields_then_sends_and_shows_the_support_address()
	{
		await StartAsync(at: "/contact");
		await Get<TelvotiaApiClient>().LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default);
		var page = _ctx.Render<Contact>();
		page.Find("form").Submit();
		Assert.Contains(Text.T("contact.subjectRequired"), page.Markup);
		page.Find("#contact-subject").Change("Help");
		page.Find("form").Submit();
		Assert.Contains(Text.T("contact.messageRequired"), page.Markup);

		page.Find("#contact-message").Change("My file will not scan");
		page.Find("form").Submit();
		page.WaitForAssertion(() => Assert.Contains(Text.T("contact.sent"), page.Markup));
		// After a successful send the subject is cleared, and the support address shown comes from
		// the server's reply.
		Assert.Equal("", page.Find("#contact-subject").GetAttribute("value"));
		Assert.Equal("support@vendor.example", page.Find(".contact-email-display a").TextContent);
		Assert.Contains("My file will not scan", _env.ServerConsole.ToString());
	}

	[Fact]
	public async Task Contact_without_an_answer_shows_the_network_text_and_keeps_the_fields()
	{
		await StartAsync(server: false, at: "/contact?subject=Help&message=Hello");
		// A made-up session lets the send go ahead; with nothing listening it fails on the
		// network, and the typed fields stay.
		await Get<SessionStore>().SaveAsync(new AuthTokenResponse("a", "r", Guid.NewGuid(), Guid.NewGuid()));
		var page = _ctx.Render<Contact>();
		page.Find("form").Submit();

		page.WaitForAssertion(() => Assert.Contains(Text.T("error.network"), page.Markup));
		Assert.Equal("Help", page.Find("#contact-subject").GetAttribute("value"));
	}

	[Fact]
	public async Task Shell_shows_the_account_and_sends_an_expired_session_to_sign_in_except_on_auth_pages()
	{
		await StartAsync(at: "/forgot-password");
		await Get<TelvotiaApiClient>().LoginAsync(TestEnv.Verified, TestEnv.VerifiedPassword, default);
		// Body is a plain text fragment so the test can see that the shell renders it.
		var shell = _ctx.Render<AppShellLayout>(p => p.Add(x => x.Body, (RenderFragment)(b => b.AddContent(0, "page body"))));
		shell.WaitForAssertion(() => Assert.Contains("Anna Weber", shell.Markup));
		Assert.Contains("page body", shell.Markup);

		// Clearing the session makes the next contact call end it; on an auth page such as
		// forgot-password the shell leaves the user there, while on contact it goes to sign-in
		// with reason=expired.
		Get<SessionStore>().Clear();
		await Get<TelvotiaApiClient>().SendContactAsync("x", "y");
		shell.WaitForAssertion(() => Assert.EndsWith("/forgot-password", Nav.Uri));

		Nav.NavigateTo("/contact");
		await Get<TelvotiaApiClient>().SendContactAsync("x", "y");
		shell.WaitForAssertion(() => Assert.EndsWith("/signin?reason=expired", Nav.Uri));
	}

	[Fact]
	public async Task Support_components_point_outside_the_app()
	{
		await StartAsync(server: false);
		var legal = _ctx.Render<LegalLinks>(p => p.Add(x => x.ShowAbout, true).Add(x => x.Subject, "Reset & help"));
		// The links come out as privacy, terms, support mail, then the about link that ShowAbout
		// adds; the subject is percent-encoded, with %20 for spaces.
		Assert.Equal(
			["https://vendor.example/privacy", "https://vendor.example/terms", "mailto:support@vendor.example?subject=Reset%20%26%20help", "https://vendor.example"],
			legal.FindAll("a").Select(a => a.GetAttribute("href")));
		Assert.Contains(string.Format(Text.T("settings.version"), AppInfo.Version), legal.Markup);
		Assert.DoesNotContain(Text.T("settings.aboutApp"), _ctx.Render<LegalLinks>().Markup);

		Assert.Contains(Text.T("auth.needHelp"), _ctx.Render<SupportLink>().Find("p").TextContent);
		Assert.Equal(Text.T("support.whatsapp"), _ctx.Render<WhatsAppButton>().Find("button").TextContent);
		Assert.Equal("https://wa.me/15550100000?text=Hi%20%26%20bye", AppInfo.WhatsAppHref("Hi & bye"));
		// A blank text gives the bare link with no query.
		Assert.Equal("https://wa.me/15550100000", AppInfo.WhatsAppHref(" "));
	}

	[Fact]
	public async Task Page_state_shows_loading_then_error_with_retry_and_back_then_content()
	{
		await StartAsync(server: false, at: "/contact");
		var retried = 0;
		var state = _ctx.Render<PageState>(p => p.Add(x => x.Loading, true).Add(x => x.Error, "Broken")
			.AddChildContent("<b>content</b>"));
		// While loading, the wrapper is a status region; with an error it becomes an alert.
		Assert.Equal("status", state.Find("div").GetAttribute("role"));
		Assert.Contains(Text.T("common.loading"), state.Markup);

		// Render passes only the listed parameters, so Error keeps its earlier value; the first
		// button retries and the second follows BackHref.
		state.Render(p => p.Add(x => x.Loading, false).Add(x => x.OnRetry, () => retried++).Add(x => x.BackHref, "/signin"));
		Assert.Equal("alert", state.Find("div").GetAttribute("role"));
		state.FindAll("button")[0].Click();
		state.FindAll("button")[1].Click();
		Assert.Equal(1, retried);
		Assert.EndsWith("/signin", Nav.Uri);

		// A blank error counts as none, so with Loading false only the child content is rendered,
		// with no wrapper.
		state.Render(p => p.Add(x => x.Error, " "));
		Assert.Equal("<b>content</b>", state.Markup);
	}

	[Fact]
	public async Task Status_banner_styles_each_tone_and_hides_blank_text()
	{
		await StartAsync(server: false);
		string Banner(Notice? notice) => _ctx.Render<StatusBanner>(p => p.Add(x => x.Notice, notice)).Markup;

		Assert.Contains("class=\"banner banner-err", Banner(Notice.Error("No")));
		Assert.Contains("role=\"alert\"", Banner(Notice.Error("No")));
		Assert.Contains("role=\"status\"", Banner(Notice.Success("Yes")));
		Assert.Contains("banner-info", Banner(Notice.Info("Fyi")));
		Assert.Equal("", Banner(Notice.Info(" ")));
		Assert.Equal("", Banner(null));
	}

	/// <summary>
	/// Setup happens per test in StartAsync, since each test chooses the server and the start URI.
	/// </summary>
	public Task InitializeAsync() => Task.CompletedTask;

	// xunit 2 calls this after each test; it never calls IAsyncDisposable on a test class.
	public async Task DisposeAsync()
	{
		await _ctx.DisposeAsync();
		if (_env is not null) await _env.DisposeAsync();
	}
}
