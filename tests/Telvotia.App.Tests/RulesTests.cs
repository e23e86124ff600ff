/*
 * Unit tests that pin the app's pure rules: logging, links and queries, upload limits, user-facing
 * texts from AppText, job states and retry timing. Each test calls static helpers or the one
 * AppText directly. The only thing that touches disk is the log file the first test writes, and
 * that lands in the temp folder set by TestEnv's module initializer.
 */
using System.Text.Json;
using Telvotia.App.Localization;
using Telvotia.App.Services;
using Telvotia.Shared.Api;

namespace Telvotia.App.Tests;

public class RulesTests
{
	/// <summary>
	/// xUnit builds a new class instance for each test, so each test gets a fresh AppText.
	/// </summary>
	private readonly AppText _text = new();

	[Fact]
	public void Log_writes_a_dated_file_without_url_queries()
	{
		// Info returns the path it wrote to. The query and fragment of the link must be cut, while
		// "text/html", which has no query, stays whole.
		var path = AppLog.Info("rules-test", "opened https://vendor.example/reset?token=secret#frag and text/html");

		// The file name carries the current UTC date as yyyyMMdd.
		Assert.Equal(Path.Combine(AppLog.LogDirectory, $"app-{DateTime.UtcNow:yyyyMMdd}.log"), path);
		var text = File.ReadAllText(path!);
		Assert.Contains("[rules-test]", text);
		Assert.Contains("opened https://vendor.example/reset and text/html", text);
		Assert.DoesNotContain("secret", text);
		// Stripping also covers relative paths and custom schemes, so "?reason=expired" and "?x=1"
		// are dropped.
		Assert.Equal("see /signin and telvotia://verify", AppLog.StripUrlQueries("see /signin?reason=expired and telvotia://verify?x=1"));
	}

	[Fact]
	public void Only_log_files_past_retention_by_their_name_date_expire()
	{
		// Only names shaped app-yyyyMMdd.log take part, so "app-x.log", the ".bak" copy and
		// "other.log" are ignored whatever their age.
		string[] names = ["app-20240305.log", "app-20240306.log", "app-x.log", "app-20240101.log.bak", "other.log"];

		// Against the reference day, the file 15 days old expires and the one 14 days old is kept,
		// which puts the cutoff between those ages.
		Assert.Equal(["app-20240305.log"], AppLog.SelectExpired(names, new DateTime(2024, 3, 20)));
	}

	/// <summary>
	/// The executable comes from the first token, quoted or not. "/opt/telvotia-old/" shares the
	/// root's text prefix yet fails, so the match is by directory rather than by plain string
	/// prefix. An unclosed quote or a blank command counts as outside the root.
	/// </summary>
	[Theory]
	[InlineData("\"/opt/telvotia/current/app.exe\" \"%1\"", true)]
	[InlineData("/opt/telvotia/app.exe %1", true)]
	[InlineData("\"/opt/telvotia-old/app.exe\" \"%1\"", false)]
	[InlineData("\"/opt/telvotia/app.exe", false)]
	[InlineData("  ", false)]
	public void Protocol_command_counts_only_when_its_exe_is_under_the_install_root(string command, bool under)
	{
		Assert.Equal(under, AppProtocolRegistration.IsCommandUnder(command, "/opt/telvotia/"));
	}

	[Fact]
	public void User_agent_keeps_clean_versions_and_replaces_the_rest()
	{
		// Surrounding spaces are trimmed and a prerelease suffix is kept. A version with spaces or
		// parentheses, or one 33 characters long, is replaced by the 1.0 default.
		Assert.Equal("TelvotiaApp/2.1.0-beta", AppUserAgent.Build(" 2.1.0-beta "));
		Assert.Equal("TelvotiaApp/1.0", AppUserAgent.Build("2.1 (x)"));
		Assert.Equal("TelvotiaApp/1.0", AppUserAgent.Build(new string('1', 33)));
	}

