using Microsoft.Win32;

namespace MSIPatchBuilder
{
	/// <summary>
	/// The licence registered for the current user; both values are empty when none is registered.
	/// </summary>
	public class PatchBuilderLicence
	{
		private RegistryKey licence;

		public PatchBuilderLicence()
		{
			licence = Registry.CurrentUser.OpenSubKey("Software\\MSI Patch Builder\\Licence");
		}

		public string RegisteredEmailAddress
		{
			get { return GetValue("RegisteredEmailAddress"); }
		}

		public string SerialCode
		{
			get { return GetValue("SerialCode"); }
		}

		private string GetValue(string name)
		{
			if (licence == null)
			{
				return "";
			}
			return (string)licence.GetValue(name, "");
		}
	}
}
