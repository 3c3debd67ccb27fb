/*
 * Registers services, view models and pages with a dependency-injection container and keeps the
 * built provider in the static ServiceProvider for later lookup.
 */
using DalviLin.Services;
using DalviLin.ViewModels;
using DalviLin.Views;

using Microsoft.Extensions.DependencyInjection;


namespace DalviLin;

public static class Startup
{
    /// <summary>
    /// Null until ConfigureServices runs, which App's constructor calls once at startup.
    /// </summary>
    public static IServiceProvider ServiceProvider { get; set; }

    public static void ConfigureServices(IServiceCollection services)
    {
        // Registers DRFetchDR as a typed client that gets a factory-managed HttpClient injected.
        services.AddHttpClient<DRFetchDR>();
        services.AddHttpClient<DRImageCacheFactory>();

        services.AddSingleton<Services.IConnectivity, MauiEssentialsConnectivity>();
        services.AddSingleton<DRImage>();
        services.AddSingleton<DRImageCacheFactory>();

        services.AddSingleton<HeadlinesHomeViewModel>();
        services.AddSingleton<NotificationsViewModel>();
        services.AddSingleton<SettingsViewModel>();

        services.AddSingleton<MainHeadlinesPage>();

        services.AddSingleton<TabletViews.TabletMainPage>();
        
        services.AddSingleton<DRParseRaw>();

        ServiceProvider = services.BuildServiceProvider();
    }
}
