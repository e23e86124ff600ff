// Stand-in for Microsoft's WPF BlazorWebView control (package
// Microsoft.AspNetCore.Components.WebView.Wpf), which no registry reachable here serves. It has only
// the members MainWindow uses and renders no page: it shows a line saying so. On Windows, reference
// the real package instead of this file (see README); examples/BrowserHost runs the same pages in a
// browser meanwhile.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Wpf
{
	public sealed class RootComponent
	{
		public string Selector { get; set; } = "";

		public Type? ComponentType { get; set; }
	}

	public sealed class RootComponentsCollection : ObservableCollection<RootComponent>
	{
	}

	public class BlazorWebView : ContentControl
	{
		public BlazorWebView() =>
			Content = new TextBlock { Text = "BlazorWebView stand-in: this build hosts no web view.", Margin = new System.Windows.Thickness(24) };

		public string? HostPage { get; set; }

		public string StartPath { get; set; } = "/";

		public IServiceProvider? Services { get; set; }

		public RootComponentsCollection RootComponents { get; } = new();
	}
}

namespace Microsoft.Extensions.DependencyInjection
{
	public static class BlazorWebViewServiceCollectionExtensions
	{
		public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services) => services;
	}
}
