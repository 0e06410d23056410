using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Teltania.Web.Razor
{
    /// <summary>
    /// Class that gives the outcome of compiling a razor template.
    /// </summary>
    public class RazorCompileResults
    {
        private String mErrorMessage;
        private bool mIsSuccessful;
        private CompilerResults mResults;
        private Type mCompiledType;
        /// <summary>
        /// RazorEngine sets this only when RazorCompileArgs.GenerateCodeAsText is true. Otherwise
        /// it stays null.
        /// </summary>
        internal String mGeneratedCodes;

        /// <summary>
        /// Gets a value that indicates if the compilation was succesful.
        /// </summary>
        public bool IsSuccessful
        {
            get { return mIsSuccessful; }
        }

        /// <summary>
        /// Gets the collection of erros on the compilation.
        /// </summary>
        public CompilerErrorCollection Errors
        {
            get { return mResults.Errors; }
        }

        /// <summary>
        /// Gets a string with all the  errors.
        /// </summary>
        public String ErrorMessage
        {
            get { return mErrorMessage; }
        }

        /// <summary>
        /// Gets the source code generated for the template.
        /// </summary>
        /// <remarks>
        /// This is helpful for debug purposes on compilation.
        /// </remarks>
        public String GeneratedCodes
        {
            get { return mGeneratedCodes; }
        }

        /// <summary>
        /// Gets the assembly generated for the template.
        /// </summary>
        public Assembly CompiledAssembly
        {
            get { return mResults.CompiledAssembly; }
        }

        /// <summary>
        /// Gets the compiled type of that class in the assembly generated.
        /// </summary>
        public Type CompiledType
        {
            get { return mCompiledType; }
        }

        /// <summary>
        /// IsSuccessful becomes true only when the compiler reports no errors. On success,
        /// ErrorMessage stays null.
        /// </summary>
        internal void SetResults(CompilerResults results)
        {
            if (!results.Errors.HasErrors)
                mIsSuccessful = true;
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (CompilerError err in results.Errors)
                {
                    // Each error is appended with no separator between entries, so several errors
                    // come out as one run-on line.
                    sb.Append(String.Format("Line: {0}\t Col: {1}\t Error: {2}", err.Line, err.Column, err.ErrorText));
                }
                mErrorMessage = sb.ToString(); 
            }
            // Errors and CompiledAssembly read through this object, so this must be called before
            // either of them is used.
            mResults = results;
        }

        /// <summary>
        /// This is called only after a successful compile. If no type has exactly this full name,
        /// CompiledType stays null.
        /// </summary>
        internal void SetCompiledType(String fullname)
        {
            foreach (Type type in this.CompiledAssembly.GetTypes())
            {
                if (type.FullName == fullname)
                {
                    mCompiledType = type;
                    break;
                }
            }
        }
    }
}
