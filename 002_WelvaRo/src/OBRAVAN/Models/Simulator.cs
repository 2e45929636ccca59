/*
 * Runs a console executable hidden, with redirected streams, and reports its progress through
 * events. Each nonblank output or error line is forwarded with the name of the executable's folder
 * as prefix, and marks the run as failed when it contains "Error" or "eplusout.err", ignoring
 * case. The end of the run is reported once, either from the Exited handler or after a blocking
 * wait, with one shared error response object.
 */
using System.IO;
using System;
using System.Diagnostics;
#nullable disable
namespace OBRAVAN.Models
{
    public class Simulator
    {
        public delegate void FinishedHandlerEnergyPlus(SimulatorErrorResponse error);
        public event FinishedHandlerEnergyPlus OnSimulationFinished;
        public delegate void OutputHandlerEnergyPlus(string message);
        public event OutputHandlerEnergyPlus OnEnergyPlusMessage;
        /// <summary>
        /// Replaced by each RunConsoleProcess call; StopProcess and IsProcessRunning refer to the
        /// latest one.
        /// </summary>
        private Process _process;

        public void StopProcess()
        {
            if(_process != null && !_process.HasExited)
            {
                _process.Kill();
            }
        }
        public bool IsProcessRunning
        {
            get
            {
                return _process != null && !_process.HasExited;
            }
        }
        public bool WaitForExit { get; set; }
        public void RunConsoleProcess(string path, bool wait = false)
        {
            RunConsoleProcess(path, wait, "");
        }

       
        /// <summary>
        /// Created once per instance, so every finish event of this instance passes the same
        /// object.
        /// </summary>
        private SimulatorErrorResponse ErrorResponse { get; set; } = new SimulatorErrorResponse();
        public void RunConsoleProcess(string path, bool wait, string args)
        {
            ErrorResponse.ErrorFile = Path.Combine(Path.GetDirectoryName(path), "eplusout.err");
            // The folder holding the executable names the run, e.g. a path ending in
            // Ref/RunEPDLL.exe gives "Ref".
            var tipo = new FileInfo(path).Directory.Name;
            _process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = path,
                    WorkingDirectory = Path.GetDirectoryName(path),
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true
                },
                 EnableRaisingEvents = true
            };
            _process.OutputDataReceived += (sender, e) => {
                var message = e.Data;
                if(!string.IsNullOrWhiteSpace(message))
                {
                    OnEnergyPlusMessage?.Invoke($"{tipo}: {message}");
                    if (message.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0 
                        || message.IndexOf("eplusout.err", StringComparison.OrdinalIgnoreCase) >= 0
                        ) 
                    {
                        ErrorResponse.Error = true;
                    }
                    // Set on any nonblank line, not only on error lines.
                    ErrorResponse.ErrorSimulation = tipo;
                }
                
            };
            _process.ErrorDataReceived += (sender, e) => {
                var message = e.Data;
                if(!string.IsNullOrWhiteSpace(message))
                {
                    OnEnergyPlusMessage?.Invoke($"{tipo}: {message}");
                    if (message.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0 
                        || message.IndexOf("eplusout.err", StringComparison.OrdinalIgnoreCase) >= 0
                        ) 
                    {
                        ErrorResponse.Error = true;
                    }
                    ErrorResponse.ErrorSimulation = tipo;
                }
            };
            _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            _process.StartInfo.CreateNoWindow = true;
            // Exited only fires because EnableRaisingEvents is true. The end is reported once the
            // output has been read: here without wait, after WaitForExit below with it.
            _process.Exited += (s, e) => {
                if (wait) return;
                // The parameterless WaitForExit also waits for the asynchronous readers to drain,
                // so every line is seen before the finish event.
                _process.WaitForExit();
                OnSimulationFinished?.Invoke(ErrorResponse);
            };
            _process.Start();
            // Asynchronous reading can start only after Start.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (wait)
            {
                _process.WaitForExit();
                OnSimulationFinished?.Invoke(ErrorResponse);
            }
        }

    }
}
