/*
 * Builds the MAUI app host with the toolkit, a font, the Blazor web view and the app's services.
 * Saved user preferences are read once at startup to build a single configuration object that
 * injected components share.
 */
using System;
using CommunityToolkit.Maui;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Radzen;

namespace DorisDesktop
{
    public static class MauiProgram
    {
        public static string DEFAULT_ICD_VERSION = "2024-01-21";
        public static string DEFAULT_DORIS_VERSION = "1.0.0";

        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                });

            builder.Services.AddMauiBlazorWebView();
            builder.Services.AddBlazorWebViewDeveloperTools();
            // FilePicker.Default is registered as a singleton, so components can take it by
            // injection.
            builder.Services.AddSingleton(FilePicker.Default);
            // The stored language code defaults to "en"; if GetLanguage returns null for it, the
            // code falls back to English.
            OCT.Base.Language language = OCT.Base.Language.GetLanguage(Preferences.Default.Get("language", "en"));
            if (language == null)
            {
                language = OCT.Base.Language.EN;
            }
            // With no saved dataset folder, the user's Documents folder is used.
            string dataset = Preferences.Default.Get("defaultDatasetFolder", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            DorisConfig config = new(language, DEFAULT_ICD_VERSION, DEFAULT_DORIS_VERSION, dataset);
            // Registered under the IDorisConfig interface, so consumers get this same instance and
            // not a new config.
            builder.Services.AddSingleton<global::DorisConfig.IDorisConfig>(config);
            builder.Services.AddSingleton<DorisLocalDb.DbDeathCertificateProvider>();
            builder.Services.AddScoped<DialogService>();
            return builder.Build();
        }
    }
}
