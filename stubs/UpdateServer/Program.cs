/*
 * Stand-in for the update server that the library's placeholder host names (updates.example). It
 * serves latest.cfg under the path of UpdateCheckViewModel's updateURL and stores each crash report
 * that Logger.SendLogToServer posts as a file in the reports folder. Point the placeholder host at
 * this machine in the hosts file. The update check comes over HTTPS, on the port given as the
 * second argument (443 if none is given), and crash reports over HTTP, on the first (80).
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UpdateServer
{
    class Program
    {
        const string updatePath = "/immersed_files/latest.cfg";
        const string crashReportPath = "/immersed_files/crashreport";

        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "80";
            string httpsPort = args.Length > 1 ? args[1] : "443";
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string reports = Path.Combine(folder, "reports");
            Directory.CreateDirectory(reports);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/immersed_files/");
            listener.Prefixes.Add("https://+:" + httpsPort + "/immersed_files/");
            listener.Start();
            Console.WriteLine("Serving {0} and {1} on ports {2} and {3}", updatePath, crashReportPath, port, httpsPort);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                byte[] answer;
                if (request.HttpMethod == "GET" && request.Url.AbsolutePath == updatePath)
                {
                    answer = File.ReadAllBytes(Path.Combine(folder, "latest.cfg"));
                }
                else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == crashReportPath)
                {
                    string report = new StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd();
                    string file = Path.Combine(reports, "crash-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".log");
                    File.WriteAllText(file, report);
                    Console.WriteLine("Stored crash report {0}", file);
                    answer = Encoding.UTF8.GetBytes("Stored");
                }
                else
                {
                    context.Response.StatusCode = 404;
                    answer = Encoding.UTF8.GetBytes("Not found");
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }
    }
}
