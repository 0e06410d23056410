using System;

namespace Teltania.Web.Razor
{
    /// <summary>
    /// Class for specifying the arguments when compiling
    /// a razor template.
    /// </summary>
    public class RazorCompileArgs
    {
        /// <summary>
        /// These settings are read by RazorEngine.ParseAndCompileTemplate. An empty namespace or
        /// class name is replaced there with a default, and the default is written back into this
        /// object.
        /// </summary>
        private String mGeneratedNamespace;
        private String mGeneratedClass;
        /// <summary>
        /// When this is false, the assembly is written to OutputAssemblyPath. When it is true, that
        /// path is ignored.
        /// </summary>
        private bool mCompileToMemory;
        /// <summary>
        /// This is only read when CompileToMemory is false.
        /// </summary>
        private String mOutputAssemblyPath;
        /// <summary>
        /// When this is false, RazorCompileResults.GeneratedCodes stays null.
        /// </summary>
        private bool mGenerateCodeAsText;

        /// <summary>
        /// Gets or sets the namespace where the compiled template will reside.
        /// </summary>
        public String GeneratedNamespace
        {
            get { return mGeneratedNamespace; }
            set { mGeneratedNamespace = value; }
        }

        /// <summary>
        /// Gets or sets the class name of the compiled template.
        /// </summary>
        public String GeneratedClassName
        {
            get { return mGeneratedClass; }
            set { mGeneratedClass = value; }
        }

        /// <summary>
        /// Gets or sets a value that makes the compile generate te code
        /// in memory, avoiding generating a disk file.
        /// </summary>       
        public bool CompileToMemory
        {
            get { return mCompileToMemory; }
            set { mCompileToMemory = value; }
        }

        /// <summary>
        /// Gets or sets the path where to generate the template on disk.
        /// </summary>
        public String OutputAssemblyPath
        {
            get { return mOutputAssemblyPath; }
            set { mOutputAssemblyPath = value; }
        }

        /// <summary>
        /// Gets or sets a value that indicates if the generated code
        /// should be returned as a string.
        /// </summary>
        /// <remarks>
        /// This is helpful for debug purposes on compilation.
        /// </remarks>
        public bool GenerateCodeAsText
        {
            get { return mGenerateCodeAsText; }
            set { mGenerateCodeAsText = value; }
        }
    }
}
