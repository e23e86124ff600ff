using System.ComponentModel;
using System.Windows;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Telvotia.App.Services;

namespace Telvotia.App.Desktop;

/// <summary>The app window: the Razor pages in a web view, sized to the monitor and placed where it last closed.</summary>
public sealed class MainWindow : Window
{
	private readonly WindowPlacementStore _placement;

	public MainWindow(IServiceProvider services)
	{
		_placement = services.GetRequiredService<WindowPlacementStore>();
		var activation = services.GetRequiredService<AppActivation>();

		Title = ShellText.AppTitle;
		var area = SystemParameters.WorkArea;
		var saved = _placement.Load();
		var fit = WindowFit.Fit(
			new DipRect(area.Left, area.Top, area.Width, area.Height),
			saved?.Width ?? WindowFit.DefaultWidth,
			saved?.Height ?? WindowFit.DefaultHeight,
			savedLeft: saved?.X,
			savedTop: saved?.Y);
		WindowStartupLocation = WindowStartupLocation.Manual;
		Left = fit.Left;
		Top = fit.Top;
		Width = fit.Width;
		Height = fit.Height;
		MinWidth = fit.MinWidth;
		MinHeight = fit.MinHeight;
		if (fit.StartMaximized || saved?.Maximized == true) WindowState = WindowState.Maximized;

		Activated += (_, _) => activation.NotifyActivated();

		var view = new BlazorWebView { HostPage = "wwwroot/index.html", StartPath = "/signin", Services = services };
		view.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(App) });
		Content = view;
	}

	protected override void OnClosing(CancelEventArgs e)
	{
		base.OnClosing(e);
		// RestoreBounds is the normal-state rectangle, so a maximized window reopens maximized
		// over the size it had before.
		var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
		_placement.Save(new SavedWindowPlacement(
			(int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height, WindowState == WindowState.Maximized));
	}
}
