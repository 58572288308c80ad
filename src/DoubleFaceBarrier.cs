/*
 * Compiles a proxy DLL from a text template beside the executable and writes it next to this
 * assembly, but only when the DLL is missing or older than the template. It then loads that DLL,
 * caches reflected method handles and one instance in static fields, and the public methods
 * forward to them. The static constructor runs the build before InitializeMethods, because loading
 * reads the DLL path that the build writes.
 */
using System;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.CSharp;

namespace Subassembly
{
    internal class DoubleFaceBarrier
    {
        /// <summary>
        /// Shared by every instance; it stays null when loading is skipped or fails.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;
        

        static DoubleFaceBarrier()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            

            string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string destDLLFile = System.IO.Path.Combine(dir, "792d82c0e00d4ec49c296994e62e8a7e_Proxy.dll");

            string rootfolder = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            string sourceTemplate = System.IO.Path.Combine(rootfolder, "ProxyDllTemplate.tpl");

            bool needRebuild = false;

            // A missing DLL always forces a rebuild, which then reads the template.
            if (!File.Exists(destDLLFile))
            {
                needRebuild = true;
            }
            else if (File.Exists(sourceTemplate))
            {
                DateTime proxyFileLastUpdate = File.GetLastWriteTime(destDLLFile);
                DateTime templateFileLastUpdate = File.GetLastWriteTime(sourceTemplate);
                // The DLL is rebuilt when the template was written later than it, so template
                // edits reach the next run.
                if (proxyFileLastUpdate < templateFileLastUpdate)
                    needRebuild = true;
            }
            else
            {
                // When the DLL exists but the template does not, construction ends here without
                // loading anything, so all cached handles stay null.
                return;
            }

            if (needRebuild)
            {

                ///load the source file and generate corresponding codes from templates
                /// 
                string templateCodes = File.ReadAllText(sourceTemplate);
                // Three placeholder tokens in the template are substituted with fixed strings
                // before compiling.
                string sourceCodes = templateCodes.Replace("%SubassemblyClassName_Proxy%", "DoubleFaceBarrier");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "792d82c0e00d4ec49c296994e62e8a7e");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.4.1358.0");
                

                //compile the assembly with the codes
                string[] assembliesReferenced = 
                { 
                    "System.Windows.Forms.dll", 
                    "Microsoft.CSharp.dll", 
                    "System.dll"
                };
                // The old DLL is removed first so the compiler writes a fresh file at the same
                // path.
                if (File.Exists(destDLLFile))
                    File.Delete(destDLLFile);
                CompileCodes(sourceCodes, assembliesReferenced, destDLLFile);
            }

            InitializeMethods(destDLLFile);

            return;
        }
        
        /// <summary>
        /// do initialize works
        /// </summary>
        /// <returns></returns>
        private static void InitializeMethods(string dllFile)
        {
            // Any load or reflection failure is swallowed; fields assigned before the failure keep
            // their values and the rest stay null.
            try
            {
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                
                // Passing true makes a missing type throw into the catch instead of returning
                // null.
                Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.DoubleFaceBarrier", true);
                // GetMethod returns null if no public method has this name, and the forwarding
                // call then throws a NullReferenceException.
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            }
            catch (System.Exception)
            {
                return;
            }
        }
        
        
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information; the output goes to outputDLLPath.
            CompilerParameters cmplr_params = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cmplr_params.GenerateExecutable = false;
            
            using (CSharpCodeProvider csc_provider = new CSharpCodeProvider())
            {
                CompilerResults results = csc_provider.CompileAssemblyFromSource(cmplr_params, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    // Raised inside the static constructor, this reaches callers as a
                    // TypeInitializationException.
                    throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
                }
            }
        }
        public void Draw()
        {
            // Called with no arguments; any return value is discarded, and the other forwarders
            // below behave the same way.
            _DrawMethod.Invoke(_subassemblyProxy, null);
            return;
        }
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
            return;
        }
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
            return;
        }
        
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
            return;
        }
    }
}
