// Stand-in payment service for local runs and tests (not the real one): answers every order as unpaid.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServerStub
{
    /// <summary>
    /// HTTP on 127.0.0.1:port, any path: takes XPayHelper's order form (transdata JSON, sign,
    /// signtype) and replies with an OrderReturnModel whose resultCode is never "20000".
    /// </summary>
    internal sealed class PayService
    {
        public const string UnpaidCode = "40000";
        private readonly HttpListener listener = new HttpListener();

        public PayService(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Run) { IsBackground = true, Name = "payment stand-in" }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Run()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                string order = null;
                foreach (var pair in body.Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq <= 0 || WebUtility.UrlDecode(pair.Substring(0, eq)) != "transdata") continue;
                    try
                    {
                        JsonElement id;
                        if (JsonDocument.Parse(WebUtility.UrlDecode(pair.Substring(eq + 1))).RootElement.TryGetProperty("cporderid", out id)) order = id.GetString();
                    }
                    catch (Exception) { }
                }
                var msg = order != null ? "order " + order + " is not paid (payment stand-in)" : "no order in the request (payment stand-in)";
                StandInServer.Log("payment {0} {1}: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, msg);
                var reply = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
                {
                    sign = "",
                    resultCode = UnpaidCode,
                    info = new { payurl = "", nonceStr = "" },
                    msg,
                    signtype = "MD5",
                }));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
