/*
 * Tests for the Razor engine and view renderer. They compile template strings to an in-memory or
 * on-disk assembly, report compile errors, and render .cshtml files with a model. The constructor
 * gives each test instance its own temporary folder, and Dispose deletes it. Renderers resolve
 * view names to files in that folder through a UriToLocalPathTranslator.
 */
using System;
using System.IO;
using Teltania.Web;
using Teltania.Web.Mvc;
using Teltania.Web.Razor;
using Xunit;

namespace Teltania.Tests.Razor
{
    public class Person
    {
        public String Name { get; set; }
        public String Site { get; set; }
    }

    public class RazorTests : IDisposable
    {
        private String mRoot;

        public RazorTests()
        {
            // The engine hands Teltania.dll, Teltania.Web.dll and Teltania.Web.Mvc.dll to the
            // C# compiler by file name, so it runs from the output folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // A Guid-named folder per instance keeps the tests from sharing view files.
            mRoot = Path.Combine(Path.GetTempPath(), "teltania-razor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            // The recursive delete also removes files the tests wrote.
            Directory.Delete(mRoot, true);
        }

        private static RazorCompileResults Compile(String template, RazorCompileArgs args)
        {
            // Templates compile against ViewTemplate as their base type.
            return new RazorEngine<ViewTemplate>().ParseAndCompileTemplate(new StringReader(template), args);
        }

        private String Render(IViewRenderer renderer, String view, object model)
        {
            var writer = new StringWriter();
            // The view name is given without extension, and "hello" is served from hello.cshtml.
            renderer.Render(new RenderArgs() { ViewName = view, Model = model, Writer = writer });
            return writer.ToString();
        }

        private RazorViewRenderer NewRenderer()
        {
            // Setting Root makes view names resolve inside this test's folder.
            return new RazorViewRenderer() { PathTranslator = new UriToLocalPathTranslator() { Root = mRoot } };
        }

        [Fact]
        public void CompileToMemoryGivesTypeAndCode()
        {
            // GenerateCodeAsText keeps the generated C# source in GeneratedCodes.
            var args = new RazorCompileArgs() { CompileToMemory = true, GenerateCodeAsText = true };
            var results = Compile("<p>@(1 + 2)</p>", args);

            Assert.True(results.IsSuccessful, results.ErrorMessage);
            Assert.Equal("__RazorEngine." + args.GeneratedClassName, results.CompiledType.FullName);
            Assert.True(typeof(ViewTemplate).IsAssignableFrom(results.CompiledType));
            Assert.Contains("class " + args.GeneratedClassName, results.GeneratedCodes);

            // Writer must be set before Execute writes the output.
            var view = (ViewTemplate)Activator.CreateInstance(results.CompiledType);
            view.Writer = new StringWriter();
            view.Execute();
            Assert.Equal("<p>3</p>", view.Writer.ToString());
        }

        [Fact]
        public void CompileToFileWritesAssembly()
        {
            var path = Path.Combine(mRoot, "view.dll");
            // GenerateCodeAsText is not set here, so GeneratedCodes stays null.
            var args = new RazorCompileArgs() { OutputAssemblyPath = path, GeneratedNamespace = "Views", GeneratedClassName = "Home" };
            var results = Compile("<b>home</b>", args);

            Assert.True(results.IsSuccessful, results.ErrorMessage);
            Assert.True(File.Exists(path));
            Assert.Equal("Views.Home", results.CompiledType.FullName);
            Assert.Null(results.GeneratedCodes);
        }

        [Fact]
        public void CompileErrorIsReturned()
        {
            // Assigning a string to an int makes the C# compile fail.
            var results = Compile("<p>@{ int x = \"text\"; }</p>", new RazorCompileArgs() { CompileToMemory = true });

            Assert.False(results.IsSuccessful);
            Assert.True(results.Errors.HasErrors);
            Assert.Contains("Error:", results.ErrorMessage);
            Assert.Null(results.CompiledType);
        }

        [Fact]
        public void RenderViewWithModel()
        {
            File.WriteAllText(Path.Combine(mRoot, "hello.cshtml"), "<a href=\"@Model.Site/about\">Hi @Model.Name</a>");
            var model = new Person() { Name = "<Tom & Ann>", Site = "/a b" };

            var html = Render(NewRenderer(), "hello", model);

            // Name is HTML-encoded as &lt;, &amp; and &gt;. Site "/a b" appears unchanged, space
            // included.
            Assert.Equal("<a href=\"/a b/about\">Hi &lt;Tom &amp; Ann&gt;</a>", html);
        }

        [Fact]
        public void SecondRenderUsesStoredType()
        {
            var file = Path.Combine(mRoot, "count.cshtml");
            File.WriteAllText(file, "one @Model.Name");
            IViewRenderer renderer = NewRenderer();
            // The first render compiles the view and stores its type in this renderer.
            Assert.Equal("one A", Render(renderer, "count", new Person() { Name = "A" }));

            // A fresh compile would pick up the new text; the stored type does not.
            File.WriteAllText(file, "two @Model.Name");
            Assert.Equal("one B", Render(renderer, "count", new Person() { Name = "B" }));
            // A new renderer has no stored type, so it compiles the changed file.
            Assert.Equal("two C", Render(NewRenderer(), "count", new Person() { Name = "C" }));
        }

        [Fact]
        public void BadViewsFailWithTheirError()
        {
            var renderer = NewRenderer();
            // A missing view file surfaces as FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Render(renderer, "missing", null));

            File.WriteAllText(Path.Combine(mRoot, "broken.cshtml"), "@{ undefinedName(); }");
            // Throws<Exception> matches only that exact type, and its message carries the compiler
            // error.
            var ex = Assert.Throws<Exception>(() => Render(renderer, "broken", null));
            Assert.Contains("undefinedName", ex.Message);
        }
    }
}
