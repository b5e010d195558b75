using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace HydraCompanySetting.Tests
{
    // the program puts its temporary config.ini beside the mono runtime: no two copies may run at once
    [Collection("HydraCompanySetting")]
    public class ProgramTests : IDisposable
    {
        private string homePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramTests()
        {
            Directory.CreateDirectory(homePath);
        }

        public void Dispose()
        {
            Directory.Delete(homePath, true);
        }

        // runs HydraCompanySetting.exe under mono, as the product's installer does, and returns its exit code
        private static int runProgram(string apstHome, string arg)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HydraCompanySetting.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", String.Format("\"{0}\" {1}", exe, arg));
            startInfo.UseShellExecute = false;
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

        [Fact]
        public void NoApsthomeExits255()
        {
            Assert.Equal(255, runProgram(null, String.Empty));
        }

        [Fact]
        public void NoCompanyIdFailsAndKeepsConfig()
        {
            string configPath = Path.Combine(homePath, "config.ini");
            File.WriteAllText(configPath, "[config]\r\nsiteid=1\r\nproductid=2\r\nwebserviceserver=http://127.0.0.1:1/\r\n");
            File.WriteAllText(Path.Combine(homePath, "tetherwing.ini"), "[pcinfo]\r\nmacaddr=0A1B2C3D4E5F\r\n");
            byte[] before = File.ReadAllBytes(configPath);

            Assert.Equal(255, runProgram(homePath, String.Empty));
            Assert.Equal(before, File.ReadAllBytes(configPath));
            Assert.Contains("FAIL: pcMac is :0A1B2C3D4E5F, siteId is 1,companyId is ", File.ReadAllText(Path.Combine(homePath, "HydraCompany.txt")));
        }
    }
}
