// Stand-in for the product's helper program twReport.exe. "twReport.exe -getmac" writes the MAC of
// the first Ethernet interface that is up into <APSTHOME>/tetherwing.ini, [pcinfo] macaddr.
using System;
using System.IO;
using System.Net.NetworkInformation;
using HydraCompanySetting;

namespace twReport
{
    class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "-getmac")
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet && nic.OperationalStatus == OperationalStatus.Up)
                    {
                        IniFile iniFile = new IniFile(Path.Combine(Environment.GetEnvironmentVariable("APSTHOME"), "tetherwing.ini"));
                        iniFile.WriteValue("pcinfo", "macaddr", nic.GetPhysicalAddress().ToString());
                        return 0;
                    }
                }
            }
            return 1;
        }
    }
}
