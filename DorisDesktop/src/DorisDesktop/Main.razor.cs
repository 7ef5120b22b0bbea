/*
 * Sets up the app's Blazor routing. The router scans this assembly for routable components and
 * shows the match inside MainLayout; when no route matches, it shows an alert paragraph in the
 * same layout.
 */
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DorisDesktop.Shared;

namespace DorisDesktop
{
    public class Main : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers stay fixed per source position and unique within this method, so
            // the renderer can diff frames between renders; renumbering or reusing one can confuse
            // updates.
            builder.OpenComponent<Router>(0);
            builder.AddComponentParameter(1, "AppAssembly", typeof(Main).Assembly);
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)((routeData) => (RenderFragment)((RenderTreeBuilder found) => {
                found.OpenComponent<RouteView>(3);
                found.AddComponentParameter(4, "RouteData", routeData);
                found.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
                found.CloseComponent();
                found.AddMarkupContent(6, "\r\n        ");
                // After each navigation, focus moves to the page's first h1 element, so screen
                // readers announce the new page.
                found.OpenComponent<FocusOnNavigate>(7);
                found.AddComponentParameter(8, "RouteData", routeData);
                found.AddComponentParameter(9, "Selector", "h1");
                found.CloseComponent();
            })));
            builder.AddAttribute(10, "NotFound", (RenderFragment)((notFound) => {
                notFound.OpenComponent<LayoutView>(11);
                notFound.AddComponentParameter(12, "Layout", typeof(MainLayout));
                notFound.AddAttribute(13, "ChildContent", (RenderFragment)((content) => {
                    content.AddMarkupContent(14, "<p role=\"alert\">Sorry, there\'s nothing at this address.</p>");
                }));
                notFound.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
