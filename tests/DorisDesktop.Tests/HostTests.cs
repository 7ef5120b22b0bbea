/*
 * Starts the desktop host on a free loopback address and checks over HTTP that it serves the start
 * page, the Blazor WebView script, the server script, a helper script and the route that hands
 * outside links to the system browser. The app is built, started and stopped inside the one test.
 * `await using` disposes it even when an assertion fails.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace DorisDesktop.Tests;

[Collection("app")]
public class HostTests
{
    [Fact]
    public async Task TheHostServesThePageAndItsScripts()
    {
        // Port 0 asks the operating system for a free port. The listener is stopped before the
        // host starts, so the host can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        // The address reaches the host as a `--urls` argument. `Build` hands the window back
        // through an out parameter so its title can be checked once the host has started.
        await using var app = LinuxPlatformApplication.Build(MauiProgram.CreateMauiApp, new[] { "--urls", url }, out var window);
        await app.StartAsync();
        Assert.Equal("DORIS Desktop", window.Title);
        using var http = new HttpClient { BaseAddress = new Uri(url) };
        // The start page has to reference the WebView script, and that script has to mount the
        // root component on the `#app` element.
        Assert.Contains("_framework/blazor.webview.js", await http.GetStringAsync("/"));
        var start = await http.GetStringAsync("/_framework/blazor.webview.js");
        Assert.Contains("Blazor.rootComponents.add(document.querySelector(\"#app\")", start);
        Assert.True((await http.GetAsync("/_framework/blazor.server.js")).IsSuccessStatusCode);
        Assert.True((await http.GetAsync("/js/resizeHelper.js")).IsSuccessStatusCode);
        // Links to other sites are handed to the system's browser.
        Assert.Contains("_linuxhost/open", start);
        // The target address travels percent-encoded in the `url` query parameter, and the route
        // answers a POST with no body.
        Assert.True((await http.PostAsync("/_linuxhost/open?url=https%3A%2F%2Fdocs.example%2F", null)).IsSuccessStatusCode);
        await app.StopAsync();
    }
}
