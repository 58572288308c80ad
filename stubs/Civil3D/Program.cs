// Stands in for AutoCAD Civil 3D, the CAD system that loads this subassembly; it is not Civil 3D.
// As the host does, it loads Subassembly.dll, creates Subassembly.DoubleFaceBarrier and calls it.
using System;
using System.Reflection;

namespace Civil3D
{
    internal class Program
    {
        static void Main()
        {
            string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Assembly subassemblyAssembly = Assembly.LoadFrom(System.IO.Path.Combine(dir, "Subassembly.dll"));

            Type subassemblyType = subassemblyAssembly.GetType("Subassembly.DoubleFaceBarrier", true);
            object subassembly = Activator.CreateInstance(subassemblyType, true);
            string[] methodNames = { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" };
            foreach (string methodName in methodNames)
                subassemblyType.GetMethod(methodName).Invoke(subassembly, null);

            return;
        }
    }
}
