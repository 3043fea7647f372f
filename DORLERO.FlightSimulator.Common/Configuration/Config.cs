/*
 * Holds one configuration item with its found and expected values. It decides once, at
 * construction, whether they match by means of ConfigComparer, and IsValid keeps that result.
 */
namespace DORLERO.FlightSimulator.Common.Configuration
{
	using System;

	public sealed class Config
	{

		public String Item { get; }
		public String Value { get; }
		public String ExpectedValue { get; }
		public Boolean IsValid { get; private set; }

		/// <summary>
		/// A shared instance, created on first access.
		/// </summary>
		public static Config NullConfig => instance.Value;

		public Config(String item, String value, String expectedValue)
		{
			Item = item;
			Value = value;
			ExpectedValue = expectedValue;
			IsValid = Compare();
		}

		private static readonly Lazy<Config> instance = new Lazy<Config>(() => new Config(String.Empty, String.Empty, String.Empty));

		private Boolean Compare()
		{
			return new ConfigComparer().Equals(Value, ExpectedValue);
		}
	}
}
