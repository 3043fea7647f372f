/*
 * Reports a simulator flight to a remote tracking service over HTTP with RestSharp and fetches the
 * latest published version. StartTrackingAsync posts the starting position, stores the returned
 * flight id and arms tracking; SendTrackingPointAsync then posts at most one position every 60
 * seconds; StopTrackingAsync disarms tracking and tells the server the flight has ended. The int
 * syncObject serves as a busy flag, taken with Interlocked.CompareExchange, so a position post is
 * skipped while another request holds it. Server replies are JSON objects whose status must equal
 * Success.
 */
using EW.Duenna;
using EW.Duenna.Enums;
using EW.Duenna.Interfaces;
using DORLERO.FlightSimulator.Common;
using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Interfaces;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serialization.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Duenna.WPF.Trackers
{
    public class FSDuennaSoftwareTracker : ITracker, IVersionChecker
    {
        /// <summary>
        /// Both base addresses come from app settings and fall back to built-in defaults when a key
        /// is absent; API_URL serves the version file and SERVER_URL the tracking endpoints.
        /// </summary>
        private static readonly string API_URL = ConfigurationManager.AppSettings["FlightTrackerUrl"] ?? "https://flight-tracker.example";
        private static readonly string SERVER_URL = ConfigurationManager.AppSettings["FlightTrackerApiUrl"] ?? "https://api.flight-tracker.example";
        /// <summary>
        /// Minimum number of seconds between position posts, measured from trackingtime.
        /// </summary>
        private const int TRACKING_INTERVAL = 60;

        public string Username { get; set; }

        public string EventName { get; set; }

        public bool TrackingEnabled { get; set; }

        public string TeamName { get; set; }

        public bool HasBaton { get; set; }

        /// <summary>
        /// Set from the server's fid by a successful start and cleared by a failed one; an empty
        /// value means no flight is tracked.
        /// </summary>
        public string Flight_ID { get; private set; }

        /// <summary>
        /// Starts as a no-op logger so the class can log before AddLogger is called.
        /// </summary>
        private ILogger logger = NullLogger.Instance;

        /// <summary>
        /// 0 means free and 1 means a request is in progress; the three tracking methods set it
        /// back to 0 in their finally blocks.
        /// </summary>
        private int syncObject;

        /// <summary>
        /// True from a successful start until a stop or 25 consecutive point failures; point and
        /// stop calls do nothing while it is false.
        /// </summary>
        private bool trackingStarted;
        /// <summary>
        /// Consecutive failed tracking points; reset to 0 on each success and at each start.
        /// </summary>
        private int numErrors;

        /// <summary>
        /// UTC time of the last point attempt; its default value lets the first point after startup
        /// go out at once.
        /// </summary>
        private DateTime trackingtime;
        /// <summary>
        /// Airport code and UTC time taken at start and resent with every point.
        /// </summary>
        private string startingICAO;
        private DateTime startingTime;

        public void AddLogger(ILogger log)
        {
            logger = log;
        }

        public Version CheckVersion()
        {
            // Fetches version.html from API_URL and parses its text as a System.Version of the
            // form major.minor[.build[.revision]]; any other text makes the Version constructor
            // throw.
            var client = new RestClient(API_URL);
            var request = new RestRequest("version.html", Method.GET);

            // execute the request
            var response = client.Execute(request);

            // Trims byte-order marks and zero-width spaces from both ends, since either would make
            // the Version parse fail.
            var versionString = response.Content.Trim(new char[] { '\uFEFF', '\u200B' });
            if (response.ErrorException != null)
            {
                throw response.ErrorException;
            }

            return new Version(versionString);
        }

        public async Task SendTrackingPointAsync(FSData data)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // Takes the flag only if it is free; when another request holds it, this point is
            // dropped rather than queued.
            if (Interlocked.CompareExchange(ref syncObject, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // No point goes out before a successful start, after a stop, or after repeated
                // failures have ended tracking.
                if (string.IsNullOrWhiteSpace(Flight_ID) || !trackingStarted)
                {
                    return;
                }

                // Example: with the last attempt at 10:00:00, a call at 10:00:45 returns (45 < 60)
                // and a call at 10:01:00 posts.
                if ((DateTime.UtcNow - trackingtime).TotalSeconds < TRACKING_INTERVAL)
                {
                    return;
                }

                // The time is recorded before the request, so a failed post also waits a full
                // interval before the next try.
                trackingtime = DateTime.UtcNow;

                var url = $"{SERVER_URL}/submit_tracking";
                logger.Log("URL : " + url, true);

                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddParameter("fid", Flight_ID);
                // Coordinates and altitude are sent with six decimals, heading and ground speed
                // with one, Mach with three, using the culture set above.
                request.AddParameter("lo", data.Aircraft.Position.Long.DecimalDegrees.ToString("0.000000"));
                request.AddParameter("la", data.Aircraft.Position.Lat.DecimalDegrees.ToString("0.000000"));
                request.AddParameter("a", data.Aircraft.TrueAltitude.TotalFeet.ToString("0.000000"));
                request.AddParameter("h", data.Aircraft.Heading.ToString("0.0"));
                request.AddParameter("gs", data.Aircraft.GroundSpeed.TotalKnots.ToString("0.0"));
                request.AddParameter("m", data.Aircraft.Mach.TotalMACH.ToString("0.000"));
                request.AddParameter("n", Username);
                request.AddParameter("t", TeamName);
                request.AddParameter("e", EventName);
                request.AddParameter("ac", data.Aircraft.Name);
                request.AddParameter("i", startingICAO);
                // The baton flag is sent as the literal text True or False.
                request.AddParameter("b", HasBaton ? "True" : "False");
                request.AddParameter("s", startingTime.ToString("yyyy-MM-dd HH:mm:ss")); // Started At

                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                var deserializer = new JsonDeserializer();
                // Reads the reply as a flat string map; a missing status or msg key throws
                // KeyNotFoundException, which the catch below counts as a failure.
                var entity = deserializer.Deserialize<Dictionary<string, string>>(response);
                var status = entity["status"];
                var msg = entity["msg"];

                if (status != "Success")
                {
                    throw new TrackingException("Error with flight tracking");
                }

                logger.Log("flight-tracker.example 1 Minute Tracking Sent", true);
                // A success ends the failure streak.
                numErrors = 0;
            }
            catch (Exception ex)
            {
                // Only the first failure of a streak is logged in full, so a lasting outage does
                // not fill the log.
                if (numErrors == 0)
                {
                    logger.LogError(ex);
                }

                numErrors++;
                // With one attempt per 60 seconds, the 25th consecutive failure and the disarming
                // come about 24 minutes after the first one.
                if (numErrors >= 25)
                {
                    logger.Log(">= 25 Tracking Errors, ending tracking");
                    trackingStarted = false;
                }
            }
            finally
            {
                // Releases the flag on every path through the try, including the early returns
                // above.
                syncObject = 0;
            }
        }

        public async Task<string> StartTrackingAsync(FSData data, Airport closest)
        {
            // Forces '.' as the decimal separator, as for the points.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // Sets the flag without checking it, so point posts that arrive during the start
            // request are skipped.
            syncObject = 1;

            try
            {
                // Cleared first so a failed or rejected start leaves no id from a previous flight.
                Flight_ID = string.Empty;
                // A new flight starts with no failed points.
                numErrors = 0;

                // Missing user, team or event name, or disabled tracking, returns an empty id
                // without contacting the server and leaves trackingStarted as it was.
                if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(TeamName) || string.IsNullOrWhiteSpace(EventName))
                {
                    return string.Empty;
                }

                if (!TrackingEnabled)
                {
                    return string.Empty;
                }

                if (data == null)
                {
                    // This throw is caught below, logged and turned into an empty result like any
                    // other failure.
                    throw new ArgumentNullException(nameof(data));
                }

                string flightID = string.Empty;

                var url = $"{SERVER_URL}/tracking_start";
                logger.Log("URL : " + url, true);

                var client = new RestClient(url);

                var request = new RestRequest(Method.POST);
                request.AddParameter("lo", data.Aircraft.Position.Long.DecimalDegrees.ToString("0.000000"));
                request.AddParameter("la", data.Aircraft.Position.Lat.DecimalDegrees.ToString("0.000000"));
                request.AddParameter("a", data.Aircraft.TrueAltitude.TotalFeet.ToString("0.000000"));
                request.AddParameter("h", data.Aircraft.Heading.ToString("0.0"));
                request.AddParameter("gs", data.Aircraft.GroundSpeed.TotalKnots.ToString("0.0"));
                request.AddParameter("m", data.Aircraft.Mach.TotalMACH.ToString("0.000"));
                request.AddParameter("n", Username);
                request.AddParameter("t", TeamName);
                request.AddParameter("e", EventName);
                request.AddParameter("ac", data.Aircraft.Name);
                // A null closest throws here and also ends in the catch with an empty result.
                request.AddParameter("i", closest.ICAO);
                request.AddParameter("b", HasBaton ? "True" : "False");
                startingICAO = closest.ICAO;
                startingTime = DateTime.UtcNow;

                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                var deserializer = new JsonDeserializer();
                var entity = deserializer.Deserialize<Dictionary<string, string>>(response);
                var status = entity["status"];
                var msg = entity["msg"];
                // Only a Success reply carries the fid that later points and the stop call send.
                if (status == "Success")
                {
                    flightID = entity["fid"];
                }
                else
                {
                    throw new TrackingException($"Unable to start flight tracking, server response : {msg}");
                }

                Flight_ID = flightID;
                logger.Log($"Starting flight-tracker.example Tracking : {Flight_ID}", true);
                // Tracking is armed only after the id is stored; point posts check both.
                trackingStarted = true;
                return flightID;
            }
            catch (Exception ex)
            {
                // Every failure during start is logged and reported to the caller as an empty
                // string instead of an exception.
                logger.LogError(ex);
                Flight_ID = string.Empty;
                return string.Empty;
            }
            finally
            {
                syncObject = 0;
            }
        }

        public async Task StopTrackingAsync(FSData data, Airport closest, FlightStatus status)
        {
            // Nothing to stop when there is no flight id or tracking is already off, including
            // after 25 failed points.
            if (string.IsNullOrWhiteSpace(Flight_ID) || !trackingStarted)
            {
                return;
            }

            // Disarmed before waiting for the flag, so no new point starts while the stop waits.
            trackingStarted = false;

            try
            {
                // wait for sync lock
                int counter = 0;
                // Each Task.Delay(1) lasts at least 1 ms and often longer because of timer
                // resolution, so after about 10,000 tries the stop can give up well past 10
                // seconds without any server call.
                while (Interlocked.CompareExchange(ref syncObject, 1, 0) != 0)
                {
                    await Task.Delay(1);
                    if (counter++ >= 10000)
                    {
                        return;
                    }
                }

                var url = $"{SERVER_URL}/tracking_stop";
                logger.Log("URL : " + url, true);

                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                // The flight id alone identifies the flight to close on the server.
                request.AddParameter("fid", Flight_ID);

                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                var deserializer = new JsonDeserializer();
                var entity = deserializer.Deserialize<Dictionary<string, string>>(response);
                var resStatus = entity["status"];
                var msg = entity["msg"];
                if (resStatus != "Success")
                {
                    throw new TrackingException($"Unable to stop flight tracking, server response : {msg}");
                }

                logger.Log("Ending flight-tracker.example Tracking", true);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown; tracking stays off locally even when the
                // server did not confirm the stop.
                logger.LogError(ex);
            }
            finally
            {
                syncObject = 0;
            }
        }
    }
}
