// Stand-in for MAUI's platform application on Linux (MAUI has no Linux backend): it plugs in the
// Essentials implementations, builds the MauiApp, creates its window and serves the window's
// BlazorWebView (host page and root components) with Blazor Server on 127.0.0.1.
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public static class LinuxPlatformApplication
    {
        /// <summary>Builds the host and runs it until the program is stopped.</summary>
        public static void Run(Func<MauiApp> createMauiApp, string[] args)
        {
            var host = Build(createMauiApp, args, out var window);
            host.Start();
            Console.WriteLine($"{window.Title}: open {host.Urls.First()} in a browser");
            host.WaitForShutdown();
        }

        public static WebApplication Build(Func<MauiApp> createMauiApp, string[] args, out Window window)
        {
            // A desktop has a Documents folder, which the app offers as its default dataset folder.
            if (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) == "")
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            LinuxEssentials.Essentials.Init(System.Reflection.Assembly.GetEntryAssembly() ?? createMauiApp.Method.DeclaringType!.Assembly);
            var mauiApp = createMauiApp();
            var application = mauiApp.Services.GetRequiredService<IApplication>();
            // The window is created only to read its title and find its BlazorWebView and is never
            // shown, unlike MAUI, which opens it as a native window.
            window = (Window)application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
            var webView = FindWebView(window.Page) ?? throw new InvalidOperationException("The window holds no BlazorWebView");

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = createMauiApp.Method.DeclaringType!.Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
                WebRootPath = Path.Combine(AppContext.BaseDirectory, Path.GetDirectoryName(webView.HostPage)!),
            });
            // A desktop program's terminal shows the pickers' questions, not each request.
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // The app's wwwroot and the packages' static files, as the build laid them out.
            builder.WebHost.UseStaticWebAssets();
            if (string.IsNullOrEmpty(builder.Configuration["urls"]) && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ASPNETCORE_URLS")))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            foreach (var service in BlazorWebViewServiceCollectionExtensions.AppServices ?? new ServiceCollection())
                if (!IsMauiHostType(service.ServiceType) && !builder.Services.Any(s => s.ServiceType == service.ServiceType))
                    builder.Services.Add(service);
            builder.Services.AddServerSideBlazor(options =>
            {
                for (int i = 0; i < webView.RootComponents.Count; i++)
                    options.RootComponents.RegisterForJavaScript(webView.RootComponents[i].ComponentType, "root" + i);
            });

            var app = builder.Build();
            var hostPage = app.Environment.WebRootFileProvider.GetFileInfo(Path.GetFileName(webView.HostPage));
            app.MapGet("/", () => Results.Stream(hostPage.CreateReadStream(), "text/html"));
            app.MapGet("/_framework/blazor.webview.js", () => Results.Text(StartScript(webView), "text/javascript"));
            app.MapPost("/_linuxhost/open", (string url) => OpenOutside(url));
            app.MapStaticAssets();
            app.MapBlazorHub();
            return app;
        }

        private static BlazorWebView FindWebView(Element element) => element switch
        {
            BlazorWebView view => view,
            ContentPage page => FindWebView(page.Content),
            Layout layout => layout.Children.OfType<Element>().Select(FindWebView).FirstOrDefault(v => v != null),
            _ => null,
        };

        private static bool IsMauiHostType(Type type)
        {
            var name = type.Assembly.GetName().Name;
            return name == "Microsoft.Maui" || name.StartsWith("Microsoft.Maui.Controls");
        }

        /// <summary>Starts Blazor Server and attaches each root component at its selector.</summary>
        private static string StartScript(BlazorWebView webView)
        {
            var script = new StringBuilder();
            script.AppendLine("(function () {");
            script.AppendLine("  document.addEventListener('click', function (e) {");
            script.AppendLine("    var a = e.target.closest && e.target.closest('a[href]');");
            script.AppendLine("    if (a && a.origin !== location.origin && /^https?:/.test(a.href)) {");
            script.AppendLine("      e.preventDefault(); e.stopPropagation();");
            script.AppendLine("      fetch('_linuxhost/open?url=' + encodeURIComponent(a.href), { method: 'POST' });");
            script.AppendLine("    }");
            script.AppendLine("  }, true);");
            script.AppendLine("  var s = document.createElement('script');");
            script.AppendLine("  s.src = '_framework/blazor.server.js';");
            script.AppendLine("  s.setAttribute('autostart', 'false');");
            script.AppendLine("  s.onload = async function () {");
            script.AppendLine("    await Blazor.start();");
            for (int i = 0; i < webView.RootComponents.Count; i++)
            {
                var root = webView.RootComponents[i];
                // Parameters reach the component as JSON through the page's script, so only values
                // that serialize to JSON arrive, whereas MAUI's BlazorWebView hands the parameter
                // objects to the component in the same process.
                script.AppendLine($"    await Blazor.rootComponents.add(document.querySelector({JsonSerializer.Serialize(root.Selector)}), 'root{i}', {JsonSerializer.Serialize(root.Parameters ?? new Dictionary<string, object>())});");
            }
            script.AppendLine("  };");
            script.AppendLine("  document.head.appendChild(s);");
            script.AppendLine("})();");
            return script.ToString();
        }

        /// <summary>As the web view does, links to other sites open in the system's browser.</summary>
        private static IResult OpenOutside(string url)
        {
            Console.WriteLine($"Opening outside the program: {url}");
            try
            {
                Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false, RedirectStandardError = true })?.Dispose();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Console.WriteLine("(no system browser here: open the address yourself)");
            }
            return Results.Ok();
        }
    }
}
