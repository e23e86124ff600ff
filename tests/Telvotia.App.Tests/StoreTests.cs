/*
 * Tests for the file-backed stores, each run under its own TestEnv temp folder without starting
 * the server. Many tests read back through a fresh store on the same folder, so they check what
 * reached disk and not what sits in memory. Disposing TestEnv deletes the folder afterwards. The
 * window fit cases are pure calculations and need no folder.
 */
using System.Text;
using System.Text.Json;
using Telvotia.App.Services;

namespace Telvotia.App.Tests;

public class StoreTests
{
	/// <summary>
	/// Fixed ids keep Tokens() equal across calls; a test that needs another identity passes
	/// Guid.NewGuid().
	/// </summary>
	private static readonly Guid UserA = Guid.Parse("11111111-1111-1111-1111-111111111111");
	private static readonly Guid Tenant = Guid.Parse("22222222-2222-2222-2222-222222222222");

	/// <summary>
	/// Only the access token and user id vary. A loaded session must compare equal to a freshly
	/// built one, so one assertion checks every field.
	/// </summary>
	private static AuthTokenResponse Tokens(string access = "access-token-value", Guid? user = null) =>
		new(access, "refresh-token-value", user ?? UserA, Tenant, "Anna Weber", "Customer");

	[Fact]
	public async Task Session_is_saved_protected_and_read_back_by_a_new_store()
	{
		await using var env = new TestEnv();
		var store = new SessionStore(env.Dir);
		await store.SaveAsync(Tokens());

		// The raw bytes must not contain the access token as UTF-8 text, so the session is not
		// stored as readable JSON.
		Assert.DoesNotContain("access-token-value", Encoding.UTF8.GetString(File.ReadAllBytes(store.SessionFilePath)));
		Assert.Equal(Tokens(), await new SessionStore(env.Dir).LoadAsync());
	}

	[Fact]
	public async Task Session_in_plain_json_is_read_and_saved_again_protected()
	{
		await using var env = new TestEnv();
		var path = Path.Combine(env.Dir, "session.json");
		// A plain JSON file with a UTF-8 byte order mark must still load, and the load is expected
		// to rewrite the file without the readable token.
		File.WriteAllBytes(path, [.. Encoding.UTF8.Preamble, .. JsonSerializer.SerializeToUtf8Bytes(Tokens())]);

		Assert.Equal(Tokens(), await new SessionStore(env.Dir).LoadAsync());
		Assert.DoesNotContain("access-token-value", Encoding.UTF8.GetString(File.ReadAllBytes(path)));
	}

	[Fact]
	public async Task Corrupt_session_signs_out_and_removes_the_file()
	{
		await using var env = new TestEnv();
		var path = Path.Combine(env.Dir, "session.json");
		File.WriteAllText(path, "{not json");

		// Unparseable content yields no session, and the file is deleted.
		Assert.Null(await new SessionStore(env.Dir).LoadAsync());
		Assert.False(File.Exists(path));
	}

	[Fact]
	public async Task Pending_checkout_id_is_kept_trimmed_until_cleared()
	{
		await using var env = new TestEnv();
		var store = new SessionStore(env.Dir);
		// Surrounding whitespace is trimmed before saving, and the fresh store proves the value
		// was persisted.
		await store.SavePendingCheckoutSessionAsync("  cs_123 ");
		Assert.Equal("cs_123", await new SessionStore(env.Dir).LoadPendingCheckoutSessionAsync());

		await store.ClearPendingCheckoutSessionAsync();
		Assert.Null(await store.LoadPendingCheckoutSessionAsync());
	}

	[Fact]
	public async Task Display_name_update_is_saved_and_needs_a_session()
	{
		await using var env = new TestEnv();
		var store = new SessionStore(env.Dir);
		// Without a saved session, the update must not create one.
		await store.UpdateDisplayNameAsync("Nobody");
		Assert.Null(await store.LoadAsync());

		await store.SaveAsync(Tokens());
		await store.UpdateDisplayNameAsync("Anna W.");
		Assert.Equal("Anna W.", (await new SessionStore(env.Dir).LoadAsync())!.DisplayName);
	}

