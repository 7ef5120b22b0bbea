using Microsoft.AspNetCore.Components.WebView.Maui;

namespace DorisDesktop.Platforms.Linux
{
    /// <summary>The Linux entry point, as MAUI's Platforms/&lt;platform&gt; entry points are.</summary>
    public static class Program
    {
        static MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

        static void Main(string[] args) => LinuxPlatformApplication.Run(CreateMauiApp, args);
    }
}
