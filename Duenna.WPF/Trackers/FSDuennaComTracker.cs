/*
 * Reports a simulator flight to a remote tracking web service over HTTP. It registers the flight,
 * streams position reports while it runs, closes it with a final state and uploads the finished
 * text and image logs. StartTrackingAsync posts the credentials, event, team and start location,
 * and keeps the identifier returned between <ok> tags in Flight_ID. SendTrackingPointAsync, called
 * repeatedly, may then send a frequent live position and a slower periodic track point, and
 * StopTrackingAsync sends a last point and a stop request. These three share the syncObject busy
 * flag, the trackingStarted flag and the error count, so a start must succeed before any points or
 * the stop are sent. Other members fetch the event and team lists, create events and users, check
 * settings, and stamp tracking details into the text and image reports.
 */
using EW.Duenna;
using EW.Duenna.Enums;
using EW.Duenna.Interfaces;
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Duenna.WPF.Trackers
{
    public class FSDuennaComTracker : ITracker
    {
        #region - Constants -

        /// <summary>
        /// Base address for every endpoint except the live position one. It comes from the
        /// TrackerUrl app setting and falls back to the built-in default when the key is absent.
        /// Endpoint file names are appended directly, so the value must end with a slash.
        /// </summary>
        private static readonly string SERVER_URL = ConfigurationManager.AppSettings["TrackerUrl"] ?? "http://tracker.example/flights/";

        /// <summary>
        /// Minimum milliseconds between live position sends in RealTimePosition, so at most one
        /// every 4.5 seconds.
        /// </summary>
        private const int REALTIMEPOSITION_INTERVAL = 4500;
        /// <summary>
        /// Minimum seconds between periodic track points in SendTrackingPointAsync. It is compared
        /// against TotalSeconds, so 120 means two minutes.
        /// </summary>
        private const int TRACKING_INTERVAL = 120;

        #endregion

        #region - Private Properties -

        /// <summary>
        /// UTC time of the last live position send. Its default value is DateTime.MinValue, so the
        /// first call always passes the interval check.
        /// </summary>
        private DateTime realtimeposition;
        /// <summary>
        /// UTC time of the last track point. StopTrackingAsync backdates it to force one more point
        /// through the throttle.
        /// </summary>
        private DateTime trackingtime;
        /// <summary>
        /// Sequence number sent as the "c" parameter. It is incremented before each track point, so
        /// the first point sends 1. StartTrackingAsync does not reset it.
        /// </summary>
        private int positionCounter;

        /// <summary>
        /// Busy flag for network sends: 0 when idle, 1 while a request runs. Callers claim it with
        /// Interlocked.CompareExchange, and finally blocks set it back to 0.
        /// </summary>
        private int syncObject;
        /// <summary>
        /// Set only after a successful start. StopTrackingAsync clears it, and so does the 25th
        /// consecutive send failure.
        /// </summary>
        private bool trackingStarted;
        /// <summary>
        /// Consecutive failures of SendTrackingPointAsync. It is reset by a successful track point
        /// and by StartTrackingAsync.
        /// </summary>
        private int numErrors;

        #endregion

        #region - Public Properties -

        public string Username { get; set; }
        public string Password { get; set; }
        public string EventName { get; set; }
        public string TeamName { get; set; }
        public string EventHash { get; set; }
        public bool TrackingEnabled { get; set; }
        public Version DuennaVersion { get; set; }
        public bool HasBaton { get; set; }
        public bool ServerPrivate { get; set; }
        public bool DisableAutopilot { get; set; }


        /// <summary>
        /// Identifier the server assigns when a flight starts; it is empty when no flight is
        /// registered. Most public methods treat a blank value as "not tracking" and return early.
        /// </summary>
        public string Flight_ID { get; private set; }

        #endregion

        #region - Public Methods -

        /// <summary>
        /// Starts as NullLogger.Instance, so logging calls work before AddLogger supplies another
        /// logger.
        /// </summary>
        ILogger logger = NullLogger.Instance;

        public void AddLogger(ILogger log)
        {
            logger = log;
        }

        /// <summary>
        /// Called repeatedly with fresh simulator data. Each call may send a live position, and a
        /// full track point once 120 seconds have passed. Overlapping calls return at once rather
        /// than wait, so a point is skipped while an earlier request is still running.
        /// </summary>
        public async Task SendTrackingPointAsync(FSData data)
        {
            //Need to make sure we're in a format that the server can parse
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            //Make sure we only have 1 live network send at a time
            if (Interlocked.CompareExchange(ref syncObject, 1, 0) != 0)
            {
                // Another request holds the flag, so this call is dropped rather than queued. The
                // return sits before the try, so the finally block cannot clear a flag owned by
                // the other call.
                return;
            }

            try
            {
                // These returns pass through the finally block and release the flag this call
                // took.
                if (string.IsNullOrWhiteSpace(Flight_ID) || TrackingEnabled == false || trackingStarted == false)
                {
                    return;
                }

                // RealTimePosition applies its own 4.5 second throttle. An exception from it skips
                // the track point and is counted as a failure in the catch below.
                await RealTimePosition(data);

                //Check the time duration now
                if ((DateTime.UtcNow - trackingtime).TotalSeconds < TRACKING_INTERVAL)
                {
                    return;
                }
                // The timestamp is set before sending, so a failed send still waits the full two
                // minutes before the next attempt.
                trackingtime = DateTime.UtcNow;
                positionCounter++;

                //Construct the tracking parameters
                var parameters = new Dictionary<string, string>();
                parameters.Add("id", Flight_ID);
                // Ten comma-separated fields in this order: longitude, latitude, true altitude in
                // feet, heading, vertical speed in fpm, indicated airspeed, ground speed in knots,
                // on-ground as 1 or 0, fuel weight and fuel flow in pounds. Numbers have six
                // decimals, and the en-US culture set above keeps a dot separator, so a latitude
                // of 51.5 becomes "51.500000".
                parameters.Add("loc", data.Aircraft.Position.Long.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.Position.Lat.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.TrueAltitude.TotalFeet.ToString("0.000000") + "," + data.Aircraft.Heading.ToString("0.000000") + "," + data.Aircraft.VerticalSpeed.TotalFPM.ToString("0.000000") + "," + data.Aircraft.IndicatedAirspeed.TotalKnots.ToString("0.000000") + "," + data.Aircraft.GroundSpeed.TotalKnots.ToString("0.000000") + "," + (data.Aircraft.OnGround ? "1" : "0") + "," + data.Aircraft.FuelWeight.TotalPounds.ToString("0.000000") + "," + data.Aircraft.FuelFlow.TotalPounds.ToString("0.000000"));
                parameters.Add("c", positionCounter.ToString());
                // Wind speed in knots, then wind direction, with the same six-decimal format.
                parameters.Add("wx", data.Weather.WindSpeed.TotalKnots.ToString("0.000000") + "," + data.Weather.WindDirection.ToString("0.000000"));
                string url = SERVER_URL + "DataFlightTrack.php?";
                url += GetURL(parameters);

                logger.Log("URL : " + url, true);

                //Send position data
                using (HttpClient http = new HttpClient())
                {
                    // GetStringAsync throws on a non-success status code, and an empty body is
                    // also treated as a failure.
                    string result = await http.GetStringAsync(url);
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        throw new TrackingException("Error with flight tracking");
                    }
                }

                logger.Log("Tracker.Example 2 Minute Tracking Sent", true);

                //No errors
                numErrors = 0;
            }
            catch (Exception e)
            {
                // Only the first failure of a streak is logged, so a long outage writes one error
                // entry.
                if (numErrors == 0)
                {
                    logger.LogError(e);
                }
                numErrors++;
                // After 25 consecutive failing calls, trackingStarted is cleared. Later calls then
                // return early, and StopTrackingAsync skips the stop request.
                if (numErrors >= 25)
                {
                    logger.Log(">= 25 Tracking Errors, ending tracking", false);
                    trackingStarted = false;
                }
            }
            finally
            {
                // Reached only by a call that won the CompareExchange above.
                syncObject = 0;
            }
        }

        /// <summary>
        /// Registers a new flight and returns the server's flight id. It returns an empty string
        /// when tracking is disabled or any step fails; failures are logged, not thrown. The busy
        /// flag is set directly for the whole start, so SendTrackingPointAsync calls made meanwhile
        /// are dropped.
        /// </summary>
        public async Task<string> StartTrackingAsync(FSData data, Airport closest)
        {
            //Need to make sure we're in a format that the server can parse
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            syncObject = 1;

            try
            {
                // Cleared first, so after any failure below the other methods see no active
                // flight.
                Flight_ID = string.Empty;
                numErrors = 0;
                if (TrackingEnabled == false)
                {
                    return string.Empty;
                }

                //Check paramters
                if (string.IsNullOrWhiteSpace(Username))
                {
                    throw new InvalidOperationException("Username has not been set");
                }
                if (string.IsNullOrWhiteSpace(Password))
                {
                    throw new InvalidOperationException("Password has not been set");
                }
                if (string.IsNullOrWhiteSpace(EventName))
                {
                    throw new InvalidOperationException("Event Name has not been set");
                }
                if (string.IsNullOrWhiteSpace(TeamName))
                {
                    throw new InvalidOperationException("Team Name has not been set");
                }
                if (string.IsNullOrWhiteSpace(EventHash))
                {
                    throw new InvalidOperationException("Event Hash has not been set");
                }
                if (DuennaVersion == null)
                {
                    throw new InvalidOperationException("Duenna version has not been set");
                }
                if (data == null)
                {
                    throw new ArgumentNullException(nameof(data));
                }

                string flight = string.Empty;

                //Construct the tracking parameters
                var parameters = new Dictionary<string, string>();
                parameters.Add("user", Username);
                parameters.Add("pass", Password);
                parameters.Add("t1", EventName);
                parameters.Add("t2", TeamName);
                parameters.Add("event", EventHash);
                parameters.Add("ac", data.Aircraft.Name);
                parameters.Add("ver", GetVersion(DuennaVersion));
                parameters.Add("live", "true");
                // Seven fields: longitude, latitude, true altitude, ICAO code of the closest
                // airport, distance to it in nautical miles, fuel weight and fuel flow.
                parameters.Add("loc", data.Aircraft.Position.Long.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.Position.Lat.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.TrueAltitude.TotalFeet.ToString("0.000000") + "," + closest.ICAO + "," + data.Aircraft.Position.DistanceTo(closest.Position).TotalNauticalMiles.ToString("0.000000") + "," + data.Aircraft.FuelWeight.TotalPounds.ToString("0.000000") + "," + data.Aircraft.FuelFlow.TotalPounds.ToString("0.000000"));
                // Three flags in a fixed order, each 1 or 0: private server, autopilot disabled,
                // has baton.
                parameters.Add("info", (ServerPrivate ? "1" : "0") + "," + (DisableAutopilot ? "1" : "0") + "," + (HasBaton ? "1" : "0"));
                string url = SERVER_URL + "DataFlightStart.php";

                logger.Log("URL : " + url, true);

                //Submit the form
                using (HttpClient http = new HttpClient())
                {
                    // Sent as a form-encoded POST. EnsureSuccessStatusCode turns an HTTP error
                    // into an exception, which the catch treats as a failed start.
                    string result = await (await http.PostAsync(url, new FormUrlEncodedContent(parameters))).EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                    if (result.Contains("<ok>") == false)
                    {
                        throw new TrackingException("Unable to start flight tracking, server response : " + result);
                    }

                    // Takes the text between the first <ok> and the following </ok>; 4 is the
                    // length of "<ok>". For example, "<ok>12345</ok>" yields "12345". If </ok> is
                    // missing, IndexOf returns -1 and Substring throws, which ends up as a failed
                    // start.
                    flight = result.Substring(result.IndexOf("<ok>") + 4);
                    flight = flight.Substring(0, flight.IndexOf("</ok>"));
                    Flight_ID = flight;
                }

                logger.Log("Starting Tracker.Example Tracking : " + Flight_ID, true);

                //We have started tracking
                this.trackingStarted = true;

                return flight;
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
                Flight_ID = string.Empty;
                return string.Empty;
            }
            finally
            {
                syncObject = 0;
            }
        }

        /// <summary>
        /// Sends a final track point, then a stop request carrying the flight's end state. It does
        /// nothing unless a started flight exists, and failures are only logged.
        /// </summary>
        public async Task StopTrackingAsync(FSData data, Airport closest, FlightStatus status)
        {
            if (string.IsNullOrWhiteSpace(Flight_ID) || TrackingEnabled == false || trackingStarted == false)
            {
                return;
            }

            try
            {
                // Backdates the last track point by 125 seconds, past the 120 second interval, so
                // the next call sends a point immediately instead of being throttled.
                this.trackingtime = DateTime.UtcNow.AddSeconds(-(TRACKING_INTERVAL + 5));
                // That method catches its own errors, and it may return without sending if another
                // request holds the flag.
                await SendTrackingPointAsync(data);
                // Cleared before waiting, so new SendTrackingPointAsync calls return early instead
                // of competing for the flag.
                this.trackingStarted = false;

                //Wait for our network process to finish
                int counter = 0;
                // Polls for the busy flag with 1 ms delays. Task.Delay waits at least the
                // requested time, so the 10000-attempt bound means at least ten seconds.
                while (Interlocked.CompareExchange(ref syncObject, 1, 0) != 0)
                {
                    await Task.Delay(1);
                    // Gives up without sending the stop request; the return still runs the finally
                    // block below.
                    if (counter++ >= 10000)
                    {
                        //Abort the Stop Sending Attempt
                        return;
                    }
                }

                //Construct the tracking parameters
                var parameters = new Dictionary<string, string>();
                parameters.Add("id", Flight_ID);
                parameters.Add("loc", data.Aircraft.Position.Long.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.Position.Lat.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.TrueAltitude.TotalFeet.ToString("0.000000") + "," + closest.ICAO + "," + data.Aircraft.Position.DistanceTo(closest.Position).TotalNauticalMiles.ToString("0.000000") + "," + data.Aircraft.FuelWeight.TotalPounds.ToString("0.000000") + "," + data.Aircraft.FuelFlow.TotalPounds.ToString("0.000000"));
                // A crash overrides the flight status passed in.
                if (data.Simulator.IsCrashed)
                {
                    parameters.Add("state", "crash");
                }
                else
                {
                    // WithinBatonCriteria maps to "ok", PossibleViolation and NotValidFlight to
                    // "ok/errors", and Aborted to "abort". Any other status sends no state
                    // parameter.
                    switch (status)
                    {
                        case FlightStatus.WithinBatonCriteria:
                            parameters.Add("state", "ok");
                            break;
                        case FlightStatus.PossibleViolation:
                        case FlightStatus.NotValidFlight:
                            parameters.Add("state", "ok/errors");
                            break;
                        case FlightStatus.Aborted:
                            parameters.Add("state", "abort");
                            break;
                        default:
                            break;
                    }
                }
                string url = SERVER_URL + "DataFlightStop.php?";
                url += GetURL(parameters);

                logger.Log("URL : " + url, true);

                //Submit the form
                using (HttpClient http = new HttpClient())
                {
                    string result = await http.GetStringAsync(url);
                    // The stop counts as accepted only if the body contains <ok>.
                    if (result.Contains("<ok>") == false)
                    {
                        throw new TrackingException("Unable to stop flight tracking, server response : " + result);
                    }
                }

                logger.Log("Ending Tracker.Example Tracking", true);
            }
            catch (Exception ex)
            {
                // Failures are only logged. Flight_ID stays set, so the report methods below still
                // include it.
                logger.LogError(ex);
            }
            finally
            {
                syncObject = 0;
            }
        }

        /// <summary>
        /// Downloads the event list. The body has one line per event, with tab-separated fields:
        /// hash first, then name. Unlike the tracking methods, network errors propagate to the
        /// caller.
        /// </summary>
        public async Task<IReadOnlyCollection<DuennaEvent>> GetEvents()
        {
            logger.Log("Getting tracker.example events", true);
            var events = new List<DuennaEvent>();

            using (HttpClient http = new HttpClient())
            {
                var source = await http.GetStringAsync(SERVER_URL + "DataEventList.php");

                string[] items = source.Split('\n');
                foreach (string line in items)
                {
                    // Strips carriage returns, so Windows line endings leave no trailing character
                    // on the last field.
                    string item = line.Replace("\r", string.Empty);
                    // Uses Contains, so any line with "EOF" anywhere in it is skipped.
                    if (item.Contains("EOF"))
                    {
                        //End of file marker
                        continue;
                    }

                    string[] split = item.Split('\t');
                    // Lines with fewer than two fields are ignored, such as the empty string after
                    // a final newline.
                    if (split.Count() > 1)
                    {
                        events.Add(new DuennaEvent()
                        {
                            Hash = split[0],
                            Name = split[1]
                        });
                    }
                }
            }

            return events;
        }

        /// <summary>
        /// Reads the same tab-separated line format as GetEvents but keeps only the second field of
        /// each line. Errors propagate to the caller.
        /// </summary>
        public async Task<IEnumerable<string>> GetTeams()
        {
            logger.Log("Getting tracker.example teams", true);
            var teams = new List<string>();

            using (HttpClient http = new HttpClient())
            {
                var source = await http.GetStringAsync(SERVER_URL + "DataTeamList.php");

                string[] items = source.Split('\n');
                foreach (string line in items)
                {
                    string item = line.Replace("\r", string.Empty);
                    if (item.Contains("EOF"))
                    {
                        //End of file marker
                        continue;
                    }

                    string[] split = item.Split('\t');
                    if (split.Count() > 1)
                    {
                        teams.Add(split[1]);
                    }
                }
            }

            return teams;
        }

        /// <summary>
        /// Creates an event on the server. On success it stores the new hash and name in EventHash
        /// and EventName, so the next StartTrackingAsync uses this event. Errors propagate.
        /// </summary>
        public async Task<DuennaEvent> CreateEvent(string eventName, bool eventPrivate)
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                throw new InvalidOperationException("Username has not been set");
            }
            if (string.IsNullOrWhiteSpace(Password))
            {
                throw new InvalidOperationException("Password has not been set");
            }

            //Construct the tracking parameters
            var parameters = new Dictionary<string, string>
            {
                { "user", Username },
                { "pass", Password },
                { "name", eventName },
                { "private", eventPrivate ? "1" : "0" }
            };
            string url = SERVER_URL + "DataEventCreate.php";

            using (HttpClient http = new HttpClient())
            {
                var result = await (await http.PostAsync(url, new FormUrlEncodedContent(parameters))).EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                // The login tag is checked before the event tag, so bad credentials are reported
                // as a login error.
                if (result.Contains("<loginok>") == false)
                {
                    throw new TrackingException("Invalid username / password");
                }
                if (result.Contains("<eventok>") == false)
                {
                    throw new TrackingException("Invalid Event Name");
                }

                // 10 and 11 are the lengths of "<eventurl>" and "<eventhash>", so each value is
                // the text between its opening and closing tags.
                string eventUrl = result.Substring(result.IndexOf("<eventurl>") + 10);
                eventUrl = eventUrl.Substring(0, eventUrl.IndexOf("</eventurl>"));

                string hash = result.Substring(result.IndexOf("<eventhash>") + 11);
                hash = hash.Substring(0, hash.IndexOf("</eventhash>"));

                EventHash = hash;
                EventName = eventName;

                return new DuennaEvent()
                {
                    Hash = hash,
                    Name = eventName,
                    URL = eventUrl
                };
            }
        }

        /// <summary>
        /// Registers an account. On success it stores the given credentials in Username and
        /// Password for later calls; errors propagate.
        /// </summary>
        public async Task CreateUser(string username, string password, string email)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                throw new InvalidOperationException("Username has not been set");
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new InvalidOperationException("Password has not been set");
            }
            if (string.IsNullOrWhiteSpace(email))
            {
                throw new InvalidOperationException("Email Address has not been set");
            }

            //Construct the tracking parameters
            var parameters = new Dictionary<string, string>
            {
                { "user", username },
                { "pass", password },
                { "email", email }
            };
            string url = SERVER_URL + "DataUserAdd.php";

            logger.Log("URL : " + url, true);

            //Submit the form
            using (HttpClient http = new HttpClient())
            {
                string result = await (await http.PostAsync(url, new FormUrlEncodedContent(parameters))).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                if (result.Contains("<ok>") == false)
                {
                    throw new TrackingException("Error Creating User : " + result);
                }
                if (string.IsNullOrWhiteSpace(result))
                {
                    throw new TrackingException("Error Creating User. No Server Response");
                }

                Username = username;
                Password = password;
            }
        }

        /// <summary>
        /// Returns true or throws a TrackingException for the first failed check. The checks run in
        /// order: empty response, login, event, client version. It never returns false.
        /// </summary>
        public async Task<bool> ValidateSettings(string username, string password, string eventhash, Version version)
        {
            logger.Log("Sending tracker.example validation", true);

            //Construct the tracking parameters
            var parameters = new Dictionary<string, string>
            {
                { "user", username },
                { "pass", password },
                { "event", eventhash },
                { "version", GetVersion(version) }
            };
            string url = SERVER_URL + "DataValidateAll.php";

            logger.Log("URL : " + url, true);

            //Submit the form
            using (HttpClient http = new HttpClient())
            {
                string result = await (await http.PostAsync(url, new FormUrlEncodedContent(parameters))).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(result))
                {
                    throw new TrackingException("Error Validating Data, No Server Response");
                }

                // A login failure is detected by the presence of <loginfail>, while the event and
                // client checks require their positive tags.
                if (result.Contains("<loginfail>"))
                {
                    throw new TrackingException("Login information invalid");
                }
                if (result.Contains("<eventok>") == false)
                {
                    throw new TrackingException("Selected Event is no longer valid");
                }
                if (result.Contains("<clientok>") == false)
                {
                    throw new TrackingException("Duenna version is invalid for tracking");
                }

                return true;
            }
        }

        public string UpdateTextOutput(string output)
        {
            if (string.IsNullOrWhiteSpace(Flight_ID) || TrackingEnabled == false)
            {
                return output.Replace("@TRACKINGDATA@", string.Empty);
            }

            StringBuilder b = new StringBuilder();
            // Leading blank line separates the block from the text before the placeholder.
            b.AppendLine("");
            b.AppendLine("Online Tracking Data:");
            b.AppendLine("  User :       " + Username);
            b.AppendLine("  Team :       " + TeamName);
            b.AppendLine("  Event :      " + EventName);
            b.AppendLine("  Flight URL : " + SERVER_URL + "ShowFlight.php?flight=" + Flight_ID);

            return output.Replace("@TRACKINGDATA@", b.ToString());
        }

        /// <summary>
        /// Draws user, team and event onto the given image in place and returns the same instance.
        /// Labels are drawn at x 266 and values at x 350, on rows at y 399 and 411, so the image
        /// layout must leave those spots free.
        /// </summary>
        public Image UpdateImageOutput(Image image)
        {
            if (string.IsNullOrWhiteSpace(Flight_ID) || TrackingEnabled == false)
            {
                return image;
            }

            // Brushes.Black is a shared system brush, so it is not disposed, unlike the font and
            // graphics objects.
            Brush brush = Brushes.Black;
            using (Font font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var gfx = Graphics.FromImage(image))
            {
                gfx.DrawString("User:", font, brush, 266, 399);
                gfx.DrawString("Event:", font, brush, 266, 411);
                gfx.DrawString(Username + " / " + TeamName, font, brush, 350, 399);
                gfx.DrawString(EventName, font, brush, 350, 411);
            }

            return image;
        }

        /// <summary>
        /// Uploads the text log for the current flight; failures are only logged. The file name
        /// comes from the UTC time, so 13:05:09 contributes "130509" to its end.
        /// </summary>
        public async Task SendTextOutput(string output)
        {
            if (string.IsNullOrWhiteSpace(Flight_ID) || TrackingEnabled == false)
            {
                return;
            }

            try
            {
                //Upload Arguments
                string url = SERVER_URL + "DataUpload.php?type=txt&id=" + Flight_ID;

                // GenerateStreamFromString returns the stream rewound to position 0, so the upload
                // reads the whole text.
                var file = new UploadFile(GenerateStreamFromString(output), null, string.Format("flightlog_{0:yyyyMMddHHmmss}.txt", DateTime.UtcNow), "text/plain");

                //Initiate Upload
                await TrackerUpload.Upload(url, file);

                logger.Log("Tracking Text has been sent", true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }
        }

        /// <summary>
        /// Uploads the report image for the current flight as a PNG; failures are only logged.
        /// </summary>
        public async Task SendImageOutput(Image image)
        {
            if (string.IsNullOrWhiteSpace(Flight_ID) || TrackingEnabled == false)
            {
                return;
            }

            try
            {
                //Upload Arguments
                string imageurl = SERVER_URL + "DataUpload.php?type=jpg&id=" + Flight_ID;

                // The image is encoded as PNG into memory, with a matching .png file name and
                // image/png content type.
                var file = new UploadFile(GenerateStreamFromImage(image), null, string.Format("flightlog_{0:yyyyMMddHHmmss}.png", DateTime.UtcNow), "image/png");

                //Initiate Upload
                await TrackerUpload.Upload(imageurl, file);

                logger.Log("Tracking Image has been sent", true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }
        }

        #endregion

        #region - Private Methods -

        private string GetVersion(Version version)
        {
            return "v." + version.Major + "." + version.Minor + "." + version.Build + " R" + (version.Revision < 130 ? 130 : version.Revision);
        }

        /// <summary>
        /// Sends a live position to a separate endpoint at most once per 4.5 seconds. Exceptions
        /// are not caught here; they reach SendTrackingPointAsync's catch and count toward its
        /// error limit.
        /// </summary>
        private async Task RealTimePosition(FSData data)
        {
            //Check the time duration now
            if ((DateTime.UtcNow - realtimeposition).TotalMilliseconds < REALTIMEPOSITION_INTERVAL)
            {
                return;
            }
            // Set before sending, so a failure still waits the full interval before the next
            // attempt.
            realtimeposition = DateTime.UtcNow;

            //Construct the tracking parameters
            var parameters = new Dictionary<string, string>();
            parameters.Add("id", Flight_ID);
            // The first eight fields match the track point. Pitch and bank come last and use
            // default ToString formatting instead of six fixed decimals.
            parameters.Add("loc", data.Aircraft.Position.Long.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.Position.Lat.DecimalDegrees.ToString("0.000000") + "," + data.Aircraft.TrueAltitude.TotalFeet.ToString("0.000000") + "," + data.Aircraft.Heading.ToString("0.000000") + "," + data.Aircraft.VerticalSpeed.TotalFPM.ToString("0.000000") + "," + data.Aircraft.IndicatedAirspeed.TotalKnots.ToString("0.000000") + "," + data.Aircraft.GroundSpeed.TotalKnots.ToString("0.000000") + "," + (data.Aircraft.OnGround ? "1" : "0") + "," + data.Aircraft.Pitch.ToString() + "," + data.Aircraft.Bank.ToString());
            // The TrackerLiveUrl setting, if present, holds the full script address, so only "?"
            // is appended before the query.
            string url = (ConfigurationManager.AppSettings["TrackerLiveUrl"] ?? "http://live.tracker.example/track/PositionUpdate.php") + "?";
            url += GetURL(parameters);

            //Send position data
            using (HttpClient http = new HttpClient())
            {
                string result = await http.GetStringAsync(url);
                if (string.IsNullOrWhiteSpace(result))
                {
                    throw new TrackingException("Error Logging RealTime Position");
                }
            }

            logger.Log("Tracker.Example Realtime Position Sent", true);
        }

        /// <summary>
        /// Joins pairs as key=value&amp;, URL-encoding only the values, then trims the trailing
        /// ampersand. For example, id "7" and wx "5,270" give "id=7&amp;wx=5%2C270"; an empty
        /// dictionary gives an empty string.
        /// </summary>
        private string GetURL(IDictionary<string, string> parameters)
        {
            string result = string.Empty;
            foreach (var parameter in parameters)
            {
                result += parameter.Key + "=" + WebUtility.UrlEncode(parameter.Value) + "&";
            }
            return result.TrimEnd('&');
        }

        /// <summary>
        /// Writes the text with StreamWriter's default encoding, flushes it and rewinds the stream.
        /// The writer is not disposed because disposing it would also close the returned stream.
        /// </summary>
        private Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Rewound after saving so the upload reads the PNG from its first byte.
        /// </summary>
        private Stream GenerateStreamFromImage(Image image)
        {
            var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return stream;
        }

        #endregion

        #region - Helper Types -

        /// <summary>
        /// Event details returned by GetEvents and CreateEvent. Only CreateEvent fills URL.
        /// </summary>
        public class DuennaEvent
        {
            public string Hash { get; set; }
            public string Name { get; set; }
            public string URL { get; set; }
        }

        #endregion
    }
}
