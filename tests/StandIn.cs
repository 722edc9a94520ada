using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mono.Unix.Native;

namespace UartIAPtool.Tests
{
    /// <summary>The MCU loader stand-in (stubs/McuLoader.cs) run as a process on a port.</summary>
    class StandIn
    {
        public readonly string Port;
        public readonly string FlashFile;
        readonly Process process;
        readonly List<string> lines = new List<string>();

        public StandIn(string port, string flashFile, string options)
        {
            Port = port;
            FlashFile = flashFile;
            ProcessStartInfo info = new ProcessStartInfo("mono",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "McuLoader.exe") +
                " --port " + port + " --flash " + flashFile + " " + options);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            // Output events arrive on another thread, so adds here and the snapshot in Lines share
            // one lock; the null Data that ends the stream is not stored.
            process.OutputDataReceived += (s, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
            process.BeginOutputReadLine();
            // Polls for up to 10000 ms, pumping messages meanwhile.
            if (!Ui.WaitFor(() => File.Exists(port), 10000))
            {
                throw new Exception("the stand-in did not open " + port);
            }
        }

        /// <summary>The lines the stand-in printed, one a command it handled.</summary>
        public string[] Lines
        {
            // Returns a copy, so callers can iterate while more lines arrive.
            get { lock (lines) { return lines.ToArray(); } }
        }

        /// <summary>Switches the MCU off or on again; the port stays.</summary>
        public void Power()
        {
            Syscall.kill(process.Id, Signum.SIGUSR1);
        }

        public void Stop()
        {
            // Once the process has exited, Stop sends nothing, so calling it twice is harmless.
            if (!process.HasExited)
            {
                Syscall.kill(process.Id, Signum.SIGTERM);
                process.WaitForExit(10000);
            }
        }
    }
}
