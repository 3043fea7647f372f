/*
 * Reads single values from an INI file through the Windows GetPrivateProfileString API and cuts
 * off trailing inline comments.
 */
namespace DORLERO.FlightSimulator.Common.Configuration
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;

	internal sealed class INIParser
	{
		private String _path;

		[DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
		private static extern Int32 GetPrivateProfileString(String section, String key, String def, StringBuilder retVal, Int32 size, String filePath);

		public INIParser(String path) => _path = path;

		public String ReadValue(String section, String key)
		{
			StringBuilder stringBuilder = new StringBuilder(255);
			// A missing key yields the empty default, and a value longer than the 255-character
			// buffer is truncated.
			GetPrivateProfileString(section, key, "", stringBuilder, 255, _path);
			return StripComments(stringBuilder.ToString());
		}

		private String StripComments(String value)
		{
			// ';' is checked before "//", so "a // b ; c" becomes "a // b".
			if (value.Contains(";"))
				return value.Substring(0, value.IndexOf(";")).Trim();
			else if (value.Contains("//"))
				return value.Substring(0, value.IndexOf("//")).Trim();
			else
				return value.Trim();
		}
	}
}
