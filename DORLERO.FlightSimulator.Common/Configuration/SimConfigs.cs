/*
 * Reads a simulator's REALISM settings from its INI file into a ConfigMessage and derives IsValid
 * from the Config entries built there. SimConfig keeps a parser and FileInfo for one location, and
 * Parse combines the entries from the GetConfig hook with four shared ones. FS9Config overrides
 * GetConfig, while FSXConfig and P3DConfig use the base behaviour. FS2020Config has no file and
 * makes Parse a no-op, and NullConfig supplies a shared instance flagged as an error.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DORLERO.FlightSimulator.Common.Configuration
{
  public abstract class SimConfig
  {
    internal INIParser parser;
    private const int INTERVAL = 300;

    #region Public Properties

    /// <summary>
    /// True if the config file was found.
    /// </summary>
    public bool FileExists { get; internal set; }
    public bool IsError { get; protected set; }
    public bool IsValid { get; protected set; }
    public DateTime LastUpdated { get; private set; }

    public string ErrorMessage { get; internal set; }
    public ConfigMessage Message { get; internal set; }
    public FileInfo ConfigFile { get; private set; }

    #endregion Public Properties

    /// <summary>
    /// Message is created before UpdateConfigLocation because the forced Parse it triggers clears
    /// and refills Message.
    /// </summary>
    public SimConfig(string location)
    {
      Message = new ConfigMessage();
      UpdateConfigLocation(location);
    }
    /// <summary>
    /// For subclasses without a file: no parser is created, and Message stays null unless the
    /// subclass sets it, as FS2020Config does.
    /// </summary>
    protected SimConfig() { }

    /// <summary>
    /// Parses the configutation file.
    /// </summary>
    /// <param name="force">if set to <c>true</c> [force].</param>
    public virtual void Parse(bool force = false)
    {
      // LastUpdated starts at DateTime.MinValue, so the first call proceeds. It is stamped before
      // the work, so a failed parse also waits the full 300 seconds.
      if ((DateTime.UtcNow - LastUpdated).TotalSeconds < INTERVAL && !force) return;
      LastUpdated = DateTime.UtcNow;
      // IsError is set here on a failure and cleared by the next successful parse.
      if (!FileExists)
      {
        IsValid = false;
        IsError = true;
        ErrorMessage = "Config file cannot be found";
      }
      else
      {
        try
        {
          ConfigFile.Refresh();
        }
        catch(Exception)
        {
          //intentionally left blank
        }
        try
        {
          // GetConfig runs first, so the simulator-specific entries come before the four shared
          // ones. Each Config receives a name, the value read and a fixed third string.
          ConfigMessage messages = GetConfig();
          messages.Add(new Config("CrashTolerance", parser.ReadValue("REALISM", "CrashTolerance"), "1"));
          messages.Add(new Config("General", parser.ReadValue("REALISM", "General"), "1"));
          messages.Add(new Config("StressDamage", parser.ReadValue("REALISM", "StressDamage"), "true"));
          messages.Add(new Config("UnlimitedFuel", parser.ReadValue("REALISM", "UnlimitedFuel"), "false"));
          // Ends true only if every entry reports valid; a single invalid entry makes the whole
          // config invalid.
          IsValid = true;
          foreach (Config c in messages)
          {
            if (!c.IsValid) IsValid = false;
          }

          // Message is replaced only after all reads succeed, so an exception leaves the previous
          // entries in place.
          Message.Clear();
          Message.AddRange(messages);
          IsError = false;
        }
        catch (Exception ex)
        {
          IsValid = false;
          IsError = true;
          ErrorMessage = $"There was an error parsing the config file. {ex.Message}";
        }
      }
    }
    /// <summary>
    /// Updates the configuration location.
    /// </summary>
    /// <param name="location">The location.</param>
    public void UpdateConfigLocation(string location)
    {
      try
      {
        // If creating the parser or checking the file throws, the catch below marks the config as
        // failed. ConfigFile keeps its earlier value when the new file does not exist.
        parser = new INIParser(location);
        FileExists = false;
        if (File.Exists(location))
        {
          FileExists = true;
          ConfigFile = new FileInfo(location);
        }
      }
      catch (Exception)
      {
        FileExists = false;
        IsValid = false;
        IsError = true;
        ErrorMessage = "Unable to find INI file";
      }

      // Runs even after the catch above; with FileExists false, Parse overwrites ErrorMessage with
      // its own not-found text.
      Parse(true);
    }

    protected virtual ConfigMessage GetConfig()
    {
      ConfigMessage messages = new ConfigMessage();
      // The base entry passes "true" as its third argument, whereas FS9Config's override passes
      // "1".
      messages.Add(new Config("CrashDetection", parser.ReadValue("REALISM", "CrashDetection"), "true"));
      return messages;
    }
  }
  public class FS9Config : SimConfig
  {
    #region Constructor
    public FS9Config(string location) : base(location)
    { }

    #endregion
    protected override ConfigMessage GetConfig()
    {
      ConfigMessage messages = new ConfigMessage();
      messages.Add(new Config("CrashDetection", parser.ReadValue("REALISM", "CrashDetection"), "1"));
      return messages;
    }
  }
  public class FSXConfig : SimConfig
  {
    #region Constructor
    public FSXConfig(string location) : base(location)
    { }
    #endregion
  }
  public class P3DConfig : SimConfig
  {
    #region Constructor
    public P3DConfig(string location) : base(location)
    { }
    #endregion
  }
  public class FS2020Config : SimConfig
  {
    #region Constructor
    /// <summary>
    /// Skips the base constructor that would read a file. Because Parse does nothing, this instance
    /// stays valid with IsError false.
    /// </summary>
    public FS2020Config()
    {
      Message = new ConfigMessage();
      FileExists = true;
      IsValid = true;
    }
    #endregion

    /// <summary>
    /// There is no file to parse, so the config stays valid.
    /// </summary>
    public override void Parse(bool force = false)
    { }
  }

  public class NullConfig : SimConfig
  {
    #region Singleton
    /// <summary>
    /// Lazy builds the shared instance on first access. It is the only NullConfig flagged as an
    /// error, because the public constructor leaves both flags false.
    /// </summary>
    private static readonly Lazy<NullConfig> instance = new Lazy<NullConfig>(() => new NullConfig { IsError = true, IsValid = false });
    public static NullConfig NullInstance { get { return instance.Value; } }
    #endregion
    #region Constructor
    public NullConfig()
    { }
    #endregion
  }
}
