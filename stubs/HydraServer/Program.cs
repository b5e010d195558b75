// Stand-in for the company's servers, which can't be had here. On http://127.0.0.1:<port>/ it plays
// the admin console (POST api/workstationcheckin/), the company web service (POST update/) and the
// echo service (GET echosrv/echo/), with the companies' settings taken from a data file.
// Usage: mono HydraServer.exe <port> <data.json>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace HydraServer
{
    class Program
    {
        private static Dictionary<string, string> wsidDict = new Dictionary<string, string>();

        private static void Main(string[] args)
        {
            JObject data = JObject.Parse(File.ReadAllText(args[1], Encoding.UTF8));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("HydraServer listening on http://127.0.0.1:{0}/", args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string answer = String.Empty;
                int status = 200;
                try
                {
                    if (path == "/echosrv/echo/")
                    {
                        answer = new JObject(new JProperty("request", new JObject(
                            new JProperty("remote_addr", context.Request.RemoteEndPoint.Address.ToString())))).ToString();
                    }
                    else
                    {
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        JObject client = (JObject)JObject.Parse(body)["client"];
                        if (path == "/api/workstationcheckin/")
                        {
                            string macaddr = (string)client["macaddr"];
                            if (!wsidDict.ContainsKey(macaddr))
                            {
                                wsidDict[macaddr] = (wsidDict.Count + 1).ToString();
                            }
                            answer = new JObject(new JProperty("wsid", wsidDict[macaddr]), new JProperty("wsgroupid", data["wsgroupid"])).ToString();
                        }
                        else if (path == "/update/" && data["companies"][(string)client["company"]] != null)
                        {
                            JToken extrainfo = client["extrainfo"];
                            Console.WriteLine("report: company={0} site={1} pcname={2} macaddr={3} ip={4} remote_addr={5}",
                                client["company"], client["site"], client["pcname"], client["macaddr"], extrainfo["ip"], extrainfo["remote_addr"]);
                            answer = new JObject(new JProperty("settings", data["companies"][(string)client["company"]])).ToString();
                        }
                        else
                        {
                            status = 404;
                        }
                    }
                }
                catch (Exception ex)
                {
                    status = 400;
                    answer = ex.Message;
                }
                Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, path, status);
                byte[] answerBytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answerBytes, 0, answerBytes.Length);
                context.Response.Close();
            }
        }
    }
}
