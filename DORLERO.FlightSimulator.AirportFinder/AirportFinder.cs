using DORLERO.FlightSimulator.Common.Data;
using DORLERO.FlightSimulator.Common.Interfaces;
using DORLERO.FlightSimulator.Common.Units;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DORLERO.FlightSimulator.AirportFinder
{
    /// <summary>
    /// Provides a tool to find a closest airport
    /// </summary>
    public class AirportFinder
    {
        #region Fields

        /// <summary>
        /// The most recently update airport
        /// </summary>
        private Airport lastAirport = null;

        /// <summary>
        /// The lock object that serializes airport lookups
        /// </summary>
        private object lockFinder = new object();

        /// <summary>
        /// The factory providing the airport filter for a Flight Simulator version
        /// </summary>
        private PredicateFactory predicateFactory = new PredicateFactory();

        /// <summary>
        /// The previously loaded Flight Simulator version
        /// </summary>
        private IFlightSim versionLoaded = null;

        /// <summary>
        /// The dictionary object of airports and distances
        /// </summary>
        private Dictionary<Airport, Distance> airports = null;

        /// <summary>
        /// The interval that defines when the function will rerun to find a 
        /// new airport
        /// </summary>
        private const int INTERVAL = 30;

        /// <summary>
        /// The time type of DateTime object for last update
        /// </summary>
        private DateTime lastUpdated = DateTime.MinValue;
        #endregion

        #region Properties

        /// <summary>
        /// A property holding the version of the Airport DLL
        /// </summary>
        public Version DLLVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// A property holding the version of the Airport Database embedded in the DLL
        /// </summary>
        public Version AirportDBVersion { get; private set; }

        /// <summary>
        /// A property holding the date time of the Airport Database embedded in the DLL
        /// </summary>
        public DateTime AirportDBDateTime { get; private set; }

        /// <summary>
        /// A property containing the previous iterations run time on milliseconds (good for benchmarking)
        /// </summary>
        public long LastRunTime { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AirportFinder"/> class.
        /// </summary>
        public AirportFinder()
        { }
        #endregion

        #region Load Airports

        /// <summary>
        /// Loads all containing airports within the database binary
        /// </summary>
        private void LoadAirports(IFlightSim flightsimversion)
        {
            // The whole database is read on every load; the edition filter is applied only after
            // all entries are parsed, so the stream layout must be read in full regardless of
            // edition.
            List<AirportEntity> entities = new List<AirportEntity>();

            // The embedded resource is parsed field by field in a fixed order; any change to the
            // writer's field order or types breaks every entry that follows.
            using (MemoryStream ms = new MemoryStream(DORLERO.FlightSimulator.AirportFinder.Properties.Resources.airports))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // The database version is stored as a double and formatted to one decimal, so
                    // 2.5 becomes version "2.5" while 2.55 is rounded to "2.6".
                    AirportDBVersion = new Version(reader.ReadDouble().ToString("0.0", CultureInfo.InvariantCulture));
                    AirportDBDateTime = DateTime.FromBinary(reader.ReadInt64());

                    // The count prefix drives the loop; a count larger than the stored entries
                    // ends in an EndOfStreamException from the reader.
                    int airportCount = reader.ReadInt32();
                    // Strings are read length-prefixed as BinaryWriter.Write(string) writes them,
                    // then coordinates as doubles, altitude as Int32 and six edition flags in this
                    // exact order.
                    for (int i = 0; i < airportCount; i++)
                    {
                        // Create an AirportEntity object from our database stream and add it to the list
                        entities.Add(new AirportEntity()
                        {
                            ICAO = reader.ReadString(),
                            Name = reader.ReadString(),
                            Country = reader.ReadString(),
                            State = reader.ReadString(),
                            City = reader.ReadString(),
                            Longitude = reader.ReadDouble(),
                            Latitude = reader.ReadDouble(),
                            Altitude = reader.ReadInt32(),
                            InFS9 = reader.ReadBoolean(),
                            InFSX = reader.ReadBoolean(),
                            InP3DV1 = reader.ReadBoolean(),
                            InP3DV2 = reader.ReadBoolean(),
                            InP3DV3 = reader.ReadBoolean(),
                            InP3DV4 = reader.ReadBoolean()
                        });
                    }
                }
            }

            // Convert our list into a dictionary after mapping it to an airport object with default distances
            airports = entities.Where(predicateFactory.GetPredicate(flightsimversion)).Select(a => MapEntity(a)).ToDictionary(key => key,
                                                                                            element => new Distance(0));

            // Lastly, set our version loaded versoin; the cached airport may not be in this edition
            versionLoaded = flightsimversion;
            lastAirport = null;
        }
        #endregion

        #region Find Closest Airport

        /// <summary>
        /// Finds the closest airport to the given parameters.
        /// </summary>
        /// <param name="position">The Latitude / Longitude Position.</param>
        /// <param name="version">The Flight Simulator Version.</param>
        /// <param name="force">True to force lookup, false to allow lookup every 30 seconds.</param>
        /// <returns>Airport.</returns>
        public Airport FindClosestAirport(GeoPosition position, IFlightSim version, bool force = false)
        {
            // Lookups share the cache fields and the distance dictionary, so concurrent calls are
            // serialized to keep distances from one position from mixing with another.
            lock (lockFinder)
            {
                // Create a stopwatch to calculate time
                var watch = new System.Diagnostics.Stopwatch();
                // The stopwatch covers loading too, so LastRunTime after an edition switch
                // includes parsing the database.
                watch.Start();

                // Ensure our airports are loaded
                if (airports == null || versionLoaded != version)
                    LoadAirports(version);


                // If it has not been over 30 seconds, and our last airport is not null, return it!
                if ((DateTime.UtcNow - lastUpdated).TotalSeconds < INTERVAL && lastAirport != null && !force)
                {
                    // Set the last run time
                    LastRunTime = watch.ElapsedMilliseconds;
                    // The cached airport is returned even when the position has moved; only force
                    // or a lapse of INTERVAL seconds triggers a new search.
                    watch.Stop();
                    return lastAirport;
                }

                // IF we have no airports, return the null airport
                if (airports == null)
                    return Airport.NullAirport;


                // The dictionary is copied first because assigning a value while enumerating the
                // dictionary itself would throw.
                foreach (var a in airports.ToList())
                {
                    // Get the distance to the point
                    airports[a.Key] = a.Key.Position.DistanceTo(position);
                }

                // Ties in distance are resolved by dictionary order; an empty filtered set leaves
                // FirstOrDefault null.
                var airport = airports.OrderBy(a => a.Value).Select(a => a.Key).FirstOrDefault();
                if (airport == null)
                    return Airport.NullAirport;

                // The cache timestamp is set only on a successful result, so a NullAirport outcome
                // is recomputed on the next call.
                lastAirport = airport;
                // **** **** **** **** **** **** ****
                // THIS IS OUR FINSIHED OBJECT!!! *****
                // **** **** **** **** **** **** ****
                lastUpdated = DateTime.UtcNow;

                // Get the benchmark!
                LastRunTime = watch.ElapsedMilliseconds;

                // Stop the watch
                watch.Stop();

                // The returned airport is the same instance held in the dictionary and cached as
                // lastAirport.
                return airport;
            }
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Maps the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>Airport.</returns>
        private Airport MapEntity(AirportEntity entity)
        {
            // Latitude comes first in GeoPosition while the database stores longitude first; the
            // order here must match the constructor.
            return new Airport()
            {
                AirportName = entity.Name,
                City = entity.City,
                State = entity.State,
                Country = entity.Country,
                ICAO = entity.ICAO,
                Position = new GeoPosition(entity.Latitude, entity.Longitude),
                Altitude = entity.Altitude
            };
        }
        #endregion
    }
}
