// Stand-in for the package Microsoft.AspNetCore.Components.WebView.Maui (not served here): the
// BlazorWebView control that MainPage.xaml places, its root components, and the service
// registrations MauiProgram calls. The Linux host (LinuxPlatformApplication) does what the native
// web view does, with Blazor Server in place of a web view.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class RootComponent
    {
        public string Selector { get; set; }
        public Type ComponentType { get; set; }
        public IDictionary<string, object> Parameters { get; set; }
    }

    public class RootComponentsCollection : List<RootComponent> { }

    public class BlazorWebView : View
    {
        public string HostPage { get; set; }
        public RootComponentsCollection RootComponents { get; } = new();
    }

    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>The app's services, handed on to the components by the host.</summary>
        internal static IServiceCollection AppServices { get; private set; }

        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            AppServices = services;
            return services;
        }

        /// <summary>The host page opens in a browser, whose own developer tools serve.</summary>
        public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services) => services;
    }
}
