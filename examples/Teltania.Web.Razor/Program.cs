/*
 * Renders the view named Hello with a Greeting model and writes the result to the console.
 */
using System;
using System.IO;
using Teltania.Web;
using Teltania.Web.Mvc;
using Teltania.Web.Razor;

namespace Teltania.Web.Razor.Example
{
    public class Greeting
    {
        public String Name { get; set; }
        public String[] Items { get; set; }
    }

    public class Program
    {
        // Run from the output folder: the template compile finds Teltania.dll, Teltania.Web.dll
        // and Teltania.Web.Mvc.dll in the working directory.
        public static void Main(string[] args)
        {
            IViewRenderer renderer = new RazorViewRenderer()
            {
                PathTranslator = new UriToLocalPathTranslator() { Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views") }
            };
            var model = new Greeting() { Name = "Razor & Teltania", Items = new[] { "one", "two" } };
            renderer.Render(new RenderArgs() { ViewName = "Hello", Model = model, Writer = Console.Out });
        }
    }
}