	[Fact]
	public async Task Only_another_identity_or_clear_raises_cleared()
	{
		await using var env = new TestEnv();
		var store = new SessionStore(env.Dir);
		var cleared = 0;
		store.Cleared += () => cleared++;

		// Saving again for the same user with a refreshed access token keeps Cleared silent. A
		// different user id raises it once, and Clear raises it again and removes the stored
		// session.
		await store.SaveAsync(Tokens());
		await store.SaveAsync(Tokens("refreshed-access"));
		Assert.Equal(0, cleared);

		await store.SaveAsync(Tokens(user: Guid.NewGuid()));
		Assert.Equal(1, cleared);
		store.Clear();
		Assert.Equal(2, cleared);
		Assert.Null(await new SessionStore(env.Dir).LoadAsync());
	}

	[Fact]
	public async Task Installation_id_is_kept_across_stores()
	{
		await using var env = new TestEnv();
		var first = await new InstallationStore(env.Dir).GetOrCreateAsync();

		// The id is a GUID string, created on the first call and reused by later stores on the
		// same folder.
		Assert.True(Guid.TryParse(first.InstallationId, out _));
		Assert.Equal(first.InstallationId, (await new InstallationStore(env.Dir).GetOrCreateAsync()).InstallationId);
	}

	[Fact]
	public async Task Acquisition_is_merged_once_and_never_overwritten()
	{
		await using var env = new TestEnv();
		var store = new InstallationStore(env.Dir);
		// Medium " cpc " is stored trimmed, and a blank Campaign counts as absent.
		await store.MergeAcquisitionAsync(new AcquisitionRecord { Source = "search", Medium = " cpc ", Campaign = " " });
		var captured = (await store.GetOrCreateAsync()).AcquisitionCapturedAtUtc;
		// The second merge fills only the still-empty campaign. Source stays "search", and the
		// capture time from the first merge is unchanged.
		await store.MergeAcquisitionAsync(new AcquisitionRecord { Source = "mail", Campaign = "winter" });

		var record = await new InstallationStore(env.Dir).GetOrCreateAsync();
		Assert.Equal(("search", "cpc", "winter"), (record.AcquisitionSource, record.AcquisitionMedium, record.AcquisitionCampaign));
		Assert.Equal(captured, record.AcquisitionCapturedAtUtc);
	}

	[Fact]
	public async Task Login_default_takes_the_system_zone_only_without_a_valid_saved_one()
	{
		await using var env = new TestEnv();
		var store = new TimezoneStore(env.Dir);
		var time = new AppTime(store);
		// With nothing saved, the login default adopts the system zone and saves it.
		await time.ApplyLoginDefaultAsync();
		Assert.Equal(time.TimeZoneId, await store.LoadAsync());

		// A saved id is trimmed and, being valid, wins over the system zone.
		await store.SaveAsync(" Asia/Tokyo ");
		var next = new AppTime(store);
		await next.ApplyLoginDefaultAsync();
		Assert.Equal("Asia/Tokyo", next.TimeZoneId);

		var formattedFirst = new AppTime(store);
		var changes = 0;
		formattedFirst.Changed += () => changes++;
		// Before the default is applied, the Unix epoch formats as "1970-01-01 00:00". Applying
		// the default then raises Changed exactly once.
		Assert.Equal("1970-01-01 00:00", formattedFirst.FormatDateTime(DateTimeOffset.UnixEpoch));
		await formattedFirst.ApplyLoginDefaultAsync();
		Assert.Equal(("Asia/Tokyo", 1), (formattedFirst.TimeZoneId, changes));
	}

