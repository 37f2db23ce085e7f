/*
 * Tests the jobs of Pi_Test.Program, found by reflection and called by name as static methods.
 * Each test goes through Run, which swaps the working folder, PATH and Console output, then
 * restores all three. Tests that pass a real folder check only the shape of the printed lines.
 * Tests that pass a tool name get a shell script of that name which prints fixed text, and they
 * check the exact failing figures.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Pi_Test.Tests
{
    // One class: the jobs run with the process's working folder, PATH and Console.
    public class ProgramTests
    {
        static readonly Type Program = Assembly.Load("Pi-Test").GetType("Pi_Test.Program");

        // Runs a job in the folder, put first on PATH too, and returns what it printed.
        // With a stand-in's name, a new temp folder holds that stand-in, printing the given text.
        static string Run(string job, string folder, string standIn = null, string printed = null)
        {
            if (standIn != null)
            {
                folder = Directory.CreateTempSubdirectory().FullName;
                string file = Path.Combine(folder, standIn);
                // The quoted 'EOF' heredoc prints the text as is, with no $ or backslash
                // expansion. The text must end in a newline so that EOF stands on its own line.
                File.WriteAllText(file, "#!/bin/sh\ncat <<'EOF'\n" + printed + "EOF\n");
                // Without the execute bit, the job could not run the script found on PATH.
                File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            string cwd = Directory.GetCurrentDirectory();
            string path = Environment.GetEnvironmentVariable("PATH");
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Directory.SetCurrentDirectory(folder);
                // Putting the folder first with a Unix colon separator makes a script there win
                // over any installed tool of the same name.
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                Console.SetOut(output);
                // NonPublic also finds private jobs; the job must be static and take no
                // parameters.
                Program.GetMethod(job, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                // Restoring in finally keeps a throwing job from leaving later tests in the wrong
                // folder or PATH.
                Console.SetOut(console);
                Directory.SetCurrentDirectory(cwd);
                Environment.SetEnvironmentVariable("PATH", path);
            }
            return output.ToString();
        }

        [Fact]
        public void SpeedTestReadsTheStandInsFigures()
        {
            string output = Run("SpeedTest", Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            // Either outcome passes, since the result depends on the stubs' figures.
            Assert.Matches(@"Download (succeeded|failed) at: \d", output);
            Assert.Matches(@"Upload (succeeded|failed) at: \d", output);
        }

        [Fact]
        public void SpeedTestFailsBelowFiftyMbps()
        {
            string output = Run("SpeedTest", null, "speedtest-cli",
                "Download: 12.34 Mbit/s\nUpload: 48.90 Mbit/s\n");
            Assert.Contains("Download failed at: 12.34 mbps.", output);
            Assert.Contains("Upload failed at: 48.90 mbps.", output);
        }

        [Fact]
        public void CPUTestReadsSysbench()
        {
            string output = Run("CPUTest", AppContext.BaseDirectory);
            Assert.Matches(@"CPU (passed|failed) at: \d", output);
            Assert.Matches(@"CPU max time (passed|failed) at: \d", output);
        }

        [Fact]
        public void CPUTestFailsOverFifteen()
        {
            string output = Run("CPUTest", null, "sysbench",
                "    total time:                          16.5432s\n" +
                "         max:                                   20.51\n");
            // 16.5432 is printed with three decimals, as 16.543.
            Assert.Contains("CPU failed at: 16.543s.", output);
            Assert.Contains("CPU max time failed at: 20.51ms.", output);
        }

        [Fact]
        public void GPUTestReadsSysbench()
        {
            string output = Run("GPUTest", AppContext.BaseDirectory);
            Assert.Matches(@"GPU operations (succeeded|failed) at: \d+ operations per second\.", output);
            Assert.Matches(@"GPU transfer (succeeded|failed) at: \d+ MBps\.", output);
            Assert.Matches(@"GPU (time failed|succeeded) at: \d", output);
        }

        [Fact]
        public void GPUTestFailsBelowItsBars()
        {
            string output = Run("GPUTest", null, "sysbench",
                "Total operations: 3145728 (123456.78 per second)\n" +
                "3072.00 MiB transferred (987.65 MiB/sec)\n" +
                "    total time:                          2.3456s\n");
            // The decimals are cut, not rounded: 123456.78 shows as 123456 and 987.65 as 987,
            // while 2.3456 keeps one decimal, as 2.3.
            Assert.Contains("GPU operations failed at: 123456 operations per second.", output);
            Assert.Contains("GPU transfer failed at: 987 MBps.", output);
            Assert.Contains("GPU time failed at: 2.3s.", output);
        }
    }
}
