namespace EW.Duenna.Enums
{
    /// <summary>
    /// How the flight stands against the baton rules, from good to bad; a flight's status only
    /// ever rises.
    /// </summary>
    public enum FlightStatus
    {
        Disconnected,
        WithinBatonCriteria,
        PossibleViolation,
        NotValidFlight,
        Crashed,
        Aborted
    }
}
