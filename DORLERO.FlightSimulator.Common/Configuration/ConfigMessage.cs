/*
 * Collects Config results in insertion order and exposes them as a read-only, enumerable
 * collection. ToString reports only the entries that failed their comparison.
 */
namespace DORLERO.FlightSimulator.Common.Configuration
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;

	public class ConfigMessage : IEnumerable<Config>, IReadOnlyCollection<Config>
	{
		private List<Config> configs;

		public Int32 Count => configs.Count;

		public ConfigMessage()
		{
			configs = new List<Config>();
		}

		public void Add(Config item)
		{
			configs.Add(item);
		}

		public void AddRange(IEnumerable<Config> config)
		{
			configs.AddRange(config);
		}

		public void Clear()
		{
			configs.Clear();
		}

		public IEnumerator<Config> GetEnumerator()
		{
			return configs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return configs.GetEnumerator();
		}

		public override String ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (Config config in configs)
			{
				// Valid entries are skipped, so an empty or all-valid collection yields an empty
				// string.
				if (!config.IsValid)
				{
					// Each failure becomes one indented line, e.g. "  Key: 0 [NOT OK - SHOULD BE
					// 1]".
					stringBuilder.AppendLine("  " + config.Item + ": " + config.Value + " [NOT OK - SHOULD BE " + config.ExpectedValue + "]");
				}
			}

			return stringBuilder.ToString();
		}
	}
}
