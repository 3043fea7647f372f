using System;

namespace EW.Duenna.Interfaces
{
    /// <summary>
    /// Tells the newest version of the program that has been published.
    /// </summary>
    public interface IVersionChecker
    {
        Version CheckVersion();
    }
}
