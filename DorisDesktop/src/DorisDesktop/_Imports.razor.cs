/*
 * Empty component that holds the namespace imports shared by the app's Razor components; it
 * renders nothing.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Routing;
using DorisDesktop;
using DorisDesktop.Shared;
using Microsoft.AspNetCore.Components;
using OCT.Base;

namespace DorisDesktop
{
    public class _Imports : ComponentBase
    {
        public _Imports() { }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
        }
    }
}
