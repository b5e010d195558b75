/*
 * Runs HydraCompanySetting.exe under mono as a child process, with APSTHOME pointing at a
 * temporary home folder. HydraServer is started on a free loopback port, and the tests check exit
 * codes and the ini files left behind. Each test writes config.ini and tetherwing.ini with
 * writeHome and, where needed, starts the server with startServer. It then runs the program with
 * runProgram and reads the results through IniFile. Dispose kills a server that is still running
 * and deletes the home folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Xunit;

namespace HydraCompanySetting.Tests
{
    // the program puts its temporary config.ini beside the mono runtime: no two copies may run at once
    [Collection("HydraCompanySetting")]
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The test assembly's folder, where HydraCompanySetting.exe, HydraServer.exe and
        /// twReport.exe are taken from.
        /// </summary>
        private static string binPath = AppDomain.CurrentDomain.BaseDirectory;
        private string homePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private int port = 0;
        private Process server = null;

        public ProgramTests()
        {
            Directory.CreateDirectory(homePath);
            // Binding to port 0 lets the system pick a free port, which is released again so
            // HydraServer can bind it.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
        }

        public void Dispose()
        {
            // server is null when a test starts none, and has already exited after stopServer.
            if (server != null && !server.HasExited)
            {
                server.Kill();
            }
            Directory.Delete(homePath, true);
        }

        // runs HydraCompanySetting.exe under mono, as the product's installer does, and returns its exit code
        private static int runProgram(string apstHome, string arg)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", String.Format("\"{0}\" {1}", Path.Combine(binPath, "HydraCompanySetting.exe"), arg));
            startInfo.UseShellExecute = false;
            // APSTHOME is removed first so the value inherited from the test runner never reaches
            // the program; a null apstHome runs it with none at all.
            startInfo.EnvironmentVariables.Remove("APSTHOME");
            if (apstHome != null)
            {
                startInfo.EnvironmentVariables["APSTHOME"] = apstHome;
            }
            using (Process proc = Process.Start(startInfo))
            {
                proc.WaitForExit();
                return proc.ExitCode;
            }
        }

        // writes config.ini, with every server on this test's port, and tetherwing.ini
        private string writeHome(string companyId, string macaddr)
        {
            string configPath = Path.Combine(homePath, "config.ini");
            // Every server URL ends in '/', and the echo server URL carries the echosrv/echo/ path
            // that HydraServer answers on.
            File.WriteAllText(configPath, String.Format("[config]\r\nsiteid=site1\r\ncompanyid={0}\r\nproductid=2\r\nsolutionid=3\r\npname=Hydra\r\n_id=0001\r\n"
                + "webserviceserver={1}\r\nadminconsoleserver={1}\r\nstaticfileserver={1}\r\nechoserver={1}echosrv/echo/\r\n", companyId, String.Format("http://127.0.0.1:{0}/", port)));
            File.WriteAllText(Path.Combine(homePath, "tetherwing.ini"), "[pcinfo]\r\nmacaddr=" + macaddr + "\r\n");
            return configPath;
        }

        // starts HydraServer with company acme, whose commonsetting begins with commonConfig
        private void startServer(string manuUpdate, string commonConfig)
        {
            // The JSON is written with single quotes, which are swapped for double ones.
            // commonConfig is spliced into commonsetting before 'common', so it must end with a
            // comma.
            string data = ("{'wsgroupid':'group1','companies':{'acme':{'commonsetting':{" + commonConfig + "'common':{'loglevel':'2'}},'display':{'theme':'dark'},"
                + "'features':{'Manual Update':{'Manual Update':{'section':'manualupdate','settingvalue':[{'manuUpdate':'" + manuUpdate + "'}]}}}}}}").Replace('\'', '"');
            string dataPath = Path.Combine(homePath, "data.json");
            File.WriteAllText(dataPath, data);
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", String.Format("\"{0}\" {1} \"{2}\"", Path.Combine(binPath, "HydraServer.exe"), port, dataPath));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            server = Process.Start(startInfo);
            // Waiting for the server's first output line, printed after the listener has started,
            // makes sure the port is bound before the program runs.
            server.StandardOutput.ReadLine();
        }

        private string stopServer()
        {
            server.Kill();
            // After the kill, ReadToEnd collects every line the server logged, including its
            // report lines.
            return server.StandardOutput.ReadToEnd();
        }

        private string readIni(string fileName, string section, string key)
        {
            return new IniFile(Path.Combine(homePath, fileName)).GetString(section, key, null);
        }

        [Fact]
        public void NoApsthomeExits255()
        {
            Assert.Equal(255, runProgram(null, String.Empty));
        }

        [Fact]
        public void NoCompanyIdFailsAndKeepsConfig()
        {
            string configPath = writeHome(String.Empty, "0A1B2C3D4E5F");
            byte[] before = File.ReadAllBytes(configPath);

            Assert.Equal(255, runProgram(homePath, String.Empty));
            Assert.Equal(before, File.ReadAllBytes(configPath));
            // The failure is logged to HydraCompany.txt in the home folder, with the empty company
            // id at the end of the line.
            Assert.Contains("FAIL: pcMac is :0A1B2C3D4E5F, siteId is site1,companyId is ", File.ReadAllText(Path.Combine(homePath, "HydraCompany.txt")));
        }

        [Fact]
        public void UpdateWritesCompanySettings()
        {
            string configPath = writeHome("acme", "0A1B2C3D4E5F");
            string[] before = File.ReadAllLines(configPath);
            startServer("true", String.Empty);

            Assert.Equal(0, runProgram(homePath, String.Empty));
            // Skip(1) drops the "[config]" header, and each original key must keep its value after
            // the update. The URLs hold no '=', so keyValue[1] is the whole value.
            foreach (string[] keyValue in before.Skip(1).Select(line => line.Split('=')))
            {
                Assert.Equal(keyValue[1], readIni("config.ini", "config", keyValue[0]));
            }
            // The server's settings land as sections of config.ini: loglevel from commonsetting,
            // theme from the top-level display entry, and manuUpdate from the feature's section
            // name and settingvalue.
            Assert.Equal("2", readIni("config.ini", "common", "loglevel"));
            Assert.Equal("dark", readIni("config.ini", "display", "theme"));
            Assert.Equal("true", readIni("config.ini", "manualupdate", "manuUpdate"));
            Assert.Equal("0A1B2C3D4E5F", readIni("tetherwing.ini", "pcinfo", "macaddr"));
            using (MD5 md5 = MD5.Create())
            {
                // The expected encode value is the Base64 MD5 of config.ini's final bytes with
                // "fd==" appended, so it must be computed after all writes to config.ini.
                Assert.Equal(Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(configPath))) + "fd==", readIni("tetherwing.ini", "configencode", "encode"));
            }
            // A fresh server numbers MAC addresses from 1 in first-seen order, so the first
            // check-in gets "1".
            Assert.Equal("1", readIni("workstationInfo.ini", "workstationInfo", "wsid"));
            Assert.Equal("group1", readIni("workstationInfo.ini", "workstationInfo", "wsgroupid"));
        }

        [Fact]
        public void ReportOnlyReportsAndKeepsConfig()
        {
            string configPath = writeHome("acme", "0A1B2C3D4E5F");
            byte[] before = File.ReadAllBytes(configPath);
            startServer("true", String.Empty);

            // reportonly exits with 255 and leaves config.ini byte for byte unchanged. The server
            // log still shows the report and the check-in.
            Assert.Equal(255, runProgram(homePath, "reportonly"));
            Assert.Equal(before, File.ReadAllBytes(configPath));
            string serverOutput = stopServer();
            // The trailing space keeps a longer MAC that starts with the expected one from
            // matching.
            Assert.Contains(String.Format("pcname={0} macaddr=0A1B2C3D4E5F ", Environment.MachineName), serverOutput);
            Assert.Contains("remote_addr=127.0.0.1", serverOutput);
            Assert.Equal("1", readIni("workstationInfo.ini", "workstationInfo", "wsid"));
        }

        [Theory]
        [InlineData("true", 0)]
        [InlineData("false", 1)]
        public void GetManualUpdateExitsWithSetting(string manuUpdate, int exitCode)
        {
            writeHome("acme", "0A1B2C3D4E5F");
            startServer(manuUpdate, String.Empty);

            Assert.Equal(exitCode, runProgram(homePath, "getmanualupdate"));
        }

        [Theory]
        [InlineData("other", true, "")]
        [InlineData("acme", false, "")]
        [InlineData("acme", true, "'config':{'companyid':'other'},")]
        public void UpdateErrorKeepsConfig(string companyId, bool serverUp, string commonConfig)
        {
            string configPath = writeHome(companyId, "0A1B2C3D4E5F");
            byte[] before = File.ReadAllBytes(configPath);
            if (serverUp)
            {
                startServer("true", commonConfig);
            }

            Assert.Equal(255, runProgram(homePath, String.Empty));
            Assert.Equal(before, File.ReadAllBytes(configPath));
        }

        [Fact]
        public void UpdateGetsMacFromTwReport()
        {
            // With an empty macaddr, the run must fill it in, using the twReport.exe copied into
            // the home folder.
            writeHome("acme", String.Empty);
            File.Copy(Path.Combine(binPath, "twReport.exe"), Path.Combine(homePath, "twReport.exe"));
            startServer("true", String.Empty);

            Assert.Equal(0, runProgram(homePath, String.Empty));
            string macaddr = readIni("tetherwing.ini", "pcinfo", "macaddr");
            Assert.NotEmpty(macaddr);
            // The MAC stored in tetherwing.ini must be the one reported to the server.
            Assert.Contains("macaddr=" + macaddr + " ", stopServer());
        }
    }
}
