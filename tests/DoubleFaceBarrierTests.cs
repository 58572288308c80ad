using System;
using System.Diagnostics;
using System.IO;

using Xunit;

namespace Subassembly.Tests
{
    public class DoubleFaceBarrierTests
    {
        /// <summary>
        /// Each forwarded call is printed as this prefix followed directly by the method name,
        /// which is why it ends in a space.
        /// </summary>
        private const string ProxyLine = "DoubleFaceBarrier 792d82c0e00d4ec49c296994e62e8a7e.xaml 13.4.1358.0 ";

        /// <summary>
        /// copy the stand-in host, the subassembly and the template into a new folder
        /// </summary>
        private static string MakeHostFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each test gets a separate
            // folder and never reuses another run's proxy.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string[] files = { "Civil3D.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" };
            foreach (string file in files)
                File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), System.IO.Path.Combine(dir, file));
            return dir;
        }

        private static int RunHost(string dir, out string output)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "Civil3D.exe");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process host = Process.Start(info))
            {
                // Reading stderr asynchronously while stdout is read avoids a deadlock if the
                // child fills the stderr pipe first.
                System.Threading.Tasks.Task<string> error = host.StandardError.ReadToEndAsync();
                output = host.StandardOutput.ReadToEnd() + error.Result;
                // ExitCode throws until the process has exited.
                host.WaitForExit();
                return host.ExitCode;
            }
        }

        [Fact]
        public void FirstUseCompilesProxyAndForwardsTheFourCalls()
        {
            string dir = MakeHostFolder();
            string output;

            Assert.Equal(0, RunHost(dir, out output));
            Assert.True(File.Exists(System.IO.Path.Combine(dir, "792d82c0e00d4ec49c296994e62e8a7e_Proxy.dll")));
            string expected = ProxyLine + "GetLogicalNames\n" + ProxyLine + "GetInputParameters\n"
                + ProxyLine + "GetOutputParameters\n" + ProxyLine + "Draw\n";
            // Normalising CRLF lets the "\n" expectation match on any platform.
            Assert.Equal(expected, output.Replace("\r\n", "\n"));
        }

        [Fact]
        public void ChangedTemplateIsCompiledOnlyWhenNewerThanProxy()
        {
            string dir = MakeHostFolder();
            string template = System.IO.Path.Combine(dir, "ProxyDllTemplate.tpl");
            string proxy = System.IO.Path.Combine(dir, "792d82c0e00d4ec49c296994e62e8a7e_Proxy.dll");
            string output;
            Assert.Equal(0, RunHost(dir, out output));

            File.WriteAllText(template, File.ReadAllText(template).Replace("WriteCall(\"Draw\")", "WriteCall(\"Redraw\")"));
            // With the template an hour older than the proxy, the old proxy is kept and "Draw" is
            // still printed.
            File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddHours(-1));
            Assert.Equal(0, RunHost(dir, out output));
            Assert.Contains(ProxyLine + "Draw", output);
            Assert.DoesNotContain("Redraw", output);

            File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddHours(1));
            Assert.Equal(0, RunHost(dir, out output));
            Assert.Contains(ProxyLine + "Redraw", output);
        }

        [Fact]
        public void TemplateThatDoesNotCompileStopsTheLoad()
        {
            string dir = MakeHostFolder();
            // An unclosed brace makes the template fail to compile.
            File.WriteAllText(System.IO.Path.Combine(dir, "ProxyDllTemplate.tpl"), "public class %SubassemblyClassName_Proxy% {");
            string output;

            Assert.NotEqual(0, RunHost(dir, out output));
            Assert.Contains("Failed to compile assembly from source!", output);
            Assert.DoesNotContain(ProxyLine, output);
        }
    }
}
