using DORLERO.FlightSimulator.AirportFinder;
using DORLERO.FlightSimulator.Common.Data;
using System;
using System.Collections.Generic;

namespace DORLERO.FlightSimulator.AirportFinder
{
    /// <summary>
    /// Provides the airport filter for each Flight Simulator version
    /// </summary>
    internal class PredicateFactory
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PredicateFactory"/> class.
        /// </summary>
        public PredicateFactory()
        {
            // Keys are exact runtime types, so a subclass of a registered simulator is not matched
            // and falls back to the FSX filter.
            Register(typeof(FlightSimulator9), a => a.InFS9);
            Register(typeof(FlightSimulatorX), a => a.InFSX);
            // Several editions reuse another edition's flag, so their airport set equals that
            // edition's set.
            Register(typeof(FlightSimulatorX_SE), a => a.InFSX);
            Register(typeof(Prepar3Dv1), a => a.InFSX);
            Register(typeof(Prepar3Dv2), a => a.InP3DV2);
            Register(typeof(Prepar3Dv3), a => a.InP3DV2);
            Register(typeof(Prepar3Dv4), a => a.InP3DV4);
            Register(typeof(Prepar3Dv5), a => a.InP3DV4);
        }
        #endregion

        #region Fields

        /// <summary>
        /// The dictionary
        /// </summary>
        readonly Dictionary<Type, Func<AirportEntity, bool>> dictionary = new Dictionary<Type, Func<AirportEntity, bool>>();
        #endregion

        #region Get Predicate

        /// <summary>
        /// Gets the predicate.
        /// </summary>
        /// <param name="flightsim">The flightsim.</param>
        /// <returns>Func&lt;AirportEntity, System.Boolean&gt;.</returns>
        public Func<AirportEntity, bool> GetPredicate(Common.Interfaces.IFlightSim flightsim)
        {
            // Any unregistered simulator type gets the FSX filter rather than an error.
            Func<AirportEntity, bool> predicate;

            // GetType on a null flightsim throws a NullReferenceException, so a version must
            // always be supplied.
            return dictionary.TryGetValue(flightsim.GetType(), out predicate) ? predicate : a => a.InFSX;
        }
        #endregion

        #region Register
        /// <summary>
        /// Registers the specified flight simulator type.
        /// </summary>
        /// <param name="flightSim">The flight simulator.</param>
        /// <param name="predicate">The predicate.</param>
        private void Register(Type flightSim, Func<AirportEntity, bool> predicate)
            => dictionary.Add(flightSim, predicate);
        #endregion
    }
}
