// Stand-in for the Selenium RC server: it drives no browser and fetches nothing, it answers
// each command from what it was sent, keeping a start URL, a location and typed text per session.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Selenium.Server
{
    public class SeleniumServer
    {
        private class Session
        {
            public Uri StartUrl;
            public string Location;
            public Dictionary<string, string> Values = new Dictionary<string, string>();
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        public SeleniumServer(int port)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4444;
            SeleniumServer server = new SeleniumServer(port);
            server.Start();
            Console.WriteLine("Selenium RC stand-in listening on localhost:" + port + "; Ctrl+C stops it");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            NameValueCollection fields = HttpUtility.ParseQueryString(context.Request.Url.Query);
            using (StreamReader body = new StreamReader(context.Request.InputStream))
            {
                fields.Add(HttpUtility.ParseQueryString(body.ReadToEnd()));
            }
            string reply;
            lock (sessions)
            {
                reply = Execute(fields["cmd"], fields["1"], fields["2"], fields["sessionId"]);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Execute(string cmd, string arg1, string arg2, string sessionId)
        {
            if (cmd == "getNewBrowserSession")
            {
                string id = Guid.NewGuid().ToString("N");
                sessions[id] = new Session { StartUrl = new Uri(arg2) };
                return "OK," + id;
            }
            Session session;
            if (sessionId == null || !sessions.TryGetValue(sessionId, out session))
            {
                return "ERROR Server Exception: sessionId " + sessionId + " doesn't exist";
            }
            switch (cmd)
            {
                case "testComplete":
                    sessions.Remove(sessionId);
                    return "OK";
                case "open":
                    session.Location = new Uri(session.StartUrl, arg1).ToString();
                    return "OK";
                case "getLocation":
                    return "OK," + session.Location;
                case "type":
                    session.Values[arg1] = arg2;
                    return "OK";
                case "getValue":
                    string value;
                    // getValue here knows only values set by type in this session; the RC server
                    // reads the element's current value from the page in the browser.
                    return session.Values.TryGetValue(arg1, out value) ? "OK," + value : "ERROR: Element " + arg1 + " not found";
                // click answers OK without looking for the element, unlike the RC server, which
                // clicks it in the browser and answers with an error when the locator finds
                // nothing.
                case "click":
                    return "OK";
                default:
                    return "ERROR: Unknown command: '" + cmd + "'";
            }
        }
    }
}
