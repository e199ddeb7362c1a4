// Stand-in for the calendar web services that the calendar timelines call: a small web server
// on the loopback address that answers their routes from a JSON data file, with no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CalendarWeb
{
    public partial class CalendarWebService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly JObject data;

        /// <summary>Serves the data on http://127.0.0.1:PORT/ until disposed.</summary>
        public CalendarWebService(int port, JObject data)
        {
            this.data = data;
            BaseAddress = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            Task.Run(Serve);
        }

        public string BaseAddress { get; }

        /// <summary>The routes: each answers a request it knows (status and JSON body), else null.</summary>
        IEnumerable<Func<HttpListenerRequest, (int Status, JToken Body)?>> Routes => new Func<HttpListenerRequest, (int, JToken)?>[]
        {
            Office365CalendarView,
            Google,
        };

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                var (status, body) = Routes.Select(route => route(context.Request)).FirstOrDefault(answer => answer != null)
                                     ?? (404, new JObject { ["error"] = "no such route: " + context.Request.Url.AbsolutePath });
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
