// Stands in for ProxyDllTemplate.tpl, the template that AutoCAD Civil 3D ships beside its executable.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void WriteCall(string methodName)
        {
            Console.WriteLine("%SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy% " + methodName);
        }
        public void Draw()
        {
            WriteCall("Draw");
        }
        public void GetLogicalNames()
        {
            WriteCall("GetLogicalNames");
        }
        public void GetInputParameters()
        {
            WriteCall("GetInputParameters");
        }
        public void GetOutputParameters()
        {
            WriteCall("GetOutputParameters");
        }
    }
}
