/*
 * Renders a named view by compiling its Razor template the first time it is requested, caching the
 * compiled type by view name and creating a new instance of it for each render. GetView turns the
 * view name into a file path through the path translator, compiles the file in memory with the
 * Razor engine and throws the compiler's error text if compilation fails. Render then gives the
 * instance the model and writer from the render arguments and executes it. PathTranslator must be
 * set before a view that is not yet cached is rendered.
 */
using System;
using System.IO;
using Teltania.Collections;
using Teltania.Web.Mvc;
using Teltania.Web.Razor;

namespace Teltania.Web.Razor
{
    /// <summary>
    /// Vew renderer class that uses the Razor compiler as is underlying
    /// implementation.
    /// </summary>
    [ImplementContract(ContractType = typeof(IViewRenderer))]
    public class RazorViewRenderer : IViewRenderer
    {
        private IPathTranslator mPathTranslator;        
        private RazorEngine<ViewTemplate> mEngine;
        /// <summary>
        /// Maps a view name to its compiled template type; an entry is added only after a
        /// successful compile, so a failing template is compiled again on every request.
        /// </summary>
        private StringDictionary<Type> mTemplates = new StringDictionary<Type>();

        /// <summary>
        /// Creates an instance of RazorViewRenderer.
        /// </summary>
        public RazorViewRenderer()
        {           
            mEngine = new RazorEngine<ViewTemplate>();
        }

        /// <summary>
        /// Gets or Sets the pah translator to be used with views.
        /// </summary>
        public IPathTranslator PathTranslator
        {
            get { return mPathTranslator; }
            set { mPathTranslator = value; }
        }

        /// <summary>
        /// Gets or sets the Razor engine to be used by the view render.
        /// </summary>
        public RazorEngine<ViewTemplate> Engine
        {
            get { return mEngine; }
            set { mEngine = value; }
        }

        ViewTemplate GetView(String viewName)
        {
            Type viewType = mTemplates[viewName];

            if(viewType == null)
            {
                // For example, view name "Home/Index" is translated as "/Home/Index", and
                // ".cshtml" is then appended to the result.
                String templpath = mPathTranslator.Translate("/" + viewName);
                templpath += ".cshtml";
                                              
                
                Stream stream = null;
                Exception ex = null;                
                StreamReader reader = null;
                try
                {
                    stream = new FileStream(templpath, FileMode.Open, FileAccess.Read);                      
                    reader = new StreamReader(stream);
                    RazorCompileArgs args = new RazorCompileArgs();
                    args.CompileToMemory = true;
                    args.GenerateCodeAsText = false;

                    var results = Engine.ParseAndCompileTemplate(reader, args);
                    
                    if (results.IsSuccessful)
                    {
                        viewType = results.CompiledType;
                        mTemplates[viewName] = viewType;
                    }
                    else
                    {
                        throw new Exception(results.ErrorMessage);                        
                    }
                }
                catch (Exception e)
                {
                    // The exception is held so the finally block closes the file stream before it
                    // is rethrown.
                    ex = e;                    
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }

                if (ex != null)
                    throw ex;
            }
            
            ViewTemplate result;
            // CompiledType stays null when no type in the compiled assembly has the generated full
            // name.
            if (viewType != null)
            {
                // Creating a new instance on each call keeps one render's Model and Writer apart
                // from another's.
                result = (ViewTemplate)Activator.CreateInstance(viewType);
            }
            else
                result = null;
            
            return result;
        }

        void IViewRenderer.Render(RenderArgs args)
        {
            ViewTemplate view = GetView(args.ViewName);

            view.Model = args.Model;
            view.Writer = args.Writer;

            view.Execute();
        }
    }
}
