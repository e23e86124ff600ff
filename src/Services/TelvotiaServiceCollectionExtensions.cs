/*
 * Registers the app's services, each as one shared instance per container, plus an HttpClient that
 * a factory builds on first resolution with its base address and User-Agent set once; the same
 * collection is returned so calls can chain.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Telvotia.App.Localization;

namespace Telvotia.App.Services;

public static class TelvotiaServiceCollectionExtensions
{
    /// <summary>
    /// Everything the app's pages and the desktop shell use, as singletons. The API address comes
    /// from the environment variable TELVOTIA_API_URL.
    /// </summary>
    public static IServiceCollection AddTelvotiaApp(this IServiceCollection services)
    {
        services.AddSingleton<AppText>();
        services.AddSingleton<SessionStore>();
        services.AddSingleton<InstallationStore>();
        services.AddSingleton<TimezoneStore>();
        services.AddSingleton<AppTime>();
        services.AddSingleton<LoginRememberStore>();
        services.AddSingleton<WindowPlacementStore>();
        services.AddSingleton<HardwareFingerprintService>();
        services.AddSingleton<FileDropService>();
        services.AddSingleton<AppActivation>();
        services.AddSingleton<AccountState>();
        services.AddSingleton<SignInCompletion>();
        services.AddSingleton<TelvotiaApiClient>();
        // Anything resolving HttpClient from this container shares this one instance; an unset
        // TELVOTIA_API_URL falls back to the fixed address, and a value that is not an absolute
        // URI makes new Uri throw at that first resolution.
        services.AddSingleton(_ =>
        {
            var http = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("TELVOTIA_API_URL") ?? "https://api.vendor.example/"),
            };
            http.DefaultRequestHeaders.UserAgent.ParseAdd(AppUserAgent.Build(AppInfo.Version));
            return http;
        });
        return services;
    }
}
