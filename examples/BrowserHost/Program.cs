// Does the desktop WebView's part in a browser, for machines without WPF: the app's own pages and
// services, rendered by Blazor Server. Usage (the API address as for the desktop app):
//   TELVOTIA_API_URL=http://127.0.0.1:5080/ dotnet run --project examples/BrowserHost -- --urls http://127.0.0.1:5090
using Telvotia.App.BrowserHost;
using Telvotia.App.Services;

var builder = WebApplication.CreateBuilder(args);
// Serves _framework/blazor.web.js from the build output in every environment, not only Development.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddTelvotiaApp();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<HostPage>()
	.AddInteractiveServerRenderMode()
	.AddAdditionalAssemblies(typeof(Telvotia.App.App).Assembly);
app.Run();
