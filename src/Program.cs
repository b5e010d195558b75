/*
 * Synchronizes a workstation's settings with a web service. It loads local identifiers from
 * config.ini in the directory named by the APSTHOME environment variable, reports machine details
 * (name, MAC, local and public IP) by POSTing JSON, and turns the service's JSON reply into a new
 * config.ini. Main drives the steps in order: open the log, read the config, gather machine facts,
 * check in the workstation, post the client report, then act on the command-line mode. The static
 * fields filled by ReadConfig are shared state that later calls read, so ReadConfig must run
 * before the network and parsing steps. The outcome is reported through the process exit code: 0,
 * 1 or -1.
 */
using System;
using Newtonsoft;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Configuration.Install;
using System.Management;
using System.Security.Cryptography;
namespace HydraCompanySetting
{
    class Program
    {
        /// <summary>
        /// Trace listener over the append-mode log file. It is set by redirectLog and flushed and
        /// closed by logFileClose, and it stays null if opening the log failed.
        /// </summary>
        public static TextWriterTraceListener logfile = null;
        /// <summary>
        /// Non-empty config.ini values, keyed by their ini key name and filled by ReadConfig.
        /// ParseJson writes them back into the [config] section and then checks that they survived
        /// unchanged. Main clears it first because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private static Dictionary<string, string> settingDict = new Dictionary<string, string>();
        /// <summary>
        /// Directory of the running executable. The temporary config.ini is built here before it is
        /// copied over the real one.
        /// </summary>
        private static string exePath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

        //get this info from config.ini
        private static string siteId = String.Empty;
        /// <summary>
        /// Like siteId, each of these identifiers comes from the [config] section of config.ini and
        /// stays empty when its key is missing.
        /// </summary>
        private static string companyId = String.Empty;
        private static string productId = String.Empty;
        private static string productName = String.Empty;
        private static string solutionId = String.Empty;
        private static string serialId = String.Empty;

        /// <summary>
        /// Service base addresses from config.ini. url takes the webserviceserver key and receives
        /// the client report, adminconsoleserver receives the workstation check-in, and echoserver,
        /// when set, replaces the default endpoint used to learn the public address.
        /// </summary>
        private static string url = String.Empty;
        private static string adminconsoleserver = String.Empty;
        private static string staticfileserver = String.Empty;
        private static string echoserver = String.Empty;

        public static void logIt(string s)
        {
            // Every log line gets a fixed tag prefix. Any exception from a listener is swallowed,
            // so logging can never abort the caller.
            try
            {
                string levelText = String.Format("[HyCompanySetting]: {0}", s);
                Trace.WriteLine(levelText);
            }
            catch (Exception ex)
            {
            }
        }
        
