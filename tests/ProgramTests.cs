using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SyraTix.Tests
{
    // Starts the built program as a user does, with the Explorer stand-in on PATH.
    public class ProgramTests: IDisposable
    {
        private readonly string _dataDir = Helper.CreateGetCommonAppDirectory();
        private readonly string _config;
        private readonly string _keptConfig;
        private readonly List<Process> _started = new();

        public ProgramTests()
        {
            _config = Path.Combine(_dataDir, "config.txt");
            _keptConfig = _config + ".kept";
            if (File.Exists(_config))
                File.Move(_config, _keptConfig);
        }

        public void Dispose()
        {
            _started.ForEach(p => { if (!p.HasExited) p.Kill(); });
            File.Delete(_config);
            if (File.Exists(_keptConfig))
                File.Move(_keptConfig, _config);
        }

        private Process Start()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo info = new("mono", Path.Combine(baseDir, "SyraTix.exe")) { UseShellExecute = false };
            info.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(baseDir, "../../../../stubs")) + ":" + info.EnvironmentVariables["PATH"];
            Process process = Process.Start(info);
            _started.Add(process);
            return process;
        }

        [Fact]
        public void FirstStartWritesTheDefaultConfigAndTheNextEndsOnTheLicenceCheck()
        {
            string errorLog = Path.Combine(_dataDir, "error.log");
            int errorStart = Poll.Text(errorLog).Length;

            Process first = Start();
            string[] config = Poll.Until(() => File.Exists(_config) ? File.ReadAllLines(_config) : new string[0], lines => lines.Length == 3);
            Assert.Equal(new[] { @"C:\PathToIniFile\file.ini", "passwordToCloseScreen", "key" }, config);
            Thread.Sleep(3000);
            Assert.False(first.HasExited);
            Assert.Equal(errorStart, Poll.Text(errorLog).Length);
            first.Kill();

            Start();
            Assert.Contains("Pay the Dev", Poll.Until(() => Poll.Text(errorLog).Substring(errorStart), text => text.Contains("Pay the Dev")));
        }
    }
}
