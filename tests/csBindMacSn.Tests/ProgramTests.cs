using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using IniConfig;
using Xunit;

namespace csBindMacSn.Tests
{
    /// <summary>
    /// Starts the SF stand-in on a free loopback port, with the uid "tester" and pwd "secret", and
    /// stops it when the tests of the class are done.
    /// </summary>
    public class SfServerFixture : IDisposable
    {
        public readonly int Port;
        readonly Process server;

        public SfServerFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = Start("SfServer.dll", Port + " tester secret", AppContext.BaseDirectory);
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Runs one of the programs built next to the tests, from the folder given.
        /// </summary>
        public static Process Start(string dll, string args, string folder)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args);
            info.WorkingDirectory = folder;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        public void Dispose()
        {
            server.Kill(true);
            server.WaitForExit();
        }
    }

    public class ProgramTests : IClassFixture<SfServerFixture>
    {
        readonly SfServerFixture sf;

        public ProgramTests(SfServerFixture sf)
        {
            this.sf = sf;
        }

        /// <summary>
        /// Runs csBindMacSn from a new folder holding a csBindMacSn.ini that points at the stand-in.
        /// </summary>
        (int, string) Run(string pwd, string args)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "csBindMacSn.ini"), "[SF]\nIP=127.0.0.1," + sf.Port + "\nCatalog=SF\nuid=tester\npwd=" + pwd + "\nSP=MonitorPortal\nBU=FCT\nStation=FCT\n");
            using (Process program = SfServerFixture.Start("csBindMacSn.dll", args, folder))
            {
                // Reading all output before WaitForExit keeps a full redirected pipe from stalling
                // the child.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Directory.Delete(folder, true);
                return (program.ExitCode, output);
            }
        }

        [Fact]
        public void BindThenGetBluetoothMac()
        {
            (int code, string output) = Run("secret", "BT 00:11:22:33:44:55 SN-BT");
            Assert.Contains("Data Source=tcp:127.0.0.1," + sf.Port + ";Initial Catalog=SF;uid=tester;", output);
            Assert.Contains("Bind Mac and SN OK!", output);
            Assert.Equal(0, code);

            (code, output) = Run("secret", "BT SN-BT");
            // The trailing newline makes sure the printed MAC ends there, not just that it begins
            // with the bound value.
            Assert.Contains("BTMAC=00:11:22:33:44:55\n", output);
            Assert.Equal(0, code);
        }

        [Fact]
        public void BindThenGetNetworkMac()
        {
            Assert.Equal(0, Run("secret", "MAC AA:BB:CC:DD:EE:01 SN-MAC").Item1);

            (int code, string output) = Run("secret", "MAC SN-MAC");
            Assert.Contains("MACID=AA:BB:CC:DD:EE:01\n", output);
            Assert.Equal(0, code);
        }

        [Fact]
        public void GetForAnUnboundSnFails()
        {
            (int code, string output) = Run("secret", "BT SN-NEVER-BOUND");
            Assert.Contains("UserName or Password error", output);
            Assert.Equal(1, code);
        }

        [Theory]
        [InlineData("bt SN-WORD")]
        [InlineData("Mac 00:11:22:33:44:55 SN-WORD")]
        public void ModeWordOtherThanBtOrMacFails(string args)
        {
            (int code, string output) = Run("secret", args);
            Assert.Contains("Error: Wrong Arguments!!", output);
            Assert.Equal(1, code);
        }

        [Fact]
        public void RefusedLoginFailsBothModes()
        {
            (int code, string output) = Run("wrong", "BT 00:11:22:33:44:55 SN-REFUSED");
            Assert.Contains("An SQL exception has been thrown!", output);
            Assert.Equal(1, code);

            (code, output) = Run("wrong", "BT SN-REFUSED");
            Assert.Contains("Login failed for user 'tester'.", output);
            Assert.Equal(1, code);
        }
    }

    public class IniFileTests
    {
        [Fact]
        public void WriteThenReadGivesTheLastValueWritten()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            IniFile ini = new IniFile(Path.Combine(folder, "new.ini"));
            ini.IniWriteValue("SF", "Catalog", "First");
            ini.IniWriteValue("SF", "Catalog", "Second");
            ini.IniWriteValue("Other", "Catalog", "Third");

            Assert.Equal("Second", ini.IniReadValue("SF", "Catalog"));
            // A key never written reads back as an empty string.
            Assert.Equal("", ini.IniReadValue("SF", "uid"));
            // A second write to a key replaces its value in place, and a new section is appended
            // after the existing ones, with \n line ends.
            Assert.Equal("[SF]\nCatalog=Second\n[Other]\nCatalog=Third\n", File.ReadAllText(ini.path));
            Directory.Delete(folder, true);
        }
    }
}
