using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A linked pty pair for the serial tests (stubs/pty/pty-pair.sh): the program opens <c>a</c> as COM<c>com</c>
    /// (GALVIREN_COMn), a device stand-in serves <c>b</c>. The caller kills the returned process when done.
    /// </summary>
    static class PtyPair
    {
        public static Process Start(int com, string a, string b) {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "stubs", "pty", "pty-pair.sh"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            var pty = Process.Start(new ProcessStartInfo("bash", $"\"{repo}/stubs/pty/pty-pair.sh\" {a} {b}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(a) && File.Exists(b)); i++) Thread.Sleep(50);
            Environment.SetEnvironmentVariable("GALVIREN_COM" + com, a);
            return pty;
        }
    }
}