        private static void Main(string[] args)
        {
            // Parses the command-line switches so that reportonly and getmanualupdate can be
            // queried below.
            InstallContext context = new InstallContext(null, args);

            // Stays -1 unless a mode finishes successfully, and is mapped to the process exit code
            // at the end.
            int returncode = -1;
            try
            {
                // Must run first so that every later logIt call, including this start marker,
                // reaches the log file.
                redirectLog();
                logIt(getVersionAndTime("start"));
                string pcMac = String.Empty;
                string pcname = String.Empty;
                string pcip = String.Empty;
                string remoteIP = String.Empty;
                string settingPath = String.Empty;
                // Main runs once per process, but the clear guarantees ReadConfig's Add calls
                // start from an empty dictionary.
                settingDict.Clear();
                //get environment

                string envHomePath = System.Environment.GetEnvironmentVariable("APSTHOME");
                // Without APSTHOME nothing can be located, so the whole run is skipped and the
                // exit code stays -1.
                if (!String.IsNullOrEmpty(envHomePath))
                {

                    string configPath = Path.Combine(envHomePath, "config.ini");
                    
                    //read config.ini
                    ReadConfig(configPath);

                    // ReadConfig has already filled siteId, companyId, the server addresses and
                    // settingDict, and the calls below depend on them; for example, GetremoteIP
                    // reads echoserver.
                    pcname = System.Environment.MachineName;
                    pcMac = GetMacAddressFromfile();
                    pcip = LocalIPAddress();
                    remoteIP = GetremoteIP();
                    // Only the MAC, site and company are mandatory. The other identifiers may be
                    // empty and are then sent as empty strings.
                    if (!String.IsNullOrEmpty(pcMac) && !String.IsNullOrEmpty(siteId) && !String.IsNullOrEmpty(companyId))
                    {
                        // Registers the workstation by MAC and stores the returned workstation ids
                        // in workstationInfo.ini before the client report is sent.
                        GetWSId(pcMac, envHomePath);
                        string postClientJson = Create_Client_Json(solutionId, productId, companyId, siteId, 
                            pcname, pcMac, productName, pcip, serialId, remoteIP);
     
                            logIt("Company settings Request string: " + postClientJson);
                            // The report is posted in every mode, so reportonly still sends it and
                            // only skips acting on the reply. requestResult is null when the
                            // request fails or the reply body is empty.
                            string requestResult = WebRequestStartPostString(url, postClientJson, "update/");

                            if (context.IsParameterTrue("reportonly"))
                            {
                                logIt("report local pc info only this time");
                            }
                            else if (context.IsParameterTrue("getmanualupdate"))
                            {
                                // The reply's manual update flag is compared case-insensitively:
                                // "true" gives 0, "false" gives 1, and anything else, including a
                                // missing path or a failed request, leaves -1.
                                string manualUpdate = getManualupdate(requestResult);
                                if (0 == string.Compare(manualUpdate, "true", true))
                                {
                                    returncode = 0;
                                }
                                else if (0 == string.Compare(manualUpdate, "false", true))
                                {
                                    returncode = 1;
                                }
                            }
                            else
                            {

                                // A null or empty reply writes nothing and keeps the current
                                // config.ini.
                                if (!String.IsNullOrEmpty(requestResult))
                                {
                                // The new file is built in the executable's folder first, so a
                                // failed parse never touches the live config.ini in APSTHOME.
                                settingPath = Path.Combine(exePath, "config.ini");

                                    bool createIniResult = true;
                                    // A leftover temp file is removed first so the new settings
                                    // are not written on top of an earlier run's file. If the
                                    // delete fails, the update is abandoned.
                                    if (File.Exists(settingPath))
                                    {
                                        try
                                        {
                                            File.Delete(settingPath);
                                        }
                                        catch (Exception ex)
                                        {
                                            createIniResult = false;
                                            logIt("delete temp config.ini fail " + ex.ToString());
                                        }

                                    }
                                    if (createIniResult)
                                    {
                                        // The temp file is promoted only when ParseJson both wrote
                                        // it and confirmed that the local identifiers read back
                                        // unchanged.
                                        bool parseJsonResult = ParseJson(requestResult, settingPath);
                                        if (parseJsonResult)
                                        {
                                            try
                                            {
                                                // The file is copied with overwrite and the temp
                                                // copy is then deleted. returncode becomes 0 only
                                                // after the copy succeeds, and the checksum is taken
                                                // from the file now in place.
                                                System.IO.File.Copy(settingPath, configPath, true);
                                                System.IO.File.Delete(settingPath);
                                                returncode = 0;
                                                writeMD5(configPath, envHomePath);
                                            }
                                            catch (Exception ex)
                                            {
                                                logIt("copy new config.ini fail " + ex.ToString());
                                            }
                                        }
                                        else
                                        {
                                            logIt("Parse Json fail");
                                        }
                                    }
                                    else
                                    {
                                        logIt("delete exist temp config fail");
                                    }
                                }
                            }
                        
                    }
                    else
                    {
                        // Reached when any of the three mandatory values is empty; nothing is sent
                        // and the exit code stays -1.
                        logIt(String.Format("FAIL: pcMac is :{0}, siteId is {1},companyId is {2}", pcMac, siteId, companyId));
                    }
                }
                else
                {
                    logIt("APST environment is not exist");
                }
            }
            catch (Exception ex)
            {
                logIt(" main function exception " + ex.ToString());
            }
            
            // Writes the end marker and flushes the log before Environment.Exit ends the process.
            logFileClose("end");
            // Only 0, 1 and -1 are ever returned as exit codes.
            if(returncode == 0)
                System.Environment.Exit(0);
            else if(returncode == 1)
                System.Environment.Exit(1);
            else
                System.Environment.Exit(-1);
        }
        private static void writeMD5(string configPath,string homePath)
        {
            // Records a fingerprint of the installed config.ini in tetherwing.ini under
            // [configencode] encode. Any failure is silently ignored.
            try
            {
                string settingPath = Path.Combine(homePath, "tetherwing.ini");
                IniFile iniFile = new IniFile(settingPath);
                string md5string = string.Empty;
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream stream = File.OpenRead(configPath))
                    {
                        byte[] md5hash = md5.ComputeHash(stream);
                        // MD5 yields 16 bytes, which Base64 encodes as 24 characters ending in
                        // "==". The fixed suffix then makes the stored value 28 characters long.
                        md5string = Convert.ToBase64String(md5hash);
                    }
                }
                md5string = md5string + "fd==";
                iniFile.WriteValue("configencode", "encode", md5string);
            }
            catch (Exception ex)
            {
            }

         }
        public static JObject readJSON(string path)
        {
            // The whole file is read as UTF-8. The cast throws InvalidCastException when the
            // top-level JSON value is not an object, and nothing here catches it.
            string jsonString = File.ReadAllText(path, Encoding.UTF8);
            JObject json = (JObject)JsonConvert.DeserializeObject(jsonString);
            return json;
        }

        private static void ReadConfig(string configPath)
        {
            try
            {
                // Each key is read from [config] with an empty default. Only non-empty values go
                // into settingDict, so absent keys are never verified later by ParseJson.
                IniFile configFile = new IniFile(configPath);
                siteId = configFile.GetString("config", "siteid", "");
                if (!string.IsNullOrEmpty(siteId))
                {
                    settingDict.Add("siteid", siteId);
                }
                companyId = configFile.GetString("config", "companyid", "");
                if (!string.IsNullOrEmpty(companyId))
                {
                    settingDict.Add("companyid", companyId);
                }
                productId = configFile.GetString("config", "productid", "");
                if (!string.IsNullOrEmpty(productId))
                {
                    settingDict.Add("productid", productId);
                }
                solutionId = configFile.GetString("config", "solutionid", "");
                if (!string.IsNullOrEmpty(solutionId))
                {
                    settingDict.Add("solutionid", solutionId);
                }
                productName = configFile.GetString("config", "pname", "");
                if (!string.IsNullOrEmpty(productName))
                {
                    settingDict.Add("pname", productName);
                }
                serialId = configFile.GetString("config", "_id", "");
                if (!string.IsNullOrEmpty(serialId))
                {
                    settingDict.Add("_id", serialId);
                }
                url = configFile.GetString("config", "webserviceserver", "");
                if (!string.IsNullOrEmpty(url))
                {
                    settingDict.Add("webserviceserver", url);
                }
                adminconsoleserver = configFile.GetString("config", "adminconsoleserver", "");
                if (!string.IsNullOrEmpty(adminconsoleserver))
                {
                    settingDict.Add("adminconsoleserver", adminconsoleserver);
                }
                staticfileserver = configFile.GetString("config", "staticfileserver", "");
                if (!string.IsNullOrEmpty(staticfileserver))
                {
                    settingDict.Add("staticfileserver", staticfileserver);
                }
                echoserver = configFile.GetString("config", "echoserver", "");
                if (!string.IsNullOrEmpty(echoserver))
                {
                    settingDict.Add("echoserver", echoserver);
                }
            }
            catch (Exception ex)
            {
                // An exception partway through leaves the earlier fields set and the later ones
                // empty.
                logIt("read config exception " + ex.ToString());
            }
        }
        private static string getManualupdate(string jsonstring)
        {
            // Stays empty unless the full path settings, features, "Manual Update", "Manual
            // Update", settingvalue exists in the reply.
            string manualupdate = string.Empty;
          try
            {
                JObject jsonOject = (JObject)JsonConvert.DeserializeObject(jsonstring);

                logIt(String.Format("Json string: {0}", jsonOject));
                // A missing level makes the indexer return null and the next lookup throw; a null
                // reply string fails here too. The catch turns every such case into an empty
                // result.
                JArray settingvalue = (JArray)jsonOject["settings"]["features"]["Manual Update"]["Manual Update"]["settingvalue"];
                if (settingvalue != null)
                {
                    // Only the first element's manuUpdate value is used. An empty array throws and
                    // also yields an empty result.
                    JObject firstsettingvalue = (JObject)settingvalue[0];
                    manualupdate = firstsettingvalue["manuUpdate"].ToString();
                    logIt(String.Format("manuUpdate string: {0}", manualupdate));
                }
            }
            catch (Exception ex)
            {
                logIt(String.Format("getManualupdate exception: {0}", ex));
            }
          return manualupdate;
        }
        private static bool ParseJson(string jsonstring, string IniPath)
        {
            // Returns false on any exception or failed verification, and Main then keeps the
            // existing config.ini.
            bool parseSuccess = true;
            try
            {

                IniFile settingFile = new IniFile(IniPath);
                JObject jsonOject = (JObject)JsonConvert.DeserializeObject(jsonstring);
                logIt(String.Format("Json string: {0}", jsonOject));


                string key = String.Empty;
                string value = String.Empty;
                // Local identifiers go into [config] first so they appear in the new file even if
                // the reply omits them.
                foreach (var singkey in settingDict.Keys)
                {
                    key = singkey;
                    value = settingDict[key];
                    settingFile.WriteValue("config", key, value);

                }



                // If "settings" is missing, this is null and the loop is skipped, but the
                // commonsetting lookup below then throws, so the parse fails.
                JObject settingsJson = (JObject)jsonOject["settings"];
                if (settingsJson != null)
                {
                    // Each other child of settings becomes an ini section named after the
                    // property, with its string pairs as keys; empty values are skipped. A value
                    // that is not a flat object of strings throws and fails the whole parse. For
                    // example, "config":{"siteid":"S2"} rewrites siteid, and the check at the end
                    // catches that.
                    IEnumerable<JToken> jToken = settingsJson.Children();
                    foreach (JProperty item in jToken)
                    {
                        if (item.Name.Equals("commonsetting") || item.Name.Equals("features"))
                            continue;
                        Dictionary<string, string> itemDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Value.ToString());
                        foreach (var singkey in itemDict.Keys)
                        {
                            key = singkey;
                            value = itemDict[key];
                            if (!string.IsNullOrEmpty(value))
                            {
                                settingFile.WriteValue(item.Name, key, value);
                            }
                        }
                    }
                }

                //structure is: setting:{commonsetting:{"section1": {"key":"value", "key2":"value2"}, "section2": {"key3":"value3", "key4":"value4"}}}
                JObject commonsettingJson = (JObject)jsonOject["settings"]["commonsetting"];
                // Unlike the loop above, values here are written even when they are empty.
                if (commonsettingJson != null)
                {
                    IEnumerable<JToken> jToken = commonsettingJson.Children();
                    foreach (JProperty item in jToken)
                    {
                        Dictionary<string, string> itemDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Value.ToString());
                        foreach (var singkey in itemDict.Keys)
                        {
                            key = singkey;
                            value = itemDict[key];
                            settingFile.WriteValue(item.Name, key, value);
                        }
                    }
                }
                else
                    logIt("no common settings");
                // Each feature maps names to objects that hold a target "section" and a
                // "settingvalue" array. Every property of every array element is written into that
                // section. For example, {"section":"update","settingvalue":[{"a":"1"},{"b":"2"}]}
                // writes a=1 and b=2 under [update].
                JObject featuresettingJson = (JObject)jsonOject["settings"]["features"];
                if (featuresettingJson != null)
                {
                    IEnumerable<JToken> jToken = featuresettingJson.Children();
                    foreach (JProperty item in jToken)
                    {
                        Dictionary<string, JObject> featureSettings = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(item.Value.ToString());

                        foreach (var singkey in featureSettings.Keys)
                        {
                            key = singkey;
                            JObject nameValues = featureSettings[key];
                            // A missing section or settingvalue throws here or at jarray.Count,
                            // which fails the whole parse.
                            string sectionName = nameValues["section"].ToString();

                            JArray jarray = (JArray)nameValues["settingvalue"];

                            for (int i = 0; i < jarray.Count; i++)
                            {
                                JObject jSingleItem = (JObject)jarray[i];
                                jToken = jSingleItem.Children();
                                foreach (JProperty subItem in jToken)
                                {
                                    settingFile.WriteValue(sectionName, subItem.Name, subItem.Value.ToString());

                                }

                            }

                        }
                    }
                }
                else
                    logIt("no features settings");


                // Every key from config.ini must read back from [config] with exactly the same,
                // case-sensitive value. The first empty or differing value fails the parse and
                // ends the loop.
                if (settingDict.Count != 0)
                {
                    foreach (var singkey in settingDict.Keys)
                    {
                        key = singkey;
                        string valueInFile = settingFile.GetString("config", key, "");
                        if (string.IsNullOrEmpty(valueInFile))
                        {
                            parseSuccess = false;
                            logIt(string.Format("Verify unchanged setting {0} fail", key));

                            break;
                        }
                        if (0 != string.Compare(valueInFile, settingDict[key]))
                        {
                            parseSuccess = false;
                            logIt(string.Format("Verify unchanged setting {0}={1} fail,read from config is {2}", key, settingDict[key], valueInFile));

                            break;
                        }

                    }
                }
                else
                {
                    // With no local identifiers there is nothing to verify, and that counts as
                    // failure.
                    logIt("Verify unchanged setting is null");
                    parseSuccess = false;
                }
            }
            catch (Exception ex)
            {
                parseSuccess = false;
                logIt("Parse Json exception " + ex.ToString());
            }
            return parseSuccess;
        }
        private static bool GetWSId(string macaddr, string homePath)
        {
            string sessionString = string.Empty;
            string response = string.Empty;
            bool sucess = false;
            try
            {
                // Sends only the MAC, as {"client":{"macaddr":...}}, to the check-in path on
                // adminconsoleserver.
                JObject jsonObject = new JObject(
                  new JProperty("client",
                  new JObject(
                  new JProperty("macaddr", macaddr)
                  )));
                sessionString = jsonObject.ToString();
                response = WebRequestStartPostString(adminconsoleserver, sessionString, "api/workstationcheckin/");
                // Returns true only when a non-empty reply was parsed and both values were
                // written. A missing wsid or wsgroupid is stored as an empty string, and any
                // exception yields false.
                if (!string.IsNullOrEmpty(response))
                {
                    string settingPath = Path.Combine(homePath, "workstationInfo.ini");
                    IniFile settingFile = new IniFile(settingPath);
                    JObject jsonOject = (JObject)JsonConvert.DeserializeObject(response);
                    logIt(String.Format("Json string: {0}", jsonOject));
                    string wsid = String.Empty;
                    if (jsonOject["wsid"] != null)
                    {
                        wsid = (string)jsonOject["wsid"];
                    }
                    string wsgroupid = String.Empty;
                    if (jsonOject["wsgroupid"] != null)
                    {
                        wsgroupid = (string)jsonOject["wsgroupid"];
                    }
                    settingFile.WriteValue("workstationInfo", "wsid", wsid);
                    settingFile.WriteValue("workstationInfo", "wsgroupid", wsgroupid);
                    sucess = true;
                }
            }
            catch (Exception ex)
            {
                
            }
            return sucess;
        }

        /// <summary>
        /// {"client":{"company":<companyId>, "solutionid":<solutionId>,"productid":<productId>, "site":"<siteId>, "pcname":"<pcname>", "macaddr":"<pcMAC>", "extrainfo":{"ip":"<ipaddr>", "remote_addr":"<ipaddr>", "product":"<productName>"}}, "sync":{"status":{}}, "protocol": "3.0"}
        /// </summary>
        private static String Create_Client_Json(string solutionId, string productId, string comanyId, string site, string pcname, string macaddr, string productName, string ip, string seriId, string remoteIP)
        {
            // The serial id is sent twice, as client._id and as extrainfo._id. On any exception
            // the method logs it and returns null.
            try

            {
                JObject jsonObject = new JObject(
                    new JProperty("client",
                                  new JObject(
                                      new JProperty("company", comanyId),
                                      new JProperty("solutionid", solutionId),
                                      new JProperty("productid", productId),
                                      new JProperty("site", site),
                                      new JProperty("_id", seriId),
                                      new JProperty("pcname", pcname),
                                      new JProperty("macaddr", macaddr),
                                      new JProperty("extrainfo",
                                                    new JObject(
                                                        new JProperty("ip", ip),
                                                        new JProperty("product", productName),
                                                        new JProperty("_id", seriId),
                                                        new JProperty("remote_addr", remoteIP)
                                                        )
                                          )
                                  )),
                    new JProperty("sync",
                                  new JObject(
                                      new JProperty("status", new JObject())
                                      )),
                    new JProperty("protocol", "3.0")
                    );

                return jsonObject.ToString();
            }

            catch (Exception ex)
            {
                logIt("Create_Client_Json exception " + ex.ToString());
                return null;
            }

        }
        public static string LocalIPAddress()
        {
            IPHostEntry host;
           
            string localIP = "";
            try
            {
                // Takes the first IPv4 address in this host's own DNS entry and skips IPv6
                // entries. The result is an empty string when there is none or the lookup fails.
                host = Dns.GetHostEntry(Dns.GetHostName());

                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        localIP = ip.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logIt(" Get local ip exception " + ex.ToString());
            }
            logIt("Get PC localIp is: " + localIP);
            return localIP;
        }
        /// <summary>
        /// no use
        /// </summary>
        private static string GetMacAddress()
        {
            // Returns the physical address of the first Ethernet-type interface as hex digits
            // without separators, or an empty string when no such interface exists.
            string macAddresses = string.Empty;
            try
            {
               
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        macAddresses += nic.GetPhysicalAddress().ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logIt("Get macaddress exception " + ex.ToString());
            }
            logIt("Get PC Local MacAddress is: " + macAddresses);
            return macAddresses;
        }
        private static string GetMacAddressFromfile()
        {
            // Prefers the MAC cached in tetherwing.ini under [pcinfo] macaddr. When that is empty,
            // it runs the helper executable and reads the same key again, so a value appears only
            // if that run stored one.
            string macAddresses = string.Empty;
            try
            {
                string envHomePath = System.Environment.GetEnvironmentVariable("APSTHOME");
                string settingPath = Path.Combine(envHomePath, "tetherwing.ini");
                if (System.IO.File.Exists(settingPath))
                {
                    IniFile iniFile = new IniFile(settingPath);
                    macAddresses = iniFile.GetString("pcinfo", "macaddr", "");
                }
                if (string.IsNullOrEmpty(macAddresses))
                {
                    getmacfromexe();
                    IniFile iniFile = new IniFile(settingPath);
                    macAddresses = iniFile.GetString("pcinfo", "macaddr", "");
                }
            }
            catch (Exception ex)
            {
                logIt("Get GetMacAddressFromfile exception " + ex.ToString());
            }
            logIt("Get PC Local MacAddress is: " + macAddresses);
            return macAddresses;
        }
        private static int getmacfromexe()
        {
            // Returns the helper's exit code, or -1 when the helper is missing or cannot be
            // started. WaitForExit has no timeout, so this blocks until the helper ends.
            int result = -1;
            
            try
            {
               
               
                string envHomePath = System.Environment.GetEnvironmentVariable("APSTHOME");
                
                string twReportPath = System.IO.Path.Combine(envHomePath, "twReport.exe");
                if (File.Exists(twReportPath))
                {
                    Process twReportProc = new Process();
                    twReportProc.StartInfo.FileName = twReportPath;
                    twReportProc.StartInfo.CreateNoWindow = true;
                    twReportProc.StartInfo.Arguments = "-getmac";
                    twReportProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    twReportProc.Start();
                    twReportProc.WaitForExit();
                    result = twReportProc.ExitCode;
                }


                
            }
           
            catch (Exception ex)
            {
            }


            return result;
        }
       
        private static string GetremoteIP()
        {
            string remoteIP = string.Empty;
            try
            {
                // Default echo endpoint, used unless echoserver is set in config.ini.
                string serverString = "https://srv1.echo-service.example/echosrv/echo/";
                if (!string.IsNullOrEmpty(echoserver))
                {
                    serverString = echoserver;
                }
                // The echo reply is expected as {"request":{"remote_addr":...}}. A failed request,
                // an empty body or another shape leaves the result empty.
                string resultString = WebRequestStartGet(serverString,"");
                if (resultString != null)
                {
                    JObject jObject = (JObject)JsonConvert.DeserializeObject(resultString);

                    remoteIP = (string)jObject["request"]["remote_addr"];
                }
            }
            catch (Exception ex)
            {
            }
            return remoteIP;
        }
        /// <summary>
        /// use httpWebRequest to get remote ip address string;
        /// </summary>
        public static string WebRequestStartGet(String url, string api)
        {
            try
            {
                String responsetext = string.Empty;
                // With an empty api, the combined Uri is the base address itself.
                Uri fulluri = new Uri(new Uri(url), api);
                WebRequest request = WebRequest.Create(fulluri);

                // Ten-second timeout. Any failure, including a timeout, returns null rather than
                // throwing.
                request.Timeout = 10000;
                request.Method = "GET";

                ServicePointManager.Expect100Continue = false;
                
                Encoding enc = Encoding.GetEncoding("UTF-8");
                using (WebResponse response = request.GetResponse())
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), enc))
                    {
                        responsetext = sr.ReadToEnd();
                    }


                }
                return responsetext;

            }

            catch (Exception ex)
            {
                return null;
            }
        }
        private static string getcpuid()
        {
            // Reads processorID from the first Win32_Processor instance through WMI. There is no
            // exception handling here, so a null property value throws to the caller.
            string cpuInfo = string.Empty;
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                cpuInfo = mo.Properties["processorID"].Value.ToString();
                break;
            }
            return cpuInfo;
        }
        /// <summary>
        /// use httpWebRequest to send client info to webserivce
        /// </summary>
        private static string WebRequestStartPostString(String url, String postdata, string api)
        {
            try
            {
                // These ServicePointManager settings are process-wide, so after the first HTTPS
                // post they also apply to later requests in this run: only TLS 1.2 is offered, and
                // a certificate is accepted only when there are no policy errors.
                if (url.ToLower().StartsWith("https"))
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                }
            
                String responsetext = string.Empty;
                Uri fulluri = new Uri(new Uri(url), api);
                WebRequest request = WebRequest.Create(fulluri);
                request.Timeout = 10000;

                request.Method = "POST";

                ServicePointManager.Expect100Continue = false;
                // ASCII encoding turns every non-ASCII character into '?'. ContentLength is the
                // resulting byte count.
                Byte[] postArray = Encoding.ASCII.GetBytes(postdata);

                request.ContentLength = postArray.Length;
                System.IO.Stream stream = request.GetRequestStream();
                stream.Write(postArray, 0, postArray.Length);
                stream.Close();

                string str = string.Empty;
                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();
                using (System.IO.StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                {
                    str = sr.ReadToEnd();
                    sr.Close();
                }
                // An empty body is reported as null, the same as a failure, so callers only need
                // to check for null or empty.
                if (string.IsNullOrEmpty(str))
                    return null;
                return str;

            }
           
            catch (Exception ex)
            {
                logIt("WebRequestStartPostString exception " + ex.ToString());
                return null;
            }
        }
        // get current exe version
       private static string getVersionAndTime(string str)
       {
           // Produces text such as "start on <date> <time> version is: <assembly version>". The
           // date is written year/month/day and the time in 24-hour form.
           string versionAndTime = string.Empty;
           string HCSVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
           DateTime now = DateTime.Now;
           versionAndTime = string.Format("{0} on {1} version is: {2}", str, now.ToString("yyyy/MM/dd  HH:mm:ss"), HCSVersion);
           return versionAndTime;
       }
        //io redirect to HydraCompany.txt
       public static void redirectLog()
       {
           // The log is appended to HydraCompany.txt in APSTHOME, but it is deleted first when it
           // exceeds 50 * 1024 * 1024 = 52,428,800 bytes. Any failure leaves Trace without the
           // file listener, and logging then goes only to the default listeners.
           try
           {

               string homePath = System.Environment.GetEnvironmentVariable("APSTHOME");
               string logPath = Path.Combine(homePath, "HydraCompany.txt");

               if (File.Exists(logPath))
               {
                   FileInfo file = new FileInfo(logPath);
                   long filesize = file.Length;
                   if (filesize > 50 * 1024 * 1024)
                   {

                       File.Delete(logPath);

                   }
               }
               // The writer is not set to AutoFlush, so lines can stay buffered until logFileClose
               // flushes them.
               StreamWriter sw = new StreamWriter(logPath, true);
               logfile = new TextWriterTraceListener(sw);
               Trace.Listeners.Add(logfile);


           }
           catch (Exception ex)
           {

           }

       }
       private static void logFileClose(string strTemp)
       {
           // Writes the closing marker and a separator line, then flushes and closes the file
           // listener. This is the last step before Main exits the process.
           logIt(getVersionAndTime(strTemp));
           logIt("***********************************************************************************************\n");
           if (logfile != null)
           {
               logfile.Flush();
               logfile.Close();
           }
       }
       
    }

}