	[Fact]
	public async Task Time_zone_is_set_saved_and_used_for_formatting_while_unknown_ids_change_nothing()
	{
		await using var env = new TestEnv();
		var store = new TimezoneStore(env.Dir);
		var time = new AppTime(store);
		await time.SetTimeZoneAsync("Asia/Tokyo");

		// An unknown id throws and changes neither the saved id nor the current zone, so midnight
		// UTC still formats as 09:00, which is UTC+9.
		await Assert.ThrowsAsync<InvalidOperationException>(() => time.SetTimeZoneAsync("Nowhere/Atlantis"));
		Assert.Equal("Asia/Tokyo", await store.LoadAsync());
		Assert.Equal("2024-01-01 09:00", time.FormatDateTime(new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero)));
	}

	[Fact]
	public void Zone_options_are_labelled_with_their_base_offset_in_order()
	{
		// Listing options needs no saved state, so the shared temp path serves as the folder.
		var options = new AppTime(new TimezoneStore(Path.GetTempPath())).GetOptions().ToList();

		// Labels show the base offset as (UTC±hh:mm), including half- and quarter-hour offsets,
		// and here the lower offset sorts first.
		Assert.StartsWith("(UTC-03:30) ", options.Single(o => o.Id == "America/St_Johns").Label);
		Assert.StartsWith("(UTC+05:45) ", options.Single(o => o.Id == "Asia/Kathmandu").Label);
		Assert.True(options.IndexOf(options.Single(o => o.Id == "America/St_Johns"))
			< options.IndexOf(options.Single(o => o.Id == "Asia/Kathmandu")));
	}

	[Fact]
	public async Task Window_placement_keeps_only_usable_placements()
	{
		await using var env = new TestEnv();
		var store = new WindowPlacementStore(env.Dir);
		store.Save(new SavedWindowPlacement(10, 20, 1300, 900, true));
		// A zero-sized placement is not saved, so the earlier one survives on disk.
		store.Save(new SavedWindowPlacement(0, 0, 0, 0, false));
		Assert.Equal(new SavedWindowPlacement(10, 20, 1300, 900, true), new WindowPlacementStore(env.Dir).Load());

		// A file missing most fields is treated as having no placement.
		File.WriteAllText(Path.Combine(env.Dir, "window.json"), "{\"X\":1}");
		Assert.Null(store.Load());
	}

	[Fact]
	public void Window_fit_centres_clamps_saved_edges_and_maximizes_on_small_screens()
	{
		// On a 1920×1040 area the window is centred at 1280×820: (1920−1280)/2 = 320 and
		// (1040−820)/2 = 110. The minimum is 1024×640 and the window is not maximized.
		Assert.Equal(new WindowFitResult(320, 110, 1280, 820, 1024, 640, false),
			WindowFit.Fit(new DipRect(0, 0, 1920, 1040)));

		// Saved edges are clamped into the area: left −5000 becomes 0, and top 900 becomes
		// 1040−820 = 220.
		var offScreen = WindowFit.Fit(new DipRect(0, 0, 1920, 1040), savedLeft: -5000, savedTop: 900);
		Assert.Equal((0, 220), (offScreen.Left, offScreen.Top));

		// A NaN desired width is not used. On an 800.5×600 area, size and minimum shrink to
		// 800×600 with the fraction dropped, and the window starts maximized.
		var small = WindowFit.Fit(new DipRect(0, 0, 800.5, 600), desiredWidth: double.NaN);
		Assert.Equal((800, 600, 800, 600, true), (small.Width, small.Height, small.MinWidth, small.MinHeight, small.StartMaximized));
	}

	[Fact]
	public async Task Atomic_write_replaces_the_file_and_a_failed_write_leaves_nothing()
	{
		await using var env = new TestEnv();
		var path = Path.Combine(env.Dir, "a.txt");
		File.WriteAllText(path, "old");

		Assert.True(LocalStoreFiles.TryWriteAtomic(path, "new"u8.ToArray(), "test"));
		Assert.Equal("new", File.ReadAllText(path));
		// Writing into a missing folder returns false instead of throwing, and the listing after
		// it shows that no temporary file was left behind.
		Assert.False(await LocalStoreFiles.TryWriteAtomicAsync(Path.Combine(env.Dir, "missing", "b.txt"), [1], "test"));
		Assert.Equal(["a.txt"], Directory.GetFiles(env.Dir).Select(Path.GetFileName));
		// Reading a missing file gives null, not an exception.
		Assert.Null(LocalStoreFiles.TryReadAllBytes(Path.Combine(env.Dir, "none.txt"), "test"));
	}
}
