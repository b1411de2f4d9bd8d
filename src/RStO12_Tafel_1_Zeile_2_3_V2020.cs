/*
 * Builds, caches and loads a compiled proxy library, then forwards four parameterless calls to one
 * shared instance of a type inside it. The static constructor runs once before first use. It
 * recompiles when the library beside this assembly is missing or older than the template beside
 * the host executable, filling three placeholders in the template first. InitializeMethods then
 * loads the library, binds the methods by name and creates the instance that the wrappers invoke.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace Subassembly
{
    class RStO12_Tafel_1_Zeile_2_3_V2020
    {
        #region Proxy
        /// <summary>
        /// Static, so every instance of this class forwards to the same proxy object, created only
        /// after all method lookups have run.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;
        static RStO12_Tafel_1_Zeile_2_3_V2020()
        {
            //Dynamically compile the proxy dll.
            string dllFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "adbde444a37344faa2b5ef2467e9a29e_Proxy.dll");
            // The template is looked up beside the host executable and the library beside this
            // assembly, so the two may sit in different folders.
            string templateFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ProxyDllTemplate.tpl");
            bool needRecompile = false;

            // A missing library forces a compile even with no template; reading the template below
            // then throws and type initialization fails. With the library present but no template,
            // the existing library is used unchanged.
            if (!File.Exists(dllFile))
            {
                needRecompile = true;
            }
            else if (File.Exists(templateFile))
            {
                DateTime dllFileLastModifiedDateTime = File.GetLastWriteTime(dllFile);
                DateTime templateFileLastModifiedDateTime = File.GetLastWriteTime(templateFile);
                // Example: a library written at 10:00 and a template saved at 10:05 means the
                // library is older, so it is rebuilt; equal times keep it.
                if (dllFileLastModifiedDateTime < templateFileLastModifiedDateTime)
                {
                    needRecompile = true;
                }
            }

            if (needRecompile)
            {
                //First read the proxy code template.
                string proxyCodeTmpl = File.ReadAllText(templateFile);

                //Replace the keyworks in template.
                string proxyCodes = proxyCodeTmpl.Replace("%SubassemblyClassName_Proxy%", @"RStO12_Tafel_1_Zeile_2_3_V2020");
                proxyCodes = proxyCodes.Replace("%XamlFileName_Proxy%", @"adbde444a37344faa2b5ef2467e9a29e");
                proxyCodes = proxyCodes.Replace("%Version_Proxy%", @"13.0.613.0");

                //Specify the reference dll files.
                const string assemblyReference_System_Windows_Forms = "System.Windows.Forms.dll";
                const string assemblyReference_Microsoft_CSharp = "Microsoft.CSharp.dll";
                const string assemblyReference_System = "System.dll";
                string[] proxyDllReferences = new[] { assemblyReference_System_Windows_Forms, assemblyReference_Microsoft_CSharp, assemblyReference_System };

                // Removing the old library first means a failed compile leaves no file, so the
                // next start tries to compile again.
                if (File.Exists(dllFile))
                {
                    File.Delete(dllFile);
                }
                //Compile the proxy codes.
                CompileCodes(proxyCodes, proxyDllReferences, dllFile);
            }

            // Runs whether or not a compile happened, so the methods are always bound from the
            // file on disk.
            InitializeMethods(dllFile);
        }
        private static void InitializeMethods(string dllFile)
        {
            // Any load or lookup failure leaves the static constructor, so callers see its real
            // cause wrapped in a TypeInitializationException.
            Assembly assembly = Assembly.LoadFrom(dllFile);
            Type type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_1_Zeile_2_3_V2020", true);
            // GetMethod returns null for a name the type lacks, and such a gap shows only when the
            // matching wrapper is called.
            _DrawMethod = type.GetMethod("Draw");
            _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
            _GetInputParametersMethod = type.GetMethod("GetInputParameters");
            _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

            //This is the instance of the subassembly class.
            _subassemblyProxy = Activator.CreateInstance(type);
        }
        /// <summary>
        /// Any compiler error becomes an ApplicationException, which, thrown from the static
        /// constructor, stops the type from initializing.
        /// </summary>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information beside the library.
            CompilerParameters cpar = new CompilerParameters(assembliesReferenced, outputDLLPath, true);

            cpar.GenerateExecutable = false;
            using (CSharpCodeProvider codeProvider = new CSharpCodeProvider())
            {
                //Compile the assembly.
                CompilerResults cr = codeProvider.CompileAssemblyFromSource(cpar, sourceCodes);

                //Check for errors.
                if (cr.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
                }
            }
        }
        #endregion
        #region Interface methods.
        public void Draw()
        {
            // A null argument array means the proxy method must take no parameters; any return
            // value is discarded.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetInputParameters()
        {
            // Like the other wrappers, this reaches the shared proxy instance and hands nothing
            // back to the caller.
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        #endregion
    }
}
