namespace EW.Duenna.Enums
{
    /// <summary>
    /// The monitor's state; the order matters, the states before InFlight are the ones before a
    /// flight.
    /// </summary>
    public enum DuennaState
    {
        NotConnected,
        ArmedNotInFlight,
        ArmedButNotInFlightNearbyAircraft,
        InFlight,
        Crashed,
        Stopped,
        LostConnection
    }
}
