/*
 * Compares two setting strings as numbers when both parse as doubles, so "1.0" equals "1";
 * otherwise it compares them as ordinal text, ignoring case.
 */
namespace DORLERO.FlightSimulator.Common.Configuration
{
	using System;
	using System.Collections.Generic;

	class ConfigComparer : IEqualityComparer<String>
	{
		public bool Equals(String x, String y)
		{
			if (Double.TryParse(x, out Double valueOne) && Double.TryParse(y, out Double valueTwo))
				return valueOne.Equals(valueTwo);
			return x.Equals(y, StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(String obj) => obj.GetHashCode();
	}
}