	[Fact]
	public void Query_keys_ignore_case_last_wins_and_blank_values_are_missing()
	{
		// "&&" leaves an empty segment that is skipped, "flag" has no value, and "%20" decodes to
		// a single space.
		var q = AppQuery.Parse("?subject=A%26B&&flag&Subject=Last%20one&message=%20");

		// Lookup ignores case, and of the two subject keys the later one wins, so "A&B" is
		// dropped.
		Assert.True(AppQuery.TryGet(q, "SUBJECT", out var subject));
		Assert.Equal("Last one", subject);
		Assert.False(AppQuery.TryGet(q, "flag", out _));
		Assert.False(AppQuery.TryGet(q, "message", out _));
	}

	[Fact]
	public void Upload_limit_and_drop_service_refuse_empty_large_and_unarmed_files()
	{
		// Zero bytes is Empty, exactly MaxFileBytes passes (null means no problem), and one byte
		// more is TooLarge.
		Assert.Equal(DroppedFileProblem.Empty, UploadLimits.Check(0));
		Assert.Null(UploadLimits.Check(UploadLimits.MaxFileBytes));
		Assert.Equal(DroppedFileProblem.TooLarge, UploadLimits.Check(UploadLimits.MaxFileBytes + 1));

		var drops = new FileDropService();
		var seen = new List<string>();
		drops.Dropped += f => seen.Add(f.Name);
		drops.DragLeft += () => seen.Add("left");
		// Before Arm, publishing is refused and raises no Dropped event.
		Assert.False(drops.TryPublish(new DroppedLocalFile("a.bin", "application/octet-stream", [1])));
		// Arm(0) falls back to a limit of 16777216 bytes, as the next assertion expects.
		drops.Arm(0);
		Assert.Equal(16777216L, drops.MaxBytes);
		// Empty files are refused even while armed.
		Assert.False(drops.TryPublish(new DroppedLocalFile("empty.bin", "application/octet-stream", [])));
		Assert.True(drops.TryPublish(new DroppedLocalFile("b.bin", "application/octet-stream", [1])));
		// Only the first Disarm raises DragLeft, so "left" appears once in the list.
		drops.Disarm();
		drops.Disarm();
		Assert.Equal(["b.bin", "left"], seen);
	}

	/// <summary>
	/// For Validation outcomes a password error wins over an email error, and a request-only error
	/// maps to auth.registerInvalid. Otherwise the first non-blank raw message is shown, skipping "
	/// ". A body without errors also maps to auth.registerInvalid.
	/// </summary>
	[Theory]
	[InlineData("{\"errors\":{\"email\":[\"bad\"],\"password\":[\"short\"]}}", "auth.passwordTooShort")]
	[InlineData("{\"errors\":{\"request\":[\"Body unreadable\"]}}", "auth.registerInvalid")]
	[InlineData("{\"errors\":{\"businessName\":[\" \",\"Name is taken by a Workspace\"]}}", null)]
	[InlineData("{\"code\":\"validation_failed\"}", "auth.registerInvalid")]
	public void Register_validation_body_picks_password_then_email_then_raw_text(string body, string? key)
	{
		var problem = JsonSerializer.Deserialize<ApiProblemResponse>(body);
		var text = _text.RegisterFailure(new RegisterOutcome(RegisterFailureKind.Validation, problem));

		Assert.Equal(key is null ? "Name is taken by a Workspace" : _text.T(key), text);
		Assert.Equal(_text.T("auth.emailTaken"), _text.RegisterFailure(new RegisterOutcome(RegisterFailureKind.EmailTaken, null)));
	}

