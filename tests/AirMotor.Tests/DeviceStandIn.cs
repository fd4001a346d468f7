/*
 * Starts the Python device script as a child process on a fresh link path. It queues the script's
 * output lines for WaitFor to match by prefix and writes test lines to the script's input. The
 * constructor returns only after a line starting with "ready" appears.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace AirMotor.Tests
{
    /// <summary>
    /// Runs stubs/device.py, the flight controller stand-in, on a fresh pseudo-terminal link.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// The output handler fills this queue and WaitFor drains it, so lines printed before
        /// anyone waits are kept.
        /// </summary>
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public string Link { get; }

        public DeviceStandIn()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test binaries' folder until the folder holding stubs/device.py is
            // found.
            while (!File.Exists(Path.Combine(dir, "stubs", "device.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            Link = Path.Combine(Path.GetTempPath(), "airmotor-" + Guid.NewGuid().ToString("N"));
            var info = new ProcessStartInfo("python3")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(dir, "stubs", "device.py"));
            info.ArgumentList.Add(Link);
            process = Process.Start(info);
            // The handler is attached before reading starts, and the null that marks the end of
            // output is dropped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            WaitFor("ready");
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// The next line the stand-in prints that starts with prefix, passing over others.
        /// </summary>
        public string WaitFor(string prefix)
        {
            string line;
            // The 15-second limit applies to each line, so a run of lines that do not match can
            // stretch the whole wait.
            while (lines.TryTake(out line, 15000))
            {
                if (line.StartsWith(prefix))
                    return line;
            }
            throw new TimeoutException("the stand-in printed no line starting with " + prefix);
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            process.WaitForExit(5000);
        }
    }
}
