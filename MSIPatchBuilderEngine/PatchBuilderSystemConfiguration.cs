/*
 * Holds per-user settings in a key under HKEY_CURRENT_USER. The key is created or opened in the
 * constructor, so every property reads and writes it directly.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace MSIPatchBuilder
{
	public class PatchBuilderSystemConfiguration
	{
		private RegistryKey configuration;

		public PatchBuilderSystemConfiguration()
		{
			configuration = Registry.CurrentUser.CreateSubKey("Software\\MSI Patch Builder\\Configuration");
		}

		public string WorkingDirectory
		{
			get { return (string)configuration.GetValue("WorkingDirectory", Path.GetTempPath()); }
			set { configuration.SetValue("WorkingDirectory", value); }
		}

		public bool VerboseLogging
		{
			// SetValue stores a bool as text such as True, so reads convert it back, and a missing
			// value yields false.
			get { return Convert.ToBoolean(configuration.GetValue("VerboseLogging", false)); }
			set { configuration.SetValue("VerboseLogging", value); }
		}

		public bool DeleteWorkingDirectory
		{
			get { return Convert.ToBoolean(configuration.GetValue("DeleteWorkingDirectory", false)); }
			set { configuration.SetValue("DeleteWorkingDirectory", value); }
		}
	}
}
