// Part of the printer stand-in: a small embedded web server (EWS) on HTTP, as a device serves its status page.
// GET / (or /index.html) answers a page with the device's name, model, serial number, firmware and console text
// read from its current values; any other path gets 404, and a POST echoes its body back.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Printer
{
    public static class WebPage
    {
        public static void Serve(IPAddress address, int port, MibData data)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
            Console.WriteLine("web page on http://" + address + ":" + port + "/");
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context, data));
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context, MibData data)
        {
            var response = context.Response;
            string body;
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "POST")
            {
                body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            }
            else if (path == "/" || path == "/index.html")
            {
                body = "<html><head><title>" + Value(data, "1.3.6.1.2.1.1.5.0") + "</title></head><body><h1>"
                    + Value(data, "1.3.6.1.2.1.43.5.1.1.16.1") + "</h1><p>Serial number: " + Value(data, "1.3.6.1.2.1.43.5.1.1.17.1")
                    + "</p><p>Firmware: " + Value(data, Firmware.FirmwareOid) + "</p><p>Status: " + Value(data, "1.3.6.1.2.1.43.16.5.1.2.1.1")
                    + "</p></body></html>";
                response.ContentType = "text/html; charset=utf-8";
            }
            else
            {
                response.StatusCode = 404;
                body = "Not found";
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static string Value(MibData data, string oid)
        {
            var variable = data.Get(oid);
            var text = variable as NetToolWorks.Snmp.SnmpOctetStringVariable;
            return text == null ? string.Empty : WebUtility.HtmlEncode(Encoding.UTF8.GetString(text.ValueByteArray));
        }
    }
}
