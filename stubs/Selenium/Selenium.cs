// Replacement for the Selenium RC .NET client: only the members the engine calls, speaking the RC wire protocol.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Selenium
{
    /// <summary>
    /// A reply from the Selenium RC server that does not start with OK
    /// </summary>
    public class SeleniumException : Exception
    {
        public SeleniumException(string message)
            : base(message)
        { }
    }

    public interface ICommandProcessor
    {
        string DoCommand(string command, string[] args);
        void Start();
        void Stop();
    }

    /// <summary>
    /// Sends commands to the Selenium RC server as HTTP POSTs to /selenium-server/driver/
    /// </summary>
    public class HttpCommandProcessor : ICommandProcessor
    {
        private readonly string url;
        private readonly string browserString;
        private readonly string browserURL;
        private string sessionId;

        public HttpCommandProcessor(string serverHost, int serverPort, string browserString, string browserURL)
        {
            this.url = "http://" + serverHost + ":" + serverPort + "/selenium-server/driver/";
            this.browserString = browserString;
            this.browserURL = browserURL;
        }

        public string DoCommand(string command, string[] args)
        {
            NameValueCollection form = new NameValueCollection();
            form["cmd"] = command;
            for (int i = 0; i < args.Length; i++)
            {
                form[(i + 1).ToString()] = args[i];
            }
            if (sessionId != null)
            {
                form["sessionId"] = sessionId;
            }
            using (WebClient client = new WebClient())
            {
                string reply = Encoding.UTF8.GetString(client.UploadValues(url, form));
                if (!reply.StartsWith("OK"))
                {
                    throw new SeleniumException(reply);
                }
                return reply;
            }
        }

        public void Start()
        {
            sessionId = DoCommand("getNewBrowserSession", new string[] { browserString, browserURL }).Substring(3);
        }

        public void Stop()
        {
            DoCommand("testComplete", new string[0]);
            sessionId = null;
        }
    }

    /// <summary>
    /// This stub offers only Start, Stop and Processor; the Selenium RC client's DefaultSelenium
    /// also has one method per Selenium command, such as Open, Type and Click.
    /// </summary>
    public class DefaultSelenium
    {
        public DefaultSelenium(string serverHost, int serverPort, string browserString, string browserURL)
            : this(new HttpCommandProcessor(serverHost, serverPort, browserString, browserURL))
        { }

        public DefaultSelenium(ICommandProcessor processor)
        {
            Processor = processor;
        }

        public ICommandProcessor Processor { get; private set; }

        public void Start()
        {
            Processor.Start();
        }

        public void Stop()
        {
            Processor.Stop();
        }
    }
}
