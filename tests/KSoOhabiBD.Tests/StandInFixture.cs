/*
 * Starts StandIn.exe under mono with a fixed port, the user ana and a given password, and blocks
 * until the process prints listening. Tests can freeze it with Signal, or replace it with Restart,
 * which reuses the same port so existing clients reconnect to the same address.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace KSoOhabiBD.Tests {
    /// <summary>
    /// Runs the application server stand-in under Mono on a free local port, user ana.
    /// </summary>
    public class StandInFixture : IDisposable {
        /// <summary>
        /// Five parent steps lead from the test output folder up to the folder that holds stubs.
        /// </summary>
        static readonly string Exe = Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/StandIn/bin/Debug/net48/StandIn.exe");
        /// <summary>
        /// The port is picked once, so every restart listens where clients already point.
        /// </summary>
        public readonly string Port = FreePort();
        Process process;

        public StandInFixture() {
            Start("secret");
        }

        public static string FreePort() {
            // Port 0 lets the OS choose a free port, and stopping the listener releases it for
            // reuse.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Start(string password) {
            process = new Process { StartInfo = new ProcessStartInfo("mono", $"{Exe} {Port} ana {password}") { RedirectStandardOutput = true } };
            TaskCompletionSource<bool> listening = new TaskCompletionSource<bool>();
            process.OutputDataReceived += (sender, e) => {
                // Null data means stdout closed, so the process exited and the wait ends at once
                // as a failure.
                if (e.Data == null || e.Data == "listening") listening.TrySetResult(e.Data != null);
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(listening.Task.Wait(30000) && listening.Task.Result, "the stand-in did not start");
        }

        /// <summary>
        /// Sends a signal such as STOP to the stand-in, so a test can make it hold its replies.
        /// </summary>
        public void Signal(string signal) {
            // Signals go through the kill command; STOP pauses the process until it is killed.
            Process.Start("kill", $"-{signal} {process.Id}").WaitForExit();
        }

        public void Restart(string password) {
            Dispose();
            Start(password);
        }

        public void Dispose() {
            process.Kill();
            process.WaitForExit();
        }
    }
}
