using System.IO;
using System.IO.Pipes;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Telvotia.App.Services;
using Velopack;

namespace Telvotia.App.Desktop;

/// <summary>
/// Start of the desktop app: Velopack hooks, one instance per user, mandatory update, protocol
/// registration, then the main window.
/// </summary>
public static class Program
{
	private const string InstanceName = "TELVOTIA.App.Desktop";

	[STAThread]
	public static void Main(string[] args)
	{
		VelopackApp.Build()
			.OnBeforeUninstallFastCallback(_ => AppProtocolRegistration.RemoveIfRegisteredUnder(InstallRoot()))
			.Run();

		using var single = new Mutex(true, @"Local\" + InstanceName, out var first);
		if (!first)
		{
			// A second start (for example a clicked telvotia: link) hands its link to the first
			// instance and ends.
			HandToFirstInstance(args.FirstOrDefault() ?? "");
			return;
		}

		var services = new ServiceCollection().AddTelvotiaApp();
		services.AddWpfBlazorWebView();
		var provider = services.BuildServiceProvider();

		var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
		app.Startup += async (_, _) => await StartAsync(app, provider);
		app.Run();
	}

	private static async Task StartAsync(Application app, IServiceProvider services)
	{
		try
		{
			if (!await AppUpdateService.CheckAndApplyMandatoryAsync())
			{
				app.Shutdown();
				return;
			}

			AppProtocolRegistration.EnsureRegistered(Environment.ProcessPath ?? "");
			var window = new MainWindow(services);
			app.MainWindow = window;
			window.Show();
			_ = ListenForLinksAsync(window, services.GetRequiredService<SignInCompletion>());
		}
		catch (Exception ex)
		{
			var path = AppLog.Write(ex, "startup");
			var message = ShellText.StartupFailed;
			if (path is not null)
			{
				message += Environment.NewLine + Environment.NewLine + string.Format(ShellText.LogSaved, path);
			}

			MessageBox.Show(message, ShellText.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			app.Shutdown(1);
		}
	}

	/// <summary>
	/// Velopack installs into &lt;root&gt;\current, so the install root is the folder above the app's own.
	/// </summary>
	private static string InstallRoot() =>
		Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)) ?? AppContext.BaseDirectory;

	private static void HandToFirstInstance(string link)
	{
		try
		{
			using var pipe = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
			pipe.Connect(3000);
			using var writer = new StreamWriter(pipe);
			writer.WriteLine(link);
		}
		catch (Exception ex)
		{
			AppLog.Write(ex, "single-instance");
		}
	}

	/// <summary>
	/// Runs on the UI thread: each later start connects once and sends its link. A telvotia: link
	/// ends a verification wait; every start brings the window forward.
	/// </summary>
	private static async Task ListenForLinksAsync(Window window, SignInCompletion completion)
	{
		while (true)
		{
			try
			{
				await using var pipe = new NamedPipeServerStream(InstanceName, PipeDirection.In, 1,
					PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
				await pipe.WaitForConnectionAsync();
				using var reader = new StreamReader(pipe);
				var link = await reader.ReadLineAsync() ?? "";
				if (link.StartsWith(AppProtocolRegistration.ProtocolName + ":", StringComparison.OrdinalIgnoreCase))
				{
					completion.NotifyVerifiedLink();
				}

				if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
				window.Activate();
			}
			catch (Exception ex)
			{
				AppLog.Write(ex, "single-instance");
				await Task.Delay(1000);
			}
		}
	}
}
