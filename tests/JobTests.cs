/*
 * Checks the program's jobs by running SetThinkTouchPad.exe under mono as its own process and
 * checking its exit code. Support and State go through TouchPadWaiter.exe, which reads and prints
 * what the job publishes. Each setting test writes the value it checks before reading it back, so
 * whatever another test left in the settings file cannot decide the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetThinkTouchPad.Tests
{
    // Runs the jobs as users do: the program as its own process, and Support and State through the
    // waiter stand-in, which reads what they publish.
    public class JobTests
    {
        static (int code, string output) Run(string exe, params string[] args)
        {
            // Arguments are joined with single spaces into one command line.
            var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        static int Program(params string[] args) => Run("SetThinkTouchPad.exe", args).code;

        static string Waiter(string job)
        {
            // A nonzero waiter exit, such as no event within its wait, fails the test here.
            var (code, output) = Run("TouchPadWaiter.exe", job);
            Assert.Equal(0, code);
            return output;
        }

        static string Enabled(string value) => "<Setting key=\"TouchPadEnabled\">" + value + "</Setting>";

        [Fact]
        public void FalseTurnsTheTouchPadOff()
        {
            // Setting the opposite value first means the check cannot pass on a leftover value.
            Assert.Equal(0, Program("True"));
            Assert.Equal(0, Program("False"));
            Assert.Contains(Enabled("False"), Waiter("State"));
        }

        [Fact]
        public void TrueTurnsTheTouchPadOn()
        {
            Assert.Equal(0, Program("False"));
            Assert.Equal(0, Program("True"));
            Assert.Contains(Enabled("True"), Waiter("State"));
        }

        [Fact]
        public void SupportPublishesTheCapability()
        {
            Assert.Contains("<Capability key=\"TouchPadEnabled\">", Waiter("Support"));
        }

        [Fact]
        public void UnknownOrNoArgumentLeavesTheSettingAsItWas()
        {
            foreach (string value in new[] { "False", "True" })
            {
                Program(value);
                // Bogus and no argument both still exit 0.
                Assert.Equal(0, Program("Bogus"));
                Assert.Equal(0, Program());
                Assert.Contains(Enabled(value), Waiter("State"));
            }
        }

        [Fact]
        public void SupportOrStateWithNoWaitingProcessFails()
        {
            // Run directly, with no waiter having made the event, so the program must report
            // failure.
            Assert.NotEqual(0, Program("Support"));
            Assert.NotEqual(0, Program("State"));
        }

        [Fact]
        public void JobWithNoPlugInFails()
        {
            string plugin = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/Lenovo/ImController/Plugins/ThinkTouchPadPlugin/x64/ThinkTouchPadPlugin.dll";
            File.Move(plugin, plugin + ".off");
            try
            {
                Assert.NotEqual(0, Program("False"));
            }
            finally
            {
                // Restoring in finally puts the plug-in back even when the assertion fails, so
                // later tests still find it.
                File.Move(plugin + ".off", plugin);
            }
        }
    }
}
