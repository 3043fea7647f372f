// Stand-in web server for the online services the program calls, which can't be reached here:
// the map images (Mapbox Static Images API). It listens on 127.0.0.1 only and keeps everything
// in memory.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace OnlineServices
{
    public sealed class OnlineServices : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public OnlineServices(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public static void Main(string[] args)
        {
            using (var services = new OnlineServices(int.Parse(args[0])))
            {
                services.Start();
                Console.WriteLine($"Listening on http://127.0.0.1:{args[0]}/, press Enter to stop");
                Console.ReadLine();
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose() => listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var path = request.Url.AbsolutePath;
                if (path.Contains("/static/"))
                    Map(request, response);
                else
                    Send(response, 404, "text/plain", "Not Found");
            }
            catch (Exception ex)
            {
                Send(response, 500, "text/plain", ex.Message);
            }
        }

        /// <summary>
        /// A blank map of the asked size: the path ends in {width}x{height}.
        /// </summary>
        private static void Map(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (string.IsNullOrEmpty(request.QueryString["access_token"]))
            {
                Send(response, 401, "application/json", "{\"message\":\"Not Authorized - No Token\"}");
                return;
            }
            var size = request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.LastIndexOf('/') + 1).Split('x', '@');
            using (var map = new Bitmap(int.Parse(size[0]), int.Parse(size[1])))
            using (var stream = new MemoryStream())
            {
                using (var gfx = Graphics.FromImage(map))
                    gfx.Clear(Color.FromArgb(0xE8, 0xEF, 0xE4));
                map.Save(stream, ImageFormat.Png);
                Send(response, 200, "image/png", stream.ToArray());
            }
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string body) =>
            Send(response, status, contentType, Encoding.UTF8.GetBytes(body));

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
