using System;

namespace Teltania.Web.Mvc
{
    /// <summary>
    /// Renders a view with a model to a writer.
    /// </summary>
    public interface IViewRenderer
    {
        void Render(RenderArgs args);
    }
}
