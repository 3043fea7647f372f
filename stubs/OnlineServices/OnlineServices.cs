// Stand-in web server for the online services the program calls, which can't be reached here:
// the two flight trackers (under /flights/, /track/ and /api/, with /version.html) and the map
// images (Mapbox Static Images API). It listens on 127.0.0.1 only and keeps everything in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace OnlineServices
{
    public sealed class User
    {
        public string Password;
        public string Email;
    }

    public sealed class Event
    {
        public string Hash;
        public string Name;
        public bool Private;
    }

    public sealed class Flight
    {
        public string Id;
        public string Service;
        public NameValueCollection Start;
        public readonly List<NameValueCollection> Points = new List<NameValueCollection>();
        public string State;
        public bool Stopped;
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
    }

    public sealed class OnlineServices : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string version;
        private readonly object sync = new object();
        private int nextId = 1000;

        public Dictionary<string, User> Users { get; } = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        public List<Event> Events { get; } = new List<Event>();
        public List<string> Teams { get; } = new List<string>();
        public List<Flight> Flights { get; } = new List<Flight>();

        public OnlineServices(int port, string version)
        {
            this.version = version;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// Arguments: the port, then the version that version.html publishes.
        /// </summary>
        public static void Main(string[] args)
        {
            using (var services = new OnlineServices(int.Parse(args[0]), args.Length > 1 ? args[1] : "1.0.0.0"))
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

        public void Stop() => listener.Stop();

        public void Dispose() => listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var path = request.Url.AbsolutePath;
                if (path.Contains("/static/"))
                {
                    Map(request, response);
                    return;
                }

                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var form = (request.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded") ? Form(body.ToArray()) : new NameValueCollection();
                string answer;
                lock (sync)
                    answer = path.StartsWith("/api/") ? Api(path.Substring(5), form)
                        : Tracker(path.Substring(path.LastIndexOf('/') + 1), request.QueryString, form, request.ContentType, body.ToArray());
                if (answer == null)
                    Send(response, 404, "text/plain", "Not Found");
                else
                    Send(response, 200, path.StartsWith("/api/") ? "application/json" : "text/html", answer);
            }
            catch (Exception ex)
            {
                Send(response, 500, "text/plain", ex.Message);
            }
        }

        /// <summary>
        /// The first tracker's pages: tab-separated lists ending with EOF, and tagged answers. The
        /// pages that take a password read their fields from a posted form only.
        /// </summary>
        private string Tracker(string page, NameValueCollection query, NameValueCollection form, string contentType, byte[] body)
        {
            var flight = Flights.FirstOrDefault(f => f.Service == "tracker" && f.Id == query["id"]);
            switch (page)
            {
                case "version.html":
                    return version;
                case "DataEventList.php":
                    return string.Concat(Events.Where(e => !e.Private).Select(e => $"{e.Hash}\t{e.Name}\n")) + "EOF";
                case "DataTeamList.php":
                    return string.Concat(Teams.Select((t, i) => $"{i + 1}\t{t}\n")) + "EOF";
                case "DataUserAdd.php":
                    if (string.IsNullOrWhiteSpace(form["user"]) || string.IsNullOrWhiteSpace(form["pass"]) || Users.ContainsKey(form["user"]))
                        return "<fail>Username is not available</fail>";
                    Users[form["user"]] = new User { Password = form["pass"], Email = form["email"] };
                    return "<ok>User created</ok>";
                case "DataEventCreate.php":
                    if (!LoggedIn(form))
                        return "<loginfail>";
                    if (string.IsNullOrWhiteSpace(form["name"]) || Events.Any(e => e.Name == form["name"]))
                        return "<loginok><eventfail>";
                    var created = new Event { Hash = Guid.NewGuid().ToString("N").Substring(0, 16), Name = form["name"], Private = form["private"] == "1" };
                    Events.Add(created);
                    return $"<loginok><eventok><eventurl>http://127.0.0.1/flights/ShowEvent.php?event={created.Hash}</eventurl><eventhash>{created.Hash}</eventhash>";
                case "DataValidateAll.php":
                    return (LoggedIn(form) ? "<loginok>" : "<loginfail>") + (Events.Any(e => e.Hash == form["event"]) ? "<eventok>" : string.Empty)
                        + ((form["version"] ?? string.Empty).StartsWith("v.") ? "<clientok>" : string.Empty);
                case "DataFlightStart.php":
                    if (!LoggedIn(form) || !Events.Any(e => e.Hash == form["event"] && e.Name == form["t1"]) || string.IsNullOrWhiteSpace(form["t2"]))
                        return "<fail>Flight refused</fail>";
                    if (!Teams.Contains(form["t2"]))
                        Teams.Add(form["t2"]);
                    return $"<ok>{NewFlight("tracker", form).Id}</ok>";
                case "DataFlightTrack.php":
                case "PositionUpdate.php":
                    if (flight == null || flight.Stopped)
                        return string.Empty;
                    flight.Points.Add(query);
                    return "<ok>";
                case "DataFlightStop.php":
                    if (flight == null || flight.Stopped)
                        return "<fail>Unknown flight</fail>";
                    flight.Stopped = true;
                    flight.State = query["state"];
                    return "<ok>";
                case "DataUpload.php":
                    if (flight == null)
                        return "<fail>Unknown flight</fail>";
                    flight.Uploads[query["type"]] = FilePart(contentType, body);
                    return "<ok>";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The second tracker's API: JSON with status, msg and, at the start, the flight id.
        /// </summary>
        private string Api(string call, NameValueCollection form)
        {
            var flight = Flights.FirstOrDefault(f => f.Service == "api" && f.Id == form["fid"] && !f.Stopped);
            switch (call)
            {
                case "tracking_start":
                    if (new[] { "n", "t", "e", "lo", "la" }.Any(k => string.IsNullOrWhiteSpace(form[k])))
                        return Json("Error", "Missing flight details");
                    return Json("Success", "Flight started", NewFlight("api", form).Id);
                case "submit_tracking":
                    if (flight == null)
                        return Json("Error", "Unknown flight");
                    flight.Points.Add(form);
                    return Json("Success", "Point added");
                case "tracking_stop":
                    if (flight == null)
                        return Json("Error", "Unknown flight");
                    flight.Stopped = true;
                    return Json("Success", "Flight stopped");
                default:
                    return null;
            }
        }

        private bool LoggedIn(NameValueCollection form) =>
            form["user"] != null && Users.TryGetValue(form["user"], out var user) && user.Password == form["pass"];

        private Flight NewFlight(string service, NameValueCollection start)
        {
            var flight = new Flight { Id = (nextId++).ToString(), Service = service, Start = start };
            Flights.Add(flight);
            return flight;
        }

        private static string Json(string status, string msg, string fid = null) =>
            $"{{\"status\":\"{status}\",\"msg\":\"{msg}\"" + (fid == null ? "}" : $",\"fid\":\"{fid}\"}}");

        private static NameValueCollection Form(byte[] body)
        {
            var form = new NameValueCollection();
            foreach (var pair in Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : string.Empty;
            }
            return form;
        }

        /// <summary>
        /// The content of the one file part of a multipart/form-data body.
        /// </summary>
        private static byte[] FilePart(string contentType, byte[] body)
        {
            var boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9);
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            // The part's headers end with a blank line, written with the sender's own line ends.
            var headers = text.IndexOf(boundary);
            var crlf = text.IndexOf("\r\n\r\n", headers);
            var lf = text.IndexOf("\n\n", headers);
            var start = crlf >= 0 && (lf < 0 || crlf < lf) ? crlf + 4 : lf + 2;
            var end = text.IndexOf("\r\n" + boundary, start);
            return body.Skip(start).Take(end - start).ToArray();
        }

        /// <summary>
        /// A blank map of the asked size: the path ends in {width}x{height}.
        /// </summary>
        private static void Map(HttpListenerRequest request, HttpListenerResponse response)
        {
            // Mapbox also answers 401 with this body when the token is missing, but this stub then
            // accepts any non-empty access_token, where Mapbox also refuses a token it does not
            // recognise.
            if (string.IsNullOrEmpty(request.QueryString["access_token"]))
            {
                Send(response, 401, "application/json", "{\"message\":\"Not Authorized - No Token\"}");
                return;
            }
            // A retina suffix is split off and ignored: for a path ending 600x400@2x this stub
            // draws 600 by 400 pixels, where Mapbox returns 1200 by 800.
            var size = request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.LastIndexOf('/') + 1).Split('x', '@');
            using (var map = new Bitmap(int.Parse(size[0]), int.Parse(size[1])))
            using (var stream = new MemoryStream())
            {
                // Mapbox renders the requested style, centre, zoom and overlays; this stub ignores
                // all of them and fills the whole image with one flat colour.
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
