/*
 * Gathers metadata and selected settings for one aircraft from its air file and from the
 * aircraft.cfg in the same folder. The constructor checks the simulator folder and records the
 * size and UTC write time of both files. It then hashes the air file with SHA-1, reads twelve keys
 * through INIParser into a fixed dictionary, and forces UpdateConfig to load the raw config text.
 * Failures set IsError and add to Message instead of throwing. UpdateConfig may be called
 * repeatedly but re-reads at most once per 300 seconds unless forced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using DORLERO.FlightSimulator.Common.Interfaces;

namespace DORLERO.FlightSimulator.Common.Configuration
{
  sealed class AircraftConfig : IAircraftConfig
  {
    #region Variables

    /// <summary>
    /// Assigned only when the simulator folder exists; otherwise it stays null and no settings are
    /// read.
    /// </summary>
    private readonly INIParser parser;
    /// <summary>
    /// Minimum number of seconds between non-forced refreshes in UpdateConfig.
    /// </summary>
    private const int INTERVAL = 300;
    private FileInfo airfileinfo;
    private FileInfo configfileinfo;
    /// <summary>
    /// Keys are fixed at construction with empty-string values, and those values remain if reading
    /// never runs.
    /// </summary>
    private Dictionary<string, string> configurations;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first UpdateConfig call always passes the interval
    /// check.
    /// </summary>
    private DateTime lastUpdated;
    #endregion

    #region Props
    public string ConfigFileName { get; private set; }
    public DateTime ConfigFileLastWriteTimeUtc { get; private set; }
    public long ConfigFileLength { get; private set; }
    public string ConfigFileContents { get; private set; }
    public string AirFileName { get; private set; }
    public DateTime AirFileLastWriteTimeUtc { get; private set; }
    public long AirFileLength { get; private set; }
    public string AirFileHash { get; private set; }
    public bool IsError { get; private set; }
    public bool IsValid { get; private set; }
    public string Message { get; private set; }
    /// <summary>
    /// Exposes the internal dictionary itself through a read-only interface, not a copy.
    /// </summary>
    public IReadOnlyDictionary<string, string> Configurations { get { return configurations; } }

    #endregion
    #region Constructor
    public AircraftConfig(string flightSimulatorPath, string airFilePath)
    {
      configurations = new Dictionary<string, string>()
      {
        {"Cruise Speed", string.Empty },
        {"Max IAS", string.Empty },
        {"Max Mach", string.Empty },
        {"Empty Weight", string.Empty },
        {"Type Name", string.Empty },
        {"Model Name", string.Empty },
        {"Fuel Flow Scalar", string.Empty },
        {"Power Scalar", string.Empty },
        {"Max Design MP", string.Empty },
        {"Thrust Scalar", string.Empty },
        {"Autopilot Avail", string.Empty },
        {"Autothrottle Avail", string.Empty }
      };
      // When the folder is missing, the file checks, the parser and UpdateConfig are all skipped,
      // so IsValid keeps its default false.
      if (!Directory.Exists(flightSimulatorPath))
      {
        IsError = true;
        Message = "Flight Simulator Path not found";
      }
      else
      {
        var airfilepath = Path.Combine(flightSimulatorPath, airFilePath);
        // The config is looked for beside the air file: for airFilePath "Aircraft\C172\c172.air"
        // this yields "<sim path>\Aircraft\C172\aircraft.cfg".
        var configfilepath = Path.Combine(flightSimulatorPath, Path.GetDirectoryName(airFilePath), "aircraft.cfg");

        #region Setup and check the configuration file
        // The parser is created before the existence check, so the reads below still run when
        // aircraft.cfg is missing; if they throw, the catch further down records it.
        parser = new INIParser(configfilepath);
        if (File.Exists(configfilepath))
        {
          configfileinfo = new FileInfo(configfilepath);
          ConfigFileName = configfileinfo.FullName;
          ConfigFileLastWriteTimeUtc = configfileinfo.LastWriteTimeUtc;
          ConfigFileLength = configfileinfo.Length;
        }
        else
        {
          IsValid = false;
          IsError = true;
          // Uses = rather than +=, so this text starts the message that later checks append to.
          Message = $"Aircraft.cfg File Not Found{Environment.NewLine}";
        }
        #endregion
        #region Check the airfile
        if (File.Exists(airfilepath))
        {
          airfileinfo = new FileInfo(airfilepath);
          // Only the bare file name is kept here, whereas ConfigFileName holds the full path.
          AirFileName = airfileinfo.Name;
          AirFileLastWriteTimeUtc = airfileinfo.LastWriteTimeUtc;
          AirFileLength = airfileinfo.Length;
          try
          {
            using (SHA1 sha1 = SHA1.Create())
            {
              using (FileStream fs = airfileinfo.OpenRead())
              {
                // Hex-encodes the 20-byte digest. BitConverter gives "AB-01-…", then the dashes
                // are removed and the letters lowered, leaving 40 lowercase hex characters such as
                // "ab01…".
                AirFileHash = BitConverter.ToString(sha1.ComputeHash(fs)).Replace("-", "").ToLower();
              }
            }
          }
          catch (Exception ex)
          {
            IsValid = false;
            IsError = true;
            Message += $"There was an error hashing the air file. {ex.Message}{Environment.NewLine}";
          }
        }
        else
        {
          IsValid = false;
          IsError = true;
          Message += $"Aircraft INI File Not Found{Environment.NewLine}";
        }
        #endregion
        #region Read config and update config
        try
        {
          configurations.UpdateDictionary("Cruise Speed", parser.ReadValue("Reference Speeds", "cruise_speed"));
          configurations.UpdateDictionary("Max IAS", parser.ReadValue("Reference Speeds", "max_indicated_speed"));
          configurations.UpdateDictionary("Max Mach", parser.ReadValue("Reference Speeds", "max_mach"));
          configurations.UpdateDictionary("Empty Weight", parser.ReadValue("weight_and_balance", "empty_weight"));
          configurations.UpdateDictionary("Type Name", parser.ReadValue("General", "atc_type"));
          configurations.UpdateDictionary("Model Name", parser.ReadValue("General", "atc_model"));
          configurations.UpdateDictionary("Fuel Flow Scalar", parser.ReadValue("GeneralEngineData", "fuel_flow_scalar"));
          configurations.UpdateDictionary("Power Scalar", parser.ReadValue("piston_engine", "power_scalar"));
          configurations.UpdateDictionary("Max Design MP", parser.ReadValue("piston_engine", "max_design_mp"));
          configurations.UpdateDictionary("Thrust Scalar", parser.ReadValue("propeller", "thrust_scalar"));
          configurations.UpdateDictionary("Autopilot Avail", parser.ReadValue("autopilot", "autopilot_available"));
          configurations.UpdateDictionary("Autothrottle Avail", parser.ReadValue("autopilot", "autothrottle_available"));
        }
        catch (Exception ex)
        {
          IsValid = false;
          IsError = true;
          Message += $"There was an error parsing the config file : {ex.Message}";
        }

        #endregion
        // Valid only when none of the checks above failed.
        IsValid = !IsError;
        // Forced so that ConfigFileContents is filled immediately, regardless of lastUpdated.
        UpdateConfig(true);
      }
    }
    #endregion

    public void UpdateConfig(bool force = false)
    {
      // Example: a call 120 seconds after the last refresh returns at once unless force is true.
      if ((DateTime.UtcNow - lastUpdated).TotalSeconds < INTERVAL && !force) return;
      try
      {
        // Refresh makes FileInfo re-read size and write time from disk. If aircraft.cfg was
        // missing, configfileinfo is null, this block throws and is caught, and the previous
        // values remain.
        configfileinfo.Refresh();
        ConfigFileName = configfileinfo.FullName;
        ConfigFileLastWriteTimeUtc = configfileinfo.LastWriteTimeUtc;
        ConfigFileLength = configfileinfo.Length;
      }
      catch(Exception)
      {
        //intentionally left blank.
      }
      try
      {
        ConfigFileContents = File.ReadAllText(configfileinfo.FullName);
      }
      catch(Exception ex)
      {
        // On failure the property holds this error text instead of the file's contents.
        ConfigFileContents = "Could not read file : " + ex.Message;
      }
      // Stamped even after a failed read, so the next unforced retry waits another full interval.
      lastUpdated = DateTime.UtcNow;
    }
  }
}
