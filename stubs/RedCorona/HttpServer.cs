// Stand-in for RedCorona.Net's HTTP server, written for this project with only what MyHandler
// and the main window use. It serves on 127.0.0.1 through System.Net.HttpListener and hands
// each request to the handlers in turn until one answers it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;

namespace RedCorona.Net
{
    public class Server
    {
        public readonly HttpListener Listener = new HttpListener();

        public Server(int port)
        {
            Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }
    }

    public class HttpRequest
    {
        // The request's address without its query, e.g. http://127.0.0.1:8081/getqrstring
        public string Url;
        // The query's values; a name that is not there gives null.
        public NameValueCollection Query;
    }

    public class HttpResponse
    {
        public string Content = "";
    }

    public abstract class SubstitutingFileReader
    {
        public virtual bool Process(HttpServer server, HttpRequest request, HttpResponse response)
        {
            return false;
        }
    }

    public class HttpServer
    {
        public readonly List<SubstitutingFileReader> Handlers = new List<SubstitutingFileReader>();
        private readonly Server server;

        public HttpServer(Server server)
        {
            this.server = server;
            server.Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (server.Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = server.Listener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Uri url = context.Request.Url;
            var request = new HttpRequest { Url = url.Scheme + "://" + url.Authority + url.AbsolutePath, Query = context.Request.QueryString };
            var response = new HttpResponse();
            bool answered = false;
            foreach (SubstitutingFileReader handler in Handlers.ToArray())
            {
                if (handler.Process(this, request, response))
                {
                    answered = true;
                    break;
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(response.Content ?? "");
            context.Response.StatusCode = answered ? 200 : 404;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Stop()
        {
            server.Listener.Stop();
        }
    }
}
