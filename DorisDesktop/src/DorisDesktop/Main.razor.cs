using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DorisDesktop.Shared;

namespace DorisDesktop
{
    public class Main : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // Sequence numbers must stay unique and constant per position for diffing to work.
            builder.OpenComponent<Router>(0);
            builder.AddComponentParameter(1, "AppAssembly", typeof(Main).Assembly);
            // Matched routes render in MainLayout unless the page names its own layout.
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)((routeData) => (RenderFragment)((RenderTreeBuilder builder0) => {
                builder0.OpenComponent<RouteView>(3);
                builder0.AddComponentParameter(4, "RouteData", routeData);
                builder0.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
                builder0.CloseComponent();
                // Whitespace markup only; it keeps the rendered output matching the markup this
                // tree mirrors.
                builder0.AddMarkupContent(6, "\r\n        ");
                // After each navigation focus moves to the first h1 on the new page.
                builder0.OpenComponent<FocusOnNavigate>(7);
                builder0.AddComponentParameter(8, "RouteData", routeData);
                builder0.AddComponentParameter(9, "Selector", "h1");
                builder0.CloseComponent();
            })));
            // Unmatched addresses still show the main layout with an alert message.
            builder.AddAttribute(10, "NotFound", (RenderFragment)((builder1) => {
                builder1.OpenComponent<LayoutView>(11);
                builder1.AddComponentParameter(12, "Layout", typeof(MainLayout));
                builder1.AddAttribute(13, "ChildContent", (RenderFragment)((builder2) => {
                    builder2.AddMarkupContent(14, "<p role=\"alert\">Sorry, there\'s nothing at this address.</p>");
                }));
                builder1.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
