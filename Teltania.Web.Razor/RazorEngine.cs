using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Web.Razor;
using System.Web.Razor.Generator;
using Microsoft.CSharp;
using Teltania.Collections;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting;

namespace Teltania.Web.Razor
{
    /// <summary>
    /// Class for compiling Razor templates to assemblies.
    /// </summary>
    /// <typeparam name="TTemplate">
    /// Type of class template, that is base for the compiled  templates.
    /// </typeparam>
    public class RazorEngine<TTemplate>
    {
        private List<String> mReferencedAssemblies = new List<string>();
        /// <summary>
        /// Gets or sets the list of assemblies to be referenced by the
        /// template to be compiled.
        /// </summary>
        public List<String> ReferencedAssemblies
        {
            get { return mReferencedAssemblies; }
            set { mReferencedAssemblies = value; }
        }

        private List<String> mReferencedNamespaces = new List<string>();
        /// <summary>
        /// Gets or sets the namespaces to be referenced by the template
        /// to be compiled.
        /// </summary>
        public List<String> ReferencedNamespaces
        {
            get { return mReferencedNamespaces; }
            set { mReferencedNamespaces = value; }
        }

        /// <summary>
        /// Creates an instance of RazorEngine.
        /// </summary>
        public RazorEngine()
        {
            ReferencedNamespaces.Add("System");
            ReferencedNamespaces.Add("Teltania");
            ReferencedNamespaces.Add("Teltania.Web");
            ReferencedNamespaces.Add("Teltania.Web.Mvc");
        }

        /// <summary>
        /// Compiles a template and returns information about the compilation.
        /// </summary>
        /// <param name="templateSourceReader">
        /// reader containing the template to be compiled.
        /// </param>
        /// <param name="args">
        /// Arguments that instruct how to compile the template
        /// </param>
        /// <returns>
        /// the result of compiling the template.
        /// </returns>
        public RazorCompileResults ParseAndCompileTemplate(TextReader templateSourceReader, RazorCompileArgs args)
        {                      
            RazorCompileResults rcResults = new RazorCompileResults();

            // The default is written back into args, so the caller can see the namespace that was
            // actually used.
            if (String.IsNullOrEmpty(args.GeneratedNamespace))
                args.GeneratedNamespace = "__RazorEngine";

            // A fresh name is made on each call, so compiling the same template twice gives two
            // distinct types.
            if (String.IsNullOrEmpty(args.GeneratedClassName))
                args.GeneratedClassName = GetSafeClassName();

            RazorTemplateEngine engine = CreateEngine(args.GeneratedNamespace, args.GeneratedClassName);
            GeneratorResults results = engine.GenerateCode(templateSourceReader);

            CSharpCodeProvider provider = new CSharpCodeProvider();
            CodeGeneratorOptions codeOpts = new CodeGeneratorOptions();

            // The text is generated from the same CodeDOM unit that gets compiled, so it matches
            // the assembly exactly.
            if (args.GenerateCodeAsText)
            {
                using (StringWriter sw = new StringWriter())
                {
                    provider.GenerateCodeFromCompileUnit(results.GeneratedCode, sw, codeOpts);
                    rcResults.mGeneratedCodes = sw.ToString();
                }
            }

            CompilerParameters cplParams = new CompilerParameters();
            // These references are always added. The caller's ReferencedAssemblies are appended
            // after them.
            cplParams.ReferencedAssemblies.Add("System.dll");
            cplParams.ReferencedAssemblies.Add("System.Core.dll");
            cplParams.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
            cplParams.ReferencedAssemblies.Add("Teltania.dll");
            cplParams.ReferencedAssemblies.Add("Teltania.Web.dll");
            cplParams.ReferencedAssemblies.Add("Teltania.Web.Mvc.dll");
            cplParams.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
            foreach (String assm in ReferencedAssemblies)
            {
                cplParams.ReferencedAssemblies.Add(assm);
            }

            if (args.CompileToMemory)
                cplParams.GenerateInMemory = true;
            else
            {
                cplParams.GenerateInMemory = false;
                cplParams.OutputAssembly = args.OutputAssemblyPath;
            }
            // Compile errors are returned in the results rather than thrown.
            CompilerResults cplRes = provider.CompileAssemblyFromDom(cplParams, results.GeneratedCode);
            rcResults.SetResults(cplRes);

            // The name must match the namespace and class given to the host in CreateEngine, or
            // SetCompiledType will find nothing.
            if(rcResults.IsSuccessful)
            {
                String name = args.GeneratedNamespace + "." + args.GeneratedClassName;
                rcResults.SetCompiledType(name);
            }
            return rcResults;
        }

        RazorTemplateEngine CreateEngine(String generatedNamespace, String generatedClass)
        {
            RazorEngineHost host = new RazorEngineHost(new CSharpRazorCodeLanguage());
            // Every compiled template derives from TTemplate, so callers can cast the instance to
            // it.
            host.DefaultBaseClass = typeof(TTemplate).FullName;
            host.DefaultNamespace = generatedNamespace;
            host.DefaultClassName = generatedClass;

            // Each namespace becomes a using directive in the generated code. The constructor
            // seeds System and the three Teltania namespaces.
            foreach (String ns in this.ReferencedNamespaces)
            {
                host.NamespaceImports.Add(ns);
            }
            return new RazorTemplateEngine(host);
        }

        String GetSafeClassName(object objectId = null)
        {
            // Hyphens are not valid in identifiers, and a GUID may start with a digit, so the
            // leading underscore keeps the name legal. For example, a GUID in the form 8-4-4-4-12
            // becomes "_" followed by 32 hex digits joined by four underscores.
            return "_" + Guid.NewGuid().ToString().Replace("-", "_");            
        }
    }
}
