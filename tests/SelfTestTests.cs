/*
 * Runs the built executable with --self-test, through mono when the tests themselves run on Mono.
 * The test waits up to about a minute for the results file and checks that it starts with PASS.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace GenesisBoard.Tests
{
    public class SelfTestTests
    {
        [Fact]
        public void SelfTestReplaysTheConformanceStatesAndPasses()
        {
            string dir = StartTests.Dir, exe = Path.Combine(dir, "GenesisBoard.exe"), results = Path.Combine(dir, "native-rule-check-results.txt");
            // Deleting the old results file first keeps an earlier PASS from satisfying the check.
            File.Delete(results);
            bool mono = Type.GetType("Mono.Runtime") != null;
            using (var p = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--self-test") { UseShellExecute = false, WorkingDirectory = dir }))
            {
                try
                {
                    for (int i = 0; i < 600 && !File.Exists(results); i++) Thread.Sleep(100);
                    // The extra wait gives the process time to finish writing after the file
                    // appears.
                    Thread.Sleep(200);
                    Assert.StartsWith("PASS", File.ReadAllText(results));
                }
                finally { if (!p.HasExited) p.Kill(); }
            }
        }
    }
}