	[Fact]
	public void Api_errors_resolve_code_then_detail_then_readable_text_then_fallback()
	{
		// The resolution order is: a known code (trimmed first), then a detail that is itself a
		// known code, then a detail that reads as sentence text. A code-like detail such as
		// "other_code" is not shown, so the raw code "Timeout" is. With no detail, the
		// newJob.failed text is used.
		Assert.Equal(_text.T("auth.rateLimited"), _text.ApiError(" rate_limited ", "Readable detail."));
		Assert.Equal(_text.T("auth.accountDisabled"), _text.ApiError("weird_code", "account_disabled"));
		Assert.Equal("File header is invalid.", _text.ApiError("Timeout", "File header is invalid."));
		Assert.Equal("Timeout", _text.ApiError("Timeout", "other_code"));
		Assert.Equal(_text.T("newJob.failed"), _text.ApiError("weird_code"));
		// ApiErrorOrKey shows the caller's key rather than readable detail when the code is
		// unknown.
		Assert.Equal(_text.T("contact.sendFailed"), _text.ApiErrorOrKey("weird_code", "Readable detail.", "contact.sendFailed"));
	}

	[Fact]
	public void Counts_pick_singular_plural_and_exhausted_texts()
	{
		// 1 alone takes the singular, and 2.5 is shown as 3.
		Assert.Equal(["1 Credit", "1200 Credits", "3 Credits", "0 Credits"],
			new[] { 1m, 1200m, 2.5m, 0m }.Select(_text.CreditCount));
		// A negative count gives the same none text as zero scans.
		Assert.Equal(_text.T("newJob.freeScansNone"), _text.FreeScansLeft(-1));
		Assert.Equal(_text.T("newJob.freeScanOneLeft"), _text.FreeScansLeft(1));
		Assert.Equal("3 free scans left today.", _text.FreeScansLeft(3));
		// Known status ids are capitalised, unknown ones echo unchanged, and null becomes an empty
		// string.
		Assert.Equal(["Completed", "weird", ""], new[] { "completed", "weird", null! }.Select(_text.JobStatus));
	}

	[Fact]
	public void Job_states_fall_back_to_uploaded_and_protect_running_jobs()
	{
		Assert.Equal("badge-failed", JobStates.BadgeClass(JobStates.Failed));
		Assert.Equal("badge-uploaded", JobStates.BadgeClass("Completed"));
		Assert.Equal("badge-scanning", JobStates.DtcBadgeClass(JobStates.Completed));
		// There is one flag per entry of JobStates.All, in its order: only the fourth and fifth
		// states cannot be discarded.
		Assert.Equal([true, true, true, false, false, true], JobStates.All.Select(JobStates.CanDiscard));
	}

	[Fact]
	public void Only_unreachable_and_transient_http_fetches_are_transient()
	{
		// Unreachable and TransientHttp (here a 503) count as transient, while Failed and NotFound
		// do not.
		Assert.True(JobFetchResult.Unreachable().IsTransient);
		Assert.True(new JobFetchResult(JobFetchStatus.TransientHttp, null, new ApiProblem(503, null, null)).IsTransient);
		Assert.False(JobFetchResult.Failed(new ApiProblem(500, "job_failed", null)).IsTransient);
		Assert.False(JobFetchResult.NotFound().IsTransient);
	}

	[Fact]
	public void Resend_cooldown_rounds_up_and_verify_poll_backs_off_to_a_minute()
	{
		var now = DateTimeOffset.UtcNow;
		// 1.2 s left rounds up to 2, and a past time or null gives 0.
		Assert.Equal([2, 0, 0], new DateTimeOffset?[] { now.AddSeconds(1.2), now.AddSeconds(-1), null }
			.Select(until => ResendCooldown.SecondsLeft(until, now)));
		// Poll index 0 waits 5 s, 1 waits 10 s and 3 waits 40 s; from index 4 on the delay is
		// capped at 60 s.
		Assert.Equal([5, 10, 40, 60, 60], new[] { 0, 1, 3, 4, 30 }.Select(n => VerifyPolling.NextDelay(n).TotalSeconds));
	}
}
